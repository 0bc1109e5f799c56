/*
 * Null counts as length 0 and passes; with a maximum of 5, "abcde" passes and "abcdef" fails.
 */
namespace Common.Validation.DataErrorValidation.Rules
{
    public class MaxLengthValidation : IValidationRule<string>
    {
        private readonly int _maxLength;

        public MaxLengthValidation(int maxLength)
        {
            _maxLength = maxLength;
            ValidationMessage = $"Please enter at most {maxLength} characters";
        }

        public string ValidationMessage { get; set; }

        public bool Check(string value)
        {
            return (value?.Length ?? 0) <= _maxLength;
        }
    }
}
