using System.IO;
using System.Xml.XPath;
using System.Diagnostics.CodeAnalysis;

namespace MceHost.Performance
{
    /// <summary>
    /// The IMcePerformance interface.
    /// </summary>
    public interface IMcePerformance
    {
        #region Methods

        /// <summary>
        /// Called before anything else so the performance object can initialize itself.
        /// </summary>
        /// <param name="ToolsFolder"></param>
        /// where the performance tools are stored locally
        /// <param name="CopyPerfTools"></param>
        /// if true, copy perf tools from remote share before proceeding with the init.
        /// <returns>True if initialized is successfully complete.</returns>
        bool Initialize(bool CopyPerfTools, string ToolsFolder);

        /// <summary>
        /// Purges memory to provide a known-state. If performance tools is msperf, then this is profile marker (point in log file)
        /// that the profiler can use to analyze results.
        /// </summary>
        void PurgeMemory();

        /// <summary>
        /// Called at the end of a script.
        /// </summary>
        void Close();

        /// <summary>
        /// Starts perf collecion. Profile category information is sent in the parameter.
        /// </summary>
        /// <param name="testCaseId">The test case id.</param>
        /// <param name="testCaseName">The test case name.</param>
        void Start(int testCaseId, string testCaseName);

        /// <summary>
        /// Stops perf collecion.
        /// </summary>
        void Stop();

        /// <summary>
        /// The mark start.
        /// </summary>
        /// <param name="MarkText"></param>
        /// <param name="Description"></param>
        void MarkStart(string MarkText, string Description);

        /// <summary>
        /// The mark end.
        /// </summary>
        /// <param name="MarkText"></param>
        void MarkEnd(string MarkText);

        /// <summary>
        /// The log result.
        /// </summary>
        /// <param name="testCasePassed"></param>
        void LogResult(bool testCasePassed);

        #endregion

        #region Properties

        /// <summary>
        /// The path of the results XML file.
        /// </summary>
        string ResultsXMLFilePath { get; }

        /// <summary>
        /// The local performance tools folder.
        /// </summary>
        string Path { get; }

        #endregion
    }
}
