/*
 * Reports whether the Windows Update Agent search finds any updates, using the COM API on a pool
 * thread with a 90-second wait.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using System;
using System.Threading.Tasks;
using WUApiLib;

namespace ObvoFen.Models
{
    public static class WindowsUpdateCheck
    {
        /// <summary>
        /// True means the search returned at least one update. Null means the search threw or did
        /// not finish within 90 seconds, and the search is not cancelled on timeout.
        /// </summary>
        public static bool? HasPendingUpdates()
        {
            bool? bResult = null;
            Task.Run(() =>
            {
                try
                {
                    //pending install
                    UpdateSession uSession = new UpdateSession();

                    IUpdateSearcher uSearcher = uSession.CreateUpdateSearcher();

                    // This call blocks until the agent answers, which is why the whole check sits
                    // inside a timed wait.
                    ISearchResult sResult = uSearcher.Search("");

                    bResult = sResult.Updates.Count > 0;
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug) { DebugLog.LogDebugMessage("Exception HasPendingUpdates() => " + ex.Message, DebugLog.IndentType.None); }
                }
            }).Wait(new TimeSpan(0, 1, 30));
            return bResult;
        }

    }
}
