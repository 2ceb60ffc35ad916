using System.Collections.Generic;
using UIOverhaul.Selection;

namespace UIOverhaul.Commands
{
    /// <summary>A change of selection, kept as the sets before and after.</summary>
    public class SelectionCommand : ICommand
    {
        private readonly HashSet<SceneObject> _previous;
        private readonly HashSet<SceneObject> _next;

        // Copies, so a caller that keeps editing its sets can't rewrite history.
        public SelectionCommand(IEnumerable<SceneObject> previous, IEnumerable<SceneObject> next)
        {
            _previous = new HashSet<SceneObject>(previous ?? new SceneObject[0]);
            _next = new HashSet<SceneObject>(next ?? new SceneObject[0]);
        }

        public void Execute() => SelectionManager.Instance.SetSelection(_next);
        public void Undo() => SelectionManager.Instance.SetSelection(_previous);

        /// <summary>Callers skip no-op commands so they don't fill the undo history.</summary>
        public bool IsNoOp() => _previous.SetEquals(_next);
    }
}
