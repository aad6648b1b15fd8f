// Stand-in for ICSharpCode.AvalonEdit.Highlighting (AvalonEdit is not served on this machine).
// The stand-in editor draws no colours, so a definition is only a name: GetDefinition accepts any
// non-empty name. Lets markup write SyntaxHighlighting="Lua" and code pick a definition by name.
using System;
using System.ComponentModel;
using System.Globalization;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    [TypeConverter(typeof(HighlightingDefinitionTypeConverter))]
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    public sealed class HighlightingManager
    {
        public static HighlightingManager Instance { get; } = new HighlightingManager();

        private sealed class NamedDefinition : IHighlightingDefinition
        {
            public NamedDefinition(string name) => Name = name;
            public string Name { get; }
            public override string ToString() => Name;
        }

        /// <summary>A definition carrying <paramref name="name"/>, or null for an empty name.</summary>
        public IHighlightingDefinition GetDefinition(string name) =>
            string.IsNullOrWhiteSpace(name) ? null : new NamedDefinition(name);
    }

    public sealed class HighlightingDefinitionTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
            sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
            value is string name ? HighlightingManager.Instance.GetDefinition(name) : base.ConvertFrom(context, culture, value);

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) =>
            destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) =>
            destinationType == typeof(string) && value is IHighlightingDefinition d ? d.Name
                : base.ConvertTo(context, culture, value, destinationType);
    }
}
