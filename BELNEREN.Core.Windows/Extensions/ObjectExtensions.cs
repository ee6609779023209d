namespace BELNEREN.Core.Windows.Extensions
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Objeyi Json olarak serilize eder.
        /// Geri dödüş degeri string olarak gelir (serilize edilmiş)
        /// </summary>
        public static string ToJson(this object o)
        {
            // Any serialization exception yields null, so callers must treat null as failure as
            // well as a null input.
            try
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(o);
            }
            catch
            {

            }
            return null;
        }

    }
}
