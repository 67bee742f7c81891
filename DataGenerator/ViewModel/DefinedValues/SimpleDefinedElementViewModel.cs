/*
 * Generic base for editing named items with a description, stored through a CRUD data-access
 * class. The Name and Description fields mirror SelectedElement. Add, Edit and Delete go through
 * DataAccess and then call ReloadData, so Elements matches storage. Add and Edit validate first
 * and build the element from the form fields. Opening the modal window loads the list.
 */
using System.Collections.Generic;
using DataGenerator.DataAccess.Common;
using DataGenerator.DataAccess.Models;
using DataGenerator.Resources.Messages;
using SharedComponents.Common.Logging;
using DataGenerator.ViewModel.StartUp;

namespace DataGenerator.ViewModel.DefinedValues
{
    public abstract class
        SimpleDefinedElementViewModel<TDal, TData> : BaseViewModel where TData : NameDescdModel, new() where TDal : CrudNameDal<TData>, new()
    {
        private string _Description;
        private string _Name;
        private List<TData> _Elements;
        private TData _SelectedElement;

        public TDal DataAccess { get; set; }

        public string Description
        {
            get => _Description;
            set
            {
                _Description = value;
                OnPropertyChanged(nameof(Description));
            }
        }

        public string Name
        {
            get => _Name;
            set
            {
                _Name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public List<TData> Elements
        {
            get => _Elements;
            set
            {
                _Elements = value;
                OnPropertyChanged(nameof(Elements));
            }
        }

        public TData SelectedElement
        {
            get => _SelectedElement;
            set
            {
                _SelectedElement = value;
                // Form fields are copied before the notification. Selecting null clears Name and
                // Description.
                OnSelectedElementChanged();
                OnPropertyChanged(nameof(SelectedElement));
            }
        }

        public SimpleDefinedElementViewModel()
        {
            DataAccess = new TDal();
        }

        public abstract void ReloadData();

        public virtual void Add()
        {
            if (!IsDataValid())
            {
                return;
            }

            var newElement = GetElementFromVM();
            // GetElementFromVM copies the selected element's Id, so Id is reset here to create a
            // new record even while an existing one is selected.
            newElement.Id = 0;
            DataAccess.Create(newElement);

            ReloadData();
            var typeName = typeof(TData).Name;
            Telemetry.Feature("Add" + typeName, SharedComponents.Common.Enums.TelemetryGroup.DefinedValue);
        }

        public virtual void Delete()
        {
            // Delete passes the current selection as it is, with no validation.
            DataAccess.Delete(SelectedElement);
            ReloadData();
        }

        public virtual void Edit()
        {
            if (!IsDataValid())
            {
                return;
            }

            var newElement = GetElementFromVM();
            // The Id comes from the selection, so this updates the selected record with the form's
            // values.
            DataAccess.Update(newElement);
            ReloadData();
        }

        public virtual void GetSelectedElement()
        {
            // Only closes the modal window; the choice stays in SelectedElement.
            CloseModalWindow();
        }

        protected override void InitializeModalWindow()
        {
            base.InitializeModalWindow();
            ReloadData();
        }

        protected virtual TData GetElementFromVM()
        {
            var element = new TData();
            element.Name = Name;
            // The Id is 0 when nothing is selected.
            element.Id = SelectedElement?.Id ?? 0;
            element.Description = Description;
            return element;
        }

        protected virtual void OnSelectedElementChanged()
        {
            Name = SelectedElement?.Name;
            Description = SelectedElement?.Description;
        }

        protected virtual bool IsDataValid()
        {
            if (string.IsNullOrEmpty(Name))
            {
                ShowError(Messages.ValidationRequiredField, "Name");
                return false;
            }

            return true;
        }
    }
}
