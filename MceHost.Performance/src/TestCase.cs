using System.Collections;

namespace MceHost.Performance
{
    /// <summary>
    /// ETW enabled application author will create TestCaseMap.xml that defines
    /// Measurements using XPerf Log. This class encapsulates test cases parsed
    /// from the TestCaseMap.xml file.
    /// </summary>
	public class TestCase
	{
        /// <summary>
        /// Constructor: this lets us initialize the array list.
        /// </summary>
		public TestCase()	
		{
            // Measurements keep their order from the test case XML.
            this.measurements   = new ArrayList();
        }


        /// <summary>
        /// Gets or sets the name of the TestCase.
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
        /// Gets or sets the ID of the TestCase.
        /// </summary>
        public int ID
        {
            get
            {
                return this.id;
            }

            set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Gets the ArrayList of Measurements.
        /// </summary>
        public ArrayList Measurements
        {
            get
            {
                return this.measurements;
            }
        }

        /// <summary>
        /// Gets the IsParseCompleted flag. This flag Indicates
        /// that we have finished parsing all the measurements
        /// in the Test Log file.
        /// </summary>
        public bool IsParseCompleted
        {
            get
            {
                return this.isParseCompleted;
            }

            set
            {
                // Set when the test case's end mark is seen; Parse stops reading early once every
                // test case has this flag.
                this.isParseCompleted = value;
            }
        }

        string		name;                           
        ArrayList	measurements;
        bool		isParseCompleted;
        /// <summary>
        /// Never assigned by the parser shown here.
        /// </summary>
        int         id;
	}
}
