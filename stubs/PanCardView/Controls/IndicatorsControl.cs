// Stand-in for PanCardView.Controls.IndicatorsControl: one Frame per card of its CardsView, styled as selected or not.
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace PanCardView.Controls
{
    public class IndicatorsControl : StackLayout
    {
        CardsView cards;
        int changes;

        public IndicatorsControl()
        {
            Orientation = StackOrientation.Horizontal;
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0.5, 1, -1, -1));
            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.PositionProportional);
        }

        // Milliseconds after a change until the indicators fade out; 0 keeps them shown.
        public int ToFadeDuration { get; set; }

        // The app only switches it off; the indicators take no taps.
        public bool IsTapToNavigateEnabled { get; set; }

        /// <summary>
        /// A plain property in this stub, unlike PanCardView's bindable one, so a style set after
        /// the control joins its CardsView shows only when the indicators are next rebuilt.
        /// </summary>
        public Style SelectedIndicatorStyle { get; set; }

        public Style UnselectedIndicatorStyle { get; set; }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (cards != null)
                cards.PropertyChanged -= Cards_PropertyChanged;
            cards = Parent as CardsView;
            if (cards != null)
                cards.PropertyChanged += Cards_PropertyChanged;
            Update();
        }

        void Cards_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CardsView.SelectedIndex))
                Update();
        }

        void Update()
        {
            Children.Clear();
            for (int i = 0; i < (cards?.ItemsSource?.Count ?? 0); i++)
                Children.Add(new Frame { Style = i == cards.SelectedIndex ? SelectedIndicatorStyle : UnselectedIndicatorStyle });

            Opacity = 1;
            if (ToFadeDuration > 0)
            {
                int change = ++changes;
                Device.StartTimer(TimeSpan.FromMilliseconds(ToFadeDuration), () =>
                {
                    if (change == changes)
                        this.FadeTo(0);
                    return false;
                });
            }
        }
    }
}
