using UnityEngine;
using LandaDex.Commands;

namespace LandaDex {
    /// <summary>
    /// Test trigger that forwards a left click, or a single touch not over a UI element, to the
    /// select-or-deselect handler.
    /// </summary>
    public class CommandManagerTests : MonoBehaviour {

        public UserInput _Input;
        public KeyCode SelectKey;
        public KeyCode DeSelectKey;



        // Update is called once per frame
        void Update() {
            
            // SelectKey and DeSelectKey are not read here; only mouse button 0 and a touch's first
            // frame drive selection, so a held finger selects once.
            if (Input.GetMouseButtonDown(0) || (Input.touchCount == 1 && Input.GetTouch(0).phase == TouchPhase.Began && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId)) ) {
                _Input.OnSelectOrDeselectObjectPressed();
            }
            
        }
    }
    
}
