namespace MineVik.MineVik.Droid
{
    /// <summary>
    /// An adapter whose rows can be dragged: the row at mMobileCellPosition is the one being
    /// moved, SwapItems moves an item of the items source to another row, and
    /// NotifyDataSetChanged redraws the rows.
    /// </summary>
    public interface IDraggableListAdapter
    {
        int mMobileCellPosition { get; set; }

        void SwapItems(int indexOne, int indexTwo);

        void NotifyDataSetChanged();
    }
}
