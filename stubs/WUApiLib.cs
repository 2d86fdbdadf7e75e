// Stand-in for the Windows Update Agent's COM library (WUApiLib), which this machine can't have:
// only the members that WindowsUpdateCheck calls. The pending updates are read from the plain
// file named by OBVOFEN_PENDING_UPDATES_FILE, one update a line; without that variable the
// search fails, as it does where the update service is missing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WUApiLib
{
    public interface IUpdateSearcher
    {
        ISearchResult Search(string criteria);
    }

    public interface ISearchResult
    {
        IList<string> Updates { get; }
    }

    public class UpdateSession
    {
        public IUpdateSearcher CreateUpdateSearcher()
        {
            return new UpdateSearcher();
        }

        private class UpdateSearcher : IUpdateSearcher, ISearchResult
        {
            public IList<string> Updates { get; private set; }

            public ISearchResult Search(string criteria)
            {
                string file = Environment.GetEnvironmentVariable("OBVOFEN_PENDING_UPDATES_FILE");
                if (string.IsNullOrEmpty(file))
                {
                    throw new InvalidOperationException("The Windows Update service is not available.");
                }
                Updates = File.ReadAllLines(file).Where(line => line.Trim().Length > 0).ToList();
                return this;
            }
        }
    }
}
