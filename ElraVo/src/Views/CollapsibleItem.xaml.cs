/*
 * An expandable grid item whose body section animates between zero height and a height measured on
 * the first layout pass. Tapping the toggle, or a second body label that is not clickable, starts
 * a collapse or an expand, guarded by a flag so only one animation runs at a time, while the arrow
 * image rotates to match. An expand raises Expanding before animating and Expanded when done, and
 * a clickable second label raises Body2Clicked instead of toggling.
 */
using System;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CollapsibleItem : Grid
    {
        /// <summary>
        /// Zero until the first layout, then the full body height used as the expand target.
        /// </summary>
        private double bodyHeight = 0.0;
        /// <summary>
        /// Receives the body, its target height and the animation length in milliseconds, before
        /// the expand starts.
        /// </summary>
        public event Action<Element, double, uint>? Expanding;
        public event Action<Element>? Expanded;
        public event Action<Element>? Body2Clicked;

        private const uint animationTime = 200;
        /// <summary>
        /// Set when a toggle starts and cleared in the finished callback, so taps during an
        /// animation are ignored.
        /// </summary>
        private bool isAnimating = false;
        
        public string Heading
        {
            set => HeadingLabel.Text = value;
            get => HeadingLabel.Text;
        }

        public string Body1
        {
            set => BodyLabel1.Text = value;
            get => BodyLabel1.Text;
        }
        
        public string Body2
        {
            set
            {
                BodyLabel2.Text = value;
                // Setting any text makes the second label visible, and nothing here hides it
                // again.
                BodyLabel2.IsVisible = true;
            }
            get => BodyLabel2.Text;
        }
        
        public bool IsBody2Clickable
        {
            set
            {
                // Clickability is kept only as the underline decoration, so the getter reads it
                // back from there.
                BodyLabel2.TextDecorations = value ? TextDecorations.Underline : TextDecorations.None;
            }
            get => BodyLabel2.TextDecorations == TextDecorations.Underline;
        }

        public CollapsibleItem()
        {
            InitializeComponent();
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);

            // The first pass records the natural body height, then the zero HeightRequest starts
            // the item collapsed; if Body.Height is still zero, the capture repeats on later
            // passes.
            if (bodyHeight <= double.Epsilon)
            {
                // We just captured the height of the body StackLayout.
                // From now on we will not use this actual height, but this placeholder height when it is expanded.
                bodyHeight = Body.Height;
                Body.HeightRequest = 0;
            }
        }

        private void Collapse_Clicked(object sender, EventArgs e)
        {
            if (isAnimating)
            {
                return;
            }

            isAnimating = true;
            
            // The direction comes from the rendered height, not a stored state, so any visible
            // height collapses.
            if (Body.Height > double.Epsilon)
            {
                AnimateCollapse();
            }
            else
            {
                AnimateExpand();
            }
        }

        private void AnimateCollapse()
        {
            var animation = new Xamarin.Forms.Animation(height => Body.HeightRequest = height, bodyHeight, 0);

            animation.Commit(this, "CollapsibleItemAnimation", rate: 16, length: animationTime,
                easing: Easing.SinOut,
                finished: (d, b) =>
                {
                    // Sets an exact zero once the eased animation ends.
                    Body.HeightRequest = 0;
                    isAnimating = false;
                });

            ArrowImage.RotateTo(0, 100);
        }
        
        private void AnimateExpand()
        {
            Expanding?.Invoke(Body, bodyHeight, animationTime);

            // First we set the height to 0, then animate to the placeholder height.
            Body.HeightRequest = 0;
            var animation = new Xamarin.Forms.Animation(height => Body.HeightRequest = height, 0, bodyHeight);

            animation.Commit(this, "CollapsibleItemAnimation", rate: 16, length: animationTime, easing: Easing.SinOut,
                finished: (d, b) =>
                {
                    // finished with the animation we will let the consumer know
                    Expanded?.Invoke(Body);
                    isAnimating = false;
                });

            ArrowImage.RotateTo(90, 100);
        }

        private void BodyLabel2_Tapped(object sender, EventArgs e)
        {
            if (IsBody2Clickable)
            {
                Body2Clicked?.Invoke(BodyLabel2);
            }
            // If it is not clickable we will toggle the view anyways
            else
            {
                // Reuses the toggle handler, so the same animation guard applies.
                Collapse_Clicked(sender, e);
            }
        }
    }
}
