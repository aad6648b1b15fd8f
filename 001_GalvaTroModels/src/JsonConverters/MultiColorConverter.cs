/*
 * Converts a single MultiColor to and from JSON. It writes a seven-element array of color, value,
 * sim, x1, y1, x2 and y2, and reads either that array or a brace-wrapped string in which the
 * colour is hex.
 */
using GalvaTro.Models.Scripts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace GalvaTro.Models.JsonConverters
{
    public class MultiColorConverter : JsonConverter
    {
        public override bool CanRead => true;
        public override bool CanWrite => true;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MultiColor);
        }

        /// <summary>
        /// The string form holds a hex colour, one quoted value, then sim, x1, y1, x2 and y2. For
        /// example, {ff8800,"abc",90,0,0,100,200} gives Color 16746496 and Sim 90. Any failure
        /// while parsing, or a JSON null, returns null.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;

            // 如果是字符格式
            if (reader.ValueType == typeof(string))
            {
                try
                {
                    var val = reader.Value.ToString();

                    if (!string.IsNullOrWhiteSpace(val))
                    {
                        var item = val.Trim().TrimEnd(',').TrimStart('{').TrimEnd('}');

                        // The quoted value is found by its first two quote marks and is kept with
                        // the quotes, so the example gives a Value of "abc" including its quote
                        // marks. A string without two quote marks makes Substring throw, and the
                        // catch below turns that into null.
                        int startPos = item.IndexOf('"');

                        int lastPos = item.IndexOf('"', startPos + 1);

                        var value = item.Substring(startPos, lastPos - startPos + 1);

                        // Removing the quoted value and its trailing comma leaves six parts, with
                        // the hex colour first; any other count falls through to null.
                        var args = item.Replace(value + ",", "").Split(',');

                        if (args.Length == 6)
                        {
                            return new MultiColor()
                            {
                                Color = Convert.ToInt32(args[0], 16),

                                Value = value,

                                Sim = int.Parse(args[1]),

                                X1 = int.Parse(args[2]),

                                Y1 = int.Parse(args[3]),

                                X2 = int.Parse(args[4]),

                                Y2 = int.Parse(args[5])
                            };
                        }
                    }
                }
                catch (Exception) { }

                return null;
            }

            // The array form takes the colour as a plain integer and expects all seven elements in
            // write order.
            var jar = serializer.Deserialize<Newtonsoft.Json.Linq.JArray>(reader);

            return new MultiColor()
            {
                Color = jar[0].Value<int>(),

                Value = jar[1].Value<string>(),

                Sim = jar[2].Value<int>(),

                X1 = jar[3].Value<int>(),

                Y1 = jar[4].Value<int>(),

                X2 = jar[5].Value<int>(),

                Y2 = jar[6].Value<int>()
            };
        }

        /// <summary>
        /// A value that is not a MultiColor writes nothing. Value is written as stored, including
        /// its quote marks when it came from the string form.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (!(value is MultiColor multiColor)) return;

            writer.WriteStartArray();

            writer.WriteValue(multiColor.Color);

            writer.WriteValue(multiColor.Value);

            writer.WriteValue(multiColor.Sim);

            writer.WriteValue(multiColor.X1);

            writer.WriteValue(multiColor.Y1);

            writer.WriteValue(multiColor.X2);

            writer.WriteValue(multiColor.Y2);

            writer.WriteEndArray();
        }

        /// <summary>
        /// Uses the same order as WriteJson but strips quote marks from Value, so a string-form
        /// value with quotes around abc becomes abc.
        /// </summary>
        public List<object> ConverterList(MultiColor multiColor)
        {
            return new List<object>
            {
                multiColor.Color,
                multiColor.Value?.Replace("\"", ""),
                multiColor.Sim,
                multiColor.X1,
                multiColor.Y1,
                multiColor.X2,
                multiColor.Y2
            };
        }
    }
}
