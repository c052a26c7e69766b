/*
 * Shapes the reply of the files listing route: one JsonFileInfo per .json file, collected in
 * ConfigInfo's get-only list. The handler adds entries, then sets the count, newest write time and
 * summed size; with no files, LatestUpdate stays DateTime.MinValue.
 */
using System;
using System.Collections.Generic;

namespace Sellevan.ConfigManager.Component.Models
{
    public class JsonFileInfo
    {
        public string FileName { get; set; }
        public long FileSizeBytes { get; set; }
        public DateTime LastUpdated { get; set; }
        public string FolderName { get; set; }
        public string FullPathFromRoot { get; set; }
        public string UniqueId { get; set; }

        public string FileHash { get; set; }

    }
    public class ConfigInfo
    {
        public List<JsonFileInfo> JsonFilesInfo { get; } = new List<JsonFileInfo>();

        public ConfigInfo()
        {
            NumberOfFiles = 0;
            TotalSizeBytes = 0;

        }

        public int NumberOfFiles { get; set; }
        public DateTime LatestUpdate { get; set; }
        public long TotalSizeBytes { get; set; }
    }

}
