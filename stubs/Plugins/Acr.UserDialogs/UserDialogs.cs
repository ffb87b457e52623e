// Stand-in for Acr.UserDialogs: each dialog stays in UserDialogs.Open until the host answers it (or its owner disposes it).
namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        private static readonly List<OpenDialog> open = new List<OpenDialog>();

        public static IUserDialogs Instance { get; } = new DialogList();

        /// <summary>
        /// The dialogs now on screen, oldest first.
        /// </summary>
        public static IReadOnlyList<OpenDialog> Open
        {
            get
            {
                lock (open)
                    return open.ToArray();
            }
        }

        /// <summary>
        /// Raised whenever a dialog opens or closes.
        /// </summary>
        public static event Action OpenChanged;

        /// <summary>
        /// Android hands in its activity; the stand-in shows dialogs through the host, so it keeps nothing.
        /// </summary>
        public static void Init(object activity)
        {
        }

        internal static OpenDialog Show(string kind, string title, string message, string[] buttons, Action<int> answered)
        {
            var dialog = new OpenDialog(kind, title, message, buttons, answered);
            lock (open)
                open.Add(dialog);
            OpenChanged?.Invoke();
            return dialog;
        }

        internal static bool Close(OpenDialog dialog)
        {
            bool removed;
            lock (open)
                removed = open.Remove(dialog);
            if (removed)
                OpenChanged?.Invoke();
            return removed;
        }

        private class DialogList : IUserDialogs
        {
            public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
            {
                var answer = new TaskCompletionSource<bool>();
                var dialog = Alert(message, title, okText, _ => answer.TrySetResult(true));
                cancelToken?.Register(() =>
                {
                    if (Close(dialog))
                        answer.TrySetCanceled();
                });
                return answer.Task;
            }

            public IDisposable Alert(string message, string title = null, string okText = null)
            {
                return Alert(message, title, okText, _ => { });
            }

            private OpenDialog Alert(string message, string title, string okText, Action<int> answered)
            {
                return Show("alert", title, message, new[] { okText ?? "OK" }, answered);
            }

            public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
            {
                var answer = new TaskCompletionSource<bool>();
                var dialog = Show("confirm", title, message, new[] { okText ?? "OK", cancelText ?? "Cancel" }, button => answer.TrySetResult(button == 0));
                cancelToken?.Register(() =>
                {
                    if (Close(dialog))
                        answer.TrySetCanceled();
                });
                return answer.Task;
            }

            /// <summary>
            /// The buttons are the options in order, then the cancel button if one was set.
            /// </summary>
            public IDisposable ActionSheet(ActionSheetConfig config)
            {
                var options = config.Options.ToList();
                if (config.Cancel != null)
                    options.Add(config.Cancel);

                return Show("actionsheet", config.Title, null, options.Select(o => o.Text).ToArray(), button => options[button].Action?.Invoke());
            }

            public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
            {
                return Show("loading", title, null, Array.Empty<string>(), null);
            }
        }
    }

    /// <summary>
    /// An open dialog as the host shows it. Kind is alert, confirm, actionsheet or loading; a loading
    /// dialog has no buttons and stays until the app disposes it.
    /// </summary>
    public class OpenDialog : IProgressDialog
    {
        private readonly Action<int> answered;

        internal OpenDialog(string kind, string title, string message, string[] buttons, Action<int> answered)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons;
            this.answered = answered;
        }

        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        /// <summary>
        /// Presses the button at that index: closes the dialog and completes what waits for it. Call it
        /// on the app's main thread, where the awaiting code goes on. False when the dialog is no longer
        /// open or has no such button.
        /// </summary>
        public bool Answer(int button)
        {
            if (button < 0 || button >= Buttons.Count || !UserDialogs.Close(this))
                return false;

            answered(button);
            return true;
        }

        /// <summary>
        /// Closes the dialog unanswered, as the app does with the result of Alert, ActionSheet or Loading.
        /// </summary>
        public void Dispose()
        {
            UserDialogs.Close(this);
        }
    }
}
