/*
 * Describes one file for reuse: its original name with and without extension, its new name and
 * extension, a hash, destination paths, and whether it already exists.
 */
using System.Diagnostics;

namespace DataGenerator.Entities
{
    [DebuggerDisplay("{FileName}")]
    public class ReuseFileData
    {
        /// <summary>
        /// All members are plain auto-properties with no checks, so consistency between them
        /// depends on the code that fills them.
        /// </summary>
        public bool AlreadyExist { get; set; }
        public string OriginalFileName { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
        public string Hash { get; set; }
        public string DestinationPath { get; set; }
        public string OriginalFileNameWithExtension { get; set; }
        public string DestinationPathZip { get; set; }
    }
}
