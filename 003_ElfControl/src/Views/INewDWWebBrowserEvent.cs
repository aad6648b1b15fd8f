/*
 * Declares a dispatch-only event sink for the web browser's navigation and new-window events;
 * calls are matched by DispId, not by name, and setting the ref cancel argument to true stops the
 * action.
 */
using System;
using System.Runtime.InteropServices;

namespace ElfControl.Views {
    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface INewDWWebBrowserEvent {
        [DispId(250)]
        void BeforeNavigate2(object pDisp, ref object urlObject, ref object flags, ref object targetFrameName, ref object postData, ref object headers, ref bool cancel);
        [DispId(251)]
        void NewWindow2(ref object ppDisp, ref bool cancel);
        [DispId(273)]
        void NewWindow3(object pDisp, ref bool cancel, ref object flags, ref object URLContext, ref object URL);
    }
}
