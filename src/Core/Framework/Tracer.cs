/*
 * Adapts log4net to ITracer: each Tracer wraps the logger of the given name in this assembly's
 * repository, and its Debug, Info, Warning, Error and Critical calls go straight to that logger.
 * LoggingLevel reads and writes the repository threshold, not the logger's own level.
 */
using System;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;
using log4net;
using log4net.Core;

namespace IXVEVO.Imaging.Wjp.Core.Framework
{
    /// <summary>
    /// ITracer on a log4net logger of the same name. Appenders are configured by the caller.
    /// The logging level is the threshold of the log4net repository, so it applies to every tracer.
    /// </summary>
    public class Tracer : ITracer
    {
        private const string NoneLevelName = "NONE";

        private readonly ILog log;

        public Tracer(string name)
        {
            // The repository is chosen by this assembly, so every Tracer shares it and its
            // threshold.
            log = LogManager.GetLogger(typeof(Tracer).Assembly, name);
        }

        public string Source
        {
            get { return log.Logger.Name; }
        }

        public string LoggingLevel
        {
            get
            {
                Level threshold = log.Logger.Repository.Threshold;
                // Off is reported as "NONE", the name the setter maps back to Off.
                if (threshold == Level.Off)
                {
                    return NoneLevelName;
                }
                // With threshold All nothing is filtered at repository level, so the logger's
                // effective level, its own or an inherited one, is reported; e.g. All with the
                // root logger at INFO returns "INFO".
                if (threshold == Level.All)
                {
                    return ((log4net.Repository.Hierarchy.Logger)log.Logger).EffectiveLevel.Name;
                }
                return threshold.Name;
            }
            set
            {
                // Any other name is looked up in the repository's level map, e.g. "WARN"; the
                // logger's own level is never changed here.
                log.Logger.Repository.Threshold = value == NoneLevelName ? Level.Off : log.Logger.Repository.LevelMap[value];
            }
        }

        public bool IsDebugEnabled
        {
            get { return log.IsDebugEnabled; }
        }

        public void Debug(string message) { log.Debug(message); }
        public void Debug(string message, Exception ex) { log.Debug(message, ex); }
        public void Debug(string format, params object[] args) { log.DebugFormat(format, args); }
        public void Info(string message) { log.Info(message); }
        public void Info(string message, Exception ex) { log.Info(message, ex); }
        public void Info(string format, params object[] args) { log.InfoFormat(format, args); }
        public void Warning(string message) { log.Warn(message); }
        public void Warning(string message, Exception ex) { log.Warn(message, ex); }
        public void Warning(string format, params object[] args) { log.WarnFormat(format, args); }
        public void Error(string message) { log.Error(message); }
        public void Error(string message, Exception ex) { log.Error(message, ex); }
        public void Error(string format, params object[] args) { log.ErrorFormat(format, args); }
        /// <summary>
        /// Critical is logged at log4net's Fatal level.
        /// </summary>
        public void Critical(string message) { log.Fatal(message); }
        public void Critical(string message, Exception ex) { log.Fatal(message, ex); }
        public void Critical(string format, params object[] args) { log.FatalFormat(format, args); }
    }
}
