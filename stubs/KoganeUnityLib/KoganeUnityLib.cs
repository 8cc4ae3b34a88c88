// Stands in for KoganeUnityLib, a Unity helper library: the extension methods the game calls,
// CoroutineUtils.CallWaitForSeconds, ColorUtils.ToRGB and DataSerializer on PlayerPrefs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace KoganeUnityLib
{
    public static class ComponentExtensions
    {
        public static bool HasParent(this Component self) => self.transform.parent != null;
        public static Transform GetParent(this Component self) => self.transform.parent;
        public static bool HasComponent<T>(this Component self) where T : Component => self.GetComponent<T>() != null;
        public static bool HasComponent<T>(this GameObject self) where T : Component => self.GetComponent<T>() != null;
        public static void RemoveComponents<T>(this GameObject self) where T : Component
        {
            foreach (var c in self.GetComponents<T>()) PlayerLoop.DestroyImmediate(c);
        }
        public static T AddComponent<T>(this Component self) where T : Component => self.gameObject.AddComponent<T>();
        public static void SetActive(this Component self, bool value) => self.gameObject.SetActive(value);
        public static Transform Find(this Component self, string name) => self.transform.Find(name);

        /// <summary>A descendant at any depth, by name.</summary>
        public static GameObject FindDeep(this Component self, string name)
        {
            foreach (Transform child in self.transform)
            {
                if (child.name == name) return child.gameObject;
                var found = child.FindDeep(name);
                if (found != null) return found;
            }
            return null;
        }

        public static void SetLocalScale(this Component self, float scale) => self.SetLocalScale(scale, scale);
        public static void SetLocalScale(this Component self, float x, float y) =>
            self.transform.localScale = new Vector3(x, y, self.transform.localScale.z);
        public static void SetLocalScaleY(this Component self, float y) => self.SetLocalScale(self.transform.localScale.x, y);
        public static void SetEulerAngleZ(this Component self, float z)
        {
            var e = self.transform.eulerAngles;
            self.transform.eulerAngles = new Vector3(e.x, e.y, z);
        }
        public static void SetPositionY(this GameObject self, float y)
        {
            var p = self.transform.position;
            self.transform.position = new Vector3(p.x, y, p.z);
        }
    }

    public static class CollectionExtensions
    {
        static readonly System.Random rng = new System.Random();
        public static void ForEach<T>(this T[] self, Action<T> action) => Array.ForEach(self, action);
        public static void Shuffle<T>(this IList<T> self)
        {
            for (int i = self.Count - 1; i > 0; i--)
            {
                int j = rng.Next(i + 1);
                (self[i], self[j]) = (self[j], self[i]);
            }
        }
        /// <summary>Removes the elements from index on.</summary>
        public static void RemoveSince<T>(this List<T> self, int index) => self.RemoveRange(index, self.Count - index);
    }

    public static class ValueExtensions
    {
        public static bool SafeEquals(this float self, float other, float tolerance) => Math.Abs(self - other) <= tolerance;
        public static bool IsNullOrWhiteSpace(this string self) => string.IsNullOrWhiteSpace(self);
    }

    public static class ColorUtils
    {
        /// <summary>0xRRGGBB as an opaque colour.</summary>
        public static Color ToRGB(uint rgb) =>
            new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, 1f);
    }

    public static class CoroutineUtils
    {
        class Runner : MonoBehaviour { }
        static Runner runner;

        /// <summary>Calls the action after that many seconds of game time, also across a scene load.</summary>
        public static Coroutine CallWaitForSeconds(float seconds, Action call)
        {
            if (runner == null)
            {
                var go = new GameObject("CoroutineUtils");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<Runner>();
            }
            return runner.StartCoroutine(Wait(seconds, call));
        }

        static IEnumerator Wait(float seconds, Action call)
        {
            yield return new WaitForSeconds(seconds);
            call?.Invoke();
        }
    }

    /// <summary>Saved values on PlayerPrefs: ints and strings as such, other types as JSON.</summary>
    public static class DataSerializer
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static bool ExistsData(string key) => PlayerPrefs.HasKey(key);

        public static T GetData<T>(string key, T defaultValue = default)
        {
            if (!PlayerPrefs.HasKey(key)) return defaultValue;
            if (typeof(T) == typeof(int)) return (T)(object)PlayerPrefs.GetInt(key);
            if (typeof(T) == typeof(string)) return (T)(object)PlayerPrefs.GetString(key);
            return JsonSerializer.Deserialize<T>(PlayerPrefs.GetString(key), options);
        }

        public static void SetData<T>(string key, T value, bool save = true)
        {
            if (value is int i) PlayerPrefs.SetInt(key, i);
            else if (value is string s) PlayerPrefs.SetString(key, s);
            else PlayerPrefs.SetString(key, JsonSerializer.Serialize(value, options));
            if (save) PlayerPrefs.Save();
        }
    }
}
