/*
 * Reads a JSON object into an operation. It picks the logical kind when the object has an
 * "Operation" property and the shape kind otherwise, then populates that instance. Writing is left
 * to default serialization.
 */
using BELNEREN.Core.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace BELNEREN.Core.Models.Comparison
{
    public class OperationConverter : JsonConverter
    {
        public override bool CanRead => true;

        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(IOperation);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                JObject jObject = JObject.Load(reader);

                IOperation operation = null;

                if(jObject.GetValue("Operation") != null) { operation = new LogicalOperation(); }
                else { operation = new ShapeOperation(); }

                serializer.Populate(jObject.CreateReader(), operation);

                return operation;
            }
            catch (Exception ex)
            {
                // Any failure is printed to the console and the read yields null, so a bad entry
                // leaves the target property null rather than stopping deserialization.
                Console.WriteLine(ex.Message);
            }

            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new InvalidOperationException("Use default serialization.");
        }
    }
}
