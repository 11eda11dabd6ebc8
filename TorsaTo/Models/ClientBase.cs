/*
 * Client details without an id, whose postal address starts as an empty AddressBase, so its fields
 * can be set without a null check.
 */
namespace TorsaTo.Models
{
    public class ClientBase
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Company { get; set; }
        public string Phone { get; set; }
        public string Cell { get; set; }
        public string Email { get; set; }
        public AddressBase PostalAddressNavigation { get; set; } = new AddressBase();
    }
}
