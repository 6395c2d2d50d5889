using Dratatra.websock.vo;

namespace Dratatra.websock
{
    class ParseUtils
    {
        /// <summary>
        /// Newtonsoft returns null for an empty or "null" input. Callers then dereference the
        /// result, and the exception is caught in their try blocks.
        /// </summary>
        public static T ParseJSON<T>(string jsonStr)
        {
            T obj = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(jsonStr);
            return obj;
        }
        public static string ToJsonString<T>(T t)
        {
            string jsonStr = Newtonsoft.Json.JsonConvert.SerializeObject(t);
            return jsonStr;
        }
    }
}
