// Stand-in for the maker's logging library (Sellevan.Logging): a small working logger with the
// members the driver and the config component call. Each event at or above the level is one line,
// with its properties filled into the message template, written to the console and to a file in
// the folder given to GetLogger. The Seq sink is accepted and sends nothing.
using System;
using System.Collections.Generic;
using System.Globalization;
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
    /// Properties attached to every later event of the process; a template placeholder with the
    /// same name is filled from them when no value is passed.
    /// </summary>
    public static class GlobalLogContextSerilog
    {
        internal static readonly Dictionary<string, object> Properties = new Dictionary<string, object>();

        public static void PushProperty(string name, object value)
        {
            lock (Properties)
            {
                Properties[name] = value;
            }
        }
    }

    public static class LogFactory
    {
        /// <summary>
        /// Creates the folder and returns a logger writing to "log-yyyyMMdd.txt" in it, or to
        /// fileName when one is given.
        /// </summary>
        public static ILog GetLogger(string logFolder, string fileName, SerilogSeqParameters seqParameters = null,
            List<(string, object)> keyValuePairs = null, SinkCondition sinkCondition = null)
        {
            Directory.CreateDirectory(logFolder);
            var sinks = new LogSinks
            {
                FilePath = Path.Combine(logFolder, fileName ?? "log-" + DateTime.Now.ToString("yyyyMMdd") + ".txt"),
                Condition = sinkCondition ?? new SinkCondition { CrestronConsole = true, File = true }
            };
            var properties = new Dictionary<string, object>();
            if (keyValuePairs != null)
            {
                foreach (var pair in keyValuePairs)
                {
                    properties[pair.Item1] = pair.Item2;
                }
            }
            return new Logger(sinks, properties);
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
        private static readonly Regex Placeholder = new Regex(@"\{\{|\}\}|\{[@$]?([A-Za-z0-9_ ]+)(?::([^}]+))?\}");
        private readonly LogSinks _sinks;
        private readonly Dictionary<string, object> _properties;

        public Logger(LogSinks sinks, Dictionary<string, object> properties)
        {
            _sinks = sinks;
            _properties = properties;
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
            return new Logger(_sinks, new Dictionary<string, object>(_properties) { ["SourceContext"] = sourceContext });
        }

        public void SetCondition(SinkConditionType sink, bool enabled)
        {
            if (sink == SinkConditionType.Terminal)
            {
                _sinks.Condition.CrestronConsole = enabled;
            }
            else
            {
                _sinks.Condition.SeqSink = enabled;
            }
        }

        /// <summary>
        /// Fills each {Name} in turn from the values passed, then from this logger's and the
        /// global properties; a placeholder with no value is left as written.
        /// </summary>
        private string Render(string template, object[] values)
        {
            if (template == null)
            {
                return "";
            }
            int next = 0;
            return Placeholder.Replace(template, m =>
            {
                if (m.Value == "{{") return "{";
                if (m.Value == "}}") return "}";
                object value;
                if (values != null && next < values.Length)
                {
                    value = values[next++];
                }
                else if (!_properties.TryGetValue(m.Groups[1].Value, out value))
                {
                    lock (GlobalLogContextSerilog.Properties)
                    {
                        if (!GlobalLogContextSerilog.Properties.TryGetValue(m.Groups[1].Value, out value))
                        {
                            return m.Value;
                        }
                    }
                }
                if (m.Groups[2].Success && value is IFormattable formattable)
                {
                    return formattable.ToString(m.Groups[2].Value, CultureInfo.InvariantCulture);
                }
                return value == null ? "null" : value.ToString();
            });
        }

        private void Write(LogEventLevel level, string message)
        {
            if (level < _sinks.Level)
            {
                return;
            }
            object context;
            string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + level + "] "
                + (_properties.TryGetValue("SourceContext", out context) ? context + ": " : "") + message;
            lock (_sinks.Lock)
            {
                if (_sinks.Condition.CrestronConsole)
                {
                    CrestronConsole.PrintLine(line);
                }
                if (_sinks.Condition.Console)
                {
                    Console.WriteLine(line);
                }
                if (_sinks.Condition.File)
                {
                    File.AppendAllText(_sinks.FilePath, line + Environment.NewLine);
                }
            }
        }
    }
}
