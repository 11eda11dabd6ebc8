/*
 * A username and password pair, as IZendeRexDataStore.Authenticate takes it.
 */
namespace TorsaTo.Models
{
    public class Credentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
