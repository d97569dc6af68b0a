/*
 * Persists typed preferences in Unity PlayerPrefs behind eventful values. Each concrete type hands
 * out one cached instance per key, created with its default on the first Get. The stored value is
 * read lazily on the first get or set, and each change notification writes the new value through
 * the subclass and saves PlayerPrefs. The subclasses convert values to a stored int, float or
 * string, using JSON for arbitrary types.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public static class LocalPrefs
{
    public abstract class LocalPref<T> : EventfulValue<T>, ILocalPref<T>
    {
        /// <summary>
        /// Because this class is generic and nested in a generic class, each T and U pair gets its
        /// own dictionary, so Bool.Get("x") and Int.Get("x") return separate instances that still
        /// write the same PlayerPrefs key.
        /// </summary>
        private static class Factory<U> where U : LocalPref<T>, new()
        {
            private static readonly Dictionary<string, U> LocalPrefs = new Dictionary<string, U>();

            public static U Get(string key, T defaultValue = default)
            {
                // Only the first request for a key creates and initialises an instance; later
                // calls ignore their defaultValue, so after Get("k", true) a call to Get("k",
                // false) still has DefaultValue true.
                if (!LocalPrefs.TryGetValue(key, out var localPref))
                {
                    localPref = new U();
                    localPref.Initialise(key, defaultValue);
                    LocalPrefs.Add(key, localPref);
                }

                return localPref;
            }
        }

        /// <summary>
        /// Set on the first load or on any change, so PlayerPrefs is read at most once per
        /// instance.
        /// </summary>
        private bool _isLoaded = false;

        protected LocalPref()
        {
            // Subscribed in the constructor so every instance persists its changes; marking it
            // loaded here keeps a later read from replacing the new value with the stored one.
            OnValueChangedFromTo += (from, to) =>
            {
                _isLoaded = true;
                SetPref(to);
                PlayerPrefs.Save();
            };
        }

        public string Key { get; private set; }
        public T DefaultValue { get; private set; }

        /// <summary>
        /// Called only from the Factory, right after construction; Key and DefaultValue have
        /// private setters, so they stay fixed for the life of the cached instance.
        /// </summary>
        private void Initialise(string key, T defaultValue = default)
        {
            Key = key;
            DefaultValue = defaultValue;
        }

        public override T GetValue()
        {
            LoadValue();
            return base.GetValue();
        }

        void LoadValue()
        {
            if (!_isLoaded)
            {
                _isLoaded = true;
                // Without notify, so loading does not fire the change handler and write the value
                // straight back to PlayerPrefs.
                SetValueWithoutNotify(GetPref());
            }
        }




        /// <summary>
        /// Each subclass here returns DefaultValue when the key is missing, through a PlayerPrefs
        /// default argument, an empty-string check or a failed parse.
        /// </summary>
        protected abstract T GetPref();
        protected abstract void SetPref(T value);

        protected static U Get<U>(string key, T defaultValue = default) where U : LocalPref<T>, new()
        {
            return Factory<U>.Get(key, defaultValue);
        }

        /// <summary>
        /// Loads first so the base setter works against the stored value rather than a field that
        /// is not yet loaded.
        /// </summary>
        public override bool TrySetValue(T value)
        {
            LoadValue();
            return base.TrySetValue(value);
        }

        /// <summary>
        /// Removes only the stored entry; the in-memory value and _isLoaded are untouched, so this
        /// instance keeps its current value and the next change writes the key again.
        /// </summary>
        public virtual void DeleteStoredValue()
        {
            PlayerPrefs.DeleteKey(Key);
        }
    }

    public interface ILocalPref<T> : IEventfulValue<T>
    {
        void DeleteStoredValue();
    }

    public class Bool : LocalPref<bool>
    {
        public static new Bool Get(string key, bool defaultValue = false)
        {
            return LocalPref<bool>.Get<Bool>(key, defaultValue);
        }

        protected override bool GetPref()
        {
            // Stored as 1 or 0; any stored int above zero reads as true, and zero or a negative
            // reads as false.
            return PlayerPrefs.GetInt(Key, DefaultValue ? 1 : 0) > 0;
        }

        protected override void SetPref(bool value)
        {
            PlayerPrefs.SetInt(Key, value ? 1 : 0);
        }

        /// <summary>
        /// Lets a string key stand where a Bool is expected and returns the cached instance with
        /// default false; the other types' conversions likewise use their type's default.
        /// </summary>
        public static implicit operator Bool(string key)
        {
            return Get(key);
        }
    }

    public class Float : LocalPref<float>
    {
        public static new Float Get(string key, float defaultValue = 0)
        {
            return LocalPref<float>.Get<Float>(key, defaultValue);
        }

        protected override float GetPref()
        {
            return PlayerPrefs.GetFloat(Key, DefaultValue);
        }

        protected override void SetPref(float value)
        {
            PlayerPrefs.SetFloat(Key, value);
        }

        public static implicit operator Float(string key)
        {
            return Get(key);
        }
    }

    public class Int : LocalPref<int>
    {
        public static new Int Get(string key, int defaultValue = 0)
        {
            return LocalPref<int>.Get<Int>(key, defaultValue);
        }

        protected override int GetPref()
        {
            return PlayerPrefs.GetInt(Key, DefaultValue);
        }

        protected override void SetPref(int value)
        {
            PlayerPrefs.SetInt(Key, value);
        }

        public static implicit operator Int(string key)
        {
            return Get(key);
        }
    }

    public class String : LocalPref<string>
    {
        public static new String Get(string key, string defaultValue = null)
        {
            return LocalPref<string>.Get<String>(key, defaultValue);
        }

        protected override string GetPref()
        {
            return PlayerPrefs.GetString(Key, DefaultValue);
        }

        protected override void SetPref(string value)
        {
            PlayerPrefs.SetString(Key, value);
        }

        public static implicit operator String(string key)
        {
            return Get(key);
        }
    }

    public class Enum<T> : LocalPref<T> where T : struct, Enum
    {
        public static new Enum<T> Get(string key, T defaultValue = default)
        {
            return LocalPref<T>.Get<Enum<T>>(key, defaultValue);
        }

        protected override T GetPref()
        {
            // Stored as the enum name; a missing key yields an empty string, TryParse fails, and
            // DefaultValue is returned.
            return Enum.TryParse(PlayerPrefs.GetString(Key), out T value) ? value : DefaultValue;
        }

        protected override void SetPref(T value)
        {
            PlayerPrefs.SetString(Key, value.ToString());
        }

        public static implicit operator Enum<T>(string key)
        {
            return Get(key);
        }
    }

    public class DateTime : LocalPref<System.DateTime>
    {
        public static new DateTime Get(string key, System.DateTime defaultValue = default)
        {
            return LocalPref<System.DateTime>.Get<DateTime>(key, defaultValue);
        }

        protected override System.DateTime GetPref()
        {
            // Round-trips through ToString and TryParse in the current culture's format; text that
            // fails to parse gives DefaultValue.
            return System.DateTime.TryParse(PlayerPrefs.GetString(Key), out var value) ? value : DefaultValue;
        }

        protected override void SetPref(System.DateTime value)
        {
            PlayerPrefs.SetString(Key, value.ToString());
        }

        public static implicit operator DateTime(string key)
        {
            return Get(key);
        }
    }


    public class Color : LocalPref<Color32>
    {
        public static new Color Get(string key, Color32 defaultValue = default)
        {
            return LocalPref<Color32>.Get<Color>(key, defaultValue);
        }

        protected override Color32 GetPref()
        {
            // Stored as "r,g,b,a" bytes, so (255,128,0,255) becomes "255,128,0,255"; an empty
            // string or anything that does not split into exactly four parts returns DefaultValue.
            var str = PlayerPrefs.GetString(Key);
            if (string.IsNullOrEmpty(str))
                return DefaultValue;

            var stringValues = str.Split(',');
            if (stringValues.Length != 4)
                return DefaultValue;

            return new Color32(byte.Parse(stringValues[0]), byte.Parse(stringValues[1]), byte.Parse(stringValues[2]), byte.Parse(stringValues[3]));
        }

        protected override void SetPref(Color32 value)
        {
            PlayerPrefs.SetString(Key, $"{value.r},{value.g},{value.b},{value.a}");
        }

        public static implicit operator Color(string key)
        {
            return Get(key);
        }
    }

    /// <summary>
    /// A generic prefs object which stores and retrieves using JSON.
    /// </summary>
    /// <typeparam name="T">Type to store.</typeparam>
    public class Json<T> : LocalPref<T>
    {
        public static new Json<T> Get(string key, T defaultValue = default)
        {
            return LocalPref<T>.Get<Json<T>>(key, defaultValue);
        }

        protected override T GetPref()
        {
            var str = PlayerPrefs.GetString(Key);
            if (string.IsNullOrEmpty(str))
                return DefaultValue;

            // Malformed JSON is logged and falls through to DefaultValue instead of throwing.
            try
            {
                return JsonConvert.DeserializeObject<T>(str);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return DefaultValue;
        }

        protected override void SetPref(T value)
        {
            // If serialisation throws, the error is logged and the previously stored string stays
            // as it was.
            try
            {
                var json = JsonConvert.SerializeObject(value);
                PlayerPrefs.SetString(Key, json);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public static implicit operator Json<T>(string key)
        {
            return Get(key);
        }
    }
}
