namespace ValsaNix.Droid.CustomRenderers.Helpers
{
    using Java.Lang;

    /// <summary>
    /// The IValueCallback side of <see cref="JavaScriptResult"/>: the WebView hands the evaluation's result here.
    /// </summary>
    public partial class JavaScriptResult
    {
        /// <summary>
        /// Completes the task with the result as JSON text.
        /// </summary>
        public void OnReceiveValue(Object value)
        {
            this.source.TrySetResult(value?.ToString());
        }
    }
}
