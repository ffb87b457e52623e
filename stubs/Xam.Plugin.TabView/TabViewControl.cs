// Stand-in for Xam.Plugin.TabView.TabViewControl: a row of tappable tab headers over the selected tab's content.
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xam.Plugin.TabView
{
    public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);

    public class PositionChangedEventArgs : System.EventArgs
    {
        public int NewPosition { get; set; }
    }

    public class TabViewControl : ContentView
    {
        readonly Grid headers = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
        readonly Grid contents = new Grid();
        Color headerSelectionUnderlineColor = Color.Default;

        public TabViewControl()
        {
            ItemSource.CollectionChanged += (sender, e) => Build();
            Content = new StackLayout { Spacing = 0, Children = { headers, contents } };
            contents.VerticalOptions = LayoutOptions.FillAndExpand;
        }

        public event PositionChangedEventHandler PositionChanged;

        public ObservableCollection<TabItem> ItemSource { get; } = new ObservableCollection<TabItem>();

        public int SelectedTabIndex { get; private set; }

        public Color HeaderBackgroundColor
        {
            get => headers.BackgroundColor;
            set => headers.BackgroundColor = value;
        }

        public Color HeaderSelectionUnderlineColor
        {
            get => headerSelectionUnderlineColor;
            set
            {
                headerSelectionUnderlineColor = value;
                ShowSelected();
            }
        }

        public Task SetSelectedTabAsync(int position)
        {
            if (position != SelectedTabIndex && position >= 0 && position < ItemSource.Count)
            {
                SelectedTabIndex = position;
                ShowSelected();
                PositionChanged?.Invoke(this, new PositionChangedEventArgs { NewPosition = position });
            }
            return Task.CompletedTask;
        }

        public void RemoveTab(int position)
        {
            ItemSource.RemoveAt(position);
            if (SelectedTabIndex >= ItemSource.Count && ItemSource.Count > 0)
                SetSelectedTabAsync(ItemSource.Count - 1);
        }

        // Every tab's content stays in the tree, so each keeps its binding context; only the selected one is shown.
        void Build()
        {
            headers.Children.Clear();
            headers.ColumnDefinitions.Clear();
            contents.Children.Clear();
            for (int i = 0; i < ItemSource.Count; i++)
            {
                int position = i;
                TabItem item = ItemSource[i];
                var label = new Label { BindingContext = item, HorizontalTextAlignment = TextAlignment.Center, Margin = new Thickness(0, 10) };
                label.SetBinding(Label.TextProperty, nameof(TabItem.HeaderText));
                label.SetBinding(Label.FontSizeProperty, nameof(TabItem.HeaderTabTextFontSize));
                label.SetBinding(Label.FontFamilyProperty, nameof(TabItem.HeaderTabTextFontFamily));
                label.SetBinding(Label.TextColorProperty, nameof(TabItem.HeaderTextColor));
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => SetSelectedTabAsync(position);
                label.GestureRecognizers.Add(tap);

                headers.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                headers.Children.Add(label, i, 0);
                headers.Children.Add(new BoxView { HeightRequest = 2, VerticalOptions = LayoutOptions.End }, i, 0);
                contents.Children.Add(new ContentView { Content = item.Content });
            }
            ShowSelected();
        }

        void ShowSelected()
        {
            for (int i = 0; i < contents.Children.Count; i++)
            {
                contents.Children[i].IsVisible = i == SelectedTabIndex;
                var underline = (BoxView)headers.Children[2 * i + 1];
                underline.Color = headerSelectionUnderlineColor;
                underline.IsVisible = i == SelectedTabIndex;
            }
        }
    }
}
