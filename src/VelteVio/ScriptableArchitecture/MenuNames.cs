/*
 * Holds the asset menu path used by GameEvent's CreateAssetMenu attribute.
 */
namespace VelteVio.ScriptableArchitecture
{
    internal static class MenuNames
    {
        public const string GameEvent = "VelteVio/Scriptable/Game Event";
    }
}
