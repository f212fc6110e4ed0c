/*
 * Int variable computed as the length of another array variable's current value, giving 0 when the
 * source or its array is null.
 */
using UnityEngine;

namespace VelteVio.ScriptableArchitecture.Variables.Computed
{
    public abstract class ArrayLength<T, TVariable> : IntVariable, IComputedValue<int>
        where TVariable : ArrayVariable<T>
    {
        [SerializeField] private TVariable source;

        public int Compute()
        {
            return source?.Value?.Length ?? 0;
        }
    }
}
