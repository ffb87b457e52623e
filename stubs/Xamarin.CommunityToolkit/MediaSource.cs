// Stand-in for Xamarin.CommunityToolkit.Core.MediaSource: the address of a video, made from a string.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Core
{
    [TypeConverter(typeof(MediaSourceConverter))]
    public class MediaSource
    {
        readonly string address;

        MediaSource(string address)
        {
            this.address = address;
        }

        /// <summary>
        /// Here any string gives a plain MediaSource, where the toolkit makes a uri or file source.
        /// </summary>
        public static implicit operator MediaSource(string address) => address == null ? null : new MediaSource(address);

        public override string ToString() => address;
    }

    public class MediaSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value) => (MediaSource)value;
    }
}
