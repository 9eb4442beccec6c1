using System;
using System.Collections.Generic;
using Logistik.Helpers;
using OO4Service;

namespace Logistik.Models.OrderEntry.View
{
    /// <summary>
    /// An order as the order-entry screens work with it: loaded from the server or built from the
    /// rows being entered.
    /// </summary>
    public class Order
    {
        public int Id { get; set; }

        public string OrderNr { get; set; }

        public OrderHead OrderHead { get; set; }

        public List<OrderLine> OrderLines { get; set; }

        public Order()
        {
            OrderLines = new List<OrderLine>();
        }

        /// <summary>
        /// The order of a server answer: number, head and rows. The head is built without the
        /// customer; a loaded order is kept on the device under a new Id, so Id stays 0.
        /// </summary>
        public static Order CreateOrderFromRequest(GetOrderResponse resp)
        {
            var order = new Order
            {
                OrderNr = resp.OrderHead?.OrderNr.ToString(),
                OrderHead = resp.OrderHead != null ? OrderHead.CreateOrderHeadFromResponse(resp, null) : null
            };
            order.OrderLines = OrderLine.CreateOrderLinesFromResponse(resp, order.Id);
            return order;
        }

        /// <summary>
        /// One row of the order being entered, or of a package of a loaded order.
        /// </summary>
        public class OrderLine
        {
            public int Id { get; set; }

            public int OrderId { get; set; }

            /// <summary>
            /// A new line has none (-1) and gets the next row number when it is stored.
            /// </summary>
            public int RowNumber { get; set; } = -1;

            public int GalbemexRowNumber { get; set; }

            /// <summary>
            /// A new line (as the quantity screen makes it) is an article row.
            /// </summary>
            public Defs.TypeOfRow RowType { get; set; } = Defs.TypeOfRow.art;

            public string ArtNr { get; set; }

            public string Description { get; set; }

            public string TextRow { get; set; }

            public string Unit { get; set; }

            public decimal? QuantityOrdered { get; set; }

            public decimal? GalbemexPrice { get; set; }

            public decimal? Price { get; set; }

            public decimal? Discount { get; set; }

            public OrderHelper.DiscountModel.DiscountType DiscountType { get; set; }

            public decimal? CalculatedPrice { get; set; }

            public decimal? TotalSumma { get; set; }

            public string Currency { get; set; }

            public decimal? Weight { get; set; }

            public string GroupNr { get; set; }

            public string GroupName { get; set; }

            public int KolliNr { get; set; }

            /// <summary>
            /// A row of a package: its article, quantity and order row, in package kolliNr.
            /// </summary>
            public static OrderLine CreateOrderLinesForKolli(GetPackageRowResponse row, int kolliNr)
            {
                return new OrderLine
                {
                    ArtNr = row.ArticleNr,
                    Description = row.ArticleName,
                    QuantityOrdered = row.Quantity,
                    GalbemexRowNumber = row.Order_Row_Nr,
                    RowType = Defs.TypeOfRow.art,
                    KolliNr = kolliNr
                };
            }

            /// <summary>
            /// The rows of a loaded order, linked to orderId. The server's price is both the
            /// original and the row price; a row discount is a percentage.
            /// </summary>
            public static List<OrderLine> CreateOrderLinesFromResponse(GetOrderResponse resp, int orderId)
            {
                var lines = new List<OrderLine>();
                if (resp.OrderRows == null)
                    return lines;

                foreach (var row in resp.OrderRows)
                {
                    var line = new OrderLine
                    {
                        OrderId = orderId,
                        RowNumber = row.RowNr,
                        GalbemexRowNumber = row.RowNr,
                        RowType = row.IsTextRow ? Defs.TypeOfRow.Text : Defs.TypeOfRow.art,
                        ArtNr = row.ArticleNr,
                        Description = row.Text,
                        Unit = row.Unit,
                        QuantityOrdered = row.QtyOrdered,
                        GalbemexPrice = row.Price,
                        Price = row.Price,
                        Discount = row.DiscountPercent,
                        DiscountType = row.DiscountPercent.GetValueOrDefault() != 0 ? OrderHelper.DiscountModel.DiscountType.Percent : OrderHelper.DiscountModel.DiscountType.None
                    };
                    line.CalculatedPrice = OrderHelper.CalcPriceAfterDiscount(line.Price, line.Discount, line.DiscountType);
                    line.TotalSumma = OrderHelper.CalcRowTotalAfterChanged(line, line.QuantityOrdered.GetValueOrDefault());
                    lines.Add(line);
                }
                return lines;
            }
        }
    }
}
