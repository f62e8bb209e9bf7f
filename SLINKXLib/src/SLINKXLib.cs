/*
 * Declares the managed view of a COM control and of the event interface it calls, so .NET code can
 * drive the control through IDispatch. Code creates the control through the Slinkx interface,
 * whose CoClass attribute makes `new Slinkx()` construct SlinkxClass. Outgoing calls are bound by
 * dispatch ID through _DSlinkx, with every string marshalled as a BSTR. Events run the other way:
 * the control invokes _DSlinkxEvents methods, which reach handlers of the two delegate types
 * declared at the end, exposed as .NET events through _DSlinkxEvents_Event. No member here has a
 * managed body, so the runtime resolves every call against the registered COM object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SLINKXLib
{
    /// <summary>
    /// Runtime-callable wrapper for the control. Its extern members carry the same DispIds as
    /// _DSlinkx, and ComSourceInterfaces names _DSlinkxEvents, as a double-null-terminated list, as
    /// the outgoing interface whose events it raises. FCanCreate lets the class be instantiated
    /// directly.
    /// </summary>
    [ComImport, Guid("8671AC36-F9AC-11D1-A181-0040055DB487"), ComSourceInterfaces("SLINKXLib._DSlinkxEvents\0\0"), ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl)]
    public class SlinkxClass : _DSlinkx, Slinkx, _DSlinkxEvents_Event
    {
        // Methods
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(4)]
        public virtual extern int AddDevice([MarshalAs(UnmanagedType.BStr)] string DeviceName, [MarshalAs(UnmanagedType.BStr)] string DeviceFile, int IDNumber, int SlinkeNumber, int PortSelBits);
        /// <summary>
        /// Like Send below, this selects its target by the DeviceName string. The int result is
        /// handed back as the control returns it, and nothing here interprets it.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(5)]
        public virtual extern int DeleteDevice([MarshalAs(UnmanagedType.BStr)] string DeviceName);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(6)]
        public virtual extern int Send([MarshalAs(UnmanagedType.BStr)] string DeviceName, [MarshalAs(UnmanagedType.BStr)] string Message);
        /// <summary>
        /// Unlike Send, this takes only a message and no device name.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(7)]
        public virtual extern int SendEx([MarshalAs(UnmanagedType.BStr)] string Message);
        /// <summary>
        /// Same parameter list as AddDevice, except that a DeviceText string takes the place of
        /// DeviceFile.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(8)]
        public virtual extern int AddDeviceText([MarshalAs(UnmanagedType.BStr)] string DeviceName, [MarshalAs(UnmanagedType.BStr)] string DeviceText, int IDNumber, int SlinkeNumber, int PortSelBits);
        /// <summary>
        /// The device is chosen by a short index rather than by name, so callers can only pass
        /// values in the Int16 range.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(10)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetDeviceName(short DeviceNumber);
        /// <summary>
        /// The count comes back as a short, matching the short CodeNum that GetCodeName accepts.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(11)]
        public virtual extern short GetNumCodes([MarshalAs(UnmanagedType.BStr)] string DeviceName);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(12)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetCodeName([MarshalAs(UnmanagedType.BStr)] string DeviceName, short CodeNum);
        /// <summary>
        /// Connect and Disconnect take no arguments, and their int results are returned unchanged.
        /// </summary>
        [DispId(13), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern int Connect();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(14)]
        public virtual extern int Disconnect();
        /// <summary>
        /// The only method with a void result and a negative DispId.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(-552)]
        public virtual extern void AboutBox();

        // Events
        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _DSlinkxEvents_SlinkeDeviceEventEventHandler SlinkeDeviceEvent;
        /// <summary>
        /// The runtime supplies the add and remove accessors of these extern events, hooking each
        /// handler to the control's event source.
        /// </summary>
        [method: MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern event _DSlinkxEvents_ErrorEventHandler Error;
    }

    /// <summary>
    /// The coclass interface: creating it creates SlinkxClass, with its methods and events.
    /// </summary>
    [ComImport, Guid("8671AC34-F9AC-11D1-A181-0040055DB487"), CoClass(typeof(SlinkxClass))]
    public interface Slinkx : _DSlinkx, _DSlinkxEvents_Event
    {
    }

    /// <summary>
    /// The .NET events of _DSlinkxEvents; _DSlinkxEvents_EventProvider connects them to the control.
    /// </summary>
    [ComEventInterface(typeof(_DSlinkxEvents), typeof(_DSlinkxEvents_EventProvider)), ComVisible(false), TypeLibType(TypeLibTypeFlags.FHidden)]
    public interface _DSlinkxEvents_Event
    {
        /// <summary>
        /// Each event uses the delegate whose signature matches the _DSlinkxEvents method of the
        /// same name.
        /// </summary>
        event _DSlinkxEvents_SlinkeDeviceEventEventHandler SlinkeDeviceEvent;
        event _DSlinkxEvents_ErrorEventHandler Error;
    }

    /// <summary>
    /// This interface shares its Guid with Slinkx. Because it is IDispatch-only, each call is
    /// resolved through its DispId, so the DispIds, not the member order, must agree with the
    /// control and with SlinkxClass.
    /// </summary>
    [ComImport, Guid("8671AC34-F9AC-11D1-A181-0040055DB487"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FDispatchable)]
    public interface _DSlinkx
    {
        // Methods
        [DispId(4), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int AddDevice([MarshalAs(UnmanagedType.BStr)] string DeviceName, [MarshalAs(UnmanagedType.BStr)] string DeviceFile, int IDNumber, int SlinkeNumber, int PortSelBits);
        [DispId(5), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int DeleteDevice([MarshalAs(UnmanagedType.BStr)] string DeviceName);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(6)]
        int Send([MarshalAs(UnmanagedType.BStr)] string DeviceName, [MarshalAs(UnmanagedType.BStr)] string Message);
        [DispId(7), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int SendEx([MarshalAs(UnmanagedType.BStr)] string Message);
        [DispId(8), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int AddDeviceText([MarshalAs(UnmanagedType.BStr)] string DeviceName, [MarshalAs(UnmanagedType.BStr)] string DeviceText, int IDNumber, int SlinkeNumber, int PortSelBits);
        [DispId(10), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDeviceName(short DeviceNumber);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(11)]
        short GetNumCodes([MarshalAs(UnmanagedType.BStr)] string DeviceName);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(12)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCodeName([MarshalAs(UnmanagedType.BStr)] string DeviceName, short CodeNum);
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(13)]
        int Connect();
        [DispId(14), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        int Disconnect();
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall), DispId(-552)]
        void AboutBox();
    }

    /// <summary>
    /// The sink interface the control calls when an event fires. DispIds 1 and -608 must match the
    /// IDs the control uses to fire SlinkeDeviceEvent and Error.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FDispatchable), Guid("8671AC35-F9AC-11D1-A181-0040055DB487")]
    public interface _DSlinkxEvents
    {
        // Methods
        [DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void SlinkeDeviceEvent([MarshalAs(UnmanagedType.BStr)] ref string Device, [MarshalAs(UnmanagedType.BStr)] ref string Message);
        [DispId(-608), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void Error(short Number, [MarshalAs(UnmanagedType.BStr)] ref string Description, int Scode, [MarshalAs(UnmanagedType.BStr)] string Source, [MarshalAs(UnmanagedType.BStr)] string HelpFile, int HelpContext, ref bool CancelDisplay);
    }

    /// <summary>
    /// The delegate signatures mirror the sink methods parameter for parameter, including the ref
    /// modifiers, which lets arguments be forwarded unchanged. ComVisible(false) keeps the
    /// delegates out of COM.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DSlinkxEvents_ErrorEventHandler(short Number, [MarshalAs(UnmanagedType.BStr)] ref string Description, int Scode, [MarshalAs(UnmanagedType.BStr)] string Source, [MarshalAs(UnmanagedType.BStr)] string HelpFile, int HelpContext, ref bool CancelDisplay);

    [ComVisible(false)]
    public delegate void _DSlinkxEvents_SlinkeDeviceEventEventHandler([MarshalAs(UnmanagedType.BStr)] ref string Device, [MarshalAs(UnmanagedType.BStr)] ref string Message);
}
