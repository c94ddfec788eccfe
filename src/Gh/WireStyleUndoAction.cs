using Eel.Core;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;

namespace Eel.Gh
{
    /// <summary>
    /// One undo step over a single wire's style: undo puts back the style from before the
    /// edit, redo the one after. A null style means the wire had none.
    /// </summary>
    internal sealed class WireStyleUndoAction : GH_UndoAction
    {
        private readonly WireKey _key;
        private readonly WireStyle _before;
        private readonly WireStyle _after;

        public WireStyleUndoAction(WireKey key, WireStyle before, WireStyle after)
        {
            _key = key;
            _before = before?.Clone();
            _after = after?.Clone();
        }

        protected override void Internal_Undo(GH_Document doc) => Put(doc, _before);

        protected override void Internal_Redo(GH_Document doc) => Put(doc, _after);

        private void Put(GH_Document doc, WireStyle style)
        {
            // A copy goes into the store, so later edits there never reach this record.
            DocumentBinder.For(doc)?.Set(_key, style?.Clone());
            Instances.ActiveCanvas?.Invalidate();
        }
    }
}
