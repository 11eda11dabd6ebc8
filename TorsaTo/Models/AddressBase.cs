/*
 * A street, suburb and city, used as the postal address in ClientBase.
 */
namespace TorsaTo.Models
{
    public class AddressBase
    {
        public string Street { get; set; }
        public string Suburb { get; set; }
        public string City { get; set; }
    }
}
