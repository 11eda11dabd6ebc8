/*
 * Holds a database name and nothing else.
 */
namespace TorsaTo.Models
{
    public class ClientApplication
    {
        public string Database { get; set; }
    }
}
