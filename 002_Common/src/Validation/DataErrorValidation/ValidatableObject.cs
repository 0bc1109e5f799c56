/*
 * Keeps a value, its rules and at most one error message, and raises change events for binding:
 * PropertyChanged for Value and the error properties, and ErrorsChanged for Value. Setting Value
 * never validates, so an error stays until Validate, WithError or Clear replaces it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Common.Validation.DataErrorValidation.Rules;

namespace Common.Validation.DataErrorValidation
{
    /// <summary>
    /// A bound form value with its rules. Validate checks every rule and keeps the first failing
    /// rule's message as Error; WithError sets an error from outside (a server answer), and
    /// WithError(null) clears it; Clear empties both.
    /// </summary>
    public class ValidatableObject<T> : IValidatableObject<T>
    {
        private readonly List<IValidationRule<T>> _rules;
        private T _value;
        private string _error;

        public ValidatableObject(T value, IEnumerable<IValidationRule<T>> rules)
        {
            _value = value;
            // The rules are copied in order, and that order decides which message shows; with no
            // rules, Validate always passes.
            _rules = rules.ToList();
        }

        public ValidatableObject(T value, params IValidationRule<T>[] rules) : this(value, (IEnumerable<IValidationRule<T>>)rules)
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        public T Value
        {
            get => _value;
            set
            {
                // Assigning an equal value raises no event.
                if (EqualityComparer<T>.Default.Equals(_value, value))
                    return;
                _value = value;
                OnPropertyChanged(nameof(Value));
            }
        }

        public string Error => _error;

        public bool HasErrors => _error != null;

        public bool IsValid => !HasErrors;

        public bool Validate()
        {
            // Rules are tried in order and checking stops at the first failure. With a required
            // rule followed by a minimum of 8, "" shows the required message and "abc" the
            // minimum's; if none fail, the error becomes null.
            SetError(_rules.FirstOrDefault(rule => !rule.Check(_value))?.ValidationMessage);
            return IsValid;
        }

        public void WithError(string errorMessage = null)
        {
            SetError(errorMessage);
        }

        /// <summary>
        /// Empties the value and its error.
        /// </summary>
        public void Clear()
        {
            Value = default;
            SetError(null);
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // Returns the one error, whatever property name is asked for.
            return HasErrors ? new[] { _error } : Array.Empty<string>();
        }

        public static implicit operator T(ValidatableObject<T> validatableObject)
        {
            // A null object converts to default(T) rather than throwing.
            return validatableObject == null ? default : validatableObject.Value;
        }

        private void SetError(string error)
        {
            _error = error;
            // These events fire on every call, even when the error is unchanged.
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(nameof(Value)));
            OnPropertyChanged(nameof(Error));
            OnPropertyChanged(nameof(HasErrors));
            OnPropertyChanged(nameof(IsValid));
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
