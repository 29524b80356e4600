/*
 * Holds one account found by email login: its server, enterprise, user id, optional token and
 * email.
 */
namespace ProMISe
{
    public class EmailLoginInfo
    {
        public string PromiseUrl { get; set; }
        public string Enterprise { get; set; }
        public string UserId { get; set; }
        public string JwtToken { get; set; }
        
        public string Email { get; set; }
    }
}
