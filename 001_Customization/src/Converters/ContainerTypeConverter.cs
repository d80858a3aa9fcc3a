/*
 * Binding converters for the customization UI. Two of them turn ContainerType values into the text
 * of their DescriptionAttribute and back again. The other three map between list items and command
 * models or container IDs. The enum converters read the attribute of the matching enum field by
 * reflection, and they reverse by scanning candidates for a description that matches ignoring
 * case. The three multi-value converters take a model or an ID plus a FlexCollection of
 * FlexListItem, and they pick the item with the matching ID. Their ConvertBack turns the chosen
 * item's ID into a model or an ID, wrapped in a one-element array.
 */
using TallaTor;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Customization.Models;
using Customization.Models.General;

namespace Customization.Converters
{
    /// <summary>
    /// Enum-to-text converter for ContainerType; the text shown is the Description attribute on the
    /// matching enum field, not the member name.
    /// </summary>
    public class ContainerTypeToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            System.Reflection.FieldInfo fi = null;
            System.ComponentModel.DescriptionAttribute[] attributes = null;

            // Null or a value of another type is shown as the description of
            // ContainerType.UNKNOWN; if UNKNOWN has no description, the input value is passed
            // through unchanged.
            if( value == null || value is ContainerType == false )
            {
                fi = typeof(ContainerType).GetField(ContainerType.UNKNOWN.ToString());
                attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
                    typeof(System.ComponentModel.DescriptionAttribute), false);
                if( attributes != null && attributes.Length > 0 )
                {
                    return attributes[0].Description;
                }
                return value;
            }

            // Looks up the public static field named by the enum value (a value printing as
            // UNKNOWN maps to the UNKNOWN field) and reads its DescriptionAttribute; a member
            // without one yields null.
            fi = value.GetType().GetField(value.ToString());
            attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
                typeof(System.ComponentModel.DescriptionAttribute), false);
            if( attributes != null && attributes.Length > 0 )
            {
                return attributes[0].Description;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if( value == null || !(value is string) )
            {
                return null;
            }

            string csDescription = value as string;
            System.Reflection.FieldInfo fi = null;
            System.ComponentModel.DescriptionAttribute[] attributes = null;

            // Walks every ContainerType member in declaration order and returns the first whose
            // description equals the text ignoring case, so "abc" matches a Description of "ABC";
            // non-string input or no match gives null.
            foreach( ContainerType type in Enum.GetValues(typeof(ContainerType)))
            {
                fi = type.GetType().GetField(type.ToString());
                attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
                    typeof(System.ComponentModel.DescriptionAttribute), false);

                if(attributes != null && attributes.Length > 0 && 
                    string.Compare(csDescription, attributes[0].Description, true) == 0)
                {
                    return type;
                }
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// Same description lookup as above, but bound to a ContainerTypeModel and reading its
    /// ContainerType; any other input is passed through unchanged.
    /// </summary>
    public class ContainerTypeModelToStringConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (value == null || value is ContainerTypeModel == false)
            {
                return value;
            }

            ContainerTypeModel model = (ContainerTypeModel)value;
            System.Reflection.FieldInfo fi = model.ContainerType.GetType().GetField(
                model.ContainerType.ToString());
            System.ComponentModel.DescriptionAttribute[] attributes =
                (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
                typeof(System.ComponentModel.DescriptionAttribute), false);
            if(attributes != null && attributes.Length > 0)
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

            // Reverses by searching CustomizationManager.ContainerTypeModels rather than the enum,
            // so the result is the existing model instance whose type description matches ignoring
            // case, or null if none matches.
            foreach (ContainerTypeModel ct in CustomizationManager.ContainerTypeModels)
            {
                fi = ct.ContainerType.GetType().GetField(ct.ContainerType.ToString());
                attributes = (System.ComponentModel.DescriptionAttribute[])fi.GetCustomAttributes(
                    typeof(System.ComponentModel.DescriptionAttribute), false);

                if (attributes != null && attributes.Length > 0 &&
                    string.Compare(csDescription, attributes[0].Description, true) == 0)
                {
                    return ct;
                }
            }

            return null;
        }

        #endregion
    }

    /// <summary>
    /// Multi-binding converter where element 0 is a CommandModel and element 1 the list of
    /// available commands; it selects the list item whose ID equals the model's ToolItem ID.
    /// </summary>
    public class ListItemToCommandModelConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            // An array that does not have exactly two elements is handed back as is rather than
            // converted.
            if (value == null || value.Length != 2)
            {
                return value;
            }

            // value1 is command model
            CommandModel model = value[0] as CommandModel;
            if (model == null || model.ToolItem == null)
            {
                return null;
            }

            // value2 is the collection of all the available commands
            FlexCollection<FlexListItem> commands = value[1] as FlexCollection<FlexListItem>;
            if( commands == null )
            {
                return null;
            }

            // The first item with a matching ID wins; no match yields null.
            FlexListItem item = commands.Where(x => x.ID == model.ToolItem.ID).FirstOrDefault();
            return item;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if( value == null || !( value is FlexListItem ))
            {
                return null;
            }

            FlexListItem item = value as FlexListItem;
            long nID = item.ID;
            // ConvertBack does not reuse the bound model: it builds a fresh CommandModel from the
            // chosen item's ID and returns it as the sole element of the array.
            CommandModel model = CustomizationManager.GenerateCommandModel(nID);
            return new object[] {model};
        }
    }

    public class ListItemToCompositeCommandModelConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            if (value == null || value.Length != 2)
            {
                return value;
            }

            // value1 is command model
            CompositeCommandModel model = value[0] as CompositeCommandModel;
            if (model == null)
            {
                return null;
            }

            // value2 is the collection of all the available commands
            FlexCollection<FlexListItem> commands = value[1] as FlexCollection<FlexListItem>;
            if ( commands == null )
            {
                return null;
            }

            // A composite model that has no ToolItem yet is matched against the item whose ID is
            // CustomizationManager.NewCompositeCommandID, so such a model still resolves to a list
            // item.
            long nToolItemID = (model.ToolItem != null) ? model.ToolItem.ID : 
                CustomizationManager.NewCompositeCommandID;
            FlexListItem item = commands.Where(x => x.ID == nToolItemID).FirstOrDefault();
            return item;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if( value == null || !(value is FlexListItem ))
            {
                return null;
            }

            FlexListItem item = value as FlexListItem;
            long nID = item.ID;
            // Builds a new CompositeCommandModel from the selected item's ID instead of returning
            // the bound model.
            CompositeCommandModel model = CustomizationManager.GenerateCompositeCommandModel(nID);
            return new object[] {model};
        }
    }

    /// <summary>
    /// Maps a container ID (element 0) to its item in the container list (element 1), and maps a
    /// selected item back to its ID.
    /// </summary>
    public class ListItemToContainerConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, 
            System.Globalization.CultureInfo culture)
        {
            if (value == null || value.Length != 2)
            {
                return value;
            }

            // value1 is ID of the container
            if (!(value[0] is long))
            {
                return null;
            }
            // The ID must arrive as a boxed long; a boxed int or any other type fails the check
            // above and gives null.
            long nContainerID = (long)value[0];
            // -1 is treated as no container and gives null without consulting the list.
            if (nContainerID == -1)
            {
                return null;
            }

            // value2 is the collection of all the available containers
            FlexCollection<FlexListItem> containers = value[1] as FlexCollection<FlexListItem>;
            if( containers == null )
            {
                return null;
            }

            FlexListItem item = containers.Where(x => x.ID == nContainerID).FirstOrDefault();
            return item;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if( value == null || !(value is FlexListItem ))
            {
                return null;
            }

            FlexListItem item = value as FlexListItem;
            if (item == null)
            {
                object[] vNull = new object[1];
                return vNull;
            }

            long nID = item.ID;
            // Returns the item's ID as a boxed long in a one-element array, the same type Convert
            // expects in element 0.
            return new object[] {nID};
        }
    }
}
