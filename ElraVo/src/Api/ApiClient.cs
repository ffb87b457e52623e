using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ElraVo.Utils;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace ElraVo.Api
{
	/**
	 * Base of the API clients.
	 *
	 * Sends a resource request to apiUrl + ApiVersion + "/" + resource with the auth token,
	 * decodes the JSON answer, and turns every failure into an ApiClientException.
	 */
    public abstract class ApiClient
    {
        public delegate void ApiRequestErrorEventHandler(RequestException exception);
        public delegate void UnauthorizedErrorEventHandler(UnauthorizedException exception);

        /// <summary>
        /// Raised for every answer outside 2xx, before its exception is thrown.
        /// </summary>
        public event ApiRequestErrorEventHandler ApiRequestError;

        /// <summary>
        /// Raised for every 401 answer, before its exception is thrown.
        /// </summary>
        public event UnauthorizedErrorEventHandler UnauthorizedError;

        protected static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(20);

        /// <summary>
        /// Sent as "Authorization: Token {AuthToken}" on every request while it is set.
        /// </summary>
        public string AuthToken { get; set; }

        protected string ApiVersion { get; set; }

        private readonly string apiUrl;
        private readonly HttpClient httpClient;
        private TimeSpan timeout = DefaultTimeout;

        protected ApiClient(string apiUrl)
        {
            this.apiUrl = apiUrl;
            // The timeout is applied per request, so that SetTimeout works after the first request.
            httpClient = new HttpClient(CreateHttpClientHandler()) { Timeout = Timeout.InfiniteTimeSpan };
        }

        /// <summary>
        /// Where the platform's trust store lacks the Let's Encrypt root, the platform supplies a
        /// handler that trusts it.
        /// </summary>
        private static HttpClientHandler CreateHttpClientHandler()
        {
            HttpClientHandler handler = null;
            if (!PlatformUtils.IsNewLetsEncryptHostCertAvailable())
            {
                handler = DependencyService.Get<ILetsEncryptHostFix>()?.CreateHttpClientHandler();
            }

            return handler ?? new HttpClientHandler();
        }

        /// <summary>
        /// Applies to the requests started after this call.
        /// </summary>
        protected void SetTimeout(TimeSpan timeout)
        {
            this.timeout = timeout;
        }

        /// <summary>
        /// GET sends the data dictionary as the query string; the other methods send the data as
        /// a JSON body. A stub from ApiClientStubs answers in place of the server when it has one.
        /// An empty answer gives default(T).
        /// </summary>
        protected async Task<T> PerformRequest<T>(string resourceUrl, string method, object data)
        {
            HttpResponseMessage response;
            string responseString;
            if (ApiClientStubs.HasStub(resourceUrl))
            {
                response = new HttpResponseMessage(ApiClientStubs.GetStatusCode(resourceUrl));
                responseString = ApiClientStubs.GetResponse(resourceUrl);
            }
            else
            {
                try
                {
                    using (var request = CreateRequest(resourceUrl, method, data))
                    using (var cancellation = new CancellationTokenSource(timeout))
                    {
                        response = await httpClient.SendAsync(request, cancellation.Token);
                        responseString = await response.Content.ReadAsStringAsync();
                    }
                }
                catch (Exception e)
                {
                    throw new NetworkException($"{method} {resourceUrl} failed: {e.Message}", e);
                }
            }

            if (!response.IsSuccessStatusCode)
            {
                throw CreateRequestException(resourceUrl, method, response, responseString);
            }

            if (string.IsNullOrWhiteSpace(responseString))
            {
                return default;
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(responseString);
            }
            catch (JsonException e)
            {
                throw new ApiClientException($"{method} {resourceUrl}: the answer is not valid JSON", e);
            }
        }

        private HttpRequestMessage CreateRequest(string resourceUrl, string method, object data)
        {
            var url = apiUrl + ApiVersion + "/" + resourceUrl;
            HttpContent content = null;
            if (method == "GET")
            {
                if (data is IDictionary<string, string> query && query.Count > 0)
                {
                    url += (url.Contains("?") ? "&" : "?") + string.Join("&", query.Select(
                        pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? "")));
                }
            }
            else if (data != null)
            {
                content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
            }

            var request = new HttpRequestMessage(new HttpMethod(method), url) { Content = content };
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            if (!string.IsNullOrEmpty(AuthToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Token", AuthToken);
            }

            return request;
        }

        /// <summary>
        /// 401, 429 and 503 get their own exceptions; every other status a plain RequestException.
        /// The events are raised first; an exception from a handler (a logout refused during a
        /// stimulation) must not replace the request's exception, so it is only written out.
        /// </summary>
        private RequestException CreateRequestException(string resourceUrl, string method,
                                                        HttpResponseMessage response, string responseString)
        {
            var message = $"{method} {resourceUrl} failed with {(int)response.StatusCode} {response.ReasonPhrase}";
            RequestException exception;
            switch (response.StatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    exception = new UnauthorizedException(resourceUrl, message, response, responseString);
                    break;
                case HttpStatusCode.TooManyRequests:
                    exception = new TooManyRequestsException(resourceUrl, message, response, responseString);
                    break;
                case HttpStatusCode.ServiceUnavailable:
                    exception = new MaintenanceModeException(resourceUrl, message, response, responseString);
                    break;
                default:
                    exception = new RequestException(resourceUrl, message, response, responseString);
                    break;
            }

            try
            {
                ApiRequestError?.Invoke(exception);
                if (exception is UnauthorizedException unauthorizedException)
                {
                    UnauthorizedError?.Invoke(unauthorizedException);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return exception;
        }
    }
}
