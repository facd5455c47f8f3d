/*
 * JSON converters that read enum values leniently and write them by name. A string is matched
 * first against JsonPropertyName attributes on the enum's members, then against member names
 * ignoring case. Null, empty or unmatched strings become the enum's default instead of failing.
 * The list converter applies the same rules to each element of an array.
 */
using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Syvelio.Cloud.Utilities
{
    public class GracefulStringEnumConverter<T> : JsonConverter<T>
        where T : struct, Enum
    {

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(T) || objectType == typeof(string);
        }

        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A JSON null gives the zero value of T rather than an error.
            if (reader.TokenType == JsonTokenType.Null)
            {
                return default;
            }

            // Expects a string token here; GetString throws for numbers and other token types.
            var stringValue = reader.GetString();

            if (string.IsNullOrEmpty(stringValue))
            {
                return default;
            }

            // Attribute names are compared exactly and before member names, so a member renamed by
            // an attribute is found by its JSON name.
            foreach (var field in typeof(T).GetFields())
            {
                var attr = field.GetCustomAttribute<JsonPropertyNameAttribute>();
                if (attr?.Name == stringValue)
                {
                    return (T)Enum.Parse(typeof(T), field.Name);
                }
            }

            try
            {
                // TryParse also accepts numeric text and comma-separated names, so "7" yields 7
                // even when no member has that value.
                var success = Enum.TryParse<T>(stringValue, true, out var value);
                return success ? value : default;
            }
            catch
            {
                return default;
            }
        }

        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options)
        {
            // Values with no single named member, such as combined flags or undefined numbers,
            // find no field and are written with ToString.
            var fieldInfo = typeof(T).GetField(value.ToString());

            if (fieldInfo == null)
            {
                writer.WriteStringValue(value.ToString());
                return;
            }

            var attr = fieldInfo.GetCustomAttribute<JsonPropertyNameAttribute>();
            writer.WriteStringValue(attr?.Name ?? value.ToString());
        }
    }

    public class GracefulStringEnumListConverter<T> : JsonConverter<System.Collections.Generic.IList<T>>
        where T : struct, Enum
    {
        private readonly GracefulStringEnumConverter<T> _enumConverter = new();

        public override System.Collections.Generic.IList<T> Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // A null array reads as an empty list, never null.
            if (reader.TokenType == JsonTokenType.Null)
            {
                return new System.Collections.Generic.List<T>();
            }

            if (reader.TokenType != JsonTokenType.StartArray)
            {
                throw new JsonException("Expected a JSON array.");
            }

            var list = new System.Collections.Generic.List<T>();

         
            // Each element is handed to the element converter while the reader sits on its token;
            // the loop stops at EndArray, so an empty array gives an empty list.
            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndArray)
                {
                    break;
                }

                var item = _enumConverter.Read(ref reader, typeof(T), options);
                list.Add(item);
            }

            return list;
        }

        public override void Write(Utf8JsonWriter writer, System.Collections.Generic.IList<T> value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();
            foreach (var item in value)
            {
                _enumConverter.Write(writer, item, options);
            }
            writer.WriteEndArray();
        }
    }
}
