using System;
using ElraVo.SubPages.ChatActivitySubPages;
using ElraVo.Views;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    /// <summary>
    /// Shown for a chat activity this app version has no page for; continuing answers the chat
    /// without a value so the session can go on.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotImplementedChatActivitySubPage : BaseChatActivitySubPage
    {
        public NotImplementedChatActivitySubPage()
        {
            InitializeComponent();

            ShowToolbarBackButton = true;
            ShowToolbarMenuButton = false;
        }

        async void ContinueButton_Clicked(object sender, EventArgs e)
        {
            Respond();
            await Dismiss(SubPageTransition.SlideHorizontal);
        }
    }
}
