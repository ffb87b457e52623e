using ElraVo.ViewModels;
using Xamarin.Forms;
using ColumnDefinition = Xamarin.Forms.ColumnDefinition;
using Size = Xamarin.Forms.Size;

namespace ElraVo.SubPages.Licensing;

public partial class HeadsetAccountSubPage
{
    /// <summary>
    /// Builds one member row. Bindings set no Source, so they resolve against the grid's
    /// BindingContext, which is expected to be a LicenseMemberViewModel.
    /// </summary>
    private object LoadDataTemplate()
    {
        // Rows are 12 top padding, content, 12 bottom padding and a 1-unit divider row. Columns
        // are a 70-wide icon, the text, and a 40-wide menu area.
        var layout =
            new Grid
            {
                ColumnSpacing = 0d, RowSpacing = 0d,
                RowDefinitions =
                {
                    new RowDefinition
                        { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("12") },
                    new RowDefinition
                        { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    new RowDefinition
                        { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("12") },
                    new RowDefinition
                        { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1") }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition
                        { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("70") },
                    new ColumnDefinition
                        { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    new ColumnDefinition
                        { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("40") }
                }
            };

        // Create Tap elements
        var itemTapGestureRecognizer = new TapGestureRecognizer();
        // A tap anywhere on the row, apart from the menu box, runs ItemTappedCommand.
        itemTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
            new Binding(nameof(LicenseMemberViewModel.ItemTappedCommand)));
        layout.GestureRecognizers.Add(itemTapGestureRecognizer);

        // Member icon
        var headsetPhotoImage =
            new FFImageLoading.Svg.Forms.SvgCachedImage
            {
                HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center,
                HeightRequest = 42d,
                WidthRequest = 42d
            };
        Grid.SetRow(headsetPhotoImage, 1);
        Grid.SetColumn(headsetPhotoImage, 0);
        headsetPhotoImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty,
            new Binding(nameof(LicenseMemberViewModel.Icon)));
        
        layout.Children.Add(headsetPhotoImage);

        // Create a new stack for our content
        var
            infoGridContainer
                =
                new StackLayout
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Center
                };
        Grid.SetRow(infoGridContainer, 1);
        Grid.SetColumn(infoGridContainer, 1);

        var
            memberTitleLabel =
                new Xamarin.Forms.Label
                {
                    Margin = new Thickness(0d, 0d),
                    Style = (Style)Application.Current.Resources["TextLabelBlack"]
                };
        memberTitleLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding(nameof(LicenseMemberViewModel.Title)));
        infoGridContainer.Children.Add(memberTitleLabel);

        var
            memberDescriptionLabel =
                new Xamarin.Forms.Label
                {
                    Margin = new Thickness(0d, -5d, 0d, 0d),
                    Style = (Style)Application.Current.Resources["TextLabelBlack"],
                    TextColor = (Color)Application.Current.Resources["TwilightGreyColor"]
                };
        memberDescriptionLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Binding(nameof(LicenseMemberViewModel.Description)));
        infoGridContainer.Children.Add(memberDescriptionLabel);

        layout.Children.Add(infoGridContainer);

        // More Button
        string
            moreButtonUrl = "resource://ElraVo.Resources.more_icon_vertical.svg";
        var
            moreButtonImage =
                new FFImageLoading.Svg.Forms.SvgCachedImage
                {
                    HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center,
                    HeightRequest = 24d,
                    WidthRequest = 24d
                };
        Grid.SetRow(moreButtonImage, 1);
        Grid.SetColumn(moreButtonImage, 2);
        moreButtonImage.SetBinding(VisualElement.IsVisibleProperty,
            new Binding(nameof(LicenseMemberViewModel.IsMenuButtonVisible)));
        // The icon is fixed for every row, so its source is set once rather than bound.
        moreButtonImage.Source = (ImageSource)new FFImageLoading.Forms.ImageSourceConverter().ConvertFromInvariantString(moreButtonUrl);
        layout.Children.Add(moreButtonImage);

        // This transparent box shares the menu icon's cell and is added after it, so it sits on
        // top and takes the menu taps. These taps go to ShowMenuCommand instead of the row's
        // ItemTappedCommand.
        View
            moreButton =
                new BoxView
                {
                    BackgroundColor = Color.Transparent
                };
        Grid.SetRow(moreButton, 1);
        Grid.SetColumn(moreButton, 2);
        // Enabled state follows the same flag as the icon's visibility, so menu taps are only
        // accepted while the icon shows.
        moreButton.SetBinding(VisualElement.IsEnabledProperty,
            new Binding(nameof(LicenseMemberViewModel.IsMenuButtonVisible)));
        var moreButtonTapGestureRecognizer = new TapGestureRecognizer();
        moreButtonTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty,
            new Binding(nameof(LicenseMemberViewModel.ShowMenuCommand)));
        moreButton.GestureRecognizers.Add(moreButtonTapGestureRecognizer);
        layout.Children.Add(moreButton);

        var
            footerDividerBoxView =
                new BoxView
                {
                    HeightRequest = 1d, Color = (Color)Application.Current.Resources["DefaultBackgroundColorDark"]
                };
        // The divider sits in the 1-unit fourth row and spans all three columns, so it runs under
        // the whole row.
        Grid.SetRow(footerDividerBoxView, 3);
        Grid.SetColumn(footerDividerBoxView, 0);
        Grid.SetColumnSpan(footerDividerBoxView, 3);
        // IsDividerVisible lets the view model hide the divider for some rows.
        footerDividerBoxView.SetBinding(VisualElement.IsVisibleProperty,
            new Binding(nameof(LicenseMemberViewModel.IsDividerVisible)));
        layout.Children.Add(footerDividerBoxView);

        return layout;
    }
}
