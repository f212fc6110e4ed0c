/*
 * Caches a component lookup in the caller's reference, fetching only when it is empty.
 */
using UnityEngine;

public static class GetComponentExtension
{
    public static T GetComponent<T>(this GameObject gameObject, ref T component) where T : Component
    {
        // Unity's bool check treats destroyed components as missing, so they are looked up again.
        if (component)
        {
            return component;
        }

        return component = gameObject.GetComponent<T>();
    }
}
