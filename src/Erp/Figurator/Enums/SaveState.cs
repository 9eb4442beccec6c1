/*
 * States for saving an address: none, new, update or delete.
 */
namespace Logistik.Erp.Figurator.Enums
{
    public enum SaveState
    {
        NullState,
        SaveNewAddress,
        UpdateAddress,
        DeleteAddress
    }
}
