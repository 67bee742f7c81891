using System.Reflection;

namespace DataGenerator.Entities
{
    /// <summary>
    /// Assembly file (dll or exe) searched for enums, keyed by its file name
    /// </summary>
    public class AssemblyData
    {
        public AssemblyData(string path)
        {
            Path = path;
            FileName = System.IO.Path.GetFileName(path);
            // Lowercased file name without directory, so two paths to the same file name produce
            // the same key.
            Key = FileName.ToLowerInvariant();
        }

        public string Key { get; set; }
        public string Path { get; set; }
        public string FileName { get; set; }
        public Assembly Assembly { get; set; }
    }
}
