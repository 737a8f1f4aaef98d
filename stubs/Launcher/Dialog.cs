// Stand-in for the phone's dialogs: those of Acr.UserDialogs, Page.DisplayAlert,
// DisplayActionSheet and DisplayPromptAsync and a focused picker's list open here and are answered by the console's commands.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Stubs.Launcher
{
    /// <summary>
    /// An open dialog: a title, a message, an entry for prompts, and the buttons that close it.
    /// </summary>
    internal sealed class Dialog
    {
        /// <summary>
        /// Open dialogs wait here in the order they were opened, and the first of them is the one
        /// printed and answered, whereas on Android a dialog shown later is drawn over the earlier
        /// ones.
        /// </summary>
        private static readonly List<Dialog> Open = new List<Dialog>();
        private TaskCompletionSource<(int Button, string Text)> answer;

        public string Title { get; private set; }

        public string Message { get; private set; }

        public bool HasEntry { get; private set; }

        public string Text { get; set; }

        public IList<string> Buttons { get; private set; }

        /// <summary>
        /// The dialog opened first of those still open.
        /// </summary>
        public static Dialog Current
        {
            get
            {
                lock (Open)
                {
                    return Open.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Sends the dialogs of the app's code here.
        /// </summary>
        public static void Install(object owner)
        {
            UserDialogs.AlertResponder = config => Ask(config.Title, config.Message, new[] { config.OkText ?? "OK" });
            UserDialogs.ConfirmResponder = async config => (await Ask(config.Title, config.Message, new[] { config.OkText ?? "OK", config.CancelText ?? "Cancel" })).Button == 0;
            UserDialogs.PromptResponder = async config =>
            {
                var result = await Ask(config.Title, config.Message, new[] { config.OkText ?? "OK", config.CancelText ?? "Cancel" }, true, config.Text);
                return new PromptResult(result.Button == 0, result.Text);
            };
            UserDialogs.ActionSheetResponder = async config =>
            {
                var names = config.Options.Select(option => option.Text).Concat(config.Cancel == null ? new string[0] : new[] { config.Cancel.Text }).ToArray();
                var chosen = (await Ask(null, null, names)).Button;
                return chosen < config.Options.Count ? config.Options[chosen] : config.Cancel;
            };
            Xamarin.Forms.Platform.Android.PickerRenderer.ItemResponder = async picker => (await Ask(picker.Title, null, picker.Items.Concat(new[] { "Cancel" }).ToArray())).Button;
            MessagingCenter.Subscribe<Page, AlertArguments>(owner, Page.AlertSignalName, async (page, arguments) =>
            {
                var buttons = arguments.Accept == null ? new[] { arguments.Cancel } : new[] { arguments.Accept, arguments.Cancel };
                arguments.SetResult((await Ask(arguments.Title, arguments.Message, buttons)).Button == 0 && arguments.Accept != null);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(owner, Page.ActionSheetSignalName, async (page, arguments) =>
            {
                var buttons = arguments.Buttons.Concat(new[] { arguments.Destruction, arguments.Cancel }).Where(button => button != null).ToArray();
                arguments.SetResult(buttons[(await Ask(arguments.Title, null, buttons)).Button]);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(owner, Page.PromptSignalName, async (page, arguments) =>
            {
                var result = await Ask(arguments.Title, arguments.Message, new[] { arguments.Accept, arguments.Cancel }, true, arguments.InitialValue);
                arguments.SetResult(result.Button == 0 ? result.Text : null);
            });
        }

        /// <summary>
        /// Closes the dialog with the button; the code that opened it goes on.
        /// </summary>
        public void Answer(int button)
        {
            lock (Open)
            {
                Open.Remove(this);
            }

            // Any button index is handed back as given; a real dialog offers only its own buttons,
            // so only here can an index past them reach the code that opened it.
            this.answer.SetResult((button, this.Text));
        }

        private static Task<(int Button, string Text)> Ask(string title, string message, IList<string> buttons, bool hasEntry = false, string text = null)
        {
            var dialog = new Dialog
            {
                Title = title,
                Message = message,
                Buttons = buttons,
                HasEntry = hasEntry,
                Text = text,
                answer = new TaskCompletionSource<(int, string)>(TaskCreationOptions.RunContinuationsAsynchronously),
            };
            lock (Open)
            {
                Open.Add(dialog);
            }

            return dialog.answer.Task;
        }
    }
}
