/*
 * Screen for regular expressions. The base handles name and description; this class adds
 * Definition to the form, copies it into saved elements and back to the form on selection, and
 * requires it to be non-empty. ReloadData loads every stored expression.
 */
using DataGenerator.DataAccess.DefinedValues;
using DataGenerator.DataAccess.Models;
using DataGenerator.Resources.Messages;
using SharedComponents.Common.Logging;

namespace DataGenerator.ViewModel.DefinedValues
{
    public class RegularExpressionsViewModel : SimpleDefinedElementViewModel<RegularExpressionDal, RegularExpression>
    {
        private string _Definition;

        public string Definition
        {
            get => _Definition;
            set
            {
                _Definition = value;
                OnPropertyChanged(nameof(Definition));
            }
        }

        public override void ReloadData()
        {
            Elements = DataAccess.GetAll();
        }

        protected override RegularExpression GetElementFromVM()
        {
            var element = base.GetElementFromVM();
            element.Definition = Definition;
            return element;
        }

        protected override void OnSelectedElementChanged()
        {
            base.OnSelectedElementChanged();
            Definition = SelectedElement?.Definition;
        }

        /// <summary>
        /// The base check runs first, so a missing Name is reported before a missing Definition,
        /// and only one message is shown per attempt.
        /// </summary>
        protected override bool IsDataValid()
        {
            var ok = base.IsDataValid();
            if (!ok)
            {
                return ok;
            }

            if (string.IsNullOrEmpty(Definition))
            {
                ShowError(Messages.ValidationRequiredField, "Definition");
                return false;
            }

            return true;
        }

        public RegularExpressionsViewModel()
        {
        }
    }
}
