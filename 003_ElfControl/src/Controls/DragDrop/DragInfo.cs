using System.Collections;
using System.Windows;

namespace ElfControl.Controls.DragDrop
{
    /// <summary>
    /// What a drag source puts into its DataObject (format typeof(DragInfo)); DropInfo reads it back.
    /// </summary>
    public class DragInfo : IDragInfo
    {
        public object Data { get; set; }
        public DragDropEffects Effects { get; set; }
        public IEnumerable SourceItems { get; set; }
        public object SourceItem { get; set; }
        public IEnumerable SourceCollection { get; set; }
        public UIElement VisualSourceItem { get; set; }
        public DragDropKeyStates DragDropCopyKeyState { get; set; }
    }
}
