using System;
using UnityEngine;

namespace UIOverhaul
{
    public enum CADViewMode
    {
        View2D,
        View3D
    }

    /// <summary>
    /// The main camera as a CAD view: a plan view (orthographic, straight down) and a tilted
    /// perspective view of the same ground point.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class CADCameraController : MonoBehaviour
    {
        private const float PlanHeight = 500f;
        private const float Pitch3D = 50f;

        // Plan view: the visible ground height; 3D view: the camera's distance from the origin.
        // One value for both, so a switch keeps about the same area in view.
        private const float Distance = 30f;

        private Camera _camera;

        public CADViewMode CurrentMode { get; private set; } = CADViewMode.View2D;

        public event Action<CADViewMode> OnModeChanged;

        private void Awake()
        {
            _camera = GetComponent<Camera>();
            Apply();
        }

        public void SwitchMode(CADViewMode mode)
        {
            // Listeners (the top bar's toggle) write back into the toggle, so a repeated request
            // must not fire again.
            if (mode == CurrentMode) return;
            CurrentMode = mode;
            Apply();
            OnModeChanged?.Invoke(mode);
        }

        private void Apply()
        {
            if (CurrentMode == CADViewMode.View2D)
            {
                _camera.orthographic = true;
                _camera.orthographicSize = Distance * 0.5f;
                transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                // High above the ground so tall models never cross the near plane.
                transform.position = Vector3.up * PlanHeight;
                _camera.farClipPlane = PlanHeight * 2f;
            }
            else
            {
                _camera.orthographic = false;
                _camera.fieldOfView = 60f;
                Quaternion rot = Quaternion.Euler(Pitch3D, 0f, 0f);
                transform.rotation = rot;
                transform.position = -(rot * Vector3.forward * Distance);
                _camera.farClipPlane = Distance * 10f;
            }
        }
    }
}
