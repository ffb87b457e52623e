/*
 * Fetches a firmware zip over HTTP into memory, verifies it, and only then writes it to disk. A
 * new HttpClient is made and disposed for each download, with no timeout set here beyond
 * HttpClient's own default.
 */
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using ElraVo.Models;
using Force.Crc32;

namespace ElraVo.Headset
{
    /// <summary>
    /// Downloads a firmware zip with the user's token and checks it against the model's CRC-32
    /// checksum when the model gives one.
    /// </summary>
    public class FirmwareDownloader
    {
        private readonly string authToken;

        public FirmwareDownloader(string authToken)
        {
            this.authToken = authToken;
        }

        public async Task DownloadFirmware(FirmwareUpdateModel firmwareUpdateModel, string filePath)
        {
            using (var httpClient = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Get, firmwareUpdateModel.FirmwareZipUrl))
            {
                if (!string.IsNullOrEmpty(authToken))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Token", authToken);
                }

                using (var response = await httpClient.SendAsync(request))
                {
                    // A non-2xx answer throws HttpRequestException here, not an
                    // ApiClientException, so callers catching only API errors will not see it.
                    response.EnsureSuccessStatusCode();
                    var bytes = await response.Content.ReadAsByteArrayAsync();

                    // A Checksum of 0 skips the check; otherwise the CRC-32 of the whole byte
                    // array must equal it.
                    if (firmwareUpdateModel.Checksum != 0 && Crc32Algorithm.Compute(bytes) != firmwareUpdateModel.Checksum)
                    {
                        throw new FirmwareUpdateException("The downloaded firmware does not match its checksum.");
                    }

                    // Reached only after the check passes, so a mismatched download never
                    // overwrites filePath; an existing file there is replaced.
                    File.WriteAllBytes(filePath, bytes);
                }
            }
        }
    }
}
