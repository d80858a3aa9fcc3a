/*
 * Converts a CONTENT_HORIZONTAL_ALIGNMENT value into the text of its DescriptionAttribute for
 * display, and turns such text back into the enum value. Convert reads the attribute of the enum
 * field named by the value, using reflection. ConvertBack scans the enum members for a description
 * equal to the text, ignoring case.
 */
using TallaTor;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;

namespace Customization.Converters.TaskGroup
{
    public class AlignmentToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            System.Reflection.FieldInfo fi = null;
            System.ComponentModel.DescriptionAttribute[] attributes = null;

            // Null or a value of another type is shown as the description of UNDEFINED, or passed
            // through if UNDEFINED has none.
            if (value == null || value is CONTENT_HORIZONTAL_ALIGNMENT == false)
            {
                fi = typeof(CONTENT_HORIZONTAL_ALIGNMENT).GetField(
                    CONTENT_HORIZONTAL_ALIGNMENT.UNDEFINED.ToString());
                attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
                    typeof(System.ComponentModel.DescriptionAttribute), false);
                if (attributes != null && attributes.Length > 0)
                {
                    return attributes[0].Description;
                }
                return value;
            }

            // The field is found by the value's name, so the attribute of that exact member is
            // used; a member without a description gives null rather than its name.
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

            // The first member in declaration order whose description matches ignoring case is
            // returned; for example, "center" would match a Description of "Center". Non-string
            // input or no match yields null.
            foreach (CONTENT_HORIZONTAL_ALIGNMENT type in Enum.GetValues(typeof(CONTENT_HORIZONTAL_ALIGNMENT)))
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
