using System;
using ValsaNix.Models.Validation;

namespace ValsaNix.ViewModels.Account
{
    /// <summary>
    /// A validation rule given by a check and the message shown when the check fails.
    /// </summary>
    public class ValidationRule<T> : IValidationRule<T>
    {
        private readonly Func<T, bool> check;

        public ValidationRule(Func<T, bool> check, string validationMessage)
        {
            this.check = check;
            ValidationMessage = validationMessage;
        }

        /// <inheritdoc />
        public string ValidationMessage { get; set; }

        /// <inheritdoc />
        public bool Check(T value)
        {
            return check(value);
        }
    }
}
