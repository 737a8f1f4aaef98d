namespace ValsaNix.Helpers
{
    /// <summary>
    /// Handles the cookies of the webview
    /// </summary>
    public interface ICookieManager
    {
        /// <summary>
        /// Delete all cookies of the webview
        /// </summary>
        void ClearAll();
    }
}
