/*
 * Checks a numeric answer against a regular expression. Either double type gets the decimal
 * pattern, and every other type gets the integer pattern; both go through one helper that builds
 * the error list.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TelroVo.Core.Outlook.Model;

namespace TelroVo.Kleos.Outlook.ViewModel.RuleValidation
{
    /// <summary>
    /// The checks of the numeric answers of a template's questions; an empty answer is valid.
    /// </summary>
    public static class RegexValidationRule
    {
        /// <summary>
        /// An optional minus sign and digits, with spaces allowed around them: " -42 " matches, but
        /// "+4" and "1e3" do not.
        /// </summary>
        private static readonly Regex IntegerPattern = new Regex(@"^\s*-?\d+\s*$");
        /// <summary>
        /// At most one dot or comma, with digits on both sides: "3,14" matches, but ".5" and "3."
        /// do not.
        /// </summary>
        private static readonly Regex DoublePattern = new Regex(@"^\s*-?\d+([.,]\d+)?\s*$");

        public static bool ValidateNumber(string value, InputType inputType, string errorMessage, out ICollection<string> errors)
        {
            if (inputType == InputType.DOUBLE || inputType == InputType.Double)
            {
                return ValidateDouble(value, errorMessage, out errors);
            }
            return Validate(IntegerPattern, value, errorMessage, out errors);
        }

        public static bool ValidateDouble(string value, string errorMessage, out ICollection<string> errors)
        {
            return Validate(DoublePattern, value, errorMessage, out errors);
        }

        private static bool Validate(Regex pattern, string value, string errorMessage, out ICollection<string> errors)
        {
            // The list is always new: empty on success, and holding the given message, even a null
            // one, on failure.
            errors = new List<string>();
            if (string.IsNullOrEmpty(value) || pattern.IsMatch(value))
            {
                return true;
            }
            errors.Add(errorMessage);
            return false;
        }
    }
}
