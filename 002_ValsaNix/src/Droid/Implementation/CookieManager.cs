/*
 * Implements ICookieManager by clearing every cookie in the Android WebView store.
 */
namespace ValsaNix.Droid.Implementation
{
    using ValsaNix.Helpers;

    public class CookieManager : ICookieManager
    {
        public void ClearAll()
        {
            Android.Webkit.CookieManager.Instance.RemoveAllCookie();
        }
    }
}
