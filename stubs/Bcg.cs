// Stand-in for the Autodesk.Bcg application framework, which no registry serves: the process's
// execution context with its Unity container, the ILog interface, file logging through Serilog and
// endpoint settings read from app.config.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using Autodesk.Bcg.Diagnostics;
using Autodesk.Bcg.Diagnostics.Serilog;
using Newtonsoft.Json;
using Serilog;
using Serilog.Events;
using Unity;

namespace Autodesk.Bcg
{
    /// <summary>
    /// What an application gets from the framework: the shared container and the logger.
    /// </summary>
    public interface IExecutionContext
    {
        IUnityContainer Container { get; }
        ILog GetLogger();
    }

    /// <summary>
    /// An application that the framework starts with its context and parameters.
    /// </summary>
    public interface IApplication
    {
        void Start(IExecutionContext context, IDictionary<string, object> parameters);
    }

    /// <summary>
    /// The one execution context of the process; starts the registered applications.
    /// </summary>
    public class ApplicationServices : IExecutionContext
    {
        public static ApplicationServices Instance { get; } = new ApplicationServices();
        public static IExecutionContext Context => Instance;
        public IUnityContainer Container { get; } = new UnityContainer();

        public ILog GetLogger() => Container.IsRegistered<ILog>() ? Container.Resolve<ILog>() : new IgnoringLog();

        public void RegisterApplication<T>(IDictionary<string, object> parameters) where T : IApplication, new()
        {
            new T().Start(this, parameters);
        }

        /// <summary>
        /// The logger until logging is set up.
        /// </summary>
        private class IgnoringLog : ILog
        {
            public void Info(object message) { }
            public void Error(object message) { }
            public void Error(object message, Exception exception) { }
        }
    }
}

namespace Autodesk.Bcg.Configuration
{
    /// <summary>
    /// Each endpoint is an appSettings entry "Endpoint.{name}" that holds its URI.
    /// </summary>
    public static class Settings
    {
        public static class EndpointSettings
        {
            public static class Endpoints
            {
                public static UriBuilder GetEndpoint(string name)
                {
                    var uri = ConfigurationManager.AppSettings["Endpoint." + name];
                    return string.IsNullOrWhiteSpace(uri) ? null : new UriBuilder(uri);
                }
            }
        }
    }
}

namespace Autodesk.Bcg.Diagnostics
{
    /// <summary>
    /// The framework's logger.
    /// </summary>
    public interface ILog
    {
        void Info(object message);
        void Error(object message);
        void Error(object message, Exception exception);
    }
}

namespace Autodesk.Bcg.Diagnostics.Serilog
{
    /// <summary>
    /// Turns a log call into the lines that are written.
    /// </summary>
    public interface ILogFormatter
    {
        IEnumerable<string> FormatLogMessage(object message, Exception exception);
    }

    /// <summary>
    /// Writes a message as one line of JSON.
    /// </summary>
    public class JsonLogFormatter
    {
        public IEnumerable<string> FormatLogMessage(object message)
        {
            return new[] { JsonConvert.SerializeObject(message) };
        }
    }

    /// <summary>
    /// Logs to diagnostics.LogPath\diagnostics.LogFile through Serilog, each line made by the
    /// container's ILogFormatter, and registers that logger as the ILog.
    /// </summary>
    public class SerilogApplication : IApplication
    {
        public void Start(IExecutionContext context, IDictionary<string, object> parameters)
        {
            var path = Path.Combine((string)parameters["diagnostics.LogPath"], (string)parameters["diagnostics.LogFile"]);
            var logger = new LoggerConfiguration()
                .WriteTo.File(path, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {Message:l}{NewLine}")
                .CreateLogger();
            context.Container.RegisterInstance<ILog>(new SerilogLog(logger, context.Container.Resolve<ILogFormatter>()));
        }

        private class SerilogLog : ILog
        {
            private readonly ILogger _logger;
            private readonly ILogFormatter _formatter;

            public SerilogLog(ILogger logger, ILogFormatter formatter)
            {
                _logger = logger;
                _formatter = formatter;
            }

            public void Info(object message) => Write(LogEventLevel.Information, message, null);
            public void Error(object message) => Write(LogEventLevel.Error, message, null);
            public void Error(object message, Exception exception) => Write(LogEventLevel.Error, message, exception);

            private void Write(LogEventLevel level, object message, Exception exception)
            {
                foreach (var line in _formatter.FormatLogMessage(message, exception))
                {
                    _logger.Write(level, "{Line:l}", line);
                }
            }
        }
    }
}
