namespace ElraVo.Api
{
	/**
	 * Client of the ticket server. Nothing calls it yet; it carries the base URL, token and
	 * request handling of ApiClient.
	 */
    public class TicketApiClient : ApiClient
    {
        public TicketApiClient(string apiUrl) : base(apiUrl)
        {
        }
    }
}
