/*
 * Reads JSON objects declared as IOperation into a LogicalOperation or a ShapeOperation, chosen by
 * whether the object has an Operation property; writing is left to default serialization.
 */
using BELNEREN.Core.Windows.Enums;
using BELNEREN.Core.Windows.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;


namespace BELNEREN.Core.Windows.Models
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

                IOperation target = null;
                // An object that has an Operation property, such as {"Operation":1}, becomes a
                // LogicalOperation; any other object becomes a ShapeOperation.
                if (jObject.GetValue(nameof(LogicalOperation.Operation)) != null)
                {
                    target = new LogicalOperation();
                }
                else
                {
                    target = new ShapeOperation();
                }
                // The reader was already consumed into jObject, so a new reader over it feeds
                // Populate.
                serializer.Populate(jObject.CreateReader(), target);

                return target;
            }
            catch (Exception ex)
            {

                // Any failure is written to the console and returns null, so the property ends up
                // null instead of the read failing.
                Console.WriteLine(ex.Message);
                return null;
            }



        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {

            throw new InvalidOperationException("Use default serialization.");
        }
    }
}
