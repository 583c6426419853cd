/*
 * Tracks one user's active sale, its end time and every sale shown so far. Refresh makes a sale
 * active and records it in PastSales, and BuySale clears the active slot. IsPast treats the active
 * sale as not past even though its ID is already in PastSales.
 */
using System;
using System.Collections.Generic;
using TypeDefs.Utils;

namespace TypeDefs.Shop
{
    [System.Serializable]
    public class UserSalesData : TypeDefs.Utils.Serializable<UserSalesData>
    {
        public long ActiveSaleID { get; set; }
        public List<long> PastSales { get; set; }
        public DateTime ActiveSaleEndTime { get; set; }

        public UserSalesData()
        {
            Reset();
        }

        public bool IsPast(long id)
        {
            if (ActiveSaleID == id)
                return false;
            else if(PastSales != null)
                return PastSales.Contains(id);
            else
                return false;
        }

        public void Reset()
        {
            // -1 marks that no sale is active.
            ActiveSaleID = -1;
            PastSales = new List<long>();
            ActiveSaleEndTime = new DateTime();
        }

        public void Refresh(Sale sale, bool allowTheSame = false)
        {
            // Refreshing the same sale again keeps its end time unless allowTheSame is set; a sale
            // with duration 24 gets an end 24 hours from now.
            if(allowTheSame || ActiveSaleID != sale.ID)
            {
                ActiveSaleEndTime = DateTime.UtcNow.AddHours(sale.duration);
            }
            ActiveSaleID = sale.ID;
            if (!PastSales.Contains(sale.ID))
            {
                PastSales.Add(sale.ID);
            }
			// Writes the user's end time into the passed Sale, which changes that object for every
			// holder of it.
			sale.endTime = ActiveSaleEndTime;
        }
		
		/// <summary>
		/// Acts only on the active sale; afterwards IsPast(saleID) returns true because the ID
		/// stays in PastSales.
		/// </summary>
		public void BuySale(long saleID)
		{
			if (ActiveSaleID == saleID)
			{
				ActiveSaleID = -1;
				ActiveSaleEndTime = DateTime.UtcNow;
			}
		}
    }
}
