// Stand-in for the LandaDex test scene file, which the player loads with `--scene landadex` instead
// of the planner's start: a camera looking down, two boxes to pick, an inactive prefab box as the
// spawn template and the LandaDex triggers wired to them. It logs each change of the selection and
// of the number of spawned copies, so a user sees what the triggers do.
using System.Linq;
using LandaDex;
using LandaDex.Commands;
using UnityEngine;

namespace UnityPlayer
{
    public class LandaDexScene : MonoBehaviour
    {
        private UserInput _input;
        private string _copyName;
        private GameObject _selected;
        private int _copies;

        public static void Load()
        {
            // Orthographic, 5 m each side of the centre: 108 pixels a metre on the 1920x1080 screen,
            // so Box A lies at (636, 540) and Box B at (1284, 540).
            var cam = new GameObject("Main Camera") { tag = "MainCamera" }.AddComponent<Camera>();
            cam.orthographic = true;
            cam.transform.position = new Vector3(0f, 10f, 0f);
            cam.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            Box("Box A", -3f);
            Box("Box B", 3f);
            var prefab = Box("Prefab Box", 0f);
            prefab.SetActive(false);

            var input = new GameObject("UserInput").AddComponent<UserInput>();
            new GameObject("CommandManagerTests").AddComponent<CommandManagerTests>()._Input = input;
            var spawner = new GameObject("SpawnObjectCommandTest").AddComponent<SpawnObjectCommandTest>();
            spawner.prefabToSpawn = prefab;
            spawner.SpawnKey = KeyCode.F5;
            new GameObject("NewCommandManager").AddComponent<NewCommandManager>();

            var scene = new GameObject("[LandaDexScene]").AddComponent<LandaDexScene>();
            scene._input = input;
            scene._copyName = prefab.name + "(Clone)";
        }

        private static GameObject Box(string name, float x)
        {
            var box = new GameObject(name);
            box.transform.position = new Vector3(x, 0.5f, 0f);
            box.AddComponent<BoxCollider>();
            return box;
        }

        private void LateUpdate()
        {
            if (_input.SelectedObject != _selected)
            {
                _selected = _input.SelectedObject;
                Debug.Log("[LandaDex] selected: " + (_selected != null ? _selected.name : "nothing"));
            }
            // Copies of the inactive template are inactive too, as in Unity.
            int copies = FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None).Count(g => g.name == _copyName);
            if (copies != _copies) Debug.Log("[LandaDex] copies: " + (_copies = copies));
        }
    }
}
