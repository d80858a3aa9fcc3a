using System;
using System.Globalization;
using System.Windows.Data;

namespace Customization.Converters
{
    /// <summary>
    /// Used by the number boxes, one instance per binding. The boxes write on every key, and WPF
    /// then shows the written value again; the text last written back is kept on show while it
    /// still reads as the bound value, so "10." and "1.0" stay in the box while the user types.
    /// Both ways the value is otherwise passed on unchanged to WPF's own double conversion.
    /// </summary>
    public class NumberTextConverter : IValueConverter
    {
        private string m_szText = null;

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double dValue;
            if (value != null && double.TryParse(m_szText, NumberStyles.Float, culture, out dValue) &&
                value.Equals(dValue))
            {
                return m_szText;
            }
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            m_szText = value as string;
            return value;
        }

        #endregion
    }
}
