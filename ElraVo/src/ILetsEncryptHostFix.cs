using System.Net.Http;

namespace ElraVo
{
    /// <summary>
    /// An HTTP handler that trusts the Let's Encrypt root where the platform lacks it, implemented
    /// by each platform project.
    /// </summary>
    public interface ILetsEncryptHostFix
    {
        HttpClientHandler CreateHttpClientHandler();
    }
}
