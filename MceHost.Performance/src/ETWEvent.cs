using System.Collections;

namespace MceHost.Performance
{
    /// <summary>
    /// This ETWEvent class is used to keep track of all the Events 
    /// parsed from the EventMap.xml file and the Actual Events we 
    /// encounter when we look through the XPerf Log to calculate
    /// time elapsed.
    /// </summary>
	public class ETWEvent : System.ICloneable
	{
        /// <summary>
        /// Constructor: this lets us initialize any variables.
        /// </summary>
		public ETWEvent()	
		{
            this.data		= new Hashtable();
		}

        /// <summary>
        /// Deep copy: each data item is cloned and keyed by its own Name. Repetition is not copied,
        /// so a clone starts at zero.
        /// </summary>
        public object Clone() 
        {
            ETWEvent newETWEvent	= new ETWEvent();
            newETWEvent.name		= this.name;
            newETWEvent.data		= new Hashtable();

            foreach(ETWEventData etwEventData in this.data.Values)
            {
                // Hashtable.Add throws on a duplicate key, so two data items that share a Name
                // fail here.
                newETWEvent.data.Add(etwEventData.Name, etwEventData.Clone()); 
            }
         
            return newETWEvent;
		}

        /// <summary>
        /// Gets or sets the Name of the Event.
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
        /// Gets or Sets the number of times the Event should show up.
        /// </summary>
        public uint Repetition
        {
            // Zero means the event is matched without a count; N above one means N-1 matches are
            // skipped and the Nth is recorded.
            get
            {
                return this.repetition;
            }

            set
            {
                this.repetition = value;
            }
        }

        /// <summary>
        /// Gets the collection of Event Data for this Event.
        /// </summary>
        public Hashtable Data
        {
            get
            {
                return this.data;
            }
        }

        string		name;
        uint        repetition;
        /// <summary>
        /// Keyed by upper-cased data name, holding ETWEventData values.
        /// </summary>
        Hashtable	data;
	}
}
