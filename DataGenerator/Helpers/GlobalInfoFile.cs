/*
 * Serializable settings bag holding script notation, zip and backup flags plus a connection
 * string.
 */
using System;

namespace DataGenerator.Helpers
{
    [Serializable]
    public class GlobalInfoFile
    {
        public bool UseFullScriptNotation { get; set; }
        public bool ZipScript { get; set; }
        public bool IncludeBackup { get; set; }
        public string ConnectionString { get; set; }
    }
}
