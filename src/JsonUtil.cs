/*
 * Parses a stream holding a single JSON object into a JObject; disposing the reader also closes
 * the stream that was passed in.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PaintDotNet.Setup
{
    public static class JsonUtil
    {
        public static JObject LoadJsonFromStream(Stream stream)
        {
            using (var reader = new JsonTextReader(new StreamReader(stream)))
            {
                return JObject.Load(reader);
            }
        }
    }
}
