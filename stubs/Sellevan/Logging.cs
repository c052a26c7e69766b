// Stand-in for the maker's logging library (Sellevan.Logging): a small working logger with the
// members the driver and the config component call. Each event at or above the level is one line,
// with the values passed filled into the message template, written to the console and to a file in
// the folder given to GetLogger. The Seq sink is accepted and sends nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Crestron.SimplSharp;
using Sellevan.Logging.Abstractions;

namespace Sellevan.Logging.Abstractions
{
    public enum LogEventLevel
    {
        Debug,
        Information,
        Notice,
        Warning,
        Error
    }

    public enum SinkConditionType
    {
        /// <summary>The processor console (CrestronConsole).</summary>
        Terminal,
        SeqSink
    }

    public interface ILog
    {
        LogEventLevel LogLevel { get; set; }
        void Event(LogEventLevel level, string messageTemplate, params object[] propertyValues);
        void Exception(Exception exception, string messageTemplate, params object[] propertyValues);
        ILog ForContext(string sourceContext);
        void SetCondition(SinkConditionType sink, bool enabled);
    }
}

namespace Sellevan.Logging
{
    public class SinkCondition
    {
        public bool CrestronConsole { get; set; }
        public bool Console { get; set; }
        public bool File { get; set; }
        public bool SeqSink { get; set; }
    }

    /// <summary>
    /// Kept so the caller's settings are accepted; nothing is sent to a Seq server.
    /// </summary>
    public class SerilogSeqParameters
    {
        public string ApiKey { get; set; }
        public string ServerUrl { get; set; }
    }

    /// <summary>
    /// Properties attached to every later event of the process: they go to the Seq sink, which
    /// sends nothing, so they are not kept.
    /// </summary>
    public static class GlobalLogContextSerilog
    {
        public static void PushProperty(string name, object value)
        {
        }
    }

    public static class LogFactory
    {
        /// <summary>
        /// Creates the folder and returns a logger writing to "log-yyyyMMdd.txt" in it.
        /// </summary>
        public static ILog GetLogger(string logFolder, string fileName, SerilogSeqParameters seqParameters = null,
            List<(string, object)> keyValuePairs = null, SinkCondition sinkCondition = null)
        {
            Directory.CreateDirectory(logFolder);
            var sinks = new LogSinks
            {
                FilePath = Path.Combine(logFolder, "log-" + DateTime.Now.ToString("yyyyMMdd") + ".txt"),
                Condition = sinkCondition
            };
            return new Logger(sinks, null);
        }
    }

    /// <summary>
    /// Level and sink switches shared by a logger and every logger made from it with ForContext.
    /// </summary>
    internal class LogSinks
    {
        public string FilePath;
        public SinkCondition Condition;
        public LogEventLevel Level = LogEventLevel.Information;
        public readonly object Lock = new object();
    }

    internal class Logger : ILog
    {
        private static readonly Regex Placeholder = new Regex(@"\{[A-Za-z0-9_]+\}");
        private readonly LogSinks _sinks;
        private readonly string _sourceContext;

        public Logger(LogSinks sinks, string sourceContext)
        {
            _sinks = sinks;
            _sourceContext = sourceContext;
        }

        public LogEventLevel LogLevel
        {
            get { return _sinks.Level; }
            set { _sinks.Level = value; }
        }

        public void Event(LogEventLevel level, string messageTemplate, params object[] propertyValues)
        {
            Write(level, Render(messageTemplate, propertyValues));
        }

        public void Exception(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            Write(LogEventLevel.Error, Render(messageTemplate, propertyValues) + " " + exception.GetType().FullName + ": " + exception.Message);
        }

        public ILog ForContext(string sourceContext)
        {
            return new Logger(_sinks, sourceContext);
        }

        public void SetCondition(SinkConditionType sink, bool enabled)
        {
            if (sink == SinkConditionType.Terminal)
            {
                _sinks.Condition.CrestronConsole = enabled;
            }
        }

        /// <summary>
        /// Fills each {Name} in turn from the values passed; a placeholder with no value is left
        /// as written.
        /// </summary>
        private string Render(string template, object[] values)
        {
            int next = 0;
            return Placeholder.Replace(template, m =>
            {
                if (next == values.Length)
                {
                    return m.Value;
                }
                object value = values[next++];
                return value == null ? "null" : value.ToString();
            });
        }

        private void Write(LogEventLevel level, string message)
        {
            if (level < _sinks.Level)
            {
                return;
            }
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] "
                + (_sourceContext != null ? _sourceContext + ": " : "") + message;
            lock (_sinks.Lock)
            {
                if (_sinks.Condition.CrestronConsole)
                {
                    CrestronConsole.PrintLine(line);
                }
                if (_sinks.Condition.File)
                {
                    File.AppendAllText(_sinks.FilePath, line + Environment.NewLine);
                }
            }
        }
    }
}
