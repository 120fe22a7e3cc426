/*
 * Reads enum values from JSON names the same way StringEnumConverter does. When reading throws,
 * for example on a name the enum lacks, it returns the existingValue passed in instead of failing
 * the whole deserialization.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Telratro.Communication.Json
{
    internal class FailSafeStringEnumConverter : StringEnumConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                return base.ReadJson(reader, objectType, existingValue, serializer);
            }
            catch (Exception)
            {
                return existingValue;
            }
        }
    }
}
