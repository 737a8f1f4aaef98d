/*
 * A titled value checked against a list of rules. Validate returns a bool, and Errors,
 * ViolatedRules and HasValidationError expose the outcome.
 */
using System.Collections.Generic;

namespace ValsaNix.Models.Validation
{
    public interface IValidatable<T>
    {
        bool HasValidationError { get; }

        List<IValidationRule<T>> Validations { get; }

        List<string> Errors { get; }

        List<IValidationRule<T>> ViolatedRules { get; }

        string Title { get; }

        bool Validate();
    }
}
