/*
 * Plots each MADRS result's total score against its local date as one LiveCharts line, with a date
 * axis and a fixed score axis. The navigation commands (one, three or six months, or all) only set
 * the date axis limits, the paddings and the selection flags. When the axis reports a MinLimit or
 * MaxLimit change, the handlers work out the separator step, the dot size and the month/year
 * caption. They then raise VisibleTimeSpanChanged with the padding removed. ShowAll and ShowMonths
 * set the paddings before the limits so that these handlers subtract the matching padding.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using ElraVo.Models;
using ElraVo.Views;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using ElraVo.Utils;
using Xamarin.Forms;
using System.Linq;
using ElraVo.SubPages;
using System.Windows.Input;

namespace ElraVo.ViewModels
{
    /// <summary>
    /// View model for the Madrs graph axis. This view model creates the axis that shows total madrs score in diagram.
    /// </summary>
    public class MadrsGraphViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Earliest and latest result times; both stay default when there are no results, and
        /// ShowAll and ShowMonths treat that as nothing to show.
        /// </summary>
        private DateTime firstDate;
        private DateTime lastDate;
        /// <summary>
        /// Added around the data by ShowAll and ShowMonths when setting the axis limits, and taken
        /// off again when reporting the visible range, so listeners and the caption see data dates
        /// rather than the padded bounds.
        /// </summary>
        private TimeSpan firstDatePadding;
        private TimeSpan lastDatePadding;

        private LineSeries<DateTimePoint> madrsLine;
        private Axis xAxis;
        private Axis yAxis;

        // Navigation-Properties
        private bool is1MonthSelected;
        private bool is3MonthsSelected;
        private bool is6MonthsSelected;
        private bool isAllSelected;
        private string yearsShown;
        private ZoomAndPanMode zoomMode;
        private readonly ElraVo.Views.SubPageContainer subPageContainer;

        // Constants
        private const int MAX_DATES = 4;
        private const int MIN_Y_VALUE = -4;
        private const int MAX_Y_VALUE = 58;
        private const int Y_STEP = 10;
        /// <summary>
        /// One twelfth of 365.25, used as an average month length in days.
        /// </summary>
        private const double AVG_DAYS_IN_MONTH = 30.4375;
        private const int AXIS_TEXT_SIZE = 25;
        private const int DOT_SIZE = 15;
        private const int DOT_OUTLINE_THICKNESS = 5;
        private const int LINE_THICKNESS = 5;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised on every axis limit change with the visible start and end, paddings removed.
        /// </summary>
        public event Action<DateTime, DateTime> VisibleTimeSpanChanged;

        // Commands for navigation
        public ICommand See1Month { get; set; }
        public ICommand See3Months { get; set; }
        public ICommand See6Months { get; set; }
        public ICommand SeeAll { get; set; }
        public ICommand Help { get; set; }

        public bool Is1MonthSelected
        {
            get => is1MonthSelected;
            set
            {
                if (is1MonthSelected != value)
                {
                    is1MonthSelected = value;
                    OnPropertyChanged(nameof(Is1MonthSelected));
                }
            }
        }

        public bool Is3MonthsSelected
        {
            get => is3MonthsSelected;
            set
            {
                if (is3MonthsSelected != value)
                {
                    is3MonthsSelected = value;
                    OnPropertyChanged(nameof(Is3MonthsSelected));
                }
            }
        }

        public bool Is6MonthsSelected
        {
            get => is6MonthsSelected;
            set
            {
                if (is6MonthsSelected != value)
                {
                    is6MonthsSelected = value;
                    OnPropertyChanged(nameof(Is6MonthsSelected));
                }
            }
        }

        public bool IsAllSelected
        {
            get => isAllSelected;
            set
            {
                if (isAllSelected != value)
                {
                    isAllSelected = value;
                    OnPropertyChanged(nameof(IsAllSelected));
                }
            }
        }

        public string YearsShown
        {
            get => yearsShown;
            set
            {
                if (yearsShown != value)
                {
                    yearsShown = value;
                    OnPropertyChanged(nameof(YearsShown));
                }
            }
        }

        /// <summary>
        /// Set once in the constructor without a change notification, so it reflects only the
        /// initial results.
        /// </summary>
        public bool ShowPlaceholderText { get; set; }

        // Chart properties
        public ISeries[] Series { get; set; }
        public List<Axis> XAxis { get; set; }
        public List<Axis> YAxis { get; set; }
        public Margin DrawMargin { get; set; }

        public ZoomAndPanMode ZoomMode
        {
            get => zoomMode;
            set
            {
                if (zoomMode != value)
                {
                    zoomMode = value;
                    OnPropertyChanged(nameof(ZoomMode));
                }
            }
        }

        /// <summary>
        /// Without results the graph is empty and shows the placeholder text; without a container
        /// Help does nothing.
        /// </summary>
        public MadrsGraphViewModel() : this(new List<MadrsResultModel>(), null)
        {
        }

        /// <summary>
        /// Builds the line and both axes and starts with every result in view.
        /// </summary>
        public MadrsGraphViewModel(IList<MadrsResultModel> madrsResults, ElraVo.Views.SubPageContainer subPageContainer)
        {
            this.subPageContainer = subPageContainer;
            See1Month = new Command(ShowOneMonth);
            See3Months = new Command(ShowThreeMonths);
            See6Months = new Command(ShowSixMonths);
            SeeAll = new Command(ShowAll);
            Help = new Command(ShowHelp);

            // Order matters: the line must exist before SetLineStyle writes to it, and the axes
            // must exist before ShowAll writes their limits.
            madrsLine = CreateGraphLine(madrsResults);
            SetLineStyle();
            SetXAxisStyle();
            SetYAxisStyle();
            Series = new ISeries[] { madrsLine };
            XAxis = new List<Axis> { xAxis };
            YAxis = new List<Axis> { yAxis };

            // The results need not be sorted, since Min and Max scan them all; with an empty list
            // the dates stay default and ShowAll returns at once, leaving the date limits unset.
            ShowPlaceholderText = madrsResults.Count == 0;
            if (!ShowPlaceholderText)
            {
                firstDate = madrsResults.Min(m => m.DatetimeLocal.DateTime);
                lastDate = madrsResults.Max(m => m.DatetimeLocal.DateTime);
            }
            // Setting the limits here fires XAxis_PropertyChanged, which fills in the caption, dot
            // size and step for the initial view.
            ShowAll();
        }

        /// <summary>
        /// One point per result in list order, with the local DateTime as x and the total score as
        /// y.
        /// </summary>
        private static LineSeries<DateTimePoint> CreateGraphLine(IList<MadrsResultModel> madrsResults)
        {
            List<DateTimePoint> chartValues = new List<DateTimePoint>();
            foreach (MadrsResultModel m in madrsResults)
            {
                chartValues.Add(new DateTimePoint(m.DatetimeLocal.DateTime, m.TotalScore));
            }

            return new LineSeries<DateTimePoint>
            {
                Values = new ObservableCollection<DateTimePoint>(chartValues)
            };
        }

        private void SetLineStyle()
        {
            // Each color comes from the app resources, turned into a hex string and parsed into an
            // SKColor; a missing key or a value that is not a Color fails here.
            SkiaSharp.SKColor fillColorBackground =
                SkiaSharp.SKColor.Parse(
                    ((Color)Application.Current.Resources["DefaultBackgroundColorDark"])
                    .ToHexString(true));

            SkiaSharp.SKColor strokeColor =
                SkiaSharp.SKColor.Parse(((Color)Application.Current.Resources["MadrsChartLine"])
                    .ToHexString(true));

            SkiaSharp.SKColor fillColor =
                SkiaSharp.SKColor.Parse(((Color)Application.Current.Resources["MadrsChartFill"])
                    .ToHexString(true));

            // Fill color is the color below the line
            madrsLine.Fill = new SolidColorPaint(fillColor);

            // Colors are defined in the resource file
            madrsLine.Stroke = new SolidColorPaint(strokeColor) { StrokeThickness = LINE_THICKNESS };

            // Set the fill for the geometry
            madrsLine.GeometryFill = new SolidColorPaint(fillColorBackground);
            // Dots start hidden; OnVisibleTimeSpanChanged turns them on once the visible range is
            // under a year.
            madrsLine.GeometrySize = 0;

            // Stroke for the geometry
            madrsLine.GeometryStroke = new SolidColorPaint(strokeColor) { StrokeThickness = DOT_OUTLINE_THICKNESS };

            // Set tooltip text (tooltip = popup that displays for example name of line in chart)
            madrsLine.YToolTipLabelFormatter =
                (point) => $"total score: {point.Coordinate.PrimaryValue:N0} ";
        }

        private void SetXAxisStyle()
        {
            // Axis values are DateTime ticks, so UnitWidth is one day in ticks and the labeler
            // turns ticks back into dates.
            xAxis = new Axis
            {
                Padding = new LiveChartsCore.Drawing.Padding(50, 15, 50, 5),
                LabelsRotation = 0,
                TextSize = AXIS_TEXT_SIZE,
                ForceStepToMin = true,
                TicksPaint = new SolidColorPaint()
                {
                    Color = SkiaSharp.SKColors.DarkGray,
                    StrokeThickness = 2
                },
                Labeler = DateLabelFormatter,
                UnitWidth = TimeSpan.FromDays(1).Ticks
            };
            // Lets limit changes drive the step, dot size, caption and the VisibleTimeSpanChanged
            // event.
            xAxis.PropertyChanged += XAxis_PropertyChanged;
        }

        private void SetYAxisStyle()
        {
            // Fixed limits from -4 to 58 with a forced step of 10, so the score axis does not
            // change with the data shown.
            yAxis = new Axis
            {
                MinLimit = MIN_Y_VALUE,
                MaxLimit = MAX_Y_VALUE,
                MinStep = Y_STEP,
                TextSize = AXIS_TEXT_SIZE,
                ForceStepToMin = true,
                ShowSeparatorLines = true,
                SeparatorsPaint = new SolidColorPaint()
                {
                    Color = SkiaSharp.SKColors.LightGray,
                    StrokeThickness = 2
                },
            };
        }

        /// <summary>
        /// The window ends months days after the last result and starts months × 30.4375 days
        /// before it, e.g. 3 months gives a left edge 91.3125 days before lastDate.
        /// </summary>
        private void ShowMonths(int months)
        {
            // With no results nothing changes, including the selection flags.
            if (lastDate == default) return;
            // The reported start adds this one day back to MinLimit, which here is not padded, so
            // it is one day after the window's left edge.
            firstDatePadding = TimeSpan.FromDays(1);
            lastDatePadding = TimeSpan.FromDays(months);
            xAxis.MinLimit = (lastDate - TimeSpan.FromDays(AVG_DAYS_IN_MONTH * months)).Ticks;

            // It sets the time displayed to the right after the last measurement. The number is to make it look good.
            xAxis.MaxLimit = (lastDate + lastDatePadding).Ticks;
            // Panning is allowed only when some data lies outside the window, e.g. data spanning
            // 100 days in a 3-month window (91.3125 days) turns on X mode.
            bool allDataPointsVisible = (lastDate - firstDate).TotalDays <= months * AVG_DAYS_IN_MONTH;
            ZoomMode = allDataPointsVisible ? ZoomAndPanMode.None : ZoomAndPanMode.X;

            // Update navigation status
            IsAllSelected = false;
            // Exactly one of the four flags ends up true.
            Is1MonthSelected = months == 1;
            Is3MonthsSelected = months == 3;
            Is6MonthsSelected = months == 6;
        }

        private void ShowAll()
        {
            // A default date means there were no results.
            if (firstDate == default || lastDate == default)
                return;

            // A single result gets a wider right margin, e.g. one day before and three days after,
            // a window of four days.
            if (firstDate == lastDate)
            {
                firstDatePadding = TimeSpan.FromDays(1);
                lastDatePadding = TimeSpan.FromDays(3);
            }
            else
            {
                firstDatePadding = TimeSpan.FromDays(1);
                lastDatePadding = TimeSpan.FromDays(1);
            }

            xAxis.MinLimit = (firstDate - firstDatePadding).Ticks;
            // It sets the time displayed to the right after the last measurement. The number is to make it look good.
            xAxis.MaxLimit = (lastDate + lastDatePadding).Ticks;
            // Count() is the LINQ count over the values; one point or none leaves nothing to zoom.
            ZoomMode = madrsLine.Values?.Count() > 1 ? ZoomAndPanMode.X : ZoomAndPanMode.None;

            // Update navigation status
            IsAllSelected = true;
            Is1MonthSelected = false;
            Is3MonthsSelected = false;
            Is6MonthsSelected = false;
        }

        private void ShowHelp()
        {
            // With no container, as from the parameterless constructor, the help popup is not
            // shown.
            subPageContainer?.PresentSubPage(new ElraVo.SubPages.MadrsGraphHelpPopup(),
                ElraVo.Views.SubPageTransition.SlideVertical);
        }

        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The axis span including padding when both limits are set, otherwise the span of the
        /// data.
        /// </summary>
        private TimeSpan VisibleTimeSpan
        {
            get
            {
                var timeSpan = lastDate - firstDate;
                if (xAxis.MinLimit.HasValue && xAxis.MaxLimit.HasValue)
                    timeSpan = new DateTime((long)xAxis.MaxLimit.Value) -
                               new DateTime((long)xAxis.MinLimit.Value);

                return timeSpan;
            }
        }

        private string DateLabelFormatter(double value)
        {
            // 213.0625 is 7 × 30.4375, so views up to about seven months show day/month labels;
            // the 6-month view spans 182.625 + 6 = 188.625 days and still does. The quoted slash
            // is printed literally.
            if (VisibleTimeSpan.TotalDays < 213.0625)
                return new DateTime((long)value).ToString($"dd'/'MM");

            return new DateTime((long)value).ToString($"yyyy-MM");
        }

        private void XAxis_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Setting MinLimit then MaxLimit raises this twice per navigation, the first time with
            // the new MinLimit and the previous MaxLimit, the second time with both new.
            if (e.PropertyName == "MaxLimit" || e.PropertyName == "MinLimit")
            {
                OnVisibleTimeSpanChanged();
                NotifyVisibleTimeSpanChanged();
            }
        }

        private void OnVisibleTimeSpanChanged()
        {
            // The dotted line in the background of the graph (MinStep defines the Step size between the lines)
            xAxis.MinStep = VisibleTimeSpan.Ticks / 4f;
            if (xAxis.MinStep <= double.Epsilon) xAxis.MinStep = TimeSpan.FromDays(AVG_DAYS_IN_MONTH).Ticks;
            // Unit width defines the size of each data point measurement. 
            xAxis.UnitWidth = TimeSpan.FromDays(AVG_DAYS_IN_MONTH).Ticks;
            // Size of Dots. Hides dots if zoomed out more than a year.
            madrsLine.GeometrySize = VisibleTimeSpan.TotalDays < 365.25 ? DOT_SIZE : 0;
            UpdateVisibleYearsText();
        }

        private void NotifyVisibleTimeSpanChanged()
        {
            // Missing limits fall back to the data dates before the paddings are taken off.
            DateTime min = xAxis.MinLimit.HasValue ? new DateTime((long)xAxis.MinLimit.Value) : firstDate;
            DateTime max = xAxis.MaxLimit.HasValue ? new DateTime((long)xAxis.MaxLimit.Value) : lastDate;
            min += firstDatePadding;
            max -= lastDatePadding;
            VisibleTimeSpanChanged?.Invoke(min, max);
        }

        private void UpdateVisibleYearsText()
        {
            // The same range as the one NotifyVisibleTimeSpanChanged reports, taken from the
            // current limits minus the paddings.
            DateTime min = xAxis.MinLimit.HasValue ? new DateTime((long)xAxis.MinLimit.Value) : firstDate;
            DateTime max = xAxis.MaxLimit.HasValue ? new DateTime((long)xAxis.MaxLimit.Value) : lastDate;
            min += firstDatePadding;
            max -= lastDatePadding;
            // The caption uses the current culture's month names: one month gives "MMM yyyy", one
            // year gives "MMM - MMM yyyy", and spans across years give both months with years.
            if (min.Year == max.Year && min.Month == max.Month)
            {
                YearsShown = min.ToString("MMM yyyy");
                return;
            }
            else if (min.Year == max.Year)
            {
                YearsShown = min.ToString("MMM") + " - " + max.ToString("MMM yyyy");
                return;
            }
            else if (min != default)
            {
                YearsShown = min.ToString("MMM yyyy") + " - " + max.ToString("MMM yyyy");
                return;
            }

            // Reached only when the years differ and min is still default; it then shows the
            // current month.
            YearsShown = DateTimeOffset.Now.ToString("MMM yyyy");
            return;
        }

        /// <summary>
        /// Parameterless wrappers so each month count fits the Action that Command takes.
        /// </summary>
        private void ShowOneMonth()
        {
            ShowMonths(1);
        }

        private void ShowThreeMonths()
        {
            ShowMonths(3);
        }

        private void ShowSixMonths()
        {
            ShowMonths(6);
        }
    }
}
