using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;

namespace Torritix.Pla.P1.Common
{
    /// <summary>
    /// One property of a flat JSON object
    /// </summary>
    internal class JsonFieldItem
    {
        public string Name { get; set; }
        public string Value { get; set; }

        /// <summary>
        /// The value is JSON text written as is (a field made by hand holds JSON text); otherwise it is written as a string
        /// </summary>
        internal bool IsJson { get; set; } = true;
    }

    /// <summary>
    /// Turns flat JSON messages into field lists and back
    /// </summary>
    internal static class MessageTransformer
    {
        /// <summary>
        /// Sets the field's value in place, or adds the field. With autoPadding the value is JSON text embedded as is
        /// (e.g. a complex event's EV object), else it is a string.
        /// </summary>
        internal static void FieldsUpdate(List<JsonFieldItem> fields, string name, string value, bool autoPadding = false, bool isCaseSensitive = true)
        {
            var comparison = isCaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            var field = fields.FirstOrDefault(f => string.Equals(f.Name, name, comparison));
            if (field == null)
            {
                field = new JsonFieldItem { Name = name };
                fields.Add(field);
            }
            field.Value = value;
            field.IsJson = autoPadding;
        }

        internal static string FieldsToMessage(List<JsonFieldItem> fields)
        {
            return "{" + string.Join(",", fields.Select(f => JsonConvert.ToString(f.Name) + ":" + (f.IsJson ? f.Value : JsonConvert.ToString(f.Value)))) + "}";
        }

        /// <summary>
        /// The properties of a JSON object; strings as their text, other values as JSON text
        /// </summary>
        internal static List<JsonFieldItem> MessageToFields(string json)
        {
            return Parse(json).Properties().Select(p => p.Value.Type == JTokenType.String
                ? new JsonFieldItem { Name = p.Name, Value = (string)p.Value, IsJson = false }
                : new JsonFieldItem { Name = p.Name, Value = p.Value.ToString(Formatting.None) }).ToList();
        }

        internal static List<JsonFieldItem> MessageToSecureFields(SecureString message) => MessageToFields(new NetworkCredential("", message).Password);

        internal static List<JsonFieldItem> EventValueToFields(string eventValue) => MessageToFields(eventValue);

        internal static string ValueFromFields(List<JsonFieldItem> fields, string name) => fields.FirstOrDefault(f => f.Name == name)?.Value;

        internal static List<JsonFieldItem> RemoveField(List<JsonFieldItem> fields, string name) => fields.Where(f => f.Name != name).ToList();

        /// <summary>
        /// The first object with the second object's properties added or overwritten
        /// </summary>
        internal static string JsonAddUpdate(string json, string jsonToAdd)
        {
            JObject result = Parse(json);
            foreach (var property in Parse(jsonToAdd).Properties())
            {
                result[property.Name] = property.Value;
            }
            return result.ToString(Formatting.None);
        }

        private static JObject Parse(string json)
        {
            using (var reader = new JsonTextReader(new StringReader(json ?? string.Empty)) { DateParseHandling = DateParseHandling.None })
            {
                return JObject.Load(reader);
            }
        }
    }
}
