/*
 * Shows a list of localized warnings and a list of don'ts, which the user must accept with a
 * checkbox before going on. The checkbox drives the next button's enabled state, and tapping its
 * label toggles the checkbox. On next, the terms-of-use agreement is recorded, the headset
 * preparation page is presented with the current stimulation session, and then this page and two
 * earlier agreement pages are dismissed.
 */
using System;
using System.Collections.Generic;
using ElraVo.Localization;
using ElraVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElraVo.SubPages.Headset;
using ElraVo.Managers;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WarningsAgreementSubPage : BaseSubPage
    {
        public WarningsAgreementSubPage()
        {
            InitializeComponent();

            Title = Lang.Warnings_Title;
            // Starts disabled; only AcceptPolicyCheckBox_CheckedChanged enables it, so a check is
            // required first.
            NextButton.IsEnabled = false;
            ShowToolbarBackButton = true;
            ShowToolbarStimulationButton = false;

            WarningsList.Elements = new List<string>()
            {
                Lang.Warnings_Warning1,
                Lang.Warnings_Warning2,
                Lang.Warnings_Warning3,
                Lang.Warnings_Warning4,
                Lang.Warnings_Warning5
            };
            DontsList.Elements = new List<string>()
            {
                Lang.Warnings_Dont1,
                Lang.Warnings_Dont2,
                Lang.Warnings_Dont3,
                Lang.Warnings_Dont4,
                Lang.Warnings_Dont5,
                Lang.Warnings_Dont6,
                Lang.Warnings_Dont7,
                Lang.Warnings_Dont8,
            };
        }

        async void NextButton_OnClicked(object sender, EventArgs e)
        {
            // Repeats the gate from the button's enabled state, so the click does nothing while
            // unchecked.
            if (AcceptPolicyCheckBox.IsChecked)
            {
                NextButton.IsActivityIndicatorVisible = true;
                await App.AppManager.UserManager.SetAgreement(AgreementType.TermsOfUse);

                // ParentContainer is checked again after each await because its value may change
                // while the call is pending.
                if (ParentContainer == null)
                {
                    return;
                }

                await ParentContainer.PresentSubPage(
                    new PrepareHeadsetChatActivitySubPage() { StimulationSession = App.AppManager.CurrentStimulationSession },
                    SubPageTransition.SlideHorizontal);

                if (ParentContainer == null)
                {
                    return;
                }

                // Runs after the new page is presented, removing this page and the two preceding
                // agreement pages from the container.
                await ParentContainer.DismissPageTypes(new []{
                        typeof(WarningsAgreementSubPage),
                        typeof(PrecautionsAgreementSubPage),
                        typeof(HeadsetInformationBeforeStimulationSubPage)},
                    SubPageTransition.SlideHorizontal);
            }
        }

        void OnCheckBoxLabelClicked(object sender, EventArgs e)
        {
            // Setting IsChecked raises CheckedChanged, so the next button's state follows through
            // the handler below.
            AcceptPolicyCheckBox.IsChecked = !AcceptPolicyCheckBox.IsChecked;
        }

        void AcceptPolicyCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            NextButton.IsEnabled = AcceptPolicyCheckBox.IsChecked;
        }
    }
}
