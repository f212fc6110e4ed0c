using UnityEngine;
using Object = UnityEngine.Object;

namespace VelteVio.ScriptableArchitecture.Contexts
{
    /// <summary>
    /// Makes the value a Context hands out. A struct, so the Context can create one without
    /// allocating.
    /// </summary>
    public interface IFactory<T>
    {
        T Create();
    }

    /// <summary>
    /// Shared asset that lazily makes its value with TFactory on first read and keeps it until it
    /// is gone (a destroyed UnityEngine.Object counts as gone) or set to something else.
    /// </summary>
    public abstract class Context<T, TFactory> : ScriptableObject
        where T : class
        where TFactory : struct, IFactory<T>
    {
        private T value;

        public T Value
        {
            get
            {
                if (IsNull(value))
                {
                    value = new TFactory().Create();
                }
                return value;
            }
            set => this.value = value;
        }

        /// <summary>
        /// Uses Unity's null check for engine objects, so a destroyed object is made again.
        /// </summary>
        private static bool IsNull(T obj)
        {
            return obj is Object unityObject ? unityObject == null : obj == null;
        }
    }
}
