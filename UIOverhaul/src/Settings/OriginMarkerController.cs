using UnityEngine;

namespace UIOverhaul.Settings
{
    /// <summary>
    /// A small cross on the ground at the world origin, so the user can tell where coordinates
    /// (and saved positions) are measured from. Shown or hidden by the settings.
    /// </summary>
    public class OriginMarkerController : MonoBehaviour
    {
        private const float ArmLength = 0.5f;
        private const float ArmWidth = 0.04f;

        private static OriginMarkerController _instance;

        public static void Init()
        {
            if (_instance != null) return;
            var go = new GameObject("[OriginMarker]");
            _instance = go.AddComponent<OriginMarkerController>();
            AddArm(go.transform, "X", new Vector3(ArmLength, 0.002f, ArmWidth), new Color(0.85f, 0.2f, 0.2f));
            AddArm(go.transform, "Z", new Vector3(ArmWidth, 0.002f, ArmLength), new Color(0.2f, 0.4f, 0.9f));
            Refresh();
        }

        public static void Refresh()
        {
            if (_instance == null) return;
            _instance.gameObject.SetActive(SettingsService.Instance.ShowOriginMarker);
        }

        private void OnDestroy()
        {
            if (_instance == this) _instance = null;
        }

        private static void AddArm(Transform parent, string name, Vector3 size, Color color)
        {
            var arm = new GameObject("OriginArm" + name);
            arm.transform.SetParent(parent, false);
            // Lifted a hair above the ground so it does not flicker against ground areas.
            arm.transform.localPosition = new Vector3(0f, 0.003f, 0f);
            arm.transform.localScale = size;
            arm.AddComponent<MeshFilter>().sharedMesh = SceneObjectFactory.BoxMesh();
            var renderer = arm.AddComponent<MeshRenderer>();
            renderer.material = new Material(Shader.Find("Unlit/Color")) { color = color };
        }
    }
}
