// Stand-in for the Acr.UserDialogs package: what a dialog shows and what it answers.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    /// <summary>
    /// The kind of text a prompt asks for.
    /// </summary>
    public enum InputType
    {
        Default,
        Password,
    }

    /// <summary>
    /// A message with one button.
    /// </summary>
    public class AlertConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; }
    }

    /// <summary>
    /// A question answered with OK or cancel.
    /// </summary>
    public class ConfirmConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; }

        public string CancelText { get; set; }
    }

    /// <summary>
    /// A question answered with a text.
    /// </summary>
    public class PromptConfig
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public string OkText { get; set; }

        public string CancelText { get; set; }

        public string Placeholder { get; set; }

        /// <summary>
        /// The text the entry starts with.
        /// </summary>
        public string Text { get; set; }

        public bool IsCancellable { get; set; }

        public InputType InputType { get; set; }
    }

    /// <summary>
    /// The answer to a prompt: whether it was confirmed, and the text entered.
    /// </summary>
    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            this.Ok = ok;
            this.Text = text;
        }

        public bool Ok { get; }

        public string Text { get; }

        public string Value => this.Text;
    }

    /// <summary>
    /// One choice of an action sheet and what it does.
    /// </summary>
    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action = null)
        {
            this.Text = text;
            this.Action = action;
        }

        public string Text { get; }

        public Action Action { get; }
    }

    /// <summary>
    /// A list of choices, with one to cancel.
    /// </summary>
    public class ActionSheetConfig
    {
        public IList<ActionSheetOption> Options { get; set; } = new List<ActionSheetOption>();

        public ActionSheetOption Cancel { get; set; }
    }
}
