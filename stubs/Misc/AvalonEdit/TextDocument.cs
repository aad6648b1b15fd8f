// Stand-in for ICSharpCode.AvalonEdit's TextDocument (AvalonEdit is not served on this machine).
// Holds the whole text as one string; no lines, anchors or undo stack. Only the members the
// program calls (ctor, Text) plus TextChanged, which the stand-in TextEditor uses, and
// PropertyChanged for Text.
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
                _text = value;
                TextChanged?.Invoke(this, EventArgs.Empty);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
            }
        }
    }
}
