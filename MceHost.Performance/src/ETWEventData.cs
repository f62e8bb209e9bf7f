using System;

namespace MceHost.Performance
{
    /// <summary>
    /// This ETWEventData class lets us keep track of all the 
    /// event data parsed from the EventMap.xml file
    /// </summary>
    public class ETWEventData : ICloneable
    {
        string			name;
        /// <summary>
        /// Zero-based index into the comma-split log line, so column 0 is the event type token.
        /// </summary>
        uint			column;
        Type			type;
        /// <summary>
        /// Null means no match condition; once set, a log value must match it.
        /// </summary>
        object			val;
        bool			isPerformanceValue;

        
        /// <summary>
        /// Constructor: this lets us initialize any variables.
        /// </summary>
        public ETWEventData()
        {
        }

        /// <summary>
        /// Copies name, column, type and flag, and rebuilds the value by its runtime type. Only the
        /// boxed types listed below are accepted; any other non-null value makes Clone throw.
        /// </summary>
        public object Clone() 
        {
            ETWEventData newETWEventData	= new ETWEventData();
            
            newETWEventData.name			= this.name;
            newETWEventData.column			= this.column;
            newETWEventData.type			= this.type;

            // A null value stays null in the copy, so an unset match condition is still unset
            // after cloning.
            if(this.val != null)
            {
                if(this.val is System.Byte)
                {
                    newETWEventData.val = (Byte)this.val;
                }
                else if(this.val is System.SByte)
                {
                    newETWEventData.val = (SByte)this.val;
                }
                else if(this.val is System.Int16)
                {
                    newETWEventData.val = (Int16)this.val;
                }
                else if(this.val is System.Int32)
                {                    
                    newETWEventData.val = (Int32)this.val;
                }
                else if(this.val is System.Int64)
                {
                    newETWEventData.val = (Int64)this.val;
                }
                else if(this.val is System.UInt16)
                {
                    newETWEventData.val = (UInt16)this.val;
                }
                else if(this.val is System.UInt32)
                {
                    newETWEventData.val = (UInt32)this.val;
                }
                else if(this.val is System.UInt64)
                {
                    newETWEventData.val = (UInt64)this.val;
                }
                else if(this.val is System.Single)
                {
                    newETWEventData.val = (Single)this.val;
                }
                else if(this.val is System.Double)
                {
                    newETWEventData.val = (Double)this.val;
                }
                else if(this.val is System.Char)
                {
                    newETWEventData.val = (Char)this.val;
                }
                else if(this.val is System.String)
                {
                    // Strings go through String.Clone, which hands back the same instance; strings
                    // are immutable, so sharing it is harmless.
                    newETWEventData.val = (this.val as String).Clone();
                }
                else if(this.val is System.Decimal)
                {
                    newETWEventData.val = (Decimal)this.val;
                }
                else if(this.val is System.Boolean)
                {
                    newETWEventData.val = (Boolean)this.val;
                }
                else
                {
                    // Reached for any type not listed above. An OBJECT data item holds the log
                    // text, a String.
                    throw new Exception("Can't Clone ETWEventData");
                }
            }

            // The performance-value flag is copied after the value, so a clone of a Values data
            // item keeps its flag.
            newETWEventData.isPerformanceValue	= this.isPerformanceValue;            

            return newETWEventData;
        }

        /// <summary>
        /// Gets the ETW Event DataType.
        /// </summary>
        /// <returns></returns>
        public Type GetDataType()
        {
            return this.type;
        }

        /// <summary>
        /// Sets the ETW Event DataType
        /// </summary>
        /// <param name="T"></param>
        public void SetDataType(Type T)
        {
            this.type = T;
        }

        /// <summary>
        /// Gets or sets the name of the Event Data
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
        /// Gets or sets the column position of the data
        /// </summary>
        public uint Column
        {
            get
            {
                return this.column;
            }

            set
            {
                this.column = value;
            }
        }

        /// <summary>
        /// Gets or sets the value of the Event Data.
        /// </summary>
        public object Value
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
        /// Gets or sets a value indicating whether the value supplied 
        /// is the overall performance value.
        /// </summary>
        public bool IsPerformanceValue
        {
            get
            {
                return this.isPerformanceValue;
            }

            set
            {
                this.isPerformanceValue = value;
            }
        }

    }
}
