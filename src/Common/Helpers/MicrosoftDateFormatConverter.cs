/*
 * Converts DateTime values to and from JSON strings that hold milliseconds since the Unix epoch
 * wrapped in Date( ... ) markers, for System.Text.Json.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Logistik.Common.Helpers
{
    public class MicrosoftDateFormatConverter : JsonConverter<DateTime>
    {
        #region FIELDS

        private static readonly string format = @"\/Date({0})\/";

        #endregion

        #region METHODS

        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Unescaping first lets both the escaped and the plain slash forms pass the checks
            // below.
            var jsonString = reader.GetString()?.Replace(@"\/", "/");
            // Substring drops the 6 leading and 2 trailing marker characters, so "/Date(1000)/"
            // yields 1000, one second past the epoch in UTC; any other text throws.
            if (jsonString != null && jsonString.StartsWith("/Date(") &&
                                      jsonString.EndsWith(")/") &&
                                      long.TryParse(jsonString.Substring(6, jsonString.Length - 8), out var milliseconds))
            {
                return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).UtcDateTime;
            }
            throw new JsonException("Unexpected format for DateTime.");
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        {
            var milliseconds = new DateTimeOffset(value).ToUnixTimeMilliseconds();
            writer.WriteStringValue(string.Format(format, milliseconds));
        }

        #endregion
    }
}
