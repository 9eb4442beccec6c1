/*
 * Works out how many decimals a quantity should show for its unit. When Figurator is active, the
 * count comes from FiguratorController. Otherwise it comes from the application's unit table. A
 * further helper takes the largest count across order lines.
 */
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.ProductTransferJournals.Models;
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product;
using static Logistik.OOApplication;
using Logistik.Erp.Figurator;
using Logistik.Models;
using Logistik.Helpers;
using Logistik.Common.Enums;
using static Logistik.Models.OrderEntry.View.Order;

namespace Logistik.Common.Helpers
{
    public static class UnitHelper
    {
        /// <summary>
        /// Reads a property named "Unit" by reflection, so any object works. If that property is
        /// missing or null, the exception is caught and null is returned.
        /// </summary>
        public static int? NrOfDecimalsFromArticle(this object ob)
        {
            var units = OOApplicationData.Instance.UnitTabel;
            try
            {
                string unit = ob.GetType().GetProperty("Unit").GetValue(ob, null).ToString();

                if (ErpHelper.IsFiguratorActive)
                {
                    var type = ob.GetType();
                    // These are exact type checks, so a subclass of a listed type does not match
                    // and falls through to return 2.
                    if (type == typeof(DpabProduct)) return FiguratorController.GetDecimalsForUnit(unit);
                    if (type == typeof(OrderLineModel)) return FiguratorController.GetDecimalsForUnit(unit);
                    if (type == typeof(ProductDeliveryModel)) return FiguratorController.GetDecimalsForUnit(unit);
                    if (type == typeof(PurchaseLineModel)) return FiguratorController.GetDecimalsForUnit(unit);
                    if (type == typeof(ProductTransferJournalLine)) return FiguratorController.GetDecimalsForUnit(unit);
                    return 2;
                }
                else
                {
                    // Unit codes are compared case-insensitively through ToUpper. When no code
                    // matches, FirstOrDefault gives the default of NrOfDecimals rather than null.
                    return (from x in units where x.Code.ToUpper() == unit.ToUpper() select x.NrOfDecimals).FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                //Can be null-value
            }

            return null;
        }

        public static int? NrOfDecimalsFromArticle(this DpabProduct product, TypeOfUnit typeOfUnit)
        {
            string unit;

            switch (typeOfUnit)
            {
                case TypeOfUnit.Stock:
                    // Uses the setup's unit when it is not blank and falls back to BaseUnit
                    // otherwise. For example, a product with no StockSetup uses BaseUnit. The same
                    // applies to Sales and Purchase.
                    unit = !string.IsNullOrWhiteSpace(product.StockSetup?.FK_UnitId) ? product.StockSetup?.FK_UnitId : product.BaseUnit;
                    return FiguratorController.GetDecimalsForUnit(unit);
                case TypeOfUnit.Sales:
                    unit = !string.IsNullOrWhiteSpace(product.SalesSetup?.FK_UnitId) ? product.SalesSetup?.FK_UnitId : product.BaseUnit;
                    return FiguratorController.GetDecimalsForUnit(unit);
                case TypeOfUnit.Purchase:
                    unit = !string.IsNullOrWhiteSpace(product.PurchaseSetup?.FK_UnitId) ? product.PurchaseSetup?.FK_UnitId : product.BaseUnit;
                    return FiguratorController.GetDecimalsForUnit(unit);
                default:
                    unit = !string.IsNullOrWhiteSpace(product.BaseUnit) ? product.BaseUnit : "";
                    // Only this branch guards against a blank BaseUnit. The other cases pass it
                    // through even when it is blank.
                    if (string.IsNullOrWhiteSpace(unit)) return 2;
                    else return FiguratorController.GetDecimalsForUnit(unit);
            }
        }

        /// <summary>
        /// Rows whose decimals resolve to null are skipped. An empty list, or one where no row
        /// resolves, gives 0. For example, rows giving 2, null and 3 return 3.
        /// </summary>
        public static int GetMaxDecimalsFromRows(List<OrderLine> orderLines)
        {
            var decimalValues = new List<int>();
            foreach (var decimalValue in orderLines)
            {
                var unitDecimals = NrOfDecimalsFromArticle(decimalValue);
                if (unitDecimals != null)
                {
                    decimalValues.Add((int)unitDecimals);
                }

            }

            return decimalValues.Any() ? decimalValues.Max() : 0;
        }
    }
}
