using System;
using System.Collections;

namespace MceHost.Performance
{
    /// <summary>
    /// This Measurement class lets us keep track of all the 
    /// information parsed from the TestCaseMap.xml file
    /// </summary>
    public class Measurement
    {
        string                  name;
        string                  val;

        /// <summary>
        /// Events found in the log, in order. Its count is the index of the next entry in
        /// lookupEvents to look for.
        /// </summary>
        ArrayList               parsedEvents;
        ArrayList               lookupEvents;
        string                  abPerfCounterName;

        int                     abTestCaseId;
        int                     abPerfCounterId;

        /// <summary>
        /// Counts every log line whose type matches the lookup event, matched or not; it is the
        /// denominator for the CPUUsage percentage.
        /// </summary>
        long                    m_nTotalEvents;
        /// <summary>
        /// Counts only lines whose data matched every condition; it is the numerator for the
        /// CPUUsage percentage.
        /// </summary>
        long                    m_nMatchingEvents; 

        /// <summary>
        /// Constructor: this lets us initialize any variables.
        /// </summary>
        public Measurement()
        {
            // Starts empty so that a measurement with no TYPE element fails the check on an empty
            // counter name.
            abPerfCounterName	= "";
            parsedEvents		= new ArrayList();
            lookupEvents		= new ArrayList();
            m_nTotalEvents      = 0;
            m_nMatchingEvents   = 0;
        }

        /// <summary>
        /// Gets or sets count of matching events.
        /// </summary>
        public long MatchingEventsCount
        {
            get
            {
                return m_nMatchingEvents;
            }

            set
            {
                m_nMatchingEvents = value;
            }
        }

        /// <summary>
        /// Gets or sets count of total events
        /// </summary>
        public long TotalEventsCount
        {
            get
            {
                return m_nTotalEvents;
            }

            set
            {
                m_nTotalEvents = value;
            }
        }

        /// <summary>
        /// Gets the name of the Measurement
        /// </summary>
        public string Name
        {
            get
            {
                return this.name;
            }

            set
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Gets or sets the TestCaseId 
        /// </summary>
        public int ABTestCaseId
        {
            get
            {
                return this.abTestCaseId;
            }

            set
            {
                this.abTestCaseId = value;
            }            
        }

        /// <summary>
        /// Gets or sets the PerfCounter Id.
        /// </summary>
        public int ABPerfCounterId
        {
            get
            {
                return this.abPerfCounterId;
            }

            set
            {
                this.abPerfCounterId = value;
            }
        }

        /// <summary>
        /// Gets or sets the Performance Counter name.
        /// </summary>
        public string ABPerfCounterName
        {
            get
            {
                return this.abPerfCounterName;
            }

            set
            {
                this.abPerfCounterName = value;
            }
        }

        /// <summary>
        /// Gets the list of Events we parsed from the Test log.
        /// </summary>
        public ArrayList ParsedEvents
        {
            get
            {
                return this.parsedEvents;
            }
        }

        /// <summary>
        /// Gets the list of Events from the TestCase we need to find in the Test Log.
        /// </summary>
        public ArrayList LookupEvents
        {
            get
            {
                return this.lookupEvents;
            }
        }

        /// <summary>
        /// Gets or Sets the final Performance value.
        /// </summary>
        public string Value
        {
            get
            {
                return this.val;
            }

            set
            {
                this.val = value;
            }
        }

        /// <summary>
        /// Gets the next Event to lookup in the test log.
        /// </summary>
        /// <returns></returns>
        public ETWEvent GetNextLookupEvent()
        {
            // Once every lookup event has been found, nothing more is looked for, with one
            // exception. A single lookup event with Repetition 0 keeps getting returned, so every
            // occurrence is counted; this is what CPUUsage frequency relies on.
            if(this.parsedEvents.Count >= this.lookupEvents.Count)
            {
                if(this.lookupEvents.Count == 1)
                {
                    ETWEvent lookup = this.lookupEvents[0] as ETWEvent;
                    if(lookup != null && lookup.Repetition == 0)
                    {
                        return lookup;
                    }
                }
                // With no lookup events at all, this always returns null, and the measurement
                // never matches anything.
                return null;
            }
            else
            {
                // Lookup events are matched strictly in sequence: the second is only searched for
                // after the first has been parsed.
                return (ETWEvent)this.lookupEvents[this.parsedEvents.Count];
            }
        }
    }
}
