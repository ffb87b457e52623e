/*
 * Shows a localized list of nine precautions and keeps the Next button disabled until the
 * acceptance checkbox is ticked. Tapping the checkbox label also toggles the box, and the box's
 * change handler copies its state onto the button. Clicking Next slides in the warnings agreement
 * sub-page, but only when this page has a parent container and the box is checked.
 */
using System;
using System.Collections.Generic;
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrecautionsAgreementSubPage: BaseSubPage
    {
        public PrecautionsAgreementSubPage()
        {
            InitializeComponent();

            Title = Localization.Lang.Precautions_Title;            

            // Starts disabled to match the unchecked checkbox; the CheckedChanged handler enables
            // it later.
            NextButton.IsEnabled = false;
            ShowToolbarBackButton = true;            
            ShowToolbarStimulationButton = false;            

            PrecautionsList.Elements = new List<string>()
            {
                Localization.Lang.Precautions_Precaution1,
                Localization.Lang.Precautions_Precaution2,
                Localization.Lang.Precautions_Precaution3,
                Localization.Lang.Precautions_Precaution4,
                Localization.Lang.Precautions_Precaution5,
                Localization.Lang.Precautions_Precaution6,
                Localization.Lang.Precautions_Precaution7,
                Localization.Lang.Precautions_Precaution8,
                Localization.Lang.Precautions_Precaution9
            };
        }

        private async void NextButton_OnClicked(object sender, EventArgs e)
        {                    
            // Without a container there is nowhere to present the next sub-page, so the click does
            // nothing.
            if (ParentContainer == null)
            {
                return;
            }

            if (AcceptPolicyCheckBox.IsChecked)
            {                
                await ParentContainer.PresentSubPage(new WarningsAgreementSubPage(), SubPageTransition.SlideHorizontal);
            }
        }

        private void OnCheckBoxLabelClicked (object sender, EventArgs e)
        {
            bool checkBoxIsChecked = AcceptPolicyCheckBox.IsChecked;
            // Changing IsChecked raises CheckedChanged, so a label tap also updates the Next
            // button.
            AcceptPolicyCheckBox.IsChecked = !checkBoxIsChecked;
        }

        private void AcceptPolicyCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            NextButton.IsEnabled = AcceptPolicyCheckBox.IsChecked;
        }
    }
}
