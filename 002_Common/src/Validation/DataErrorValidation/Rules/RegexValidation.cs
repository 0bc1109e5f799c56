/*
 * Checks a value against a pattern given at construction; null always fails.
 */
using System.Text.RegularExpressions;

namespace Common.Validation.DataErrorValidation.Rules
{
    /// <summary>
    /// The whole value must match the pattern.
    /// </summary>
    public class RegexValidation : IValidationRule<string>
    {
        private readonly Regex _regex;

        public RegexValidation(string pattern)
        {
            // The group keeps the anchors around a whole alternation: "a|b" becomes ^(?:a|b)$, so
            // "ab" fails.
            _regex = new Regex($"^(?:{pattern})$");
        }

        public string ValidationMessage { get; set; } = "The value has a wrong format";

        public bool Check(string value)
        {
            return value != null && _regex.IsMatch(value);
        }
    }
}
