/*
 * Names the PlayerPrefs key a type persists under; null means its full type name.
 */
using System;

namespace VelteVio.Persistence
{

    public class PlayerPrefsKeyAttribute : Attribute
    {
        public PlayerPrefsKeyAttribute(string key = null)
        {
            Key = key;
        }

        public string Key { get; private set; }
        public Type Obfuscator { get; set; }
    }

}
