/*
 * Object model for a script settings UI. TouchElfUI holds an ordered list of rows plus a loop
 * count and a loop interval, both as strings. Each row is a label-only row, a text-input row or a
 * select row, and the input rows nest their id and value inside an input or selects object.
 */
using System.Collections.Generic;

namespace ElfControl.Entitys.TouchElf
{
    public class TouchElfUI
    {
        /// <summary>
        /// Starts as an empty list, so rows can be added without creating it first.
        /// </summary>
        public List<ITouchElfUIItem> ui { get; set; } = new List<ITouchElfUIItem>();
        public string loopCount { get; set; } = "1";
        public string loopInterval { get; set; } = "600";
    }

    /// <summary>
    /// One row of the UI list; each kind carries its own label.
    /// </summary>
    public interface ITouchElfUIItem
    {
        string label { get; set; }
    }

    /// <summary>
    /// Not a row type itself; it only appears nested inside TouchElfUIText, and through its
    /// subclass inside TouchElfUISelect.
    /// </summary>
    public class TouchElfUIInput
    {
        public string id { get; set; }

        public string value { get; set; }
    }

    /// <summary>
    /// Inherits id and value and adds the list of choices.
    /// </summary>
    public class TouchElfUIOptions : TouchElfUIInput
    {
        public string[] options { get; set; }
    }

    public class TouchElfUILabel : ITouchElfUIItem
    {
        public TouchElfUILabel(string label)
        {
            this.label = label;
        }

        public string label { get; set; }
    }

    public class TouchElfUIText : ITouchElfUIItem
    {
        public TouchElfUIText(string id, string value, string label)
        {
            this.label = label;
            this.input = new TouchElfUIInput
            {
                id = id,
                value = value
            };
        }

        public string label { get; set; }

        public TouchElfUIInput input { get; set; }
    }

    public class TouchElfUISelect : ITouchElfUIItem
    {
        /// <summary>
        /// The value is stored as given and is not checked against options.
        /// </summary>
        public TouchElfUISelect(string id, string[] options, string value, string label)
        {
            this.label = label;
            this.selects = new TouchElfUIOptions()
            {
                id = id,
                options = options,
                value = value
            };
        }

        public string label { get; set; }

        public TouchElfUIOptions selects { get; set; }
    }
}
