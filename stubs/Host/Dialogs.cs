// Stands in for the phone's alert, action-sheet and prompt dialogs: pages ask for them through
// MessagingCenter; they are kept here, shown on the text screen and answered by the user.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZenteTo.Host
{
    public sealed class Dialog
    {
        public string Kind;            // alert, actionsheet, prompt
        public string Title;
        public string Message;
        public List<string> Buttons = new List<string>();
        internal Action<string> Reply;
        public string Answer;

        public override string ToString()
        {
            var text = "[" + Kind + "]";
            if (!string.IsNullOrEmpty(Title)) text += " " + Title;
            if (!string.IsNullOrEmpty(Message)) text += (string.IsNullOrEmpty(Title) ? " " : ": ") + Message;
            return text + "  " + string.Join(" ", Buttons.Select(b => "<" + b + ">"));
        }
    }

    public sealed class Dialogs
    {
        readonly object _gate = new object();

        /// <summary>Every dialog shown, oldest first.</summary>
        public List<Dialog> Shown { get; } = new List<Dialog>();

        /// <summary>Dialogs not answered yet; the last one is on top.</summary>
        public List<Dialog> Open { get; } = new List<Dialog>();

        public Dialog Top { get { lock (_gate) return Open.LastOrDefault(); } }

        public Dialog Last { get { lock (_gate) return Shown.LastOrDefault(); } }

        public Dialogs()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (page, a) =>
            {
                var d = new Dialog { Kind = "alert", Title = a.Title, Message = a.Message };
                if (a.Accept != null) d.Buttons.Add(a.Accept);
                if (a.Cancel != null) d.Buttons.Add(a.Cancel);
                d.Reply = answer => a.SetResult(a.Accept != null && answer == a.Accept);
                Add(d);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", (page, a) =>
            {
                var d = new Dialog { Kind = "actionsheet", Title = a.Title };
                if (a.Destruction != null) d.Buttons.Add(a.Destruction);
                d.Buttons.AddRange(a.Buttons ?? Enumerable.Empty<string>());
                if (a.Cancel != null) d.Buttons.Add(a.Cancel);
                d.Reply = answer => a.SetResult(answer);
                Add(d);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(this, "Xamarin.ShowPrompt", (page, a) =>
            {
                var d = new Dialog { Kind = "prompt", Title = a.Title, Message = a.Message };
                d.Buttons.Add(a.Accept);
                d.Buttons.Add(a.Cancel);
                d.Reply = answer => a.SetResult(answer == a.Cancel ? null : answer);
                Add(d);
            });
        }

        void Add(Dialog d)
        {
            lock (_gate)
            {
                Shown.Add(d);
                Open.Add(d);
            }
        }

        /// <summary>
        /// Answers the top dialog with a button's text (a prompt takes any text; an action sheet
        /// also takes the button's number). Call on the UI thread.
        /// </summary>
        public string Reply(string text)
        {
            var d = Top;
            if (d == null)
                return "no dialog is open";
            string answer = d.Buttons.FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase));
            // The number counts from 0 over Buttons in their added order: destruction first, then
            // the other buttons, then cancel. For example, with destruction "Delete", buttons "A"
            // and "B" and cancel "Cancel", "0" answers Delete and "3" answers Cancel.
            if (answer == null && d.Kind == "actionsheet" && int.TryParse(text, out int i) && i >= 0 && i < d.Buttons.Count)
                answer = d.Buttons[i];
            if (answer == null && d.Kind == "prompt")
                answer = text;
            // A phone dialog closes only on a button tap. Here, an empty line, or any unmatched
            // text when the dialog has a single button, picks the last button, which is Cancel
            // whenever Cancel was given.
            if (answer == null && (d.Buttons.Count == 1 || string.IsNullOrEmpty(text)))
                answer = d.Buttons.LastOrDefault();
            if (answer == null)
                return "answer one of: " + string.Join(", ", d.Buttons);
            lock (_gate)
                Open.Remove(d);
            d.Answer = answer;
            d.Reply(answer);
            return null;
        }
    }
}
