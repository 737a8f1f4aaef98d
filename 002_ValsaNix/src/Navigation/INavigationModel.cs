namespace ValsaNix.Navigation
{
    /// <summary>
    /// Enables the user of an <see cref="INavigationService"/> to define a type of navigation his model should have
    /// </summary>
    public interface INavigationModel
    {
        /// <summary>
        /// Returns the desired type of navigation
        /// </summary>
        NavigationType NavigationType { get; }
    }
}
