/*
 * Ids of the home menu entries, fixed from 0 to 8; HomeMenuItem.Id holds one.
 */
namespace TorsaTo.Models
{
    public enum MenuItemType
    {
        Clients = 0,
        Equipment = 1,
        JobCards = 2,
        Database = 3,
        Logout = 4,
        Sync = 5,
        GoOnlineOffline = 6,
        StockTake = 7,
        MassInventoryMovement = 8
    }
}
