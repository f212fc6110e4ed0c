// Stand-in for UnityEngine.PlayerPrefs: values kept in PlayerPrefs.json in Application.persistentDataPath.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";
        private static readonly object gate = new object();

        private static string FilePath
        {
            get
            {
                string dir = Application.persistentDataPath;
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Directory.GetCurrentDirectory();
                }
                return Path.Combine(dir, FileName);
            }
        }

        public static int GetInt(string key, int defaultValue)
        {
            JToken token = Read(key);
            return token != null && token.Type == JTokenType.Integer ? token.Value<int>() : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            Write(key, new JValue(value));
        }

        public static string GetString(string key, string defaultValue)
        {
            JToken token = Read(key);
            return token != null && token.Type == JTokenType.String ? token.Value<string>() : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            Write(key, new JValue(value ?? ""));
        }

        public static void DeleteAll()
        {
            lock (gate)
            {
                Store(new JObject());
            }
        }

        private static JToken Read(string key)
        {
            lock (gate)
            {
                return Load()[key];
            }
        }

        /// <summary>
        /// Every Set rewrites the whole file at once, where Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        private static void Write(string key, JToken value)
        {
            lock (gate)
            {
                JObject values = Load();
                values[key] = value;
                Store(values);
            }
        }

        private static JObject Load()
        {
            string path = FilePath;
            if (!File.Exists(path))
            {
                return new JObject();
            }
            try
            {
                return JObject.Parse(File.ReadAllText(path));
            }
            catch (Exception e) when (e is JsonException || e is IOException)
            {
                return new JObject();
            }
        }

        private static void Store(JObject values)
        {
            string path = FilePath;
            string temp = path + ".tmp";
            File.WriteAllText(temp, values.ToString(Formatting.Indented));
            File.Move(temp, path, true);
        }
    }
}
