/*
 * Instantiates a prefab on Execute and destroys that instance on Undo; a null prefab makes both do
 * nothing.
 */
using UnityEngine;

namespace LandaDex.Commands
{
    /// <summary>Instantiates a prefab; undo destroys that copy.</summary>
    public class SpawnPrefabCommand : ICommand
    {
        private readonly GameObject _prefab;
        private GameObject _spawned;

        public SpawnPrefabCommand(GameObject prefab)
        {
            _prefab = prefab;
        }

        public void Execute()
        {
            if (_prefab == null) return;
            // A second Execute overwrites this reference, so Undo destroys only the latest copy.
            _spawned = Object.Instantiate(_prefab);
        }

        public void Undo()
        {
            if (_spawned != null) Object.Destroy(_spawned);
            _spawned = null;
        }
    }
}
