/*
 * A ListView that recycles both its cells and their data templates.
 */
using Xamarin.Forms;

namespace ElraVo.Views
{
    public class ChatListView : ListView
    {
        public ChatListView() : base(ListViewCachingStrategy.RecycleElementAndDataTemplate)
        {

        }
    }
}
