/*
 * Thin wrappers over Newtonsoft.Json with default settings, used by the handlers to turn socket
 * text into message objects and back.
 */
using Dratatra.websock.vo;

namespace Dratatra.websock
{
    class ParseUtils
    {
        public static T ParseJSON<T>(string jsonStr)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(jsonStr);
        }
        public static string ToJsonString<T>(T t)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(t);
        }
    }
}
