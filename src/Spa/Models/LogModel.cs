/*
 * Log entry with a UTC generation time, a severity, and an object-valued property bag. The bag
 * holds the message alongside Version, Environment and ApplicationName. Entries are built only
 * through CreateNew.
 */
using System;
using System.Collections.Generic;
using BaseRazorClassLibrary.Enums;

namespace Spa.Models
{
    public class LogModel
    {
        public DateTime TimeGenerated { get; private set; }

        public LogEventLevel SeverityLevel { get; private set; }

        public Dictionary<string, object> Properties { get; private set; }

        private LogModel(string message, LogEventLevel severityLevel, string version, string environment, string applicationName)
        {
            TimeGenerated = DateTime.UtcNow;
            SeverityLevel = severityLevel;
            // The message is stored in Properties under the "Message" key rather than in its own
            // property, so consumers read it from the dictionary.
            Properties = new Dictionary<string, object>()
            {
                { "Message", message },
                { "Version", version },
                { "Environment", environment },
                { "ApplicationName", applicationName }
            };
        }

        public static LogModel CreateNew(string message, LogEventLevel severityLevel, string version, string environment, string applicationName)
        {
            return new LogModel(message, severityLevel, version, environment, applicationName);
        }
    }
}
