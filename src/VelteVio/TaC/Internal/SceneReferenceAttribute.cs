using System;
using UnityEngine;

namespace VelteVio.TaC.Internal
{
    /// <summary>
    /// PropertyAttribute that will draw string fields as Scene dropdown names
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = false)]
    internal sealed class SceneReferenceAttribute : PropertyAttribute
    {
    }
}
