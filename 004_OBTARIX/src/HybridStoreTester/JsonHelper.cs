using System;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace HybridStoreTester
{
    static class JsonHelper
    {
        /// <summary>
        /// Indents a JSON text for the reports. Null gives an empty string; text that is no JSON
        /// is returned as it is.
        /// </summary>
        public static string FormatJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                return json ?? string.Empty;

            try
            {
                using var doc = JsonDocument.Parse(json);
                return JsonSerializer.Serialize(doc.RootElement, new JsonSerializerOptions
                {
                    WriteIndented = true,
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                });
            }
            catch (JsonException)
            {
                return json;
            }
        }
    }
}
