/*
 * Instantiates one of two prefabs under a parent, choosing the prefab by a boolean reference each
 * time Spawn is called.
 */
using UnityEngine;
using VelteVio.ScriptableArchitecture.Variables;


namespace VelteVio.ScriptableArchitecture.Components
{
    public class ConditionalSpawner : MonoBehaviour
    {
        [SerializeField] private BoolReference condition = default;
        [SerializeField] private GameObject whenFalse = default;
        [SerializeField] private GameObject whenTrue = default;
        [SerializeField] private Transform parent = default;

        public void Spawn()
        {
            var go = !condition ? whenFalse : whenTrue;
            // If the chosen prefab is unassigned, nothing is spawned.
            if (go != null)
            {
                _ = Instantiate(go, parent);
            }
        }
    }
}
