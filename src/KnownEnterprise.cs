/*
 * Plain data holder pairing a server URL with an enterprise's name and id, all stored as strings.
 */
namespace ProMISe
{
    public class KnownEnterprise
    {
        public string Url
        {
            get;set;
        }
        public string EnterpriseName
        {
            get;set;
        }
        public string EnterpriseId
        {
            get; set;
        }
    }
}
