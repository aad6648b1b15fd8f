/*
 * Converts a Point to and from JSON. Writing a Point produces a two-number array [x, y]. Reading
 * accepts either that array or a comma-separated string such as "3,4".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GalvaTro.Models.JsonConverters
{
    /// <summary>
    /// 点转换类
    /// </summary>
    public class ArrayPointConverter : JsonConverter
    {
        public override bool CanRead => true;
        public override bool CanWrite => true;

        /// <summary>
        /// 是否可转换
        /// </summary>
        /// <param name="objectType"></param>
        /// <returns></returns>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Point);
        }

        /// <summary>
        /// A string such as "3,4" gives Point(3, 4). A blank string, a count other than two parts,
        /// or a non-integer part gives Point.Empty rather than an error. Any other token is read as
        /// an array whose first two elements become X and Y.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // 如果是字符格式
            if (reader.ValueType == typeof(string))
            {
                var val = reader.Value.ToString();

                if (!string.IsNullOrWhiteSpace(val))
                {
                    var pts = val.Split(',');

                    if (pts.Length == 2 && int.TryParse(pts[0], out int x) && int.TryParse(pts[1], out int y))
                    {
                        return new Point(x, y);
                    }
                }

                return Point.Empty;
            }

            var point = new Point();

            var jar = serializer.Deserialize<Newtonsoft.Json.Linq.JArray>(reader);

            point.X = jar[0].Value<int>();

            point.Y = jar[1].Value<int>();

            return point;
        }

        /// <summary>
        /// A value that is not a Point writes nothing.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is Point point)
            {
                writer.WriteStartArray();

                foreach (var item in ConverterPoint2List(point))
                    writer.WriteValue(item);

                writer.WriteEndArray();
            }

        }

        /// <summary>
        /// Lists X then Y, the same order ReadJson reads back.
        /// </summary>
        public List<int> ConverterPoint2List(Point point)
        {
            return new List<int>()
            {
                point.X,
                point.Y
            };
        }
    }
}
