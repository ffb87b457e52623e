// Stand-in for FFImageLoading.Forms' ImageSourceConverter: "resource://Name" becomes the embedded resource Name.
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value == null)
                return null;
            if (value.StartsWith("resource://", StringComparison.Ordinal))
            {
                string name = value.Substring("resource://".Length);
                return ImageSource.FromStream(() => OpenResource(name));
            }
            return (ImageSource)value;
        }

        // Resources are looked up in every loaded assembly, as the name carries no assembly.
        internal static Stream OpenResource(string name) =>
            AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                .Select(a => a.GetManifestResourceStream(name)).FirstOrDefault(s => s != null)
            ?? throw new FileNotFoundException("No embedded resource " + name);
    }
}
