/*
 * Maps a token response with access token, expiry, token type and scope fields.
 */
namespace Iiot.Api.Models
{
    public class Id4Result
    {
        public string Access_token { get; set; }
        public int Expires_in { get; set; }
        public string Token_type { get; set; }
        public string Scope { get; set; }
    }
}
