/*
 * Base view model for one column's detail panel. It holds the column's ordered list of selected
 * value generators, saves and restores their settings through configuration entities, and produces
 * the column's values batch by batch. GenerateBatchValues first asks GeneratorManager to prepare
 * the batch. GenerateValues then has each generator fill its basket and maps every batch row back
 * to one basket result. InitializeSeeds hands out one Random per generator type, seeded from Seed
 * when it is set. Derived classes supply the offered templates and the default one, and
 * InitializeGenerator must run before any template is instantiated, because it stores the
 * DataGeneratorData they are initialized with.
 */
using DataGenerator.Entities.Configuration;
using DataGenerator.Entities.Configuration.Columns;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Generators.Base;
using DataGenerator.ViewModel.StartUp;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataGenerator.ViewModel.Details
{
	[System.Diagnostics.DebuggerDisplay("{DebuggerDisplay}")]
	public abstract class ColumnDetailViewModel : BaseDetailViewModel, SharedComponents.Interfaces.IBaseGenerator
	{
		/// <summary>
		/// One Random shared by all selected generators of the same runtime type. InitializeSeeds
		/// rebuilds it, and setting a non-null Seed clears it.
		/// </summary>
		private Dictionary<Type, Random> _randomForGeneratorType;

		private BaseViewModel _ColumnDetailPanelVM;
		public BaseViewModel ColumnDetailPanelVM
		{
			get { return _ColumnDetailPanelVM; }
			set
			{
				_ColumnDetailPanelVM = value;
				OnPropertyChanged("ColumnDetailPanelVM");
			}
		}

		/// <summary>
		/// When set, every Random built through CreateNewRandomIfNeeded starts from this value, so
		/// a run can be repeated; null falls back to seeds drawn from the shared Random.
		/// </summary>
		private Int32? _Seed;
		public Int32? Seed
		{
			get { return _Seed; }
			set
			{
				_Seed = value;
				OnSeedChanged();
				OnPropertyChanged("Seed");
			}
		}

		public ColumnConfigurationEntity InitialConfiguration { get; set; }

		public ColumnGeneratorManager GeneratorManager { get; private set; }

		public string DebuggerDisplay
		{
			get
			{
				return $"{this.GetType().Name}|{this.Column.Name}";
			}
		}
		public bool IsPreviewing { get; set; }
		public override string Header
		{
			get
			{
				return DataGenerator.Resources.Languages.Languages.headerColumn.ToUpper() + " - " + Column.Name + "  " + Column.ColumnTypeDescription + " " + Column.ColumnHeaderAdditionalInfo;
			}
		}
		public bool IsAllPKDataGeneratedAndCached { get; set; }

		/// <summary>
		/// Grows across batches only for primary-key columns, as GenerateBatchValues shows; other
		/// columns leave it empty.
		/// </summary>
		public List<string> GeneratedAllValues { get; protected set; } = new List<string>();

		public HashSet<string> GeneratedUniqueValues { get; protected set; } = new HashSet<string>();

		public virtual string GeneratorName { get { return String.Empty; } }

		public string Description => String.Empty;

		/// <summary>
		/// Null until the first batch, then replaced by each call to GenerateBatchValues.
		/// </summary>
		public List<string> GeneratedBatchValues { get; protected set; }

		private bool _IsTabPreviewVisible;
		public bool IsTabPreviewVisible
		{
			get { return _IsTabPreviewVisible; }
			set
			{
				_IsTabPreviewVisible = value;
				OnPropertyChanged("IsTabPreviewVisible");
			}
		}

		protected DataGeneratorWpfEntity DataGeneratorData { get; set; }

		private System.Collections.ObjectModel.ObservableCollection<BaseColumnGeneratorViewModel> _SelectedGeneratorsVMs;
		public System.Collections.ObjectModel.ObservableCollection<BaseColumnGeneratorViewModel> SelectedGeneratorsVMs
		{
			get { return _SelectedGeneratorsVMs; }
			set
			{
				_SelectedGeneratorsVMs = value;
				OnPropertyChanged("SelectedGeneratorsVMs");
			}
		}


		/// <summary>
		/// Filled on the first read of AllGeneratorTemplates. If the derived getter returns null,
		/// it is asked again on every read.
		/// </summary>
		private List<GeneratorTemplate> _generatorTemplates;
		/// <summary>
		/// All registered generator templates
		/// </summary>
		public List<GeneratorTemplate> AllGeneratorTemplates
		{
			get
			{
				if (_generatorTemplates == null)
					_generatorTemplates = AllGeneratorTemplatesInternal;
				return _generatorTemplates;
			}
		}
		/// <summary>
		/// Derived classes list the templates offered for their column type; the result is cached
		/// by AllGeneratorTemplates.
		/// </summary>
		protected abstract List<GeneratorTemplate> AllGeneratorTemplatesInternal { get; }

		/// <summary>
		/// Added as the only generator when there is no InitialConfiguration; null leaves the
		/// column with no generators.
		/// </summary>
		public abstract GeneratorTemplate DefaultGeneratorTemplate { get; }

		private bool _IsUnique;
		public bool IsUnique
		{
			get { return _IsUnique; }
			// The setter makes every selected generator refresh its region visibility, so
			// SelectedGeneratorsVMs must already exist.
			set
			{
				_IsUnique = value;
				IsUniqueChanged();
				OnPropertyChanged("IsUnique");
			}
		}

		/// <summary>
		/// Set to false when a single-column unique constraint forces IsUnique on.
		/// </summary>
		private bool _IsEnabledUnique;
		public bool IsEnabledUnique
		{
			get { return _IsEnabledUnique; }
			set
			{
				_IsEnabledUnique = value;
				OnPropertyChanged("IsEnabledUnique");
			}
		}

		private bool _IsUniqueVisible;
		public bool IsUniqueVisible
		{
			get { return _IsUniqueVisible; }
			set
			{
				_IsUniqueVisible = value;
				OnPropertyChanged("IsUniqueVisible");
			}
		}

		public ColumnWpfEntity Column { get; set; }

		/// <summary>
		/// Counts the batches generated since the last ClearGeneratedData.
		/// </summary>
		public int BatchNumber { get; protected set; }
		public int Attempt { get; set; }

		public string ForeignKeyName { get; set; }

		public ColumnDetailViewModel(ColumnWpfEntity column)
		{
			// Column must be set first: the preview check, the unique-constraint check and
			// GetFkName all read it.
			Column = column;
			IsUniqueVisible = true;
			IsEnabledUnique = true;
			// Created before ApplyOneColumnUniqueConstraint, whose IsUnique assignment walks this
			// collection.
			SelectedGeneratorsVMs = new System.Collections.ObjectModel.ObservableCollection<BaseColumnGeneratorViewModel>();
			IsTabPreviewVisible = IsPreviewForColumnTypeSupported();

			GeneratorManager = new ColumnGeneratorManager(this);

			ApplyOneColumnUniqueConstraint();

			ForeignKeyName = GetFkName(column);
		}

		/// <summary>
		/// Restores only column-level settings and ignores a configuration of any other type.
		/// Generators are rebuilt by InitializePreviouslyConfiguredGenerators.
		/// </summary>
		public override void SetConfiguration(DetailConfigurationEntity configuration)
		{
			ColumnConfigurationEntity conf = configuration as ColumnConfigurationEntity;

			if (conf == null)
				return;

			Column.Name = conf.Name;
			Column.IsChecked = conf.IsChecked;
			Column.IsSelected = conf.IsSelected;
			IsUnique = conf.IsUnique;

			GeneratorManager.SelectedOrder = conf.SelectedOrder;
			GeneratorManager.SelectedQuantity = conf.SelectedQuantity;
			Seed = conf.Seed;
		}

		/// <summary>
		/// Hook for derived classes to return a type-specific entity, which GetConfiguration then
		/// fills with the shared fields.
		/// </summary>
		public virtual ColumnConfigurationEntity GetConfigurationEntity()
		{
			return new ColumnConfigurationEntity();
		}

		public override DetailConfigurationEntity GetConfiguration()
		{
			ColumnConfigurationEntity conf = GetConfigurationEntity();
			conf.Name = Column.Name;
			conf.IsChecked = Column.IsChecked;
			conf.IsSelected = Column.IsSelected;
			conf.Seed = Seed;
			conf.IsUnique = IsUnique;
			conf.SelectedOrder = GeneratorManager.SelectedOrder;
			conf.SelectedQuantity = GeneratorManager.SelectedQuantity;
			conf.Type = Column.Type;
			conf.IsPk = Column.IsPrimaryKey;
			conf.IsFk = Column.IsForeignKey;
			conf.IsAutoGenerated = Column.IsAutoGenerated;
			conf.IsNs = Column.IsNotSupported;

			// One entry per selected generator in list order, so the order is kept on restore.
			if (SelectedGeneratorsVMs != null)
			{
				foreach (var generatorVM in SelectedGeneratorsVMs)
				{
					conf.Generators.Add(generatorVM.GetConfiguration());
				}
			}

			return conf;
		}

		/// <summary>
		/// Returns an empty entity when the table's row count is null. Otherwise each valid
		/// generator's entity is multiplied by its row count, the entities are summed, and the sum
		/// is divided by the table's row count. This weights each generator by its share of rows.
		/// </summary>
		public AverageRecordSizeWpfEntity GetAverageRecordSizeInBytes()
		{
			var avgSize = new AverageRecordSizeWpfEntity();
			if (this.Column.Table.NumberOfRows == null)
				return avgSize;

			foreach (var generator in SelectedGeneratorsVMs)
			{
				if (IsViewModelValid(generator))
				{
					AverageRecordSizeWpfEntity entity = generator.GetAverageRecordSizeInBytes();
					entity.MultiplyAll(generator.NumberOfRows.Value);
					avgSize += entity;
				}
			}

			avgSize.DivideAll(Column.Table.NumberOfRows.Value);
			return avgSize;
		}

		/// <summary>
		/// Row-weighted average of the default percentages. For example, 50% on 40 rows of a
		/// 100-row table adds 50*40/100 = 20. Generators without INullAndDefaultGeneratorViewModel,
		/// or with no rows, add nothing.
		/// </summary>
		public int GetPercentOfDefaultValues()
		{
			double defaultCnt = 0;
			foreach (var generatorVM in SelectedGeneratorsVMs)
			{
				if (generatorVM is INullAndDefaultGeneratorViewModel)
				{
					var nullAndDefaultGenerator = ((INullAndDefaultGeneratorViewModel)generatorVM);
					int num = generatorVM.NumberOfRows.GetValueOrDefault();
					if (num > 0)
					{
						if (Column.Table.NumberOfRows != null)
						{
							int percentDefault = nullAndDefaultGenerator.GetPercentOfDefaultValues();
							// The term uses integer division before it is added, so each
							// generator's share is truncated: 33*10/100 gives 3.
							defaultCnt = defaultCnt + (percentDefault * num) / (int)Column.Table.NumberOfRows;
						}
					}
				}
			}

			return (int)defaultCnt;
		}

		/// <summary>
		/// Same weighting as GetPercentOfDefaultValues, applied to the null percentages.
		/// </summary>
		public int GetPercentOfNullValues()
		{
			double nullCnt = 0;
			foreach (var generatorVM in SelectedGeneratorsVMs)
			{
				if (generatorVM is INullAndDefaultGeneratorViewModel)
				{
					var nullAndDefaultGenerator = ((INullAndDefaultGeneratorViewModel)generatorVM);
					int num = generatorVM.NumberOfRows.GetValueOrDefault();
					if (num > 0)
					{
						if (Column.Table.NumberOfRows != null)
						{
							int percentNull = nullAndDefaultGenerator.GetPercentOfNullValues();
							nullCnt = nullCnt + (percentNull * num) / (int)Column.Table.NumberOfRows;
						}
					}
				}
			}

			return (int)nullCnt;
		}

		/// <summary>
		/// moveBy is a relative offset. The index is read before removal, so a generator at index 2
		/// moved by -1 is inserted at 1. An offset that lands outside the list makes Insert throw
		/// ArgumentOutOfRangeException.
		/// </summary>
		public void MoveGenerator(BaseColumnGeneratorViewModel gen, int moveBy)
		{
			int? index = SelectedGeneratorsVMs.IndexOf(gen);
			SelectedGeneratorsVMs.Remove(gen);
			SelectedGeneratorsVMs.Insert(index.GetValueOrDefault() + moveBy, gen);
			SetGeneratorsOrderProperties();
			GeneratorManager?.RecalculateNumberOfRows();
		}

		/// <summary>
		/// Only a non-null Seed discards the cached per-type Randoms; clearing Seed keeps them.
		/// </summary>
		private void OnSeedChanged()
		{
			if (Seed != null)
				_randomForGeneratorType?.Clear();
		}

		public virtual void GenerateBatchValues(int numberOfDataToGenerate)
		{
			// Must run before GenerateValues, which reads the manager's Baskets and BatchData.
			GeneratorManager.PrepareNewBatch(numberOfDataToGenerate);

			GeneratedBatchValues = GenerateValues(numberOfDataToGenerate);

			BatchNumber++;

			if (Column.IsPrimaryKey)
			{
				GeneratedAllValues.AddRange(GeneratedBatchValues);
			}
		}

		/// <summary>
		/// Creates new randoms for each generator
		/// </summary>
		public void InitializeSeeds()
		{
			// With a Seed this always yields a fresh seeded Random; without one, an existing
			// manager Random is kept.
			GeneratorManager.Rand = CreateNewRandomIfNeeded(GeneratorManager.Rand);
			// Rebuilt on each call, so generators of the same type share one Random. With a Seed,
			// every type's Random starts from the same value.
			_randomForGeneratorType = new Dictionary<Type, Random>();
			foreach (var gen in SelectedGeneratorsVMs)
			{
				var genType = gen.GetType();
				// Initialize once for each generator type
				if (!_randomForGeneratorType.ContainsKey(genType))
				{
					// Passing null forces a new Random for the type even when no Seed is set.
					var rnd = CreateNewRandomIfNeeded(null);
					_randomForGeneratorType.Add(genType, rnd);
				}
				gen.Rand = _randomForGeneratorType[genType];
			}
		}

		public void RemoveSelectedGenerator(BaseColumnGeneratorViewModel gen)
		{
			// The generator is removed and the first/last flags and row counts are refreshed
			// before the generator and the table list are told.
			SelectedGeneratorsVMs.Remove(gen);
			SetGeneratorsOrderProperties();
			GeneratorManager?.RecalculateNumberOfRows();
			gen.RemoveSelectedGenerator();
			this.InsertVM.GetMissingTables();
		}

		public BaseColumnGeneratorViewModel GetGeneratorForBatchIndex(int batchIndex)
		{
			return GeneratorManager.BatchData[batchIndex].Generator;
		}

		/// <summary>
		/// A single generator gets both flags true. An empty list skips the loop and only updates
		/// the quantity accessibility.
		/// </summary>
		public void SetGeneratorsOrderProperties()
		{
			foreach (var generator in SelectedGeneratorsVMs)
			{
				if (SelectedGeneratorsVMs.First() == generator)
					generator.IsFirstGenerator = true;
				else
					generator.IsFirstGenerator = false;

				if (SelectedGeneratorsVMs.Last() == generator)
					generator.IsLastGenerator = true;
				else
					generator.IsLastGenerator = false;
			}

			GeneratorManager?.ManageGeneratorQuantityAccessibility();
		}

		/// <summary>
		/// Draws one fresh value from whichever generator produced that row of the current batch.
		/// </summary>
		public string GenerateNewValue(TableScriptData data)
		{
			var generatorVM = GetGeneratorForBatchIndex(data.BatchIndex);

			return generatorVM.GenerateValues(1).FirstOrDefault();
		}

		/// <summary>
		/// Per generator, the unique count is capped at its rows and then reduced by its null and
		/// default share. For example, 1000 unique values over 200 rows with 10% null and 5%
		/// default gives 200 - (int)(200*0.15) = 170. The counts are summed and capped at the
		/// table's rows.
		/// </summary>
		public int GetNumberOfUniqueValuesReducedToNumberOfRows()
		{
			long uniqueRetval = 0;
			foreach (var generatorVM in SelectedGeneratorsVMs)
			{
				int count = generatorVM.GetNumberOfUniqueValues();
				if ((generatorVM.NumberOfRows != null) && (count > generatorVM.NumberOfRows))
					count = generatorVM.NumberOfRows.Value;

				if (generatorVM is INullAndDefaultGeneratorViewModel)
				{
					double nullAndDefaultRatio = ((INullAndDefaultGeneratorViewModel)generatorVM).GetPercentOfNullValues();
					nullAndDefaultRatio += ((INullAndDefaultGeneratorViewModel)generatorVM).GetPercentOfDefaultValues();
					nullAndDefaultRatio *= 0.01;
					count = count - (int)(count * nullAndDefaultRatio);
				}

				uniqueRetval += count;

				// When the table's row count is null, this lifted comparison is false and no cap
				// applies.
				if (uniqueRetval > Column.Table.NumberOfRows)
				{
					uniqueRetval = (long)Column.Table.NumberOfRows;
					break;
				}
			}

			// The long accumulator avoids overflow while summing; the result is clamped to int
			// range here.
			if (uniqueRetval > Int32.MaxValue)
				return Int32.MaxValue;

			return (int)uniqueRetval;
		}

		public virtual void ClearGeneratedData()
		{
			foreach (var generator in SelectedGeneratorsVMs)
			{
				generator.ClearGeneratedData();
			}

			GeneratedUniqueValues?.Clear();

			GeneratedBatchValues?.Clear();

			GeneratedAllValues?.Clear();

			BatchNumber = 0;
		}

		#region Generators

		/// <summary>
		/// Initializes selected generator template
		/// </summary>
		public BaseColumnGeneratorViewModel InitializeGeneratorTemplate(Type generatorType, object initParam = null)
		{
			// The type must derive from BaseColumnGeneratorViewModel and have a constructor taking
			// this view model. DataGeneratorData must already be set by InitializeGenerator.
			var generator = Activator.CreateInstance(generatorType, this) as BaseColumnGeneratorViewModel;
			// initParam stays on the shared DataGeneratorData until the next template is
			// initialized.
			DataGeneratorData.InitializationParameter = initParam;
			generator.InitializeGenerator(this.Column.Table, DataGeneratorData);
			return generator;
		}

		/// <summary>
		/// Stores the data that every template initialization uses, then rebuilds
		/// SelectedGeneratorsVMs from scratch.
		/// </summary>
		public virtual void InitializeGenerator(TableWpfEntity table, DataGeneratorWpfEntity dataGeneratorData)
		{
			DataGeneratorData = dataGeneratorData;
			InitializeAllGenerators();
		}

		public virtual List<string> GetWarningMessages()
		{
			return new List<string>();
		}

		/// <summary>
		/// Concatenates each generator's errors in list order.
		/// </summary>
		public virtual List<string> GetErrorMessages()
		{
			List<string> retval = new List<string>();
			foreach (var generatorVM in SelectedGeneratorsVMs)
			{
				retval.AddRange(generatorVM.GetErrorMessages());
			}

			return retval;
		}
		#endregion

		#region Unique
		public virtual int GetNumberOfUniqueValues()
		{
			return this.GetNumberOfUniqueValuesReducedToNumberOfRows();
		}
		#endregion

		#region GetDefaultValue

		/// <summary>
		/// Will be default only if preview is enabled for this type
		/// </summary>
		public bool IsPreviewForColumnTypeSupported()
		{
			if (Column.IsNotSupported)
				return false;
			switch (Column.Type)
			{
				case ColumnDataType.Unknown:
				case ColumnDataType.Image:
				case ColumnDataType.Text:
				case ColumnDataType.NText:
					return false;
				default:
					break;
			}
			return true;
		}
		#endregion

		/// <summary>
		/// Matches templates by the full type name of T; returns null when the list is null or has
		/// no match.
		/// </summary>
		protected GeneratorTemplate GetDefaultGeneratorTemplate<T>() where T : BaseColumnGeneratorViewModel
		{
			var list = AllGeneratorTemplates;
			if (list == null)
				return null;
			return list.FirstOrDefault(g => g.Type.FullName == typeof(T).FullName);
		}

		#region IBaseGenerator

		/// <summary>
		/// Generate requested number of values and return values
		/// </summary>
		public virtual List<string> GenerateValues(int numberOfRows)
		{
			// Each generator produces its whole share of the batch in one call, stored in its
			// basket.
			foreach (var baskets in GeneratorManager.Baskets)
			{
				baskets.Value.Results = baskets.Key.GenerateValues(baskets.Value.NumberOfRows);
			}

			// numberOfRows only sizes the list; the returned count equals the number of BatchData
			// entries.
			var results = new List<string>(numberOfRows);
			foreach (var item in GeneratorManager.BatchData.Values)
			{
				string value = GeneratorManager.Baskets[item.Generator].Results[item.IndexInGenerator];
				results.Add(value);
				if (item.Generator is INullAndDefaultGeneratorViewModel)
				{
					// Rows that the generator placed at a default index are flagged, so later
					// steps can treat them as defaults.
					if (((INullAndDefaultGeneratorViewModel)item.Generator).DefaultIndexes.Contains(item.IndexInGenerator))
						item.IsDefault = true;
				}
			}
			return results;
		}
		#endregion
		/// <summary>
		/// Replaces every generator with the first template that implements
		/// IFromColumnGeneratorViewModel; when there is none, it does nothing.
		/// </summary>
		public void ConfigureColumnToDuplicateExstingData()
		{
			var t = GetDuplicateExisingGeneratorVMType();
			if (t == null)
				return;

			SelectedGeneratorsVMs.Clear();
			AddSelectedGeneratorOfType(t, false);
		}

		#region PrivateMethods
		/// <summary>
		/// A Seed always wins, so each call returns a new Random with the same sequence. Otherwise
		/// a missing Random is seeded from the shared one.
		/// </summary>
		public Random CreateNewRandomIfNeeded(Random currentRandom)
		{
			if (Seed != null)
			{
				return new Random(Seed.Value);
			}
			if (currentRandom == null)
				return new Random(CommonHelper.SharedRandom.Next());
			else
				return currentRandom;
		}

		private string GetFkName(ColumnWpfEntity column)
		{
			// Collects the foreign keys whose EndTwoColumn is this column and joins their names
			// with ", ", for example "FK_A, FK_B".
			var names = column.Table.ForeignKeys.Where(fk => fk.EndTwoColumn == column).Select(fk => fk.Name).ToList();
			if (names.Count == 0)
				return string.Empty;
			return string.Join(", ", names);
		}

		private void ApplyOneColumnUniqueConstraint()
		{
			// Only constraints on exactly this one column force uniqueness and lock the checkbox.
			if (Column.Table.UniqueConstraints.Where(c => c.IsOneColumnConstraint && c.Columns[0] == this.Column).Any())
			{
				IsUnique = true;
				IsEnabledUnique = false;
			}
		}

		private void IsUniqueChanged()
		{
			foreach (var generator in SelectedGeneratorsVMs)
			{
				generator.ManageRegionsVisibility();
			}
		}

		private void InitializeAllGenerators()
		{
			SelectedGeneratorsVMs = new System.Collections.ObjectModel.ObservableCollection<BaseColumnGeneratorViewModel>();
			// A saved configuration takes precedence over the default template; it is consumed
			// once and then cleared.
			if (InitialConfiguration != null)
			{
				InitializePreviouslyConfiguredGenerators(InitialConfiguration);
			}
			else if (DefaultGeneratorTemplate != null)
			{
				AddSelectedGeneratorOfType(DefaultGeneratorTemplate.Type);
			}

			SetGeneratorsOrderProperties();

			InitialConfiguration = null;
		}

		/// <summary>
		/// Appends the generator and refreshes order flags and row counts before it is notified, so
		/// it sees its final position.
		/// </summary>
		private BaseColumnGeneratorViewModel AddSelectedGeneratorOfType(Type generatorType, object initParam = null)
		{
			var newGenerator = InitializeGeneratorTemplate(generatorType, initParam);

			SelectedGeneratorsVMs.Add(newGenerator);

			SetGeneratorsOrderProperties();

			GeneratorManager.RecalculateNumberOfRows();

			SelectedGeneratorsVMs.Last().AddedToSelectedGenerators();

			this.InsertVM.GetMissingTables();

			return newGenerator;
		}

		/// <summary>
		/// Generator type names that no template resolves are skipped. The order flags are set
		/// afterwards by InitializeAllGenerators.
		/// </summary>
		private void InitializePreviouslyConfiguredGenerators(ColumnConfigurationEntity config)
		{
			SetConfiguration(config);
			if (config.Generators == null)
				return;

			foreach (var genConf in config.Generators)
			{
				Type generatorType = GetGeneratorType(genConf.GeneratorType);
				if (generatorType == null)
					continue;
				var newGenerator = InitializeGeneratorTemplate(generatorType);
				newGenerator.SetConfiguration(genConf);
				SelectedGeneratorsVMs.Add(newGenerator);

				newGenerator.AddedToSelectedGenerators();
			}
		}

		/// <summary>
		/// Static, so a name resolved through one column's templates is returned for any column
		/// that asks for the same name.
		/// </summary>
		private static Dictionary<string, Type> _allGeneratorsByName = new Dictionary<string, Type>();
		private Type GetGeneratorType(string generatorType)
		{
			if (_allGeneratorsByName.ContainsKey(generatorType))
				return _allGeneratorsByName[generatorType];

			foreach (GeneratorTemplate item in AllGeneratorTemplates)
			{
				if (item.Type.FullName == generatorType)
				{
					_allGeneratorsByName.Add(generatorType, item.Type);
					return item.Type;
				}
			}

			return null;
		}

		private Type GetDuplicateExisingGeneratorVMType()
		{
			foreach (GeneratorTemplate item in AllGeneratorTemplates)
			{
				// Looks the interface up by its simple name and takes the first template type that
				// implements it.
				if (item.Type.GetInterface("IFromColumnGeneratorViewModel") != null)
					return item.Type;
			}

			return null;
		}
		#endregion
	}
}
