/*
 * Holds a shared message key constant whose value is "GroupChanged".
 */
namespace ValsaNix.ViewModels.Settings
{
    public class MessageKeys
    {
        public const string GroupChange = "GroupChanged";
    }
}
