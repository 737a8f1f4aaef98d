// Stand-in for the Acr.UserDialogs package: this machine shows no dialogs, so each one goes to a
// responder that a test or the launcher sets; with no responder, alerts complete and the other
// dialogs answer cancel.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Shows dialogs and hands back the user's answers.
    /// </summary>
    public interface IUserDialogs
    {
        Task AlertAsync(AlertConfig config);

        Task AlertAsync(string text, string title = null, string okText = null);

        Task<bool> ConfirmAsync(ConfirmConfig config);

        Task<PromptResult> PromptAsync(PromptConfig config);

        Task<PromptResult> PromptAsync(string message, string title, string okText, string cancelText);

        /// <summary>
        /// Shows the choices; the chosen option's action runs once the user has chosen.
        /// </summary>
        void ActionSheet(ActionSheetConfig config);
    }

    /// <summary>
    /// The dialogs of the app and the responders that answer them.
    /// </summary>
    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new ResponderUserDialogs();

        /// <summary>
        /// The activity given to <see cref="Init"/>, over which dialogs would show; null before.
        /// </summary>
        public static Android.App.Activity Activity { get; private set; }

        /// <summary>
        /// Is shown each alert; the alert is closed when the task completes.
        /// </summary>
        public static Func<AlertConfig, Task> AlertResponder { get; set; }

        /// <summary>
        /// Answers each confirmation: true for OK.
        /// </summary>
        public static Func<ConfirmConfig, Task<bool>> ConfirmResponder { get; set; }

        /// <summary>
        /// Answers each prompt.
        /// </summary>
        public static Func<PromptConfig, Task<PromptResult>> PromptResponder { get; set; }

        /// <summary>
        /// Picks one option of each action sheet; null or the cancel option cancels.
        /// </summary>
        public static Func<ActionSheetConfig, Task<ActionSheetOption>> ActionSheetResponder { get; set; }

        public static void Init(Android.App.Activity activity)
        {
            Activity = activity;
        }

        private class ResponderUserDialogs : IUserDialogs
        {
            public Task AlertAsync(AlertConfig config)
            {
                return AlertResponder?.Invoke(config) ?? Task.CompletedTask;
            }

            public Task AlertAsync(string text, string title = null, string okText = null)
            {
                return this.AlertAsync(new AlertConfig { Message = text, Title = title, OkText = okText });
            }

            public Task<bool> ConfirmAsync(ConfirmConfig config)
            {
                return ConfirmResponder?.Invoke(config) ?? Task.FromResult(false);
            }

            public Task<PromptResult> PromptAsync(PromptConfig config)
            {
                return PromptResponder?.Invoke(config) ?? Task.FromResult(new PromptResult(false, config.Text));
            }

            public Task<PromptResult> PromptAsync(string message, string title, string okText, string cancelText)
            {
                return this.PromptAsync(new PromptConfig { Message = message, Title = title, OkText = okText, CancelText = cancelText });
            }

            public async void ActionSheet(ActionSheetConfig config)
            {
                var chosen = ActionSheetResponder == null ? config.Cancel : await ActionSheetResponder(config) ?? config.Cancel;
                chosen?.Action?.Invoke();
            }
        }
    }
}
