/*
 * Navigation kinds an INavigationModel can request from the navigation service.
 */
namespace ValsaNix.Navigation
{
    public enum NavigationType
    {
        Stack,
        Modal,
        NoHistoryStack,
        NoHistoryModal,
        Replace
    }
}
