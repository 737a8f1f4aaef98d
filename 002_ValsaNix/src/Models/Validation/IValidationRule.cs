/*
 * A single check over a T value, carrying the message for when it fails.
 */
namespace ValsaNix.Models.Validation
{
    public interface IValidationRule<T>
    {
        string ValidationMessage { get; set; }

        bool Check(T value);
    }
}
