using WinDocky;

namespace VALVIDEX
{
    public static class DragDropStateExtensions
    {
        /// <summary>
        /// True once a drop zone has claimed the event: it marks the state Dragging (hover) or
        /// Dropped (drop taken), which stops later handlers in the chain from acting on it.
        /// </summary>
        public static bool IsUsed(this DragDropState state) => state is DragDropState.Dragging or DragDropState.Dropped;
    }
}
