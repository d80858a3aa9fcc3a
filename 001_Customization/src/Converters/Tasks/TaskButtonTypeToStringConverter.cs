using TallaTor;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace Customization.Converters.Tasks
{
    /// <summary>
    /// Shows a TaskButtonType as its Description text and maps the text back, following the same
    /// rules as AlignmentToStringConverter. TaskPanelViewModel.ButtonTypeList holds these texts.
    /// </summary>
    public class TaskButtonTypeToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            System.Reflection.FieldInfo fi = null;
            System.ComponentModel.DescriptionAttribute[] attributes = null;

            // Null or a value of another type is shown as the description of UNKNOWN, or passed
            // through if UNKNOWN has none.
            if (value == null || value is TaskButtonType == false)
            {
                fi = typeof(TaskButtonType).GetField(TaskButtonType.UNKNOWN.ToString());
                attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
                    typeof(System.ComponentModel.DescriptionAttribute), false);
                if (attributes != null && attributes.Length > 0)
                {
                    return attributes[0].Description;
                }
                return value;
            }

            fi = value.GetType().GetField(value.ToString());
            attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
                typeof(System.ComponentModel.DescriptionAttribute), false);
            if (attributes != null && attributes.Length > 0)
            {
                return attributes[0].Description;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value == null || !(value is string))
            {
                return null;
            }

            string csDescription = value as string;
            System.Reflection.FieldInfo fi = null;
            System.ComponentModel.DescriptionAttribute[] attributes = null;

            // The first member whose description matches, ignoring case, is returned; when
            // nothing matches the result is null.
            foreach (TaskButtonType type in Enum.GetValues(typeof(TaskButtonType)))
            {
                fi = type.GetType().GetField(type.ToString());
                attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
                    typeof(System.ComponentModel.DescriptionAttribute), false);

                if (attributes != null && attributes.Length > 0 &&
                    string.Compare(csDescription, attributes[0].Description, true) == 0)
                {
                    return type;
                }
            }

            return null;
        }

        #endregion
    }
}
