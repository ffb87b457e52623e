/*
 * Draws a progress bar whose filled part is sized during each layout pass from the bound view
 * model's Progress value.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElraVo.ViewModels;

namespace ElraVo.SubPages.ActivationProgress
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ActivationProgressFrame : ContentView
	{
		public ActivationProgressFrame()
		{
			InitializeComponent();
        }

		protected override void LayoutChildren(double x, double y, double width, double height)
		{
			// Runs first so that the frame's Width and Height hold the sizes from this pass.
			base.LayoutChildren(x, y, width, height);

			var bc = BindingContext as ActivationProgressViewModel;

			if (bc != null)
            {
				// A Progress of 0.25 on a 200-wide frame gives a 50-wide clip.
				ProgressBarClipRect.Rect = new Rect(0, 0, ProgressBarFrame.Width * bc.Progress, ProgressBarFrame.Height);
				// Hides the bar while Progress is zero or below.
				ProgressBarFrame.IsVisible = bc.Progress > float.Epsilon;
            }
		}
    }
}
