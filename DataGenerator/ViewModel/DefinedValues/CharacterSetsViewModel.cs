/*
 * Edits character set entities through the shared defined-element base, adding one text field for
 * the characters a set may contain. Selecting an element copies its characters into that field.
 * Building an entity for saving copies the field back onto the entity the base produced.
 * Validation runs the base checks first and then requires the field to be non-empty.
 */
using DataGenerator.DataAccess.DefinedValues;
using DataGenerator.DataAccess.Models;
using DataGenerator.Helpers;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.StartUp;

namespace DataGenerator.ViewModel.DefinedValues
{
    public class CharacterSetsViewModel : SimpleDefinedElementViewModel<CharacterSetDal, CharacterSet>
    {
        #region Variables

        private string _AllowedCharacters;
        #endregion

        #region Propties

        public string AllowedCharacters
        {
            get => _AllowedCharacters;
            set
            {
                _AllowedCharacters = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Methods

        public override void ReloadData()
        {
            Elements = DataAccess.GetAll();
        }

        protected override CharacterSet GetElementFromVM()
        {
            CharacterSet entity = base.GetElementFromVM();
            entity.AllowedCharacters = AllowedCharacters;
            return entity;
        }

        protected override void OnSelectedElementChanged()
        {
            base.OnSelectedElementChanged();
            // A null selection clears the field through the null-conditional access instead of
            // throwing.
            AllowedCharacters = SelectedElement?.AllowedCharacters;
        }
        #endregion

        #region Validations

        protected override bool IsDataValid()
        {
            bool result = base.IsDataValid();
            if (!result)
            {
                return result;
            }
            // Reached only when the base checks passed, so one save attempt reports at most one of
            // these errors.
            if (string.IsNullOrEmpty(AllowedCharacters))
            {
                ShowError(Messages.ValidationRequiredField, new object[] { nameof(AllowedCharacters) });
                return false;
            }
            return true;
        }
        #endregion
    }
}
