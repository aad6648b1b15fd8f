/*
 * Bit flags, so positions combine: BeforeTargetItem | TargetItemCenter is 5.
 */
using System;

namespace ElfControl.Controls.DragDrop {
    [Flags]
    public enum RelativeInsertPosition {
        None = 0,
        BeforeTargetItem = 1,
        AfterTargetItem = 2,
        TargetItemCenter = 4,
    }
}
