/*
 * Loads the bold or regular Open Sans font embedded in the app assembly and builds a Skia typeface
 * from it, returning null when the resource is absent; it is registered for DependencyService
 * lookup.
 */
using System.IO;
using System.Reflection;

using SkiaSharp;

using Xamarin.Forms;

[assembly: Dependency(typeof(ElraVo.Droid.Utils.AssetHelper))]
namespace ElraVo.Droid.Utils
{
	public class AssetHelper : IAssetHelper
	{
		public SKTypeface GetSkiaTypefaceFromAssetFont(bool isBold)
		{
			var fontName = isBold ? "ElraVo.Resources.Fonts.OpenSansBold.ttf" : "ElraVo.Resources.Fonts.OpenSansRegular.ttf";
			Stream fontStream = typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream(fontName);
			if (fontStream == null) return null;
			fontStream.Flush();
			fontStream.Position = 0;

			return SKTypeface.FromStream(fontStream, 0);
		}
	}
}
