using System;
using ElraVo.Localization;
using ElraVo.Utils;
using ElraVo.ViewModels;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityChartsSubPageAndroid
    {
        private readonly ActivityChartsCollectionViewModel viewModel;
        
        public ActivityChartsSubPageAndroid()
        {
            InitializeComponent();

            // The view model is created by the XAML BindingContext. Every use below is
            // null-guarded in case the cast fails.
            viewModel = GridLayout.BindingContext as ActivityChartsCollectionViewModel;
            Title = Lang.Activity_charts;
        }

        public ActivityChartsSubPageAndroid(bool showToolbarBackButton) : this()
        {
            ShowToolbarBackButton = showToolbarBackButton;
        }

        public override bool OnBackButton(bool nativeButton)
        {
            // Going back answers the caller with a null result.
            RespondCallback?.Invoke(null);
            return base.OnBackButton(nativeButton);
        }

        public override void OnAppeared()
        {
            viewModel?.Initialize();
            base.OnAppeared();
        }

        /// <summary>
        /// When drag finished in between stepping values adjust to neaerst step.
        /// We first check if step clearance is bigger than 0.1 because
        /// otherwise this method would trigger itself infinity-many times.
        /// </summary>
        /// <param name="sender">Slider is the sender.</param>
        /// <param name="e">Change event with the values.</param>
        private void AdjustSliderValueToStep(object sender, ValueChangedEventArgs e)
        {
            // Setting Value to the rounded number raises ValueChanged again, this time with no
            // fraction. The 0.1 guard makes that second call skip the snapping, which stops the
            // recursion. It also means a value within 0.1 of a whole number (e.g. 3.05) is left
            // unsnapped.
            if (Math.Abs(e.NewValue % 1) > 0.1f) //We don't want unnecessary adjustments
            {
                //Adjust to steps
                var value = (Slider)sender;
                // Math.Round rounds halves to even by default, so 3.6 gives 4 but 2.5 gives 2.
                var roundedNewValue = Math.Round(e.NewValue);
                value.Value = roundedNewValue;
            }

            // For a snapped value this runs after the nested ValueChanged has returned, so the
            // rounded score is what gets saved.
            viewModel?.SaveDay();
        }

        private void SelectItemOnListView(object sender, FocusEventArgs e)
        {
            var activityView = sender as Entry;
            if (activityView != null)
            {
                var vm = GetActivityViewModel(activityView);
                ActivitiesListView.SelectedItem = vm;
            }
        }

        private ActivityChartEntryViewModel GetActivityViewModel(
            Entry focusedEntry)
        {
            // This assumes the template nests Entry in Grid in Frame "AddRadius". If that nesting
            // changes, the cast throws.
            var itemContainer = (Frame)((Grid)focusedEntry.Parent).Parent;
            if (viewModel != null)
            {
                if (itemContainer.BindingContext is ActivityChartEntryViewModel activityChartEntry)
                {
                    // This moves the entry onto the displayed day and keeps its hour, minute and
                    // second. Milliseconds are dropped.
                    var dateTime = new DateTime(viewModel.CurrentDay.Year,
                        viewModel.CurrentDay.Month, viewModel.CurrentDay.Day,
                        activityChartEntry.DateTime.Hour, activityChartEntry.DateTime.Minute,
                        activityChartEntry.DateTime.Second);
                    activityChartEntry.DateTime = dateTime;
                    return activityChartEntry;
                }
            }

            // This is also reached when the page view model is null.
            throw new Exception($"BindingContext of selected cell is not "
                                + $"{nameof(ActivityChartEntryViewModel)}. Was {itemContainer.GetType()}");
        }


        /// <summary>
        /// Update the selected view when the Entry loses focus so the time
        /// persists after unfocusing.
        /// </summary>
        /// <param name="sender">The entry.</param>
        /// <param name="focusEventArgs">The focus event.</param>
        private void UpdateEditedChartActivity(object sender, FocusEventArgs focusEventArgs)
        {
            viewModel?.SaveDay();
        }

        /// <summary>
        /// Expand the values input when an activity is selected and collapse it otherwise.
        /// </summary>
        /// <param name="sender">Activity List</param>
        /// <param name="selectionChangedEventArgs"></param>
        private void ValuesInputNeededHeightChanged(
            object sender,
            SelectionChangedEventArgs selectionChangedEventArgs)
        {
            var list = (CollectionView)sender;
            const double neededHeightAnimation = 100.0;
            var inputRow = GridLayout.RowDefinitions[2];
            Animation animation = null;

            // A height near 0 means the panel is collapsed. The animation runs only on a
            // collapse/expand transition, starting from row 2's height, which is 0 in XAML.
            if (Math.Abs(ValuesInputFrame.Height) < 0.1f && list.SelectedItem != null)
            {
                animation = new Animation(d => inputRow.Height = new GridLength(d), inputRow.Height.Value, neededHeightAnimation);
            }
            else if (Math.Abs(ValuesInputFrame.Height) > 0.1f && list.SelectedItem == null)
            {
                animation = new Animation(d => inputRow.Height = new GridLength(d), inputRow.Height.Value, 0.0, null);
            }

            try
            {
                // The animation steps every 25 ms over 200 ms. A failure is reported with both
                // heights and not rethrown, so the row keeps its last height.
                animation?.Commit(ValuesInputFrame, nameof(ValuesInputFrame) + "Animation", 25, 200, Easing.SinOut);
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception, new System.Collections.Generic.Dictionary<string, string>()
                {
                    {
                        nameof(ValuesInputFrame) + " current height",
                        ValuesInputFrame.Height.ToString()
                    },
                    {
                        nameof(ValuesInputFrame) + " needed height",
                        neededHeightAnimation.ToString()
                    }
                });
            }
        }
    }
}
