/*
 * Builds the template for one license member row as code, with an icon, a title and description
 * stacked on top of each other, a menu button, and a divider below. Each control binds by name to
 * properties on the row's item, so the item supplies both the text shown and the commands that
 * run.
 */
using ElraVo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages.Licensing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeadsetAccountSubPage : BaseSubPage
    {
        private static DataTemplate CreateMemberItemTemplate()
        {
            // The lambda runs each time the template is instantiated, so every row gets its own
            // controls and tap recognizer.
            return new DataTemplate(() =>
            {
                var root = new Grid();

                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(LicenseMemberViewModel.ItemTappedCommand));
                // Binding to "." passes the row's item itself as the command parameter.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                root.GestureRecognizers.Add(tap);

                var icon = new Image();
                icon.SetBinding(Image.SourceProperty, nameof(LicenseMemberViewModel.Icon));

                var title = new Label();
                title.SetBinding(Label.TextProperty, nameof(LicenseMemberViewModel.Title));

                var description = new Label();
                description.SetBinding(Label.TextProperty, nameof(LicenseMemberViewModel.Description));

                var menuContainer = new Grid();
                // Visibility is bound on both the container and the button inside it, using the
                // same property.
                menuContainer.SetBinding(VisualElement.IsVisibleProperty, nameof(LicenseMemberViewModel.IsMenuButtonVisible));

                var menuButton = new Button();
                menuButton.SetBinding(VisualElement.IsVisibleProperty, nameof(LicenseMemberViewModel.IsMenuButtonVisible));
                menuButton.SetBinding(Button.CommandProperty, nameof(LicenseMemberViewModel.ShowMenuCommand));
                menuButton.SetBinding(Button.CommandParameterProperty, ".");
                menuContainer.Children.Add(menuButton);

                var divider = new BoxView();
                divider.SetBinding(VisualElement.IsVisibleProperty, nameof(LicenseMemberViewModel.IsDividerVisible));

                var texts = new StackLayout();
                texts.Children.Add(title);
                texts.Children.Add(description);

                // Row 0 holds icon, texts and menu in columns 0–2, and row 1 holds the divider.
                root.Children.Add(icon, 0, 0);
                root.Children.Add(texts, 1, 0);
                root.Children.Add(menuContainer, 2, 0);
                root.Children.Add(divider, 0, 1);
                // Spanning three columns stretches the divider under the whole row.
                Grid.SetColumnSpan(divider, 3);

                return root;
            });
        }
    }
}
