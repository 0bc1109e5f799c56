using System.Text.RegularExpressions;

namespace Common.Validation.DataErrorValidation.Rules
{
    public class EmailValidation : IValidationRule<string>
    {
        private static readonly Regex EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public string ValidationMessage { get; set; } = "Please enter a valid email address";

        public bool Check(string value)
        {
            return value != null && EmailPattern.IsMatch(value.Trim());
        }
    }
}
