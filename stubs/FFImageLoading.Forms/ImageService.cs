// Stand-in for FFImageLoading's ImageService: loads image bytes once and keeps them in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace FFImageLoading
{
    /// <summary>
    /// FFImageLoading's IImageService has many more members; this one has only LoadUrl.
    /// </summary>
    public interface IImageService
    {
        TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null);
    }

    public class ImageService : IImageService
    {
        static readonly HttpClient Http = new HttpClient();

        readonly ConcurrentDictionary<string, Task<byte[]>> cache = new ConcurrentDictionary<string, Task<byte[]>>();

        public static IImageService Instance { get; } = new ImageService();

        // The cache lives as long as the process, shorter than any duration the app asks for.
        public TaskParameter LoadUrl(string url, TimeSpan? cacheDuration = null) => new TaskParameter(this, url);

        internal Task<byte[]> Download(string url)
        {
            Task<byte[]> task = cache.GetOrAdd(url, key => Http.GetByteArrayAsync(key));
            // A failed download is dropped so that the next request tries again.
            task.ContinueWith(t => cache.TryRemove(new KeyValuePair<string, Task<byte[]>>(url, t)), TaskContinuationOptions.OnlyOnFaulted);
            return task;
        }

        internal async Task<byte[]> Load(ImageSource source)
        {
            switch (source)
            {
                case UriImageSource uri when uri.Uri.Scheme == "resource":
                    return await ReadAll(Forms.ImageSourceConverter.OpenResource(uri.Uri.OriginalString.Substring("resource://".Length)));
                case UriImageSource uri when uri.Uri.IsFile:
                    return await File.ReadAllBytesAsync(uri.Uri.LocalPath);
                case UriImageSource uri:
                    return await Download(uri.Uri.AbsoluteUri);
                case FileImageSource file:
                    return await File.ReadAllBytesAsync(file.File);
                case StreamImageSource stream:
                    return await ReadAll(await stream.Stream(CancellationToken.None));
                default:
                    throw new NotSupportedException(source.GetType().Name);
            }
        }

        static async Task<byte[]> ReadAll(Stream stream)
        {
            using (stream)
            using (var memory = new MemoryStream())
            {
                await stream.CopyToAsync(memory);
                return memory.ToArray();
            }
        }
    }

    public class TaskParameter
    {
        readonly ImageService service;
        readonly string url;

        internal TaskParameter(ImageService service, string url)
        {
            this.service = service;
            this.url = url;
        }

        // An instance method, so callers need no using of this namespace.
        public void Preload() => service.Download(url);
    }
}
