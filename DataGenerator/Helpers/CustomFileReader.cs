using SharedComponents.Common.Enums;
using DataGenerator.Common.Helper;
using SharedComponents.WpfEntities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DataGenerator.Helpers
{
    /// <summary>
    /// Reads a script file of a table line by line and returns its formatted lines in batches of <see cref="Settings.BatchSize"/>.
    /// </summary>
    public class CustomFileReader : IEnumerable<string>, IDisposable
    {
        private readonly StreamReader _reader;
        private readonly TableWpfEntity _table;
        private readonly OperationType _operation;
        private readonly GlobalInfoFile _globalInfo;

        /// <summary>
        /// Number of lines in the last returned batch
        /// </summary>
        public int LinesInString { get; private set; }

        public CustomFileReader(string path, TableWpfEntity table, OperationType operation, GlobalInfoFile globalInfo)
        {
            _reader = new StreamReader(path);
            _table = table;
            _operation = operation;
            _globalInfo = globalInfo;
        }

        /// <summary>
        /// Reading continues from the shared reader, so a second enumeration starts where the first
        /// stopped.
        /// </summary>
        public IEnumerator<string> GetEnumerator()
        {
            var sb = new StringBuilder();
            int count = 0;
            string line;
            while ((line = _reader.ReadLine()) != null)
            {
                // Blank lines are dropped and do not count toward a batch.
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }

                sb.Append(ScriptHelper.GetOperationFormattedLine(line, _table, _globalInfo, _operation));
                ++count;
                if (count < Settings.BatchSize)
                {
                    continue;
                }

                // Set before yielding, so the caller reads the size of the batch it has just
                // received.
                LinesInString = count;
                yield return sb.ToString();
                count = 0;
                sb.Clear();
            }

            // Lines left after the last full batch are returned once more: 2500 lines with a batch
            // size of 1000 give 1000, 1000, then 500. An empty file yields nothing.
            if (count > 0)
            {
                LinesInString = count;
                yield return sb.ToString();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
