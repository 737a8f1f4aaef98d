namespace ValsaNix.Navigation
{
    /// <summary>
    /// Navigates using a <see cref="Xamarin.Forms.MasterDetailPage"/>
    /// </summary>
    public interface ISplitNavigationModel : INavigationModel
    {
        /// <summary>
        /// Defines the <see cref="SplitNavigationType"/> together with the <see cref="NavigationType"/>
        /// </summary>
        SplitNavigationType SplitNavigationType { get; }
    }
}
