/*
 * Serializes any object to JSON with Json.NET and returns null instead of throwing when
 * serialization fails.
 */
using Newtonsoft.Json;

namespace BELNEREN.Core.Extensions
{
    public static class ObjectExtensions
    {
        public static string ToJson(this object o)
        {
            try
            {
                return JsonConvert.SerializeObject(o);
            }
            catch { }
            return null;
        }
    }
}
