/*
 * Base for variables whose value is an array of T; it adds no behavior.
 */
namespace VelteVio.ScriptableArchitecture.Variables
{
    public abstract class ArrayVariable<T> : Variable<T[]>
    {
    }
}
