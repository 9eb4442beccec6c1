/*
 * Declares an end-of-edit callback taking a position, and an adapter contract that swaps two items
 * and tracks mMobileCellPosition.
 */
namespace Logistik.Adapters
{
    public delegate void EndEditMode(object sender, int pos);

    public interface IDraggableListAdapter
    {
        int mMobileCellPosition { get; set; }

        void SwapItems(int from, int to);
    }
}
