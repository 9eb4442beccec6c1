/*
 * Holds shared order-list state through a lazily created singleton: the KolliModel list, the sort
 * order, the sorting mode and the mode to return to from order rows.
 */
using Logistik.Helpers;
using Logistik.Models;
using System.Collections.Generic;

namespace Logistik.Controllers
{
    public class OrderController
    {
        static OrderController instance;

        public static OrderController Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new OrderController();
                }

                return instance;
            }
            // Setting null makes the next get build a new instance with the constructor defaults.
            set { instance = value; }
        }

        public OrderController()
        {
            ListKolli = new List<KolliModel>();
            SortOrderBy = 5;
            OrderRowsReturnToMode = OrderListReturnMode.None;
        }

        public List<KolliModel> ListKolli { get; set; }
        public OrderListReturnMode OrderRowsReturnToMode { get; set; }
        public int SortOrderBy { get; set; }
        public int SortingMode { get; set; }

    }
}
