// A working replacement of the backend SDK's row object: one row read from <data folder>/<ClassName>.json
// (see ParseClient.cs for the data folder and the JSON conventions).
//
// Get<T>(key) throws KeyNotFoundException for a field the row does not have, and InvalidCastException
// for a value that does not convert to T. Conversions:
//   JSON number  -> int, long, short, byte, float, double, decimal (as asked), string (its JSON text),
//                   object (long when integral, else double)
//   JSON string  -> string, object
//   JSON bool    -> bool, object
//   JSON null    -> null for reference and nullable types
//   {"__type":"File",...} -> ParseFile (or object)
//   other objects / arrays -> IDictionary<string, object> / IList<object> (or object)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace Parse
{
    public class ParseObject
    {
        private static readonly HashSet<string> BuiltInFields = new HashSet<string>(StringComparer.Ordinal)
        {
            "objectId", "createdAt", "updatedAt"
        };

        private readonly Dictionary<string, JsonElement> fields = new Dictionary<string, JsonElement>(StringComparer.Ordinal);
        private readonly List<string> keys = new List<string>();
        private readonly string dataFolder;

        /// <summary>
        /// Rows exist here only as query results, since this constructor is internal and takes a
        /// JSON row; the SDK's ParseObject can also be built by the caller, as in new
        /// ParseObject("GameScore"), and then filled and saved.
        /// </summary>
        internal ParseObject(string className, JsonElement row, int index, string dataFolder)
        {
            ClassName = className;
            this.dataFolder = dataFolder;
            foreach (JsonProperty property in row.EnumerateObject())
            {
                if (!fields.ContainsKey(property.Name) && !BuiltInFields.Contains(property.Name))
                {
                    keys.Add(property.Name);
                }
                fields[property.Name] = property.Value.Clone();
            }

            JsonElement id;
            if (fields.TryGetValue("objectId", out id) && id.ValueKind == JsonValueKind.String)
            {
                ObjectId = id.GetString();
            }
            else
            {
                ObjectId = className + "_" + index.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>A query over every row of the class (no row is read until FindAsync).</summary>
        public static ParseQuery<ParseObject> GetQuery(string className)
        {
            if (string.IsNullOrEmpty(className))
            {
                throw new ArgumentException("A class name is required.", "className");
            }
            return new ParseQuery<ParseObject>(className);
        }

        /// <summary>The class (file) the row came from.</summary>
        public string ClassName { get; private set; }

        /// <summary>The row's "objectId", or "&lt;ClassName&gt;_&lt;index&gt;" when the row has none.</summary>
        public string ObjectId { get; private set; }

        /// <summary>The row's own fields in file order (not objectId, createdAt, updatedAt).</summary>
        public ICollection<string> Keys
        {
            get { return keys.AsReadOnly(); }
        }

        public T Get<T>(string key)
        {
            JsonElement value;
            if (key == null || !fields.TryGetValue(key, out value))
            {
                throw new KeyNotFoundException("The row " + ObjectId + " of " + ClassName + " has no field '" + key + "'.");
            }
            return (T)Convert(value, typeof(T), key);
        }

        internal bool TryGetField(string key, out JsonElement value)
        {
            return fields.TryGetValue(key, out value);
        }

        private object Convert(JsonElement value, Type type, string key)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            bool nullable = underlying != null || !type.IsValueType;
            Type target = underlying ?? type;

            switch (value.ValueKind)
            {
                case JsonValueKind.Null:
                case JsonValueKind.Undefined:
                    if (nullable)
                    {
                        return null;
                    }
                    break;

                case JsonValueKind.Number:
                    if (target == typeof(string))
                    {
                        return value.GetRawText();
                    }
                    if (target == typeof(float) || target == typeof(double))
                    {
                        return System.Convert.ChangeType(value.GetDouble(), target, CultureInfo.InvariantCulture);
                    }
                    if (target == typeof(decimal))
                    {
                        return value.GetDecimal();
                    }
                    if (target == typeof(int) || target == typeof(long) || target == typeof(short) || target == typeof(byte)
                        || target == typeof(uint) || target == typeof(ulong) || target == typeof(ushort) || target == typeof(sbyte))
                    {
                        long whole;
                        if (value.TryGetInt64(out whole))
                        {
                            return System.Convert.ChangeType(whole, target, CultureInfo.InvariantCulture);
                        }
                        return System.Convert.ChangeType(value.GetDouble(), target, CultureInfo.InvariantCulture);
                    }
                    if (target == typeof(object))
                    {
                        return Natural(value);
                    }
                    break;

                case JsonValueKind.String:
                    if (target == typeof(string) || target == typeof(object))
                    {
                        return value.GetString();
                    }
                    break;

                case JsonValueKind.True:
                case JsonValueKind.False:
                    if (target == typeof(bool) || target == typeof(object))
                    {
                        return value.GetBoolean();
                    }
                    break;

                case JsonValueKind.Object:
                case JsonValueKind.Array:
                    {
                        object natural = Natural(value);
                        if (target.IsInstanceOfType(natural))
                        {
                            return natural;
                        }
                        break;
                    }
            }

            throw new InvalidCastException("The field '" + key + "' of " + ClassName + " row " + ObjectId + " holds "
                + value.GetRawText() + ", which is not a " + type.Name + ".");
        }

        /// <summary>The value as the SDK would hand it out untyped.</summary>
        private object Natural(JsonElement value)
        {
            switch (value.ValueKind)
            {
                case JsonValueKind.String:
                    return value.GetString();
                case JsonValueKind.Number:
                    {
                        long whole;
                        if (value.TryGetInt64(out whole))
                        {
                            return whole;
                        }
                        return value.GetDouble();
                    }
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return value.GetBoolean();
                case JsonValueKind.Array:
                    {
                        List<object> list = new List<object>();
                        foreach (JsonElement item in value.EnumerateArray())
                        {
                            list.Add(Natural(item));
                        }
                        return list;
                    }
                case JsonValueKind.Object:
                    {
                        ParseFile file = AsFile(value);
                        if (file != null)
                        {
                            return file;
                        }
                        Dictionary<string, object> dict = new Dictionary<string, object>(StringComparer.Ordinal);
                        foreach (JsonProperty property in value.EnumerateObject())
                        {
                            dict[property.Name] = Natural(property.Value);
                        }
                        return dict;
                    }
                default:
                    return null;
            }
        }

        /// <summary>{"__type":"File","name":n[,"url":u]} as a ParseFile; null for any other object.</summary>
        private ParseFile AsFile(JsonElement value)
        {
            JsonElement type;
            JsonElement name;
            if (!value.TryGetProperty("__type", out type) || type.ValueKind != JsonValueKind.String
                || type.GetString() != "File" || !value.TryGetProperty("name", out name) || name.ValueKind != JsonValueKind.String)
            {
                return null;
            }

            string fileName = name.GetString();
            JsonElement url;
            if (value.TryGetProperty("url", out url) && url.ValueKind == JsonValueKind.String && !string.IsNullOrEmpty(url.GetString()))
            {
                return new ParseFile(fileName, new Uri(url.GetString(), UriKind.Absolute));
            }

            string path = Path.GetFullPath(Path.Combine(dataFolder, "files", fileName));
            return new ParseFile(fileName, new Uri(path));
        }

        public override string ToString()
        {
            return ClassName + " " + ObjectId;
        }
    }
}
