using Eel.Core;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;

namespace Eel.Gh
{
    /// <summary>
    /// One undo step over a whole document's wire styling: the store as it was before the
    /// edit and as it was after, each serialised.
    /// </summary>
    internal sealed class WireStoreUndoAction : GH_UndoAction
    {
        private readonly string _before;
        private readonly string _after;

        public WireStoreUndoAction(string before, string after)
        {
            _before = before;
            _after = after;
        }

        protected override void Internal_Undo(GH_Document doc) => Restore(doc, _before);

        protected override void Internal_Redo(GH_Document doc) => Restore(doc, _after);

        private static void Restore(GH_Document doc, string serialised)
        {
            DocumentBinder.For(doc)?.Restore(serialised);
            Instances.ActiveCanvas?.Invalidate();
        }
    }
}
