// A working replacement of the backend SDK's query: reads <data folder>/<ClassName>.json (see
// ParseClient.cs), keeps the rows whose fields equal every WhereEqualTo value (strings by ordinal
// equality, numbers by value, bools; an array field matches when one of its items is equal; a row
// without the field does not match) and sorts them by the OrderBy field (ascending; missing and null
// first, then numbers, then strings by ordinal, then bools; equal rows keep their file order).
// A missing class file gives no rows. Queries are immutable: each call returns a new query.
// FindAsync reads the file on a pool thread (through the engine stand-in, which counts work off the main
// thread), so its task finishes off the main thread; a missing data folder setting or an unreadable
// file faults the task.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseQuery<T> where T : ParseObject
    {
        private readonly string className;
        private readonly List<KeyValuePair<string, object>> equalities;
        private readonly string orderKey;

        internal ParseQuery(string className)
            : this(className, new List<KeyValuePair<string, object>>(), null)
        {
        }

        private ParseQuery(string className, List<KeyValuePair<string, object>> equalities, string orderKey)
        {
            this.className = className;
            this.equalities = equalities;
            this.orderKey = orderKey;
        }

        /// <summary>Keeps only rows whose field <paramref name="key"/> equals <paramref name="value"/>.</summary>
        public ParseQuery<T> WhereEqualTo(string key, object value)
        {
            List<KeyValuePair<string, object>> more = new List<KeyValuePair<string, object>>(equalities);
            more.Add(new KeyValuePair<string, object>(key, value));
            return new ParseQuery<T>(className, more, orderKey);
        }

        /// <summary>Sorts the rows by the field <paramref name="key"/>, ascending (replaces an earlier order).</summary>
        public ParseQuery<T> OrderBy(string key)
        {
            return new ParseQuery<T>(className, equalities, key);
        }

        /// <summary>The matching rows, read on a pool thread.</summary>
        public Task<IEnumerable<T>> FindAsync()
        {
            string folder;
            try
            {
                folder = ParseClient.RequireDataFolder();
            }
            catch (Exception e)
            {
                return Task.FromException<IEnumerable<T>>(e);
            }
            return UnityEngine.EngineHost.OffMainThread(() => Find(folder));
        }

        private IEnumerable<T> Find(string folder)
        {
            string file = Path.Combine(folder, className + ".json");
            List<ParseObject> rows = new List<ParseObject>();
            if (File.Exists(file))
            {
                using (JsonDocument document = JsonDocument.Parse(File.ReadAllBytes(file), new JsonDocumentOptions
                {
                    AllowTrailingCommas = true,
                    CommentHandling = JsonCommentHandling.Skip
                }))
                {
                    if (document.RootElement.ValueKind != JsonValueKind.Array)
                    {
                        throw new InvalidDataException(file + " is not a JSON array of rows.");
                    }
                    int index = 0;
                    foreach (JsonElement row in document.RootElement.EnumerateArray())
                    {
                        if (row.ValueKind == JsonValueKind.Object)
                        {
                            rows.Add(new ParseObject(className, row, index, folder));
                        }
                        index++;
                    }
                }
            }

            IEnumerable<ParseObject> result = rows.Where(Matches);
            if (orderKey != null)
            {
                result = result.OrderBy(row => SortKey(row, orderKey), SortKeyComparer.Instance);
            }
            return result.Cast<T>().ToList();
        }

        private bool Matches(ParseObject row)
        {
            foreach (KeyValuePair<string, object> equality in equalities)
            {
                JsonElement field;
                if (!row.TryGetField(equality.Key, out field))
                {
                    return false;
                }
                if (!FieldEquals(field, equality.Value))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool FieldEquals(JsonElement field, object wanted)
        {
            if (field.ValueKind == JsonValueKind.Array)
            {
                foreach (JsonElement item in field.EnumerateArray())
                {
                    if (ValueEquals(item, wanted))
                    {
                        return true;
                    }
                }
                return false;
            }
            return ValueEquals(field, wanted);
        }

        private static bool ValueEquals(JsonElement field, object wanted)
        {
            if (wanted == null)
            {
                return field.ValueKind == JsonValueKind.Null;
            }
            switch (field.ValueKind)
            {
                case JsonValueKind.String:
                    {
                        string text = wanted as string;
                        return text != null && string.Equals(field.GetString(), text, StringComparison.Ordinal);
                    }
                case JsonValueKind.Number:
                    {
                        if (!IsNumber(wanted))
                        {
                            return false;
                        }
                        decimal fieldNumber;
                        if (field.TryGetDecimal(out fieldNumber) && !(wanted is float) && !(wanted is double))
                        {
                            return fieldNumber == System.Convert.ToDecimal(wanted, CultureInfo.InvariantCulture);
                        }
                        return field.GetDouble() == System.Convert.ToDouble(wanted, CultureInfo.InvariantCulture);
                    }
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return wanted is bool && (bool)wanted == field.GetBoolean();
                default:
                    return false;
            }
        }

        private static bool IsNumber(object value)
        {
            return value is int || value is long || value is short || value is byte || value is sbyte
                || value is uint || value is ulong || value is ushort || value is float || value is double || value is decimal;
        }

        private static SortKeyValue SortKey(ParseObject row, string key)
        {
            JsonElement field;
            if (!row.TryGetField(key, out field))
            {
                return new SortKeyValue(0, 0, null);
            }
            switch (field.ValueKind)
            {
                case JsonValueKind.Number:
                    return new SortKeyValue(1, field.GetDouble(), null);
                case JsonValueKind.String:
                    return new SortKeyValue(2, 0, field.GetString());
                case JsonValueKind.False:
                    return new SortKeyValue(3, 0, null);
                case JsonValueKind.True:
                    return new SortKeyValue(3, 1, null);
                case JsonValueKind.Null:
                    return new SortKeyValue(0, 0, null);
                default:
                    return new SortKeyValue(4, 0, field.GetRawText());
            }
        }

        private sealed class SortKeyValue
        {
            public readonly int Rank;
            public readonly double Number;
            public readonly string Text;

            public SortKeyValue(int rank, double number, string text)
            {
                Rank = rank;
                Number = number;
                Text = text;
            }
        }

        private sealed class SortKeyComparer : IComparer<SortKeyValue>
        {
            public static readonly SortKeyComparer Instance = new SortKeyComparer();

            public int Compare(SortKeyValue x, SortKeyValue y)
            {
                int byRank = x.Rank.CompareTo(y.Rank);
                if (byRank != 0)
                {
                    return byRank;
                }
                int byNumber = x.Number.CompareTo(y.Number);
                if (byNumber != 0)
                {
                    return byNumber;
                }
                return string.CompareOrdinal(x.Text, y.Text);
            }
        }
    }
}
