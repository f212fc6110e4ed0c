/*
 * Declares the contract that lets a variable compute its value on demand, and the asset-menu paths
 * under which variable types are created in the editor.
 */
namespace VelteVio.ScriptableArchitecture.Variables
{
    public interface IComputedValue<T>
    {
        T Compute();
    }

    internal static class MenuNames
    {
        private const string Base = "VelteVio/Scriptable/Variable/";
        public const string IntVariable = Base + "Int";
        public const string LongVariable = Base + "Long";
        public const string BoolVariable = Base + "Bool";
        public const string FloatVariable = Base + "Float";
        public const string StringVariable = Base + "String";
        public const string TimeSpanVariable = Base + "TimeSpan";
    }
}
