/*
 * Defines the abstract base for the generator's processes. Subclasses implement ExecuteAsync and
 * share a settable progress view model, a validator only subclasses assign, and an executing flag
 * only subclasses change.
 */
using DataGenerator.ViewModel.Progress;
using DataGenerator.Validators;
using System.Threading.Tasks;
using DataGenerator.ViewModel;

namespace DataGenerator.Processes
{
    public abstract class BaseProcess
    {
        public ProgressViewModel ProgressVM { get; set; }

        public BaseProcessValidator Validator { get; protected set; }

        public bool IsExecuting { get; protected set; }

        protected BaseProcess() { }

        public abstract Task ExecuteAsync();

    }
}
