/*
 * A stock take for an optional user and inventory location. It has a capture time and an
 * in-progress flag, which StockTakeViewModel.CompleteStockTake clears. It also has an optional
 * approval and its items, which start empty.
 */
using System;
using System.Collections.Generic;

namespace TorsaTo.Models
{
    public class StockTake
    {
        public Guid Oid { get; set; }
        public DateTime DateTimeCaptured { get; set; }
        public Guid? User { get; set; }
        public Guid? InventoryLocation { get; set; }
        public bool InProgress { get; set; }
        public bool? Approved { get; set; }
        public ICollection<StockTakeItem> StockTakeItem { get; set; } = new List<StockTakeItem>();
    }
}
