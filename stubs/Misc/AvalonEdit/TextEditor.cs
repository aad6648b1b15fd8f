// Stand-in for ICSharpCode.AvalonEdit's TextEditor (AvalonEdit is not served on this machine).
// A Control whose template is a plain multi-line TextBox kept in step with a TextDocument:
// no syntax colouring (SyntaxHighlighting is only stored) and no line-number gutter
// (ShowLineNumbers is only stored). Copy from the inner TextBox raises DataObject.SettingData,
// which bubbles to this control as in AvalonEdit.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;

namespace ICSharpCode.AvalonEdit
{
    [TemplatePart(Name = PartTextBox, Type = typeof(TextBox))]
    public class TextEditor : Control
    {
        private const string PartTextBox = "PART_TextBox";

        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register(
            nameof(Document), typeof(TextDocument), typeof(TextEditor),
            new FrameworkPropertyMetadata(null, (d, e) =>
                ((TextEditor)d).OnDocumentChanged((TextDocument)e.OldValue, (TextDocument)e.NewValue)));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            nameof(IsReadOnly), typeof(bool), typeof(TextEditor),
            new FrameworkPropertyMetadata(false, (d, e) => ((TextEditor)d).UpdateBoxOptions()));

        public static readonly DependencyProperty ShowLineNumbersProperty = DependencyProperty.Register(
            nameof(ShowLineNumbers), typeof(bool), typeof(TextEditor), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty SyntaxHighlightingProperty = DependencyProperty.Register(
            nameof(SyntaxHighlighting), typeof(IHighlightingDefinition), typeof(TextEditor), new FrameworkPropertyMetadata(null));

        private TextBox _box;
        private bool _syncing;

        static TextEditor()
        {
            var box = new FrameworkElementFactory(typeof(TextBox), PartTextBox);
            box.SetValue(TextBox.AcceptsReturnProperty, true);
            box.SetValue(TextBox.AcceptsTabProperty, true);
            box.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            box.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            foreach (var dp in new[] { BackgroundProperty, ForegroundProperty, BorderBrushProperty, BorderThicknessProperty, PaddingProperty })
                box.SetValue(dp, new TemplateBindingExtension(dp));
            TemplateProperty.OverrideMetadata(typeof(TextEditor),
                new FrameworkPropertyMetadata(new ControlTemplate(typeof(TextEditor)) { VisualTree = box }));
            BackgroundProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(SystemColors.WindowBrush));
            FontFamilyProperty.OverrideMetadata(typeof(TextEditor), new FrameworkPropertyMetadata(new FontFamily("Consolas")));
        }

        public TextEditor()
        {
            Document = new TextDocument();
        }

        /// <summary>Raised when the document's text changes and when the document is replaced.</summary>
        public event EventHandler TextChanged;

        public TextDocument Document
        {
            get => (TextDocument)GetValue(DocumentProperty);
            set => SetValue(DocumentProperty, value);
        }

        /// <summary>The document's text. Setting it needs a document, as in AvalonEdit.</summary>
        public string Text
        {
            get => Document?.Text ?? string.Empty;
            set => (Document ?? throw new InvalidOperationException("Document is null")).Text = value ?? string.Empty;
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public bool ShowLineNumbers
        {
            get => (bool)GetValue(ShowLineNumbersProperty);
            set => SetValue(ShowLineNumbersProperty, value);
        }

        public IHighlightingDefinition SyntaxHighlighting
        {
            get => (IHighlightingDefinition)GetValue(SyntaxHighlightingProperty);
            set => SetValue(SyntaxHighlightingProperty, value);
        }

        protected virtual void OnTextChanged(EventArgs e) => TextChanged?.Invoke(this, e);

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (_box != null) _box.TextChanged -= Box_TextChanged;
            _box = GetTemplateChild(PartTextBox) as TextBox;
            if (_box == null) return;
            UpdateBoxOptions();
            SyncBox();
            _box.TextChanged += Box_TextChanged;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (ReferenceEquals(e.NewFocus, this)) _box?.Focus();
        }

        private void OnDocumentChanged(TextDocument oldValue, TextDocument newValue)
        {
            // Weak, so a long-lived document (for example a view model's) does not keep the editor alive.
            if (oldValue != null)
                WeakEventManager<TextDocument, EventArgs>.RemoveHandler(oldValue, nameof(TextDocument.TextChanged), Document_TextChanged);
            if (newValue != null)
                WeakEventManager<TextDocument, EventArgs>.AddHandler(newValue, nameof(TextDocument.TextChanged), Document_TextChanged);
            UpdateBoxOptions();
            SyncBox();
            OnTextChanged(EventArgs.Empty);
        }

        private void Document_TextChanged(object sender, EventArgs e)
        {
            SyncBox();
            OnTextChanged(EventArgs.Empty);
        }

        private void Box_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_syncing || Document == null) return;
            _syncing = true;
            try { Document.Text = _box.Text; }
            finally { _syncing = false; }
        }

        private void SyncBox()
        {
            if (_box == null || _syncing || _box.Text == Text) return;
            _syncing = true;
            try { _box.Text = Text; }
            finally { _syncing = false; }
        }

        private void UpdateBoxOptions()
        {
            if (_box == null) return;
            _box.IsReadOnly = IsReadOnly || Document == null;
        }
    }
}
