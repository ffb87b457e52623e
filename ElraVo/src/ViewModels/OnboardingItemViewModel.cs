/*
 * Defines the onboarding screens as a static list of three items. Each item has a localized
 * heading, a subheading, an optional annotation, three localized bullet points and an
 * embedded-resource image path. The list is built once, when the type is first used, so every
 * reader shares the same instances in list order.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ElraVo.Localization;
using Xamarin.Forms;

namespace ElraVo.ViewModels
{
    /// <summary>
    /// Data-only holder without change notification, so an edit made after a view has bound to it
    /// does not reach that view.
    /// </summary>
    public class OnboardingItemViewModel
    {
        /// <summary>
        /// Defaults are empty strings and a fresh empty bullet list, so an instance made without an
        /// initializer returns null from these properties only if null is assigned.
        /// </summary>
        string heading = "";
        string subheading = "";
        string annotation = "";
        List<string> bulletPoints = new List<string>();
        string foregroundImageUrl = "";

        #region Properties

        public string Heading { get => heading; set => heading = value; }

        public string Subheading { get => subheading; set => subheading = value; }

        public string Annotation { get => annotation; set => annotation = value; }

        /// <summary>
        /// The setter stores the list reference it is given, so a caller that keeps the assigned
        /// list and edits it later also changes this item's bullets.
        /// </summary>
        public List<string> BulletPoints { get => bulletPoints; set => bulletPoints = value; }

        /// <summary>
        /// This is the image displayed above the text which can be placed in the Resources folder
        /// Example: resource://ElraVo.Resources.bg_1.png
        /// </summary>
        /// <value>The foreground image URL.</value>
        public string ForegroundImage { get => foregroundImageUrl; set => foregroundImageUrl = value; }

        #endregion

        /// <summary>
        /// Needed by the object initializers in OnboardingItems; it sets nothing itself.
        /// </summary>
        public OnboardingItemViewModel()
        {
        }

        /// <summary>
        /// readonly protects only the field, not the list contents. Lang values are read once here
        /// and their results stored in the items.
        /// </summary>
        public static readonly List<OnboardingItemViewModel> OnboardingItems =
            new List<OnboardingItemViewModel>() {
            new OnboardingItemViewModel()
                    {
                        Heading = Lang.Onboarding_1_Title,
                        Subheading = Lang.Onboarding_1_Subtitle,
                        Annotation = "",
                        BulletPoints = new List<string>()
                        {
                            Lang.Onboarding_1_Bullet_1,
                            Lang.Onboarding_1_Bullet_2,
                            Lang.Onboarding_1_Bullet_3
                        },
                        ForegroundImage = "resource://ElraVo.Resources.onboarding_1.png"
                    },
            new OnboardingItemViewModel()
                    {
                        Heading = Lang.Onboarding_2_Title,
                        Subheading = Lang.Onboarding_2_Subtitle,
                        Annotation = Lang.Onboarding_2_Annotation,
                        BulletPoints = new List<string>()
                        {
                            Lang.Onboarding_2_Bullet_1,
                            Lang.Onboarding_2_Bullet_2,
                            Lang.Onboarding_2_Bullet_3
                        },
                        ForegroundImage = "resource://ElraVo.Resources.onboarding_2.png"
                    },
            new OnboardingItemViewModel()
                    {
                        Heading = Lang.Onboarding_3_Title,
                        Subheading = Lang.Onboarding_3_Subtitle,
                        Annotation = Lang.Onboarding_3_Annotation,
                        BulletPoints = new List<string>()
                        {
                            Lang.Onboarding_3_Bullet_1,
                            Lang.Onboarding_3_Bullet_2,
                            Lang.Onboarding_3_Bullet_3
                        },
                        ForegroundImage = "resource://ElraVo.Resources.onboarding_3.png"
                    },
        };
    }
}
