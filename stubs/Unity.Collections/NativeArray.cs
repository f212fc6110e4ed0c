// Stand-in for Unity.Collections: NativeArray and NativeSlice are structs whose copies share one array, as Unity's do.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    public enum Allocator
    {
        Temp,
        Persistent
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ReadOnlyAttribute : Attribute
    {
    }

    public struct NativeArray<T> : IDisposable, IEnumerable<T> where T : struct
    {
        internal T[] items;

        /// <summary>
        /// The allocator is ignored and the items live in a managed array in this stub, unlike
        /// Unity, which allocates native memory with it.
        /// </summary>
        public NativeArray(int length, Allocator allocator)
        {
            items = new T[length];
        }

        public int Length => items.Length;

        public T this[int index]
        {
            get => items[index];
            set => items[index] = value;
        }

        public NativeSlice<T> Slice(int start) => new NativeSlice<T>(this, start, Length - start);

        public NativeSlice<T> Slice(int start, int length) => new NativeSlice<T>(this, start, length);

        /// <summary>
        /// Dispose does nothing in this stub and the array stays usable; Unity's frees its native
        /// memory.
        /// </summary>
        public void Dispose()
        {
        }

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)items).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public struct NativeSlice<T> : IEnumerable<T> where T : struct
    {
        private readonly T[] items;
        private readonly int start;

        public NativeSlice(NativeArray<T> array, int start, int length)
        {
            if (start < 0 || length < 0 || start + length > array.Length)
                throw new ArgumentOutOfRangeException(nameof(length));
            items = array.items;
            this.start = start;
            Length = length;
        }

        public int Length { get; }

        public T this[int index]
        {
            get => items[start + CheckIndex(index)];
            set => items[start + CheckIndex(index)] = value;
        }

        private int CheckIndex(int index) => index >= 0 && index < Length ? index : throw new IndexOutOfRangeException();

        public static implicit operator NativeSlice<T>(NativeArray<T> array) => new NativeSlice<T>(array, 0, array.Length);

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Length; i++)
                yield return items[start + i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
