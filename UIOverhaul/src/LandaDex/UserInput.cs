using UnityEngine;

namespace LandaDex.Commands
{
    /// <summary>
    /// Picks the object under the mouse. Selecting and deselecting go through the command manager
    /// so the test scene can undo a selection like any other action.
    /// </summary>
    public class UserInput : MonoBehaviour
    {
        public GameObject SelectedObject { get; private set; }

        public void OnSelectOrDeselectObjectPressed()
        {
            Camera cam = Camera.main;
            GameObject hitObject = null;
            if (cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
                hitObject = hit.collider.gameObject;

            // A click on the already selected object, or on nothing with nothing selected,
            // changes nothing and would only add an empty undo step.
            if (hitObject == SelectedObject) return;
            NewCommandManager.instance.AddCommand(new SelectCommand(this, hitObject));
        }

        private class SelectCommand : ICommand
        {
            private readonly UserInput _input;
            private readonly GameObject _next;
            private GameObject _previous;

            public SelectCommand(UserInput input, GameObject next)
            {
                _input = input;
                _next = next;
            }

            public void Execute()
            {
                _previous = _input.SelectedObject;
                _input.SelectedObject = _next;
            }

            public void Undo() => _input.SelectedObject = _previous;
        }
    }
}
