using UIOverhaul.UI.Shell;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UIOverhaul
{
    /// <summary>
    /// The program's start, in place of a scene: the main camera, then the shell, which shows the
    /// login screen. The shell comes second because it colours the main camera for its theme and
    /// its top bar wires the 2D/3D toggle to the camera's controller when it is built.
    /// </summary>
    public static class AppBootstrap
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Start()
        {
            if (Camera.main == null)
            {
                var camera = new GameObject("Main Camera") { tag = "MainCamera" };
                camera.AddComponent<Camera>();
                camera.AddComponent<CADCameraController>();
            }
            // The tools ask the event system whether the pointer is over any UI, dialogs included,
            // so a click on a dialog never reaches the model behind it.
            if (EventSystem.current == null) new GameObject("EventSystem").AddComponent<EventSystem>();
            _ = AppShell.Instance;
            // The bar over the selection follows the selection from the shell's start on.
            UI.SelectionActionBar.EnsureExists();
        }
    }
}
