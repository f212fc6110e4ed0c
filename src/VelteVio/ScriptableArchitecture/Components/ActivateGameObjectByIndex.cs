/*
 * Shows one GameObject picked from a serialized array by an integer reference, and can also switch
 * the other entries off. Select gets the entry through GetObject, which applies the out-of-bounds
 * policy. If no entry is resolved, no active state changes.
 */
using UnityEngine;
using VelteVio.ScriptableArchitecture.Variables;


namespace VelteVio.ScriptableArchitecture.Components
{
    public class ActivateGameObjectByIndex : MonoBehaviour
    {
        [SerializeField] private GameObject[] objects = default;
        [SerializeField] private IntReference index = default;
        [SerializeField] private IndexMode outOfBounds = default;
        [SerializeField] private bool deactivateOthers = true;

        public enum IndexMode
        {
            Ignore,
            Clamp,
            Wrap
        }

        public void Select()
        {
            var selection = GetObject();
            // Each non-null entry is set active only when it is the selection, so the selection
            // ends up on and the others off.
            if (selection != null && deactivateOthers)
            {
                foreach (var o in objects)
                {
                    if (o != null)
                    {
                        o.SetActive(o == selection);
                    }
                    else
                    {
                        selection.SetActive(true);
                    }
                }
            }
            else if (selection != null)
            {
                selection.SetActive(true);
            }
        }

        private GameObject GetObject()
        {
            // An empty array returns null under every policy, which also keeps Wrap's modulo from
            // dividing by zero.
            if (objects.Length == 0) return null;

            var i = index;
            switch (outOfBounds)
            {
                case IndexMode.Ignore:
                    if (i < 0 || i >= objects.Length) return null;
                    break;
                case IndexMode.Clamp:
                    return objects[Mathf.Clamp(i, 0, objects.Length - 1)];
                // With 3 objects and index -4, -4 / 3 truncates to -1, so i gains 2 * 3 = 6 and
                // becomes 2, and 2 % 3 stays 2.
                case IndexMode.Wrap:
                    if (i < 0) i += (1 - i / objects.Length) * objects.Length;  // only safer alternative to `(i + objects.Length) % objects.Length`
                    i %= objects.Length;
                    break;
                default:
                    return null;
            }
            return objects[i];
        }
    }
}
