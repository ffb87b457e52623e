// Stand-in for FFImageLoading.Svg.Forms.SvgCachedImage: a CachedImage whose Source is an SVG document.
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace FFImageLoading.Svg.Forms
{
    public class SvgCachedImage : CachedImage
    {
        // The size is the root's width and height, else that of its viewBox.
        protected override Size ReadSize(byte[] data)
        {
            XElement root = XDocument.Load(new MemoryStream(data)).Root;
            string[] box = ((string)root.Attribute("viewBox"))?.Split(new[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
            return new Size(Length((string)root.Attribute("width"), box?[2]), Length((string)root.Attribute("height"), box?[3]));
        }

        static double Length(string value, string fallback)
        {
            string number = new string((value ?? fallback ?? "0").TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            return double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double length) ? length : 0;
        }
    }
}
