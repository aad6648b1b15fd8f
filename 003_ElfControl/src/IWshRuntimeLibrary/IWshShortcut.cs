/*
 * Declares the Windows Script Host shortcut COM interface for managed callers: a shortcut's full
 * path, description, icon location, target, window style and working directory can be read, most
 * of them set, and Save persists them. The Guid must equal the COM interface id, because the
 * runtime casts the COM object to this interface by it, and the slot order of the members must
 * match the COM vtable, which the gap methods keep in place. String members cross as BSTRs.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// FullName is the default member and has only a getter, so the shortcut's path cannot be
    /// changed through this interface.
    /// </summary>
    [DefaultMember("FullName")]
    [ComImport]
    [TypeIdentifier]
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    public interface IWshShortcut {
        [DispId(0)]
        string FullName {
            [DispId(0)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
        /// <summary>
        /// Each _VtblGapN_M stands for M vtable slots of members left out here (Arguments get/set,
        /// Hotkey get/set, RelativePath set, Load), so the members after it keep their slots.
        /// </summary>
        void _VtblGap1_2();
        /// <summary>
        /// Calls go through the vtable slots; the DispIds match the COM definition for late-bound
        /// callers. InternalCall means the runtime supplies the bodies.
        /// </summary>
        [DispId(1001)]
        string Description {
            [DispId(1001)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1001)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        void _VtblGap2_2();
        [DispId(1003)]
        string IconLocation {
            [DispId(1003)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1003)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        void _VtblGap3_1();
        [DispId(1005)]
        string TargetPath {
            [DispId(1005)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1005)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
        /// <summary>
        /// WindowStyle is a plain int, so it crosses without a MarshalAs attribute, unlike the
        /// string members.
        /// </summary>
        [DispId(1006)]
        int WindowStyle {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1006)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1006)]
            [param: In]
            set;
        }
        [DispId(1007)]
        string WorkingDirectory {
            [DispId(1007)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            [DispId(1007)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            set;
        }
        void _VtblGap4_1();
        /// <summary>
        /// The property setters only change the object in memory; Save writes the shortcut file, so
        /// it must be called after every setter call.
        /// </summary>
        [DispId(2001)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Save();
    }
}
