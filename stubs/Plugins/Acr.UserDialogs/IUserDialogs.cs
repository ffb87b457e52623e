// Stand-in for Acr.UserDialogs' IUserDialogs, IProgressDialog, MaskType and ActionSheetConfig: the members the app calls.
namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);

        IDisposable Alert(string message, string title = null, string okText = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);

        IDisposable ActionSheet(ActionSheetConfig config);

        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    }

    public interface IProgressDialog : IDisposable
    {
    }

    /// <summary>
    /// How the screen behind a loading dialog is dimmed; the host's text screen has nothing to dim.
    /// </summary>
    public enum MaskType
    {
        None
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }

        internal List<ActionSheetOption> Options { get; } = new List<ActionSheetOption>();

        internal ActionSheetOption Cancel { get; private set; }

        public ActionSheetConfig SetCancel(string text = null, Action action = null, string icon = null)
        {
            Cancel = new ActionSheetOption(text ?? "Cancel", action);
            return this;
        }

        public ActionSheetConfig Add(string text, Action action = null, string icon = null)
        {
            Options.Add(new ActionSheetOption(text, action));
            return this;
        }
    }

    internal record ActionSheetOption(string Text, Action Action);
}
