using DataGenerator.ViewModel.Progress;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DataGenerator.Helpers
{
    /// <summary>
    /// Class for parallel computing
    /// </summary>
    public static class ParallelHelper
    {
        /// <summary>
        /// Executes given action for each table in collection
        /// </summary>
        /// <param name="function">Action that will be executed for each table in collection</param>
        /// <param name="tables">Tables to execute the action</param>
        public static void RunTableActionSyncOrParallel(Action<TableWpfEntity> function, List<TableWpfEntity> tables, ProgressViewModel progressVM)
        {
            if (Settings.UseParallelism)
            {
                Parallel.ForEach(tables, (TableWpfEntity table) =>
                {
                    try
                    {
                        function.Invoke(table);
                    }
                    catch (Exception)
                    {
                        // A cancellation is not reported as an execution error; only other
                        // failures set the flag.
                        if(!progressVM.IsExecutionCanceled)
                        {
                            progressVM.IsExecutionError = true;
                        }
                        // Rethrowing lets Parallel.ForEach stop starting new tables and raise the
                        // failures as an AggregateException.
                        throw;
                    }
                });
            }
            else
            {
                // On this path exceptions propagate directly and IsExecutionError is not set here.
                foreach (TableWpfEntity table in tables)
                {
                    function.Invoke(table);
                }
            }
        }

    }
}
