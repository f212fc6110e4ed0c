/*
 * Keeps one lazily created ScriptableObject per subclass, persisted as JSON in PlayerPrefs. The
 * first Instance access reads the stored string, or an empty object, and overwrites a fresh
 * instance's serializable fields. Save writes them back under the same key, which is resolved once
 * per type.
 */
using System;

namespace VelteVio.Persistence
{

    using UnityEngine;

    public abstract class PlayerPrefsObject<T> : ScriptableObject
        where T : PlayerPrefsObject<T>
    {
        protected PlayerPrefsObject()
        {
            // Statics are per closed generic type, so each subclass must close T to itself or this
            // throws.
            if (GetType() != typeof(T))
                throw new ArgumentException(
                    string.Format("types derived from {0} must derive directly from that and pass themselves as its generic parameter",
                        "PlayerPrefsObject"));
        }

        public static T Instance
        {
            get { return m_instance ?? (m_instance = Load()); }
        }

        static T Load()
        {
            // A missing key yields "{}", which leaves every field at its default.
            var jsonString = PlayerPrefs.GetString(PlayerPrefsKey, "{}");
            var retval = CreateInstance<T>();
            JsonUtility.FromJsonOverwrite(jsonString, retval);
            return retval;
        }

        static T m_instance;
        static readonly string PlayerPrefsKey = GetPlayerPrefsKey();

        static string GetPlayerPrefsKey()
        {
            var attributes = typeof(T).GetCustomAttributes(typeof(PlayerPrefsKeyAttribute), false);
            string key = null;
            if (attributes?.Length > 0)
            {
                var attribute = attributes[0] as PlayerPrefsKeyAttribute;
                if (attribute != null)
                    key = attribute.Key;
            }
            // Without the attribute or with a null Key, a type MyGame.Settings is stored under
            // "MyGame.Settings".
            return key ?? typeof(T).FullName;
        }

        public void Save()
        {
            PlayerPrefs.SetString(PlayerPrefsKey, JsonUtility.ToJson(this));
        }
    }

}
