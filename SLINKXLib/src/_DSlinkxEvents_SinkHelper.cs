/*
 * Implements _DSlinkxEvents so the control's outgoing event calls land in managed code. Each event
 * call is forwarded to the delegate held in the matching public field. When that field is null,
 * the call returns without doing anything and the ref arguments are left as received.
 */
using System.Runtime.InteropServices;

namespace SLINKXLib
{
    [ClassInterface(ClassInterfaceType.None)]
    internal sealed class _DSlinkxEvents_SinkHelper : _DSlinkxEvents
    {
        // Fields
        public _DSlinkxEvents_ErrorEventHandler m_ErrorDelegate;
        public _DSlinkxEvents_SlinkeDeviceEventEventHandler m_SlinkeDeviceEventDelegate;
        public int m_dwCookie;

        /// <summary>
        /// A new sink starts with no delegates, so events that arrive before any field is set are
        /// dropped.
        /// </summary>
        internal _DSlinkxEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_ErrorDelegate = null;
            this.m_SlinkeDeviceEventDelegate = null;
        }

        // Methods
        public void Error(short Number, ref string Description, int Scode, string Source, string HelpFile, int HelpContext, ref bool CancelDisplay)
        {
            // Copying the field to a local before the null check keeps a delegate cleared between
            // the check and the call from being invoked as null.
            _DSlinkxEvents_ErrorEventHandler mErrorDelegate = this.m_ErrorDelegate;
            if (mErrorDelegate != null)
            {
                // Any change a handler makes to Description or CancelDisplay is passed back to the
                // control through the ref parameters.
                mErrorDelegate(Number, ref Description, Scode, Source, HelpFile, HelpContext, ref CancelDisplay);
                return;
            }
        }

        public void SlinkeDeviceEvent(ref string Device, ref string Message)
        {
            _DSlinkxEvents_SlinkeDeviceEventEventHandler mSlinkeDeviceEventDelegate = this.m_SlinkeDeviceEventDelegate;
            if (mSlinkeDeviceEventDelegate != null)
            {
                mSlinkeDeviceEventDelegate(ref Device, ref Message);
                return;
            }
        }
    }
}
