// Stand-in for UnityEngine.Scripting.PreserveAttribute: keeps code from stripping; does nothing here.
using System;

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public class PreserveAttribute : Attribute
    {
    }
}
