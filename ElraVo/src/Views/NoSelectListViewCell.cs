/*
 * A ViewCell subclass that adds no behavior; its constructor only runs the base one.
 */
using Xamarin.Forms;

namespace ElraVo.Views
{
	public class NoSelectListViewCell : ViewCell
	{
		public NoSelectListViewCell()
		{
		}
	}
}
