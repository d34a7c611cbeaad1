using System;

namespace IXVEVO.Imaging.Wjp.Sdk.Core.Framework
{
    /// <summary>
    /// Writes diagnostic messages of one named source at the levels the library uses.
    /// </summary>
    public interface ITracer
    {
        string Source { get; }

        /// <summary>
        /// Name of the level in force: DEBUG, INFO, WARN, ERROR or NONE.
        /// </summary>
        string LoggingLevel { get; set; }

        bool IsDebugEnabled { get; }

        void Debug(string message);
        void Debug(string message, Exception ex);
        void Debug(string format, params object[] args);
        void Info(string message);
        void Info(string message, Exception ex);
        void Info(string format, params object[] args);
        void Warning(string message);
        void Warning(string message, Exception ex);
        void Warning(string format, params object[] args);
        void Error(string message);
        void Error(string message, Exception ex);
        void Error(string format, params object[] args);
        void Critical(string message);
        void Critical(string message, Exception ex);
        void Critical(string format, params object[] args);
    }
}
