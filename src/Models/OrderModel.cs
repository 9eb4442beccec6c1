/*
 * OrderModel is an order header: customer, delivery, handling names and a finished flag, plus its
 * lines. The properties marked Ignore (selection, header and footer text, rows) are not stored in
 * SQLite. The rows must be loaded and saved separately. The constructor creates only the empty row
 * list.
 */
using SQLite;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Logistik.Models
{
    public sealed class OrderModel
    {

        #region Public Member
        public string OrderNo { get; set; }
        public string CustomerNo { get; set; }
        public string CustomerName { get; set; }
        public string CustomerEmail { get; set; }
        public string Dispatcher { get; set; }
        public string Info { get; set; }
        public bool IsFinished { get; set; }
        public string serverResponse { get; set; }
        public DateTime DeliveryDate { get; set; }

        /// <summary>
        /// IsSelected is in-memory selection state, so it is false again after a reload.
        /// </summary>
        [Ignore]
        public bool IsSelected { get; set; }

        /// <summary>
        /// OrderHeader and OrderFooter are not initialized, so they are null until assigned.
        /// </summary>
        [Ignore]
        public String[] OrderHeader { get; set; }
        [Ignore]
        public String[] OrderFooter { get; set; }

        /// <summary>
        /// OrderRows starts as an empty list. Because it is not stored, it is empty after a reload
        /// until filled again.
        /// </summary>
        [Ignore]
        public List<OrderLineModel> OrderRows { get; set; }

        #endregion

        #region New Properties

        public string WayOfDelivery { get; set; }
        public bool IsEmptyRows { get; set; }
        public string Info2 { get; set; }
        /// <summary>
        /// LockedBy, PickedBy and DeliveredBy are plain strings that default to null.
        /// </summary>
        public string LockedBy { get; set; }
        public string PickedBy { get; set; }
        public string DeliveredBy { get; set; }
        #endregion


        public OrderModel()
        {
            OrderRows = new List<OrderLineModel>();
        }

    }
}
