/*
 * String variable computed by formatting a composite format string with the current untyped values
 * of other variables, read on every Compute call.
 */
using System;

namespace VelteVio.ScriptableArchitecture.Variables
{
    public class StringFormat : StringVariable, IComputedValue<string>
    {
        public string format;
        public Variable[] args;

        private object[] argValues = new object[0];

        public string Compute()
        {
            // Resizing in place reuses the buffer across calls and keeps its length equal to the
            // number of args.
            Array.Resize(ref argValues, args.Length);
            for (int i = 0; i < args.Length; i++)
                argValues[i] = args[i].UntypedValue;

            return string.Format(format, argValues);
        }
    }
}
