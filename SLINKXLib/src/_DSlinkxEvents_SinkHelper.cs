using System.Runtime.InteropServices;

namespace SLINKXLib
{
    /// <summary>
    /// With no class interface, COM sees only _DSlinkxEvents on this sink.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    internal sealed class _DSlinkxEvents_SinkHelper : _DSlinkxEvents
    {
        // Fields
        public _DSlinkxEvents_ErrorEventHandler m_ErrorDelegate;
        public _DSlinkxEvents_SlinkeDeviceEventEventHandler m_SlinkeDeviceEventDelegate;
        /// <summary>
        /// The cookie from the connection point's Advise must be kept here so the sink can be
        /// unadvised later; zero means not connected.
        /// </summary>
        public int m_dwCookie;

        internal _DSlinkxEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_ErrorDelegate = null;
            this.m_SlinkeDeviceEventDelegate = null;
        }

        // Methods
        public void Error(short A_1, ref string A_2, int A_3, string A_4, string A_5, int A_6, ref bool A_7)
        {
            // Copying the field first means a handler removed on another thread cannot leave a
            // null delegate between the check and the call.
            _DSlinkxEvents_ErrorEventHandler mErrorDelegate = this.m_ErrorDelegate;
            if (mErrorDelegate != null)
            {
                // Any change a handler makes to A_2 or A_7 is passed back to the control through
                // the ref parameters.
                mErrorDelegate(A_1, ref A_2, A_3, A_4, A_5, A_6, ref A_7);
                return;
            }
        }

        public void SlinkeDeviceEvent(ref string A_1, ref string A_2)
        {
            // The same local copy guards against the delegate being cleared between the null check
            // and the call.
            _DSlinkxEvents_SlinkeDeviceEventEventHandler mSlinkeDeviceEventDelegate = this.m_SlinkeDeviceEventDelegate;
            if (mSlinkeDeviceEventDelegate != null)
            {
                mSlinkeDeviceEventDelegate(ref A_1, ref A_2);
                return;
            }
        }
    }
}
