using System;
using Microsoft.Win32;

namespace ObvoFen.Tests
{
    /// <summary>
    /// Creates a key under a machine-wide hive and, when disposed, deletes the highest key on its
    /// path that did not exist before.
    /// </summary>
    internal sealed class RegistryScope : IDisposable
    {
        private readonly RegistryKey hive;
        private readonly string createdRoot;

        public RegistryScope(RegistryKey hive, string path)
        {
            this.hive = hive;
            string[] parts = path.Split('\\');
            for (int i = 1; i <= parts.Length && createdRoot == null; i++)
            {
                string prefix = string.Join("\\", parts, 0, i);
                using (RegistryKey existing = hive.OpenSubKey(prefix))
                {
                    if (existing == null)
                    {
                        createdRoot = prefix;
                    }
                }
            }
            Key = hive.CreateSubKey(path);
        }

        public RegistryKey Key { get; }

        public void Dispose()
        {
            Key.Close();
            if (createdRoot != null)
            {
                hive.DeleteSubKeyTree(createdRoot, false);
            }
        }
    }
}
