namespace ValsaNix.ViewModels.Adhoc.Edit
{
    /// <summary>
    /// Who may use a stored view; the values are the indexes of the write access picker.
    /// </summary>
    public enum WriteAccessType
    {
        Private = 0,
        Global = 1
    }
}
