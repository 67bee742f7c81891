using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DataGenerator.Helpers
{
    /// <summary>
    /// Loads the values a "from column" generator takes (existing or generated data)
    /// </summary>
    public interface IFromColumnManager : IDisposable
    {
        bool ChangeValueWithoutReload { get; set; }
        /// <summary>
        /// Task of the reload in progress; callers can await it before reading the loaded values.
        /// </summary>
        Task ReloadingDataTask { get; }

        void UpdateCountLabel();
        void ReloadData(int numberOfDuplicates);
        void NumberOfDuplicatesChanged();
        List<string> GetErrorMessages();
        List<string> GetWarningMessages();
        void RemoveSelectedGenerator();
        void AddedToSelectedGenerators();
    }
}
