// Stand-in for PanCardView.CardsView: shows the card of SelectedIndex, made from ItemTemplate, and moves on a swipe.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PanCardView.EventArgs;
using Xamarin.Forms;

namespace PanCardView
{
    public delegate void CardsViewItemAppearingHandler(CardsView view, ItemAppearingEventArgs args);

    public delegate void CardsViewItemAppearedHandler(CardsView view, ItemAppearedEventArgs args);

    public class CardsView : AbsoluteLayout
    {
        // Each card is made once and kept, so the cards behind the current one keep their state.
        readonly Dictionary<int, View> views = new Dictionary<int, View>();
        IList itemsSource;
        int selectedIndex;

        public CardsView()
        {
            foreach (SwipeDirection direction in new[] { SwipeDirection.Left, SwipeDirection.Right })
            {
                var swipe = new SwipeGestureRecognizer { Direction = direction };
                swipe.Swiped += (sender, e) => Move(e.Direction == SwipeDirection.Left ? 1 : -1);
                GestureRecognizers.Add(swipe);
            }
        }

        public event CardsViewItemAppearingHandler ItemAppearing;

        public event CardsViewItemAppearedHandler ItemAppeared;

        public DataTemplate ItemTemplate { get; set; }

        public bool IsCyclical { get; set; }

        // Cards are never handed from one item to another here, so there is nothing to switch off.
        public bool IsViewReusingEnabled { get; set; } = true;

        public bool IsUserInteractionEnabled { get; set; } = true;

        public View CurrentView { get; private set; }

        public IEnumerable<View> CurrentBackViews => views.Values.Where(view => view != CurrentView).ToList();

        public IList ItemsSource
        {
            get => itemsSource;
            set
            {
                itemsSource = value;
                views.Clear();
                ShowSelected();
            }
        }

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (value == selectedIndex)
                    return;
                selectedIndex = value;
                ShowSelected();
            }
        }

        void Move(int step)
        {
            int count = itemsSource?.Count ?? 0;
            if (!IsUserInteractionEnabled || count == 0)
                return;
            int index = selectedIndex + step;
            if (IsCyclical)
                index = (index + count) % count;
            if (index >= 0 && index < count)
                SelectedIndex = index;
        }

        void ShowSelected()
        {
            if (CurrentView != null)
                Children.Remove(CurrentView);
            CurrentView = null;
            if (ItemTemplate != null && selectedIndex >= 0 && selectedIndex < (itemsSource?.Count ?? 0))
            {
                if (!views.TryGetValue(selectedIndex, out View view))
                {
                    view = (View)ItemTemplate.CreateContent();
                    view.BindingContext = itemsSource[selectedIndex];
                    views[selectedIndex] = view;
                }
                CurrentView = view;
                SetLayoutBounds(view, new Rectangle(0, 0, 1, 1));
                SetLayoutFlags(view, AbsoluteLayoutFlags.All);
                // Below the other children, such as the indicators.
                Children.Insert(0, view);
                // Raised once the caller is done, as a card appears after its move; a newer card raises its own.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (CurrentView != view)
                        return;
                    ItemAppearing?.Invoke(this, new ItemAppearingEventArgs());
                    ItemAppeared?.Invoke(this, new ItemAppearedEventArgs());
                });
            }
            OnPropertyChanged(nameof(SelectedIndex));
        }
    }

    public class CarouselView : CardsView
    {
    }
}
