/*
 * Lets a serialized field hold either a value of its own or a link to a shared variable asset, and
 * be read or written the same way in both cases. Reference<T, TVariable> keeps both the constant
 * and the variable and routes Value through useConstant. Each of the five typed subclasses
 * converts implicitly from its plain type into a constant reference, and through the base back to
 * that type.
 */
using System;
using UnityEngine;

namespace VelteVio.ScriptableArchitecture.Variables
{
    /// <summary>
    /// Either a constant set in place or a shared variable asset. useConstant picks which one
    /// Value reads and writes.
    /// </summary>
    [Serializable]
    public abstract class Reference<T, TVariable>
        where TVariable : Variable<T>
    {
        /// <summary>
        /// Defaults to false, so the parameterless constructor yields a reference that reads and
        /// writes variable, which must then be assigned or Value throws a NullReferenceException.
        /// </summary>
        [SerializeField] private bool useConstant;
        [SerializeField] private T constantValue;
        [SerializeField] private TVariable variable;

        protected Reference()
        {
        }

        /// <summary>
        /// A reference made from a plain value uses it as its constant.
        /// </summary>
        protected Reference(T value)
        {
            useConstant = true;
            constantValue = value;
        }

        public T Value
        {
            // In variable mode the value lives in the shared asset, so a write is seen by every
            // reference to that asset; in constant mode it changes only this reference.
            get { return useConstant ? constantValue : variable.Value; }
            set
            {
                if (useConstant)
                    constantValue = value;
                else
                    variable.Value = value;
            }
        }

        /// <summary>
        /// Lets a reference be used where T is expected, as in bool b = submitScore; a null
        /// reference throws here.
        /// </summary>
        public static implicit operator T(Reference<T, TVariable> reference)
        {
            return reference.Value;
        }
    }

    [Serializable]
    public class IntReference : Reference<int, IntVariable>
    {
        public IntReference()
        {
        }

        public IntReference(int value) : base(value)
        {
        }

        /// <summary>
        /// An int assigned to an IntReference field becomes a new constant reference, replacing any
        /// link to a variable rather than writing through it.
        /// </summary>
        public static implicit operator IntReference(int value)
        {
            return new IntReference(value);
        }
    }

    [Serializable]
    public class LongReference : Reference<long, LongVariable>
    {
        public LongReference()
        {
        }

        public LongReference(long value) : base(value)
        {
        }

        public static implicit operator LongReference(long value)
        {
            return new LongReference(value);
        }
    }

    [Serializable]
    public class FloatReference : Reference<float, FloatVariable>
    {
        public FloatReference()
        {
        }

        public FloatReference(float value) : base(value)
        {
        }

        public static implicit operator FloatReference(float value)
        {
            return new FloatReference(value);
        }
    }

    [Serializable]
    public class BoolReference : Reference<bool, BoolVariable>
    {
        public BoolReference()
        {
        }

        public BoolReference(bool value) : base(value)
        {
        }

        public static implicit operator BoolReference(bool value)
        {
            return new BoolReference(value);
        }
    }

    [Serializable]
    public class StringReference : Reference<string, StringVariable>
    {
        public StringReference()
        {
        }

        public StringReference(string value) : base(value)
        {
        }

        public static implicit operator StringReference(string value)
        {
            return new StringReference(value);
        }
    }
}
