/*
 * Adds three bindable float shadow settings to a Frame: opacity, radius and vertical offset, with
 * defaults of 0.04, 3 and 7. Nothing in this class draws a shadow; the values are only stored
 * through the bindable property system. Each property's change callback writes the new value back
 * through the same property.
 */
using Xamarin.Forms;

namespace ElraVo.Views
{
    public class ShadowFrame : Frame
    {
        /// <summary>
        /// Registers ShadowOpacity as a float with a default of 0.04 and one-way binding. The last
        /// argument hooks up the change callback below.
        /// </summary>
        private static readonly BindableProperty ShadowOpacityProperty = BindableProperty.Create("ShadowOpacity", typeof(float), typeof(ShadowFrame), 0.04f, BindingMode.OneWay, null, ShadowOpacityPropertyChanged);
        
        public float ShadowOpacity
        {
            get
            {
                return (float)GetValue(ShadowOpacityProperty);
            }
            set
            {
                SetValue(ShadowOpacityProperty, value);
            }
        }

        /// <summary>
        /// Runs after a change. Writing the same value back through SetValue finds it equal to the
        /// stored value and raises no second change, so this does not recurse.
        /// </summary>
        private static void ShadowOpacityPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ShadowFrame)bindable).ShadowOpacity = (float)newValue;
        }

        /// <summary>
        /// Registers ShadowRadius in the same way as opacity, with a default of 3.
        /// </summary>
        private static readonly BindableProperty ShadowRadiusProperty = BindableProperty.Create("ShadowRadius", typeof(float), typeof(ShadowFrame), 3f, BindingMode.OneWay, null, ShadowRadiusPropertyChanged);
        
        public float ShadowRadius
        {
            get
            {
                return (float)GetValue(ShadowRadiusProperty);
            }
            set
            {
                SetValue(ShadowRadiusProperty, value);
            }
        }

        private static void ShadowRadiusPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ShadowFrame)bindable).ShadowRadius = (float)newValue;
        }
        /// <summary>
        /// Registers ShadowOffsetHeight in the same way as the two properties above, with a default
        /// of 7.
        /// </summary>
        private static readonly BindableProperty ShadowOffsetHeightProperty = BindableProperty.Create("ShadowOffsetHeight", typeof(float), typeof(ShadowFrame), 7f, BindingMode.OneWay, null, ShadowOffsetHeightPropertyChanged);

        public float ShadowOffsetHeight
        {
            get
            {
                return (float)GetValue(ShadowOffsetHeightProperty);
            }
            set
            {
                SetValue(ShadowOffsetHeightProperty, value);
            }
        }

        /// <summary>
        /// Uses the same write-back as the two callbacks above, so it also ends without raising
        /// another change.
        /// </summary>
        private static void ShadowOffsetHeightPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ShadowFrame)bindable).ShadowOffsetHeight = (float)newValue;
        }
    }
}
