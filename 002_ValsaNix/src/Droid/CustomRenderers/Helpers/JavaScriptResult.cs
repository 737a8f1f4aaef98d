using System.Threading.Tasks;

namespace ValsaNix.Droid.CustomRenderers.Helpers
{
    using Java.Lang;

    /// <summary>
    /// Wraps the result of a JavaScript execution into a task.
    /// </summary>
    public partial class JavaScriptResult : Object, Android.Webkit.IValueCallback
    {
        /// <summary>
        /// Only the Task side is exposed. The value is completed by the partial class's
        /// IValueCallback implementation.
        /// </summary>
        private readonly TaskCompletionSource<string> source;

        public JavaScriptResult()
        {
            this.source = new TaskCompletionSource<string>();
        }

        /// <summary>
        /// Returns the result of the JavaScript execution.
        /// </summary>
        public Task<string> JsResult => this.source.Task;
    }
}
