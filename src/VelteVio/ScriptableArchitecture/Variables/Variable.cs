/*
 * Defines ScriptableObject variables as a non-generic base for untyped access and change events,
 * plus a typed base that stores the value. Outside play mode, reads and writes use the serialized
 * default. In play mode they use a runtime copy, which is seeded from the default when the asset
 * is enabled. A subclass that implements IComputedValue of its own type becomes computed. Reads on
 * it call Compute, while writes and listener subscriptions are refused and an error is logged.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace VelteVio.ScriptableArchitecture.Variables
{
    public abstract class Variable : ScriptableObject
    {
        public abstract event UnityAction ValueChanged;

        public abstract Type Type { get; }
        public abstract object UntypedValue { get; set; }
        public abstract bool IsComputed { get; }
    }

    public abstract class Variable<T> : Variable
    {
        private IComputedValue<T> computedSelf;

        protected Variable()
        {
            // This is cached once at construction, so IsComputed depends only on the concrete
            // class.
            computedSelf = this as IComputedValue<T>;
        }

        [SerializeField] private T defaultValue;

        private bool hasRuntimeValue;
        private T runtimeValue;

        [SerializeField] private bool debug;

        public sealed override Type Type => typeof(T);

        protected virtual System.Collections.Generic.IEqualityComparer<T> EqualityComparer =>
            System.Collections.Generic.EqualityComparer<T>.Default;

        public override bool IsComputed => computedSelf != null;

        public override object UntypedValue
        {
            get { return Value; }
            set
            {
                // Null stores default(T). A non-null value of another type only logs a warning and
                // leaves the value unchanged.
                if (value == null || value is T)
                    Value = value is T typed ? typed : default(T);
                else
                    Debug.LogWarning(
                        $"Trying to assign a value of type {value?.GetType()} to a variable of type {Type}",
                        this);
            }
        }

        public override event UnityAction ValueChanged
        {
            add
            {
                if (IsComputed)
                {
                    Debug.LogError($"{name} is a computed variable. ValueChanged event will not be fired", this);
                    return;
                }

                onValueChanged.AddListener(value);
            }
            remove => onValueChanged.RemoveListener(value);
        }

        [SerializeField] private UnityEvent onValueChanged = new UnityEvent();

        public T Value
        {
            get
            {
                if (IsComputed)
                    return computedSelf.Compute();

                return Application.isPlaying ? runtimeValue : defaultValue;
            }
            set
            {
                if (IsComputed)
                {
                    Debug.LogError($"{name} is a computed variable. you should not set its value manually", this);
                    return;
                }

                if (debug)
                    Debug.Log($"Set {name} to {value} (old: {Value}, equals: {EqualityComparer.Equals(Value, value)})",
                        this);

                // Setting an equal value does nothing, so listeners fire only on real changes;
                // subclasses can override the comparer.
                if (!EqualityComparer.Equals(Value, value))
                {
                    if (Application.isPlaying)
                        runtimeValue = value;
                    else
                        defaultValue = value;

                    onValueChanged.Invoke();
                }
            }
        }

        private void OnEnable()
        {
            // Each enable resets the runtime value to the default, because the runtime value is
            // not serialized.
            runtimeValue = defaultValue;
        }

        private void OnDisable()
        {
        }
    }
}
