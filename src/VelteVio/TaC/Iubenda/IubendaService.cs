/*
 * Makes any use of the type a compile error, and if an instance is still constructed, it logs an
 * error and throws.
 */
using System;
using UnityEngine.SceneManagement;
using UnityEngine;

namespace VelteVio.TaC.Iubenda
{
    [Obsolete("Switch to internal service", true)]
    public sealed class IubendaService : MonoBehaviour
    {
        private IubendaService()
        {
            Debug.LogError($"Obsolete class '{nameof(IubendaService)}' found. remove", this);
            throw new NotSupportedException("Class is obsolete. do not use");
        }
    }
}
