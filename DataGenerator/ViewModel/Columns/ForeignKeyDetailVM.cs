/*
 * Column view model for the referencing end of a foreign key. The constructor finds the key whose
 * EndTwoColumn is this column, forces uniqueness on for an ungrouped one-to-zero key, and hides
 * uniqueness for a hierarchy key. InitializeGenerator runs the base setup, caches the view models
 * of all columns tied to the key and its group, collects the grouped referencing columns into
 * FkColumns, and resolves PkColumnVM for the referenced column. The cache must be built first,
 * because both later steps read it. The template list and the default template depend on whether
 * the relationship is a hierarchy.
 */
using DataGenerator.ViewModel.Generators.Base;
using SharedComponents.WpfEntities;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Details;
using DataGenerator.ViewModel.Generators.ForeignKeyGen;
using SharedComponents.Common.Enums;

namespace DataGenerator.ViewModel.Columns
{
    public class ForeignKeyViewModel : ColumnDetailViewModel
    {
        /// <summary>
        /// Filled by GetCachedColumnDetailsVMFromAllDetailVMs and null until InitializeGenerator
        /// runs.
        /// </summary>
        private List<ColumnDetailViewModel> _cachedColumnVMs;
        private ObservableCollection<ColumnDetailViewModel> _FkColumns;

        #region Constructors
        public ForeignKeyViewModel(ColumnWpfEntity column)
            : base(column)
        {

            FkColumns = new ObservableCollection<ColumnDetailViewModel>();
            // GetFK returns null when no key references this column, and the next lines
            // dereference Fk, so the column must be the EndTwoColumn of some key.
            this.Fk = this.GetFK();
            ManageOneToOneOrZeroRelationship();
            this.FkReferencing = Fk.EndOneTable.FullName; ;
            this.IsUniqueVisible = (this.Fk.Relationship != ForeignKeyType.Hierarchy);
        }

        #endregion

        #region Properties
        protected override List<GeneratorTemplate> AllGeneratorTemplatesInternal => GetAllGeneratorTemplates();
        public override GeneratorTemplate DefaultGeneratorTemplate => GetDefaultGeneratorTemplate();

        /// <summary>
        /// Starts with this view model itself; for a grouped key, the other referencing columns of
        /// the group are added.
        /// </summary>
        public ObservableCollection<ColumnDetailViewModel> FkColumns
        {
            get { return _FkColumns; }
            set
            {
                _FkColumns = value;
                OnPropertyChanged("FkColumns");
            }
        }

        public ForeignKeyWpfEntity Fk { get; private set; }

        public string FkReferencing { get; set; }

        /// <summary>
        /// View model of the referenced column, or null if the cache holds none for it.
        /// </summary>
        public ColumnDetailViewModel PkColumnVM { get; private set; }

        public MultiColumnForeignKeyHelper MultiColumnFkHelper { get; set; }
        #endregion

        #region Public/Protected/Internalmethods

        /// <summary>
        /// Entries are appended to FkColumns and never cleared, so each call adds them again.
        /// </summary>
        public override void InitializeGenerator(TableWpfEntity table, DataGeneratorWpfEntity dataGeneratorData)
        {
            base.InitializeGenerator(table, dataGeneratorData);
            GetCachedColumnDetailsVMFromAllDetailVMs();
            GetMultiFkColumns();
            PkColumnVM = GetPkColumnVM();
        }

        #endregion

        #region PrivateMethods

        private GeneratorTemplate GetDefaultGeneratorTemplate() =>
            Fk.Relationship == ForeignKeyType.Hierarchy ?
                GetDefaultGeneratorTemplate<ForeignKeyRandomHierarchyGeneratorViewModel>() : GetDefaultGeneratorTemplate<ForeignKeyReusePkValuesGeneratorViewModel>();

        /// <summary>
        /// Three shared templates, plus random-hierarchy for a hierarchy key or reuse-PK-values
        /// otherwise, matching the default chosen above.
        /// </summary>
        private List<GeneratorTemplate> GetAllGeneratorTemplates()
        {
            List<GeneratorTemplate> templates = new List<GeneratorTemplate>
            {
                    new ForeignKeyFromColumnGeneratorViewModel(this).TemplateDetails,
                    new ForeignKeyDictionaryGeneratorViewModel(this).TemplateDetails,
                    new ForeignKeyFixedValueGeneratorViewModel(this).TemplateDetails
            };

            if (Fk.Relationship == ForeignKeyType.Hierarchy)
            {
                templates.Add(new ForeignKeyRandomHierarchyGeneratorViewModel(this).TemplateDetails);
            }
            else
            {
                templates.Add(new ForeignKeyReusePkValuesGeneratorViewModel(this).TemplateDetails);
            }

            return templates;
        }

        private void GetCachedColumnDetailsVMFromAllDetailVMs()
        {
            //cache the ColumnDetailVMs rather then always looping through all table CDVMs in the DataTableVM
            _cachedColumnVMs = new List<ColumnDetailViewModel>();
            foreach (var col in GetColumnsRelatedToFK())
            {
                // Each related column is resolved once here, so later searches scan only this
                // short list.
                var columnVM = InsertVM.GetCachedColumnVM(col);
                _cachedColumnVMs.Add(columnVM);
            }
        }

        /// <summary>
        /// Both ends of this key, plus both ends of every other key in the same group on this
        /// table; repeated columns are not removed. Example: a group of two keys yields four
        /// columns.
        /// </summary>
        private List<ColumnWpfEntity> GetColumnsRelatedToFK()
        {
            var result = new List<ColumnWpfEntity>() { Fk.EndOneColumn, Fk.EndTwoColumn };
            //add columns only in case of multiple columns fk
            if (Fk.Group != null)
            {
                foreach (var fk in Column.Table.ForeignKeys)
                {
                    if (fk.Group == Fk.Group && fk != Fk)
                    {
                        result.Add(fk.EndOneColumn);
                        result.Add(fk.EndTwoColumn);
                    }
                }
            }
            return result;
        }

        private void ManageOneToOneOrZeroRelationship()
        {
            // An ungrouped one-to-zero key needs unique values, so uniqueness is forced on and
            // locked.
            if (Fk.Relationship == ForeignKeyType.OneToZero && Fk.Group == null)
            {
                IsUnique = true;
                IsEnabledUnique = false; //just a little bit confusing - unique is enabled only if the fk was not assigned to a group
            }
        }

        private void GetMultiFkColumns()
        {
            FkColumns.Add(this);
            if (Fk.Group == null)
            {
                return;
            }

            // Adds the referencing column of every other key in the group. First throws
            // InvalidOperationException if no cached view model has that column.
            foreach (var grouppedColumn in Column.Table.ForeignKeys.Where(f => f.Group == Fk.Group && f != Fk).Select(f => f.EndTwoColumn).ToList())
            {
                var columnVM = _cachedColumnVMs.First(x => x.Column == grouppedColumn);
                FkColumns.Add(columnVM);
            }

            // A multi-column key hides the uniqueness option even if the constructor showed it.
            if (FkColumns.Count > 1)
            {
                IsUniqueVisible = false;
            }
        }

        private ColumnDetailViewModel GetPkColumnVM() => _cachedColumnVMs.Where(x => x.Column == this.Fk.EndOneColumn).FirstOrDefault();

        /// <summary>
        /// Returns the first key on the table whose referencing column is this one, or null if
        /// there is none.
        /// </summary>
        private ForeignKeyWpfEntity GetFK() => Column.Table.ForeignKeys.FirstOrDefault(x => x.EndTwoColumn == Column);
        #endregion
    }
}
