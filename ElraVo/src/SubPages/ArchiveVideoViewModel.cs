/*
 * Exposes one MessageMediaContent for display: its thumbnail, title and provider id (as VideoUrl)
 * are copied once into get-only properties.
 */
using ElraVo;
using ElraVo.Models;
using ElraVo.ViewModels;
using Xamarin.Forms;

namespace ElraVo.SubPages;

internal class ArchiveVideoViewModel : BaseProgramOverviewViewModel
{
    public ArchiveVideoViewModel(MessageMediaContent video)
    {
        ImageSourceUrl = video.ThumbnailUrl;
        VideoUrl = video.ProviderId;
        Title = video.Title;
    }

    public ImageSource ImageSourceUrl { get; }
    public string? VideoUrl { get; }
    public string? Title { get; }
}
