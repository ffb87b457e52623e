/*
 * A white-bar NavigationPage with two ways to show a page. ShowPage makes the new page the only
 * one left on the stack, and ShowPageWithBackButton keeps the earlier pages so back navigation
 * works.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ElraVo
{
    public class PageController: NavigationPage
    {
        public PageController(Page page) : base(page)
        {
            BarBackgroundColor = Color.White;
            
        }

        public async Task ShowPage(Page page)
        {
            await Navigation.PushAsync(page);
            ClearStack(page);
        }
        
        public Page Peek() => CurrentPage;

        public async Task ShowPageWithBackButton(Page page)
        {
            await Navigation.PushAsync(page);
        }
        
        private void ClearStack(Page topPage)
        {
            // ToList takes a copy first, so RemovePage does not change the sequence being
            // iterated.
            var toBeRemoved = Navigation.NavigationStack.ToList().Where(page => !page.Equals(topPage));
            foreach (var page in toBeRemoved)
            {
                Navigation.RemovePage(page);
            }
        }
    }
}
