// Stand-in for GameLibLitJson, the LitJSON library under a renamed namespace (not served by any registry).
// Only the members the launcher calls; parsing and writing are handed to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace GameLibLitJson
{
    public enum JsonType
    {
        None,
        Object,
        Array,
        String,
        Int,
        Long,
        Double,
        Boolean
    }

    /// <summary>
    /// 一个 JSON 值：对象（保持键的插入顺序）、数组或基本值
    /// </summary>
    public class JsonData
    {
        private JsonType type;
        private object value;
        private List<string> keys;
        private Dictionary<string, JsonData> members;
        private List<JsonData> items;

        public JsonData()
        {
        }

        public JsonData(bool value) { Set(JsonType.Boolean, value); }
        public JsonData(int value) { Set(JsonType.Int, value); }
        public JsonData(long value) { Set(JsonType.Long, value); }
        public JsonData(double value) { Set(JsonType.Double, value); }
        public JsonData(string value) { Set(JsonType.String, value); }

        public bool IsObject => type == JsonType.Object;
        public bool IsString => type == JsonType.String;

        public JsonData this[string key]
        {
            get
            {
                EnsureObject();
                return members[key];
            }
            set
            {
                EnsureObject();
                if (!members.ContainsKey(key))
                {
                    keys.Add(key);
                }
                members[key] = value;
            }
        }

        public ICollection<string> Keys
        {
            get
            {
                EnsureObject();
                return keys.AsReadOnly();
            }
        }

        public bool ContainsKey(string key)
        {
            return type == JsonType.Object && members.ContainsKey(key);
        }

        public void Add(JsonData item)
        {
            if (type != JsonType.Array)
            {
                type = JsonType.Array;
                items = new List<JsonData>();
            }
            items.Add(item);
        }

        public void Clear()
        {
            if (type == JsonType.Object)
            {
                keys.Clear();
                members.Clear();
            }
            else if (type == JsonType.Array)
            {
                items.Clear();
            }
        }

        private void Set(JsonType t, object v)
        {
            type = t;
            value = v;
        }

        private void EnsureObject()
        {
            if (type == JsonType.Object)
            {
                return;
            }
            if (type != JsonType.None)
            {
                throw new InvalidOperationException("JsonData instance is not an object");
            }
            type = JsonType.Object;
            keys = new List<string>();
            members = new Dictionary<string, JsonData>();
        }

        public static implicit operator JsonData(bool data) { return new JsonData(data); }
        public static implicit operator JsonData(int data) { return new JsonData(data); }
        public static implicit operator JsonData(long data) { return new JsonData(data); }
        public static implicit operator JsonData(double data) { return new JsonData(data); }
        public static implicit operator JsonData(string data) { return new JsonData(data); }

        public static explicit operator bool(JsonData data) { return Convert.ToBoolean(data.Primitive(), CultureInfo.InvariantCulture); }
        public static explicit operator int(JsonData data) { return Convert.ToInt32(data.Primitive(), CultureInfo.InvariantCulture); }
        public static explicit operator long(JsonData data) { return Convert.ToInt64(data.Primitive(), CultureInfo.InvariantCulture); }
        public static explicit operator double(JsonData data) { return Convert.ToDouble(data.Primitive(), CultureInfo.InvariantCulture); }
        public static explicit operator string(JsonData data) { return data.IsString ? (string)data.value : data.ToString(); }

        private object Primitive()
        {
            if (type == JsonType.Object || type == JsonType.Array || type == JsonType.None)
            {
                throw new InvalidCastException("JsonData instance doesn't hold a primitive value");
            }
            return value;
        }

        public override string ToString()
        {
            switch (type)
            {
                case JsonType.Object:
                    return "JsonData object";
                case JsonType.Array:
                    return "JsonData array";
                case JsonType.None:
                    return "Uninitialized JsonData";
                default:
                    return Convert.ToString(value);
            }
        }

        public string ToJson()
        {
            using (var sw = new StringWriter(CultureInfo.InvariantCulture))
            using (var writer = new JsonTextWriter(sw))
            {
                Write(writer, this);
                writer.Flush();
                return sw.ToString();
            }
        }

        internal static void Write(JsonWriter writer, JsonData data)
        {
            if (data == null)
            {
                writer.WriteNull();
                return;
            }
            switch (data.type)
            {
                case JsonType.None:
                case JsonType.Object:
                    writer.WriteStartObject();
                    if (data.type == JsonType.Object)
                    {
                        foreach (var key in data.keys)
                        {
                            writer.WritePropertyName(key);
                            Write(writer, data.members[key]);
                        }
                    }
                    writer.WriteEndObject();
                    break;
                case JsonType.Array:
                    writer.WriteStartArray();
                    foreach (var item in data.items)
                    {
                        Write(writer, item);
                    }
                    writer.WriteEndArray();
                    break;
                default:
                    writer.WriteValue(data.value);
                    break;
            }
        }

        internal static JsonData Read(JsonReader reader)
        {
            switch (reader.TokenType)
            {
                case JsonToken.StartObject:
                    var obj = new JsonData();
                    obj.EnsureObject();
                    while (reader.Read() && reader.TokenType != JsonToken.EndObject)
                    {
                        var key = (string)reader.Value;
                        reader.Read();
                        obj[key] = Read(reader);
                    }
                    return obj;
                case JsonToken.StartArray:
                    var array = new JsonData { type = JsonType.Array, items = new List<JsonData>() };
                    while (reader.Read() && reader.TokenType != JsonToken.EndArray)
                    {
                        array.Add(Read(reader));
                    }
                    return array;
                case JsonToken.Integer:
                    var number = Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
                    return number >= int.MinValue && number <= int.MaxValue ? new JsonData((int)number) : new JsonData(number);
                case JsonToken.Float:
                    return new JsonData(Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture));
                case JsonToken.Boolean:
                    return new JsonData((bool)reader.Value);
                case JsonToken.String:
                    return new JsonData((string)reader.Value);
                default:
                    return null;
            }
        }
    }
}
