/*
 * Describes one business-metric event: its name, its UTC creation time, and a string property bag.
 * The bag always holds Version, Environment and ApplicationName, plus any custom properties the
 * caller supplies. Instances come only from CreateNew, and every property has a private setter.
 */
using System;
using System.Collections.Generic;

namespace Spa.Models
{
    public class BusinessMetricModel
    {
        public DateTime Timestamp { get; private set; }

        public string MetricName { get; private set; }

        public Dictionary<string, string> Properties { get; private set; }

        private BusinessMetricModel(string metricName, Dictionary<string, string> customProperties, string version, string environment, 
            string applicationName)
        {
            MetricName = metricName;
            // The timestamp is taken at construction in UTC, not supplied by the caller.
            Timestamp = DateTime.UtcNow;
            Properties = new Dictionary<string, string>()
            {
                { "Version", version },
                { "Environment", environment },
                { "ApplicationName", applicationName }
            };

            if (customProperties is not null)
            {
                foreach (var customProperty in customProperties)
                {
                    // Built-in keys win: a custom "Version" entry is skipped rather than
                    // overwriting the built-in one or making Add throw on a duplicate. Matching is
                    // case-sensitive, so a custom "version" key is still added.
                    if (!Properties.ContainsKey(customProperty.Key))
                    {
                        Properties.Add(customProperty.Key, customProperty.Value);
                    }
                }
            }
        }

        public static BusinessMetricModel CreateNew(string metricName, Dictionary<string, string> customProperties, string version, string environment,
            string applicationName)
        {
            return new BusinessMetricModel(metricName, customProperties, version, environment, applicationName);
        }
    }
}
