// Stand-in for the Jayrock.Json library, which no package registry serves: the few types the
// program uses, handing the JSON work to Newtonsoft.Json.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jayrock.Json
{
    /// <summary> A JSON object; its members keep their order. </summary>
    public class JsonObject : OrderedDictionary
    {
        public JsonObject()
        {
        }

        public JsonObject(IDictionary members)
        {
            foreach (DictionaryEntry entry in members)
                Put(Convert.ToString(entry.Key), entry.Value);
        }

        public void Put(string name, object value)
        {
            this[name] = value;
        }

        public void Export(JsonWriter writer)
        {
            writer.WriteText(JsonConvert.SerializeObject(this));
        }
    }

    public class JsonArray : ArrayList
    {
    }

    public abstract class JsonWriter : IDisposable
    {
        internal abstract void WriteText(string text);

        public virtual void Dispose()
        {
        }
    }

    /// <summary> Collects the written JSON; ToString gives it. </summary>
    public class JsonTextWriter : JsonWriter
    {
        private readonly StringWriter text = new StringWriter();

        internal override void WriteText(string json)
        {
            text.Write(json);
        }

        public override string ToString()
        {
            return text.ToString();
        }
    }
}

namespace Jayrock.Json.Conversion
{
    public static class JsonConvert
    {
        /// <summary> Reads JSON text into JsonObject, JsonArray and plain values. </summary>
        public static object Import(string text)
        {
            return Convert(JToken.Parse(text));
        }

        private static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JsonObject obj = new JsonObject();
                    foreach (JProperty property in ((JObject)token).Properties())
                        obj.Put(property.Name, Convert(property.Value));
                    return obj;
                case JTokenType.Array:
                    JsonArray array = new JsonArray();
                    foreach (JToken item in (JArray)token)
                        array.Add(Convert(item));
                    return array;
                default:
                    return ((JValue)token).Value;
            }
        }
    }
}
