/*
 * A rule checks one value; the contravariant T lets a base-type rule check derived values.
 */
namespace Common.Validation.DataErrorValidation.Rules
{
    public interface IValidationRule<in T>
    {
        string ValidationMessage { get; set; }

        bool Check(T value);
    }
}
