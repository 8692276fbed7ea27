// Stands in for the error-report service: prints each report to the console and counts it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ErrorReports
{
    public static class ErrorReportService
    {
        public static int reportsSent;
        static readonly object Gate = new object();

        public static void Send(string message, string stackTrace, string level, IDictionary<string, string> tags)
        {
            string tagText = tags == null ? "" : string.Join(", ", tags.Select(t => t.Key + "=" + t.Value));
            lock (Gate)
            {
                Console.WriteLine("error report [" + level + "] " + message + " {" + tagText + "}");
                if (!string.IsNullOrEmpty(stackTrace)) Console.WriteLine(stackTrace);
                reportsSent++;
            }
        }
    }
}
