// Stand-in for UnityEngine.Analytics.AnalyticsEvent: each event is printed to standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok
    }

    public static class AnalyticsEvent
    {
        public static AnalyticsResult GameStart(IDictionary<string, object> eventData = null)
        {
            return Send("gameStart", null, eventData);
        }

        public static AnalyticsResult GameOver(string name = null, IDictionary<string, object> eventData = null)
        {
            return Send("gameOver", name, eventData);
        }

        /// <summary>
        /// Prints e.g. "[Analytics] gameOver classic score=120 time=33.5 win=True".
        /// </summary>
        private static AnalyticsResult Send(string eventName, string name, IDictionary<string, object> eventData)
        {
            var line = new StringBuilder("[Analytics] ").Append(eventName);
            if (!string.IsNullOrEmpty(name))
            {
                line.Append(' ').Append(name);
            }
            if (eventData != null)
            {
                foreach (var pair in eventData)
                {
                    line.Append(' ').Append(pair.Key).Append('=').Append(Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
                }
            }
            Console.Out.WriteLine(line.ToString());
            // Always Ok in this stub; Unity's AnalyticsEvent can return other AnalyticsResult
            // values, such as AnalyticsDisabled.
            return AnalyticsResult.Ok;
        }
    }
}
