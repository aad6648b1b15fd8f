/*
 * Converts a list of colour points to and from JSON. Each point is written as a three-number array
 * [x, y, color] inside an outer array. Reading accepts either that nested array or a brace-grouped
 * string in which colours are hex.
 */
using GalvaTro.Models.Scripts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace GalvaTro.Models.JsonConverters
{
    /// <summary>
    /// 多点色转换类
    /// </summary>
    public class ColorItemConverter : JsonConverter
    {
        public override bool CanRead => true;
        public override bool CanWrite => true;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ColorItem);
        }


        /// <summary>
        /// Returns a List of ColorItem, or null for a JSON null. In the string form, outer braces
        /// and trailing commas are stripped, and each "},{" boundary becomes a '-' split point. For
        /// example, "{10,20,ff0000},{30,40,00ff00}," yields two items, the first with X 10, Y 20
        /// and Color 16711680. Groups that don't have exactly three parts are skipped, and a
        /// non-numeric part throws.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;

            var items = new List<ColorItem>();

            // 如果是字符格式
            if (reader.ValueType == typeof(string))
            {
                var val = reader.Value.ToString();

                if (!string.IsNullOrWhiteSpace(val))
                {
                    var colors = val.Trim().TrimEnd(',').TrimStart('{')
                        .TrimEnd('}').TrimEnd(',').Replace("},{", "-").Split('-');

                    foreach (var item in colors)
                    {
                        var pts = item.TrimStart('{').TrimEnd('}').Trim().Split(',');

                        if (pts.Length == 3)
                        {
                            items.Add(new ColorItem()
                            {
                                X = int.Parse(pts[0]),

                                Y = int.Parse(pts[1]),

                                Color = Convert.ToInt32(pts[2], 16)
                            });
                        }
                    }
                }

                return items;
            }

            // In the array form the colour is read as a plain integer, not hex.
            var jars = serializer.Deserialize<Newtonsoft.Json.Linq.JArray>(reader);

            foreach (var item in jars)
            {
                var colorItem = new ColorItem()
                {
                    X = item[0].Value<int>(),

                    Y = item[1].Value<int>(),

                    Color = item[2].Value<int>()
                };

                items.Add(colorItem);
            }

            return items;
        }

        /// <summary>
        /// Writes nothing unless the value is a List of ColorItem.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (!(value is List<ColorItem> colorItems)) return;

            writer.WriteStartArray();

            foreach (var item in colorItems)
            {
                writer.WriteStartArray();

                writer.WriteValue(item.X);

                writer.WriteValue(item.Y);

                writer.WriteValue(item.Color);

                writer.WriteEndArray();
            }

            writer.WriteEndArray();

        }

        /// <summary>
        /// Builds the same [x, y, color] triples as WriteJson, as nested lists.
        /// </summary>
        public List<List<int>> ConverterList(List<ColorItem> colorItems)
        {
            var result = new List<List<int>>();

            foreach (var point in colorItems)
            {
                var points = new List<int>
                {
                    point.X,

                    point.Y,

                    point.Color
                };

                result.Add(points);
            }

            return result;
        }

    }
}
