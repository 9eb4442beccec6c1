/*
 * Callback contract that receives a new decimal quantity when it changes.
 */
namespace Logistik.Erp.Figurator.Fragments
{
    public interface QuantityChangeListener
    {
        void OnQuantityChange(decimal quantity);
    }
}
