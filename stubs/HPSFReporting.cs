// Stand-in for the client of the maker's usage-report service, which can't be had: only the
// members that DataReporting calls. The service counts as reachable, and a sent report is
// written, one property a line, to the file named by OBVOFEN_REPORT_FILE (ObvoFen_report.txt in
// the temp folder otherwise).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IXVEVO.SupportFramework.HPSFReporting
{
    public class _Property
    {
        public int Index { get; set; }
        public string Type { get; set; }
        public string Value { get; set; }
    }

    public class ApplicationData
    {
        internal readonly List<_Property> Properties = new List<_Property>();

        public void addProperty(_Property property)
        {
            Properties.Add(property);
        }
    }

    public class Reporting
    {
        private string sendError = "";

        public int getCIP()
        {
            return 1;
        }

        public void sendReport(ApplicationData data, int flags)
        {
            try
            {
                string file = Environment.GetEnvironmentVariable("OBVOFEN_REPORT_FILE");
                if (string.IsNullOrEmpty(file))
                {
                    file = Path.Combine(Path.GetTempPath(), "ObvoFen_report.txt");
                }
                File.WriteAllLines(file, data.Properties.Select(p => p.Type + p.Index + "=" + p.Value));
                sendError = "";
            }
            catch (Exception e)
            {
                sendError = e.Message;
            }
        }

        public string getSendError()
        {
            return sendError;
        }
    }
}
