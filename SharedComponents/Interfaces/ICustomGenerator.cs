using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;
using System.Collections.Generic;
using System.Windows.Controls;

namespace SharedComponents.Interfaces
{
    /// <summary>
    /// Custom generator: fills several output columns of a row
    /// </summary>
    public interface ICustomGenerator : IBaseGenerator
    {
        /// <summary>
        /// The generator writes every column of Outputs when FillRowData is called.
        /// </summary>
        string GeneratorName { get; }
        List<ColumnWpfEntity> Outputs { get; }
        bool IsPreviewing { get; set; }

        void FillRowData(RowEntity row);
        string GetConfiguration();
        void SetConfiguration(string data);
        List<string> GetErrorMessages();
        UserControl GetView();
        /// <summary>
        /// Receives the table and generator data to configure itself.
        /// </summary>
        void InitializeGenerator(TableWpfEntity table, DataGeneratorWpfEntity dataGeneratorData);
    }
}
