/*
 * Wraps a coroutine enumerator so that an exception thrown while advancing it goes to a handler
 * and ends the iteration instead of escaping. Current and Reset are forwarded unchanged.
 */
using System;
using System.Collections;
using UnityEngine;

namespace VelteVio.TaC.Internal
{
    internal static class CoroutineExtension
    {
        /// <summary>
        /// A null catchBlock falls back to Debug.LogException.
        /// </summary>
        public static IEnumerator Catch(this IEnumerator enumerator, Action<Exception> catchBlock)
        {
            return new SafeEnumerator(enumerator, catchBlock ?? Debug.LogException);
        }

        private class SafeEnumerator : IEnumerator
        {
            private IEnumerator wrapped;
            private readonly Action<Exception> catchBlock;

            public SafeEnumerator(IEnumerator wrapped, Action<Exception> catchBlock)
            {
                this.wrapped = wrapped;
                this.catchBlock = catchBlock;
            }

            public object Current => wrapped.Current;

            public bool MoveNext()
            {
                try
                {
                    return wrapped.MoveNext();
                }
                catch (Exception e)
                {
                    catchBlock(e);
                    // Returning false after the handler runs tells the coroutine runner the
                    // sequence is finished, so no further steps run.
                    return false;
                }
            }

            public void Reset() => wrapped.Reset();
        }
    }
}
