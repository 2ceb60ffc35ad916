/*
 * Each press of SpawnKey wraps prefabToSpawn in a new SpawnPrefabCommand and passes it to the
 * shared NewCommandManager instance through AddCommand.
 */
using UnityEngine;
using LandaDex.Commands;

namespace LandaDex
{
    public class SpawnObjectCommandTest : MonoBehaviour
    {
        public GameObject prefabToSpawn;
        public KeyCode SpawnKey;
        
        void Update()
        {
            // GetKeyDown is true only on the frame the key goes down, so holding the key spawns
            // once.
            if (Input.GetKeyDown(SpawnKey)) // Example key to trigger spawn
            {
                SpawnObject();
            }
        }

        private void SpawnObject()
        {
            NewCommandManager.instance.AddCommand(new SpawnPrefabCommand(prefabToSpawn));
        }
    }
}
