/*
 * Checks that a bound input string is a number, and either rejects or allows empty input depending
 * on AcceptBlank; each Validate overload forwards to one shared check.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace Customization.Validation
{
    internal class NumericControlValidationRule : ValidationRule
    {
        public bool AcceptBlank { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            return ValidateValue(value);
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo, BindingGroup owner)
        {
            return ValidateValue(value);
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo, BindingExpressionBase owner)
        {
            return ValidateValue(value);
        }

        private ValidationResult ValidateValue(object value)
        {
            // Both null and "" count as blank. The value is cast to string, so the rule expects
            // string input from a text binding.
            if (string.IsNullOrEmpty((string)value))
            {
                if (!AcceptBlank)
                {
                    return new ValidationResult(false, string.Format("Please enter a number!"));
                }
                else
                {
                    return new ValidationResult(true, null);
                }
            }

            double convertedValue = double.NaN;
            // Parses with the current thread culture. For example, "12.5" passes, while "abc"
            // fails with the same message that blank input gets.
            if (!double.TryParse((string)value, out convertedValue))
            {
                return new ValidationResult(false, string.Format("Please enter a number!"));
            }

            return new ValidationResult(true, null);
        }
    }
}
