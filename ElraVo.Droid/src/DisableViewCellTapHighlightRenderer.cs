/*
 * Renders NoSelectListViewCell cells with the base Forms cell view, and when that cell sits in an
 * Android ListView it makes the list's selector and cache colour hint transparent, so tapping a
 * row shows no highlight.
 */
using Android.Content;

using Android.Media;
using Android.Provider;
using Android.Runtime;

using NotificationManager = Android.App.NotificationManager;

using ElraVo.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using ElraVo.Views;

[assembly: ExportRenderer(typeof(NoSelectListViewCell), typeof(ElraVo.Droid.DisableViewCellTapHighlightRenderer))]
namespace ElraVo.Droid
{
	public class DisableViewCellTapHighlightRenderer : ViewCellRenderer
	{
		protected override Android.Views.View GetCellCore(Cell item, Android.Views.View convertView, ViewGroup parent, Context context)
		{
			// The base renderer builds the cell view, which is returned unchanged; only the parent
			// list is altered.
			var cell = base.GetCellCore(item, convertView, parent, context);

			// A transparent selector and cache colour hint remove the tap highlight from the whole
			// list, not just this cell.
			if (parent is Android.Widget.ListView listView)
			{
				// This runs each time a cell is rendered, so the same list gets the same values
				// again with no further effect.
				listView.SetSelector(Android.Resource.Color.Transparent);
				listView.CacheColorHint = Android.Graphics.Color.Transparent;
			}

			return cell;
		}
	}
}
