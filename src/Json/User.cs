/*
 * Plain user record with an id and first, middle and last names. It has no JSON attributes.
 */
namespace ProMISe.Json
{
    public class User
    {
        public int Id { get; set; }

        public string Firstname { get; set; }

        public string Middlename { get; set; }

        public string Lastname { get; set; }
    }
}
