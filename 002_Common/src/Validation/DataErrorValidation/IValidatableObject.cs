/*
 * Declares an object that validates itself and exposes its validity and error text, reporting
 * changes through INotifyPropertyChanged and INotifyDataErrorInfo; the generic form adds a typed
 * Value.
 */
using System.ComponentModel;

namespace Common.Validation.DataErrorValidation
{
    public interface IValidatableObject : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        bool IsValid { get; }

        string Error { get; }

        bool Validate();

        void WithError(string errorMessage = null);
        void Clear();
    }

    public interface IValidatableObject<T> : IValidatableObject
    {
        T Value { get; set; }
    }
}
