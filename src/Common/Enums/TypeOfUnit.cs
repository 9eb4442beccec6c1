/*
 * Unit kinds with fixed values: stock 0, sales 1, purchase 2.
 */
namespace Logistik.Common.Enums
{
    public enum TypeOfUnit
    {
        Stock = 0,
        Sales = 1,
        Purchase = 2
    }
}
