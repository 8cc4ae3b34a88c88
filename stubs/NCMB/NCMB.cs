// Replaces the NIFTY Cloud mobile backend (NCMB) data store that the ranking uses: objects by class name
// with keys, objectId and updateDate set on save, queries (WhereEqualTo, WhereGreaterThanOrEqualTo on
// numbers and dates, OrderByDescending, Limit) done for real, kept in a JSON file in persistentDataPath.
// A new store holds one PlayerCount object with Count 0, as the game's server starts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using UnityEngine;

namespace NCMB
{
    /// <summary>
    /// A data store kept in a JSON file in persistentDataPath: each save or delete reads and
    /// rewrites the whole file, and queries filter, sort and cap the rows in memory. Unlike the
    /// NCMB SDK, calls finish before they return, callbacks run on the caller's thread, and the
    /// application and client keys are never read.
    /// </summary>
    public class NCMBException : Exception
    {
        public NCMBException(string message) : base(message) { }
    }

    /// <summary>The component of the NCMBSettings prefab (application and client keys).</summary>
    public class NCMBSettings : MonoBehaviour
    {
        public string applicationKey = "", clientKey = "";
    }

    public class NCMBObject
    {
        internal readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public string ClassName { get; }
        public string ObjectId { get; internal set; }
        public DateTime? UpdateDate { get; internal set; }

        public NCMBObject(string className) { ClassName = className; }

        public object this[string key]
        {
            get => values.TryGetValue(key, out var v) ? v : null;
            set => values[key] = value;
        }
        public void Add(string key, object value) => values.Add(key, value);

        public void SaveAsync() => SaveAsync(null);
        /// <summary>
        /// An error while writing the file is thrown instead of being passed to the callback, and
        /// the callback always gets null.
        /// </summary>
        public void SaveAsync(Action<NCMBException> callback)
        {
            Store.Save(this);
            callback?.Invoke(null);
        }
        public void DeleteAsync()
        {
            Store.Delete(this);
        }
    }

    public class NCMBQuery<T> where T : NCMBObject
    {
        readonly string className;
        readonly List<Func<NCMBObject, bool>> conditions = new List<Func<NCMBObject, bool>>();
        string orderKey;
        public int Limit { get; set; } = 100;

        public NCMBQuery(string className) { this.className = className; }

        static object Value(NCMBObject o, string key) => key == "updateDate" ? o.UpdateDate : key == "objectId" ? o.ObjectId : o[key];
        static int Compare(object a, object b)
        {
            if (a is DateTime da && b is DateTime db) return da.ToUniversalTime().CompareTo(db.ToUniversalTime());
            return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
        }

        public NCMBQuery<T> WhereEqualTo(string key, object value)
        {
            // Values match here when their string forms are equal, so the number 1 matches the
            // string "1", unlike the typed comparison on the NCMB server.
            conditions.Add(o => Equals(Convert.ToString(Value(o, key)), Convert.ToString(value)));
            return this;
        }
        public NCMBQuery<T> WhereGreaterThanOrEqualTo(string key, object value)
        {
            conditions.Add(o => Value(o, key) != null && Compare(Value(o, key), value) >= 0);
            return this;
        }
        public NCMBQuery<T> OrderByDescending(string key)
        {
            orderKey = key;
            return this;
        }

        // a store that cannot be read answers as a server that cannot be reached
        public void FindAsync(Action<List<T>, NCMBException> callback)
        {
            List<T> list;
            try
            {
                IEnumerable<NCMBObject> found = Store.All(className).Where(o => conditions.All(c => c(o)));
                if (orderKey != null) found = found.OrderByDescending(o => Value(o, orderKey), Comparer<object>.Create(Compare));
                list = found.Take(Limit).Cast<T>().ToList();
            }
            catch (Exception e) when (e is IOException || e is JsonException)
            {
                callback(null, new NCMBException(e.Message));
                return;
            }
            callback(list, null);
        }
    }

    static class Store
    {
        static string file => Path.Combine(Application.persistentDataPath, "ncmb.json");

        static Dictionary<string, List<Dictionary<string, JsonElement>>> Read()
        {
            if (!File.Exists(file))
                return new Dictionary<string, List<Dictionary<string, JsonElement>>>
                {
                    ["PlayerCount"] = new List<Dictionary<string, JsonElement>> { Row(new NCMBObject("PlayerCount") { ObjectId = NewId(), UpdateDate = DateTime.UtcNow, ["Count"] = 0 }) },
                };
            return JsonSerializer.Deserialize<Dictionary<string, List<Dictionary<string, JsonElement>>>>(File.ReadAllText(file));
        }
        static void Write(Dictionary<string, List<Dictionary<string, JsonElement>>> data) =>
            File.WriteAllText(file, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));

        static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 16);

        static Dictionary<string, JsonElement> Row(NCMBObject o)
        {
            var row = o.values.ToDictionary(p => p.Key, p => JsonSerializer.SerializeToElement(p.Value));
            row["objectId"] = JsonSerializer.SerializeToElement(o.ObjectId);
            row["updateDate"] = JsonSerializer.SerializeToElement(o.UpdateDate?.ToUniversalTime());
            return row;
        }

        static NCMBObject Object(string className, Dictionary<string, JsonElement> row)
        {
            var o = new NCMBObject(className);
            foreach (var (key, v) in row)
            {
                if (key == "objectId") o.ObjectId = v.GetString();
                else if (key == "updateDate") o.UpdateDate = v.ValueKind == JsonValueKind.Null ? null : v.GetDateTime().ToUniversalTime();
                else o.values[key] = v.ValueKind switch
                {
                    JsonValueKind.Number => v.TryGetInt64(out var l) ? l : (object)v.GetDouble(),
                    JsonValueKind.String => v.GetString(),
                    JsonValueKind.True => true,
                    JsonValueKind.False => false,
                    _ => null,
                };
            }
            return o;
        }

        internal static List<NCMBObject> All(string className) =>
            Read().TryGetValue(className, out var rows) ? rows.Select(r => Object(className, r)).ToList() : new List<NCMBObject>();

        internal static void Save(NCMBObject o)
        {
            var data = Read();
            if (!data.TryGetValue(o.ClassName, out var rows)) data[o.ClassName] = rows = new List<Dictionary<string, JsonElement>>();
            o.ObjectId ??= NewId();
            o.UpdateDate = DateTime.UtcNow;
            int i = rows.FindIndex(r => r["objectId"].GetString() == o.ObjectId);
            if (i >= 0) rows[i] = Row(o); else rows.Add(Row(o));
            Write(data);
        }

        internal static void Delete(NCMBObject o)
        {
            var data = Read();
            if (data.TryGetValue(o.ClassName, out var rows)) rows.RemoveAll(r => r["objectId"].GetString() == o.ObjectId);
            Write(data);
        }
    }
}
