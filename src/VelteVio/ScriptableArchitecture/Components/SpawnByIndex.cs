/*
 * Instantiates a prefab chosen from a serialized array by an integer reference, under an optional
 * parent. Spawn resolves the prefab through GetPrefab, which applies the out-of-bounds policy. If
 * no prefab is resolved, nothing is created.
 */
using UnityEngine;
using VelteVio.ScriptableArchitecture.Variables;


namespace VelteVio.ScriptableArchitecture.Components
{
    public class SpawnByIndex : MonoBehaviour
    {
        [SerializeField] private GameObject[] prefabs = default;
        [SerializeField] private Transform parent = default;
        [SerializeField] private IntReference index = default;
        [SerializeField] private IndexMode outOfBounds = default;

        public enum IndexMode
        {
            Ignore,
            Clamp,
            Wrap
        }

        public void Spawn()
        {
            var prefab = GetPrefab();
            if (prefab != null)
            {
                Instantiate(prefab, parent);
            }
        }

        private GameObject GetPrefab()
        {
            // An empty array returns null under every policy, which also keeps Wrap's modulo from
            // dividing by zero.
            if (prefabs.Length == 0) return null;

            var i = index;
            switch (outOfBounds)
            {
                // Ignore is the default policy because it is the enum's first value. An index
                // outside 0 to Length - 1 spawns nothing.
                case IndexMode.Ignore:
                    if (i < 0 || i >= prefabs.Length) return null;
                    break;
                case IndexMode.Clamp:
                    return prefabs[Mathf.Clamp(i, 0, prefabs.Length - 1)];
                // With 4 prefabs and index -1, -1 / 4 truncates to 0, so i gains 1 * 4 = 4 and
                // becomes 3, and 3 % 4 stays 3, the last prefab.
                case IndexMode.Wrap:
                    if (i < 0) i += (1 - i / prefabs.Length) * prefabs.Length;  // only safer alternative to `(i + prefabs.Length) % prefabs.Length`
                    i %= prefabs.Length;
                    break;
                default:
                    return null;
            }
            return prefabs[i];
        }
    }
}
