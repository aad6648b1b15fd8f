// Stand-in for ICSharpCode.AvalonEdit's TextDocument (AvalonEdit is not served on this machine).
// Holds the whole text as one string; no lines, anchors or undo stack. Only the members the
// program calls (ctor, Text) plus TextChanged/TextLength, which the stand-in TextEditor uses.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ICSharpCode.AvalonEdit.Document
{
    public sealed class TextDocument : INotifyPropertyChanged
    {
        private string _text = string.Empty;

        public TextDocument() { }

        public TextDocument(IEnumerable<char> initialText)
        {
            if (initialText == null) throw new ArgumentNullException(nameof(initialText));
            _text = initialText as string ?? new string(initialText.ToArray());
        }

        /// <summary>Raised after the text changed.</summary>
        public event EventHandler TextChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The whole text. Setting null throws, as in AvalonEdit.</summary>
        public string Text
        {
            get => _text;
            set
            {
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (value == _text) return;
                var lengthChanged = value.Length != _text.Length;
                _text = value;
                TextChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
                if (lengthChanged)
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextLength)));
            }
        }

        public int TextLength => _text.Length;
    }
}
