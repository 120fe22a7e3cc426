/*
 * A serializable reply that bundles a product name, a sync folder, an icon path and a process id;
 * the constructor sets all four once and they are read-only afterwards.
 */
using System;

namespace Telratro.IPC.Messages
{
    [Serializable]
    public class SettingsResponse
    {
        public SettingsResponse(string productName, string syncFolder, string iconPath, int processId)
        {
            ProductName = productName;
            SyncFolder = syncFolder;
            IconPath = iconPath;
            ProcessId = processId;
        }

        public string ProductName { get; }

        public string SyncFolder { get; }

        public string IconPath { get; }

        public int ProcessId { get; }
    }
}
