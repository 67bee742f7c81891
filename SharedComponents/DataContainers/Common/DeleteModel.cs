/*
 * Models a generated delete of a table together with the tables that depend on it. BaseDeleteModel
 * seeds DependantTables with the chosen table, keeps that entry as MainTable, and holds the script
 * text, ordering numbers and Groups. DeleteModel keeps separate update and delete operation lists.
 * ConditionalDeleteModel puts a table-variable declaration before the delete script and counts its
 * operations through Groups. Each subclass reports its operation counts as telemetry.
 */
using DataGenerator.Operations;
using SharedComponents.Common.Helpers;
using SharedComponents.Common.Logging;
using System.Collections.Generic;
using System.Linq;

namespace SharedComponents.DataContainers.Common
{
    public abstract class BaseDeleteModel
    {
        public BaseDeleteModel(TableVariable tableVariable)
        {
            // The list starts with exactly one entry, so First() cannot fail and MainTable is the
            // same object as DependantTables[0]. Assigning a new list later does not change
            // MainTable.
            DependantTables = new List<DeleteDependantTable>
            {
                new DeleteDependantTable(tableVariable)
            };
            MainTable = DependantTables.First();
        }

        public string DeleteScript { get; set; }

        /// <summary>
        /// Subclasses may override this to add text around DeleteScript, as ConditionalDeleteModel
        /// does.
        /// </summary>
        public virtual string Script => DeleteScript;

        public DeleteDependantTable MainTable { get; set; }
        public List<DeleteDependantTable> DependantTables { get; set; }

        public int Iteration { get; set; }
        public int DeleteOrder { get; set; }

        /// <summary>
        /// Groups starts as null. ConditionalDeleteModel's telemetry reads it, so it must be
        /// assigned before that call.
        /// </summary>
        public Dictionary<string, TableVariableGroup> Groups { get; set; }

        public abstract TelemetryData GetExecutedQueryTelemetryData();
    }

    /// <summary>
    /// Deletes all rows of the selected tables: updates of nullable references, then DELETE / TRUNCATE of dependent tables first
    /// </summary>
    public class DeleteModel : BaseDeleteModel
    {
        public DeleteModel(TableVariable tableVariable) : base(tableVariable)
        {
        }

        public List<UpdateOperation> Updates { get; set; } = new List<UpdateOperation>();
        public List<DeleteOperation> Deletes { get; set; } = new List<DeleteOperation>();

        public string TreeGenerationError { get; set; }

        /// <summary>
        /// Operations in the order they are executed
        /// </summary>
        public List<BaseOperation> GetAllOperations()
        {
            // Copies Updates into a new list before appending Deletes, so changing the result does
            // not change either property list.
            List<BaseOperation> operations = new List<BaseOperation>(Updates);
            operations.AddRange(Deletes);
            return operations;
        }

        public override TelemetryData GetExecutedQueryTelemetryData()
        {
            var data = new TelemetryData(true);
            data.Add("Deletes", Deletes.Count, true);
            data.Add("Updates", Updates.Count, true);
            return data;
        }
    }

    //https://stackoverflow.com/questions/9032001/how-to-use-conditional-table-output-in-sql-server
    public class ConditionalDeleteModel : BaseDeleteModel
    {
        #region Public Constructor

        public ConditionalDeleteModel(TableVariable tableVariable): base(tableVariable)
        {
        }

        #endregion Public Constructor

        #region Public Properties
        public string TableVariableDeclarationScript { get; set; }

        /// <summary>
        /// Joins the two parts with no separator between them, and a null part adds nothing.
        /// </summary>
        public override string Script => TableVariableDeclarationScript + DeleteScript;

        public int UpdateNumber { get; set; }
        public int DeleteNumber { get; set; }

        #endregion Public Properties

        public override TelemetryData GetExecutedQueryTelemetryData()
        {
            var data = new TelemetryData(true);
            // Sums over every group. Two groups with 3 and 2 delete operations report Deletes as
            // 5. UpdateNumber and DeleteNumber are not used here.
            data.Add("Deletes", Groups.Values.SelectMany(x => x.DeleteOperations).Count(), true);
            data.Add("Updates", Groups.Values.SelectMany(x => x.UpdateOperations).Count(), true);
            return data;
        }
    }
}
