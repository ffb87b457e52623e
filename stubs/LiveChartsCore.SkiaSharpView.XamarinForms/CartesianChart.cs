// Stand-in for LiveChartsCore's Xamarin.Forms CartesianChart: holds the chart's series, axes and settings; it draws nothing.
using System;
using System.Collections.Generic;
using LiveChartsCore;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using Xamarin.Forms;

namespace LiveChartsCore.SkiaSharpView.Xamarin.Forms
{
    public class CartesianChart : ContentView
    {
        public static readonly BindableProperty SeriesProperty =
            BindableProperty.Create(nameof(Series), typeof(IEnumerable<ISeries>), typeof(CartesianChart));

        public static readonly BindableProperty XAxesProperty =
            BindableProperty.Create(nameof(XAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart));

        public static readonly BindableProperty YAxesProperty =
            BindableProperty.Create(nameof(YAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart));

        public static readonly BindableProperty DrawMarginProperty =
            BindableProperty.Create(nameof(DrawMargin), typeof(Margin), typeof(CartesianChart));

        public static readonly BindableProperty ZoomModeProperty =
            BindableProperty.Create(nameof(ZoomMode), typeof(ZoomAndPanMode), typeof(CartesianChart), ZoomAndPanMode.None);

        public IEnumerable<ISeries> Series
        {
            get => (IEnumerable<ISeries>)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        public IEnumerable<ICartesianAxis> XAxes
        {
            get => (IEnumerable<ICartesianAxis>)GetValue(XAxesProperty);
            set => SetValue(XAxesProperty, value);
        }

        public IEnumerable<ICartesianAxis> YAxes
        {
            get => (IEnumerable<ICartesianAxis>)GetValue(YAxesProperty);
            set => SetValue(YAxesProperty, value);
        }

        public Margin DrawMargin
        {
            get => (Margin)GetValue(DrawMarginProperty);
            set => SetValue(DrawMarginProperty, value);
        }

        public ZoomAndPanMode ZoomMode
        {
            get => (ZoomAndPanMode)GetValue(ZoomModeProperty);
            set => SetValue(ZoomModeProperty, value);
        }

        /// <summary>
        /// Plain properties in this stub, with no BindableProperty behind them, unlike
        /// LiveChartsCore's chart, where TooltipPosition and AnimationsSpeed are bindable; here a
        /// binding cannot target them, and only a value set directly takes effect.
        /// </summary>
        public TooltipPosition TooltipPosition { get; set; }

        public TimeSpan AnimationsSpeed { get; set; }
    }
}
