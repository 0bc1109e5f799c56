/*
 * Null counts as length 0, so it fails any minimum above 0; with a minimum of 3, "abc" passes and
 * "ab" fails.
 */
namespace Common.Validation.DataErrorValidation.Rules
{
    public class MinLengthValidation : IValidationRule<string>
    {
        private readonly int _minLength;

        public MinLengthValidation(int minLength)
        {
            _minLength = minLength;
            ValidationMessage = $"Please enter at least {minLength} characters";
        }

        public string ValidationMessage { get; set; }

        public bool Check(string value)
        {
            return (value?.Length ?? 0) >= _minLength;
        }
    }
}
