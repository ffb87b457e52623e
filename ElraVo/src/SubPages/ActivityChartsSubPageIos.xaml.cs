/*
 * iOS sub-page for editing one day's activity chart entries through a view model taken from the
 * grid's binding context. Focusing an entry moves its item onto the current day, selects it and
 * scrolls it into view. Selection changes open or close a value-input row. Losing entry focus or
 * snapping the slider to a whole number saves the day.
 */
using ElraVo.SubPages.ChatActivitySubPages;
using ElraVo.ViewModels;
using ElraVo.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElraVo.Localization;
using ElraVo.Utils;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElraVo.SubPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivityChartsSubPageIos : BaseChatActivitySubPage
    {
        private readonly ActivityChartsCollectionViewModel viewModel;
        public ActivityChartsSubPageIos()
        {
            InitializeComponent();
            // The view model comes from the XAML binding context and can be null, so later uses
            // guard against null.
            viewModel = GridLayout.BindingContext as ActivityChartsCollectionViewModel;
            Title = Lang.Activity_charts;
        }

        public ActivityChartsSubPageIos(bool showToolbarBackButton) : this()
        {
            ShowToolbarBackButton = showToolbarBackButton;
        }

        public override bool OnBackButton(bool nativeButton)
        {
            RespondCallback?.Invoke(null);
            return base.OnBackButton(nativeButton);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            viewModel?.Initialize();
        }

        private void AdjustSliderValueToStep(object sender, ValueChangedEventArgs e)
        {
            // Only values more than 0.1 from the whole number below are rounded and saved. For
            // example, 3.4 becomes 3. Setting 3.0 raises this handler again, but that pass does
            // nothing. A value like 3.05 is left unrounded and unsaved.
            if (Math.Abs(e.NewValue % 1) > 0.1f)
            {
                var slider = (Slider) sender;
                var roundedValue = Math.Round(e.NewValue);
                slider.Value = roundedValue;
                viewModel?.SaveDay();
            }
        }

        private async void SelectItemOnListView(object sender, FocusEventArgs e)
        {
            if (sender is Entry focusedEntry)
            {
                var activityViewModel = GetActivityViewModel(focusedEntry);
                ActivitiesListView.SelectedItem = activityViewModel;
            }
            // Scrolls to whatever is selected, even when the sender was not an Entry.
            await Task.Delay(200);
            ActivitiesListView.ScrollTo(ActivitiesListView.SelectedItem, ScrollToPosition.MakeVisible, true);
        }

        private ActivityChartEntryViewModel GetActivityViewModel(Entry focusedEntry)
        {
            // Assumes the entry sits in a Grid whose parent Frame is the cell; any other layout
            // makes a cast throw.
            var cell = (Frame) ((Grid) focusedEntry.Parent).Parent;
            if (viewModel != null)
                if (cell.BindingContext is ActivityChartEntryViewModel activityViewModel)
                {
                    // Keeps the item's time of day but sets its date to the view model's current
                    // day.
                    DateTime dateToSet = new DateTime(viewModel.CurrentDay.Year, viewModel.CurrentDay.Month, viewModel.CurrentDay.Day, activityViewModel.DateTime.Hour, activityViewModel.DateTime.Minute,
                        activityViewModel.DateTime.Second);
                    activityViewModel.DateTime = dateToSet;
                    return activityViewModel;
                }

            // Also reached when the view model is null.
            throw new Exception($"BindingContext of selected cell is not {nameof(ActivityChartEntryViewModel)}. Was {cell.GetType()}");
        }

        private void UpdateEditedChartActivity(object sender, FocusEventArgs focusEventArgs)
        {
            viewModel?.SaveDay();
        }

        private void ValuesInputNeededHeightChanged(object sender, SelectedItemChangedEventArgs selectedItemChangedEventArgs)
        {
            var lv = (ListView)sender;
            var frameHeight = 100d;

            RowDefinition inputRow = GridLayout.RowDefinitions[2];

            Animation animation = null;
            // The row opens to 100 only when the frame is collapsed and an item is selected. It
            // closes only when the frame is open and nothing is selected. Otherwise no animation
            // runs.
            if(Math.Abs(ValuesInputFrame.Height) < 0.1f &&  lv.SelectedItem != null)
            {
                animation = new Animation((d) => inputRow.Height = d, inputRow.Height.Value, frameHeight);
            }
            else if (Math.Abs(ValuesInputFrame.Height) > 0.1f &&  lv.SelectedItem == null)
            {
                animation = new Animation((d) => inputRow.Height = d, inputRow.Height.Value, 0);
            }

            try
            {
                // Animation errors are reported to App Center with both heights instead of
                // propagating.
                animation?.Commit(ValuesInputFrame, "ValuesInputFrameAnimation", 25, 200, Easing.SinOut);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e, new Dictionary<string, string>
                {
                    {"ValuesInputFrame current height", ValuesInputFrame.Height.ToString()},
                    {"ValuesInputFrame needed height", frameHeight.ToString()},
                });
            }
        }
    }
}
