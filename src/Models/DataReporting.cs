/*
 * Collects usage counters and an ordered event trail during a session and sends them, with session
 * metadata, through Reporting. Each DataReportingTrack value owns one "p" entry in p_Property,
 * holding either a count or a set value, starting at "0". AddTracking updates that entry and can
 * also append a "b" entry to sessionReportingData recording which track fired. SendReportData adds
 * six "a" metadata entries and then every "p" entry before sending. It returns the send error
 * text, an empty string when there is no connection, or an exception message.
 */
using System;
using System.Collections.Generic;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.HPSFReporting;

namespace ObvoFen.Models
{
    class DataReporting
    {
        /// <summary>
        /// There is one slot per enum name. _AddTracking indexes p_Property by the enum's integer
        /// value, so that value must lie between 0 and this count minus one. Any other value makes
        /// the lookup throw, and the call is only logged.
        /// </summary>
        static readonly int propertyKeysCount = Enum.GetNames(typeof(DataReportingTrack)).Length;
        /// <summary>
        /// Set when the instance is created. SendReportData measures the session duration from this
        /// moment.
        /// </summary>
        DateTime sessionStartTime = DateTime.Now;
        public Reporting SessionReporting;
        private ApplicationData sessionReportingData;
        private Dictionary<int, _Property> p_Property;
        /// <summary>
        /// Starts at -1 so the first Interlocked.Increment yields index 0 for the first "b" entry.
        /// </summary>
        private int bPropertyCount = -1;

        public DataReporting()
        {
            try
            {
                //Init property dictionary first.
                p_Property = new Dictionary<int, _Property>(propertyKeysCount);
                for (int i = 0; i < propertyKeysCount; i++)
                {
                    p_Property[i] = new _Property()
                    {
                        Index = i,
                        Type = "p",
                        Value = "0"
                    };
                }

                SessionReporting = new Reporting();
                sessionReportingData = new ApplicationData();
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in DataReporting(): " + exception.Message, DebugLog.IndentType.None);
            }
        }

        private void Add_B_Property(int uiIndex)
        {
            if (sessionReportingData != null)
            {
                _Property bProperty = new _Property();
                bProperty.Value = uiIndex.ToString();
                // Example: the first call increments -1 to 0, and Math.Max(0, -1) gives 0. The
                // next call gives 1, so "b" entries are numbered in the order they are added.
                bProperty.Index = Math.Max(System.Threading.Interlocked.Increment(ref bPropertyCount), bPropertyCount - 1);
                bProperty.Type = "b";
                // Added straight to sessionReportingData rather than kept in p_Property, so each
                // event remains its own entry until the report is sent.
                sessionReportingData.addProperty(bProperty);
            }
        }

        public void AddTracking(DataReportingTrack TrackIndex, bool TrackPropertyB = false)
        {
            _AddTracking(TrackIndex, null, TrackPropertyB);
        }

        /// <summary>
        /// A null or empty PropertyValue falls back to counting, the same as the other overload.
        /// </summary>
        public void AddTracking(DataReportingTrack TrackIndex, string PropertyValue)
        {
            _AddTracking(TrackIndex, PropertyValue);
        }

        private void _AddTracking(DataReportingTrack trackIndex, string PropertyValue, bool TrackPropertyB = false)
        {
            try
            {
                int uiIndex = (int)trackIndex;

                if (TrackPropertyB)
                    Add_B_Property(uiIndex);

                _Property trackProperty = p_Property[uiIndex];
                // Example: "0" becomes "1". Once a track holds a non-numeric value from the string
                // overload, a later count makes int.Parse throw; the exception is logged and the
                // value is kept.
                trackProperty.Value = string.IsNullOrEmpty(PropertyValue) ? (int.Parse(trackProperty.Value) + 1).ToString() : PropertyValue;
                // The updated entry is written back into the dictionary under the same index.
                p_Property[uiIndex] = trackProperty;
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in AddTracking(): " + exception.Message, DebugLog.IndentType.None);
            }
        }

        public string SendReportData(string appName, string resultString = "0")
        {
            string exceptionString = "";
            try
            {
                // Null here means the constructor failed before the data object was created.
                if (sessionReportingData == null)
                    return ("sessionReportingData Is Nothing");

                // To the caller, this empty return looks the same as a send that reported no
                // error.
                if (SessionReporting.getCIP() != 1)//We cannot send data no internet/proxy not reachable
                    return "";

                _Property PropertyAppName = new _Property();
                PropertyAppName.Value = appName;
                PropertyAppName.Index = 0;
                PropertyAppName.Type = "a";

                _Property PropertyVersion = new _Property();
                PropertyVersion.Value = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                PropertyVersion.Index = 1;
                PropertyVersion.Type = "a";

                // The counter entry is always sent as "0".
                _Property PropertyCounter = new _Property();
                PropertyCounter.Value = "0";
                PropertyCounter.Index = 2;
                PropertyCounter.Type = "a";

                _Property PropertyHAPLaunchpoint = new _Property();
                PropertyHAPLaunchpoint.Value = CommandLineParser.LaunchPoint;
                PropertyHAPLaunchpoint.Index = 3;
                PropertyHAPLaunchpoint.Type = "a";

                TimeSpan duration = DateTime.Now - sessionStartTime;
                string tempValue = string.Format("{0:00}.{1:00}.{2:00}.{3:00}",
                    duration.Days, duration.Hours, duration.Minutes, duration.Seconds);

                _Property PropertySessionDuration = new _Property();
                PropertySessionDuration.Value = tempValue;
                PropertySessionDuration.Index = 4;
                PropertySessionDuration.Type = "a";

                _Property PropertyResult = new _Property();
                PropertyResult.Value = resultString;
                PropertyResult.Index = 5;
                PropertyResult.Type = "a";

                if (sessionReportingData != null)
                {
                    sessionReportingData.addProperty(PropertyAppName);
                    sessionReportingData.addProperty(PropertyVersion);
                    sessionReportingData.addProperty(PropertyCounter);
                    sessionReportingData.addProperty(PropertyHAPLaunchpoint);
                    sessionReportingData.addProperty(PropertySessionDuration);
                    sessionReportingData.addProperty(PropertyResult);

                    // Every tracked entry is sent after the six metadata entries, including those
                    // still at "0".
                    foreach (var p in p_Property.Values)
                    {
                        sessionReportingData.addProperty(p);
                    }
                }

                SessionReporting.sendReport(sessionReportingData, 0);

                // getSendError supplies the return value. If an exception occurs, its message is
                // returned instead.
                exceptionString = SessionReporting.getSendError();
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in SendReportData(): " + exception.Message, DebugLog.IndentType.None);

                exceptionString = exception.Message;
            }
            return exceptionString;
        }
    }
}
