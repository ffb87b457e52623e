// Stand-in for PanCardView's ItemAppearing/ItemAppeared event arguments; the app reads nothing from them.
namespace PanCardView.EventArgs
{
    public class ItemAppearingEventArgs : System.EventArgs
    {
    }

    public class ItemAppearedEventArgs : System.EventArgs
    {
    }
}
