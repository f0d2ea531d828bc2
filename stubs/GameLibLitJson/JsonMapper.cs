// Stand-in for GameLibLitJson.JsonMapper (LitJSON under a renamed namespace, not served by any registry).
// Objects are mapped by their public fields and properties, inherited ones too; unknown members are skipped.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GameLibLitJson
{
    public delegate TValue ImporterFunc<TJson, TValue>(TJson input);

    public static class JsonMapper
    {
        // (JSON 中的数值类型, 目标类型) => 转换函数
        private static readonly Dictionary<Type, Dictionary<Type, Func<object, object>>> importers = new Dictionary<Type, Dictionary<Type, Func<object, object>>>();

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None,
            Converters = { new JsonDataConverter(), new ImporterConverter() }
        };

        public static void RegisterImporter<TJson, TValue>(ImporterFunc<TJson, TValue> importer)
        {
            lock (importers)
            {
                if (!importers.TryGetValue(typeof(TJson), out var byTarget))
                {
                    importers[typeof(TJson)] = byTarget = new Dictionary<Type, Func<object, object>>();
                }
                byTarget[typeof(TValue)] = input => importer((TJson)input);
            }
        }

        public static JsonData ToObject(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return null;
            }
            using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None })
            {
                reader.Read();
                return JsonData.Read(reader);
            }
        }

        public static T ToObject<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, settings);
        }

        public static string ToJson(object obj)
        {
            var data = obj as JsonData;
            return data != null ? data.ToJson() : JsonConvert.SerializeObject(obj, settings);
        }

        private class JsonDataConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType)
            {
                return objectType == typeof(JsonData);
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return JsonData.Read(reader);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                JsonData.Write(writer, (JsonData)value);
            }
        }

        /// <summary>
        /// 数值写入目标类型时，先找注册过的 importer
        /// </summary>
        private class ImporterConverter : JsonConverter
        {
            public override bool CanWrite => false;

            public override bool CanConvert(Type objectType)
            {
                lock (importers)
                {
                    foreach (var byTarget in importers.Values)
                    {
                        if (byTarget.ContainsKey(objectType))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                object input = null;
                if (reader.TokenType == JsonToken.Integer)
                {
                    var number = Convert.ToInt64(reader.Value);
                    input = number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : number;
                }
                else if (reader.TokenType == JsonToken.Float)
                {
                    input = Convert.ToDouble(reader.Value);
                }
                Func<object, object> importer = null;
                lock (importers)
                {
                    if (input != null && importers.TryGetValue(input.GetType(), out var byTarget))
                    {
                        byTarget.TryGetValue(objectType, out importer);
                    }
                }
                if (importer != null)
                {
                    return importer(input);
                }
                return Newtonsoft.Json.Linq.JToken.Load(reader).ToObject(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                throw new NotSupportedException();
            }
        }
    }
}
