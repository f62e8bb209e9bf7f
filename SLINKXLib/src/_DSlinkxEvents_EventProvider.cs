using System;
using System.Collections;
using System.Runtime.InteropServices.ComTypes;

namespace SLINKXLib
{
    /// <summary>
    /// Connects the handlers of _DSlinkxEvents_Event to the control's _DSlinkxEvents connection
    /// point: one _DSlinkxEvents_SinkHelper is advised for each handler added.
    /// </summary>
    internal sealed class _DSlinkxEvents_EventProvider : _DSlinkxEvents_Event, IDisposable
    {
        // Fields
        private IConnectionPointContainer m_ConnectionPointContainer;
        private IConnectionPoint m_ConnectionPoint;
        private ArrayList m_aEventSinkHelpers;

        public _DSlinkxEvents_EventProvider(object obj)
        {
            this.m_ConnectionPointContainer = (IConnectionPointContainer)obj;
        }

        // Methods
        private void Init()
        {
            IConnectionPoint ppCP = null;
            Guid riid = typeof(_DSlinkxEvents).GUID;
            this.m_ConnectionPointContainer.FindConnectionPoint(ref riid, out ppCP);
            this.m_ConnectionPoint = ppCP;
            this.m_aEventSinkHelpers = new ArrayList();
        }

        private void Advise(_DSlinkxEvents_SinkHelper helper)
        {
            if (this.m_ConnectionPoint == null)
            {
                this.Init();
            }
            int cookie = 0;
            this.m_ConnectionPoint.Advise(helper, out cookie);
            helper.m_dwCookie = cookie;
            this.m_aEventSinkHelpers.Add(helper);
        }

        private void Unadvise(Predicate<_DSlinkxEvents_SinkHelper> match)
        {
            if (this.m_aEventSinkHelpers == null)
            {
                return;
            }
            foreach (_DSlinkxEvents_SinkHelper helper in this.m_aEventSinkHelpers)
            {
                if (match(helper))
                {
                    this.m_aEventSinkHelpers.Remove(helper);
                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    return;
                }
            }
        }

        public event _DSlinkxEvents_SlinkeDeviceEventEventHandler SlinkeDeviceEvent
        {
            add
            {
                lock (this)
                {
                    _DSlinkxEvents_SinkHelper helper = new _DSlinkxEvents_SinkHelper();
                    helper.m_SlinkeDeviceEventDelegate = value;
                    this.Advise(helper);
                }
            }
            remove
            {
                lock (this)
                {
                    this.Unadvise(h => h.m_SlinkeDeviceEventDelegate != null && h.m_SlinkeDeviceEventDelegate.Equals(value));
                }
            }
        }

        public event _DSlinkxEvents_ErrorEventHandler Error
        {
            add
            {
                lock (this)
                {
                    _DSlinkxEvents_SinkHelper helper = new _DSlinkxEvents_SinkHelper();
                    helper.m_ErrorDelegate = value;
                    this.Advise(helper);
                }
            }
            remove
            {
                lock (this)
                {
                    this.Unadvise(h => h.m_ErrorDelegate != null && h.m_ErrorDelegate.Equals(value));
                }
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    foreach (_DSlinkxEvents_SinkHelper helper in this.m_aEventSinkHelpers)
                    {
                        this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    this.m_aEventSinkHelpers.Clear();
                }
            }
        }
    }
}
