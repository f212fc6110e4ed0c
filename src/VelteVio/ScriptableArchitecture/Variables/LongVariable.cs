/*
 * Long variable asset that can be created from the editor's asset menu.
 */
using UnityEngine;

namespace VelteVio.ScriptableArchitecture.Variables
{
    [CreateAssetMenu(menuName = MenuNames.LongVariable)]
    public class LongVariable : Variable<long>
    {
    }
}
