/*
 * Add or remove, carried by TeamEmployee as its optional Operation.
 */
namespace TorsaTo.Models
{
    public enum ApiOperation
    {
        Add = 0,
        Remove = 1
    }
}
