/*
 * Fails null, empty and whitespace-only text; " x " passes.
 */
namespace Common.Validation.DataErrorValidation.Rules
{
    public class ValueRequiredValidation : IValidationRule<string>
    {
        public string ValidationMessage { get; set; } = "This field is required";

        public bool Check(string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }
    }
}
