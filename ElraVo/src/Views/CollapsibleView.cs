/*
 * A stack layout with a heading label, an arrow image and a body container that animates between
 * zero height and its measured height. The first layout pass records the body's height, then sets
 * its requested height to zero so the view starts collapsed. The click handler chooses collapse or
 * expand from the body's current height. An isAnimating flag ignores clicks until the running
 * animation finishes. Expanding fires before the expand animation, and Expanded fires when it
 * ends.
 */
namespace ElraVo.Views
{
    using System;

    using global::Xamarin.Forms;
    using global::Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CollapsibleView : global::Xamarin.Forms.StackLayout
    {
        /// <summary>
        /// Stays zero until a layout pass sees a nonzero body height, so each layout retries the
        /// capture until then.
        /// </summary>
        double bodyHeight;

        const uint animationTime = 200;

        /// <summary>
        /// Set by the click handler and cleared only in the animations' finished callbacks.
        /// </summary>
        bool isAnimating;

        public event Action<global::Xamarin.Forms.Element, double, uint> Expanding;

        public event Action<global::Xamarin.Forms.Element> Expanded;

        public string Heading
        {
            get { return this.HeadingLabel.Text; }

            set { this.HeadingLabel.Text = value; }
        }

        public View Body
        {
            get { return this.BodyInternal.Content; }

            set { this.BodyInternal.Content = value; }
        }

        public CollapsibleView()
        {
            this.InitializeComponent();
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);

            // We need to save the original height of the element after we
            // receive the first layout notification, which is before any
            // drawing happens. Once we have it, we can immediately reset the
            // height to zero.

            if (this.bodyHeight <= double.Epsilon)
            {
                this.bodyHeight = this.BodyInternal.Height;
                this.BodyInternal.HeightRequest = 0;
            }
        }

        void Collapse_Clicked(object sender, EventArgs e)
        {
            if (this.isAnimating) return;

            this.isAnimating = true;

            // A body taller than Epsilon counts as open, so the click collapses it; otherwise it
            // expands.
            if (this.BodyInternal.Height > double.Epsilon)
            {
                this.AnimateCollapse();
            }
            else
            {
                this.AnimateExpand();
            }
        }

        void AnimateCollapse()
        {
            // Runs from the stored height to 0 over 200 ms at 16 ms per frame; both directions
            // share one animation name.
            new Xamarin.Forms.Animation(d => { this.BodyInternal.HeightRequest = d; }, this.bodyHeight, 0)
                .Commit(this, "CollapsibleItemAnimation", 16, CollapsibleView.animationTime, Easing.SinOut, (d, b) =>
                {
                    BodyInternal.HeightRequest = 0;
                    isAnimating = false;
                });

            this.ArrowImage.RotateTo(0, 100);
        }

        void AnimateExpand()
        {
            // Handlers receive the body, the height it will reach and the 200 ms duration before
            // animating.
            this.Expanding?.Invoke(this.BodyInternal, this.bodyHeight, animationTime);
            this.BodyInternal.HeightRequest = 0;

            new Xamarin.Forms.Animation(d => { this.BodyInternal.HeightRequest = d; }, 0, this.bodyHeight)
                .Commit(this, "CollapsibleItemAnimation", 16, CollapsibleView.animationTime, Easing.SinOut, (d, b) =>
                {
                    this.Expanded?.Invoke(this.BodyInternal);
                    isAnimating = false;
                });

            // The arrow turns in 100 ms, half the body's time.
            this.ArrowImage.RotateTo(90, 100);
        }
    }
}
