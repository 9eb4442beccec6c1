/*
 * Formats product quantities and chooses which unit a product uses, depending on whether it is
 * being purchased, sold or held in stock, falling back to the product's base unit.
 */
using Dpab.Figurator.Libs.Shared.Features.Journal.Stock.Product;
using Logistik.Common.Enums;
using Logistik.Common.Helpers;
using Logistik.Helpers;

namespace Logistik.Erp.Figurator
{
    public static class FiguratorUnitHelper
    {
        public static string GetDecimalAsString(decimal decval, DpabProduct product, TypeOfUnit typeOfUnit)
        {
            // The decimal count comes from the product together with the unit kind, so one value
            // can be rendered with a different precision for purchase, sales or stock.
            return SVCultureInvaraint.ToString_With_Predefinied_Decimals(decval, UnitHelper.NrOfDecimalsFromArticle(product, typeOfUnit));
        }

        public static string GetUnit(DpabProduct product, TypeOfUnit typeOfUnit)
        {
            switch (typeOfUnit)
            {
                case TypeOfUnit.Purchase:
                    // A missing setup and a blank unit id both fall back to the base unit; the
                    // sales and stock cases follow the same rule.
                    return string.IsNullOrWhiteSpace(product.PurchaseSetup?.FK_UnitId) ? product.BaseUnit : product.PurchaseSetup?.FK_UnitId;
                case TypeOfUnit.Sales:
                    return string.IsNullOrWhiteSpace(product.SalesSetup?.FK_UnitId) ? product.BaseUnit : product.SalesSetup?.FK_UnitId;
                case TypeOfUnit.Stock:
                    return string.IsNullOrWhiteSpace(product.StockSetup?.FK_UnitId) ? product.BaseUnit : product.StockSetup?.FK_UnitId;
                // Any other unit kind uses the base unit directly.
                default:
                    return product.BaseUnit;
            }
        }
    }
}
