/*
 * Binds the global settings panel: script folder, reseed and seed values, and bulk trigger
 * actions. Setting Seed derives one seed per table from a single Random, so the table seeds can be
 * reproduced. Setting Reseed is passed to every cached identity column view model. The
 * configuration saves and restores the global flags together with the explorer search and sorting
 * state held on InsertVM.
 */
using DataGenerator.Entities.Configuration;
using DataGenerator.Helpers;
using DataGenerator.ViewModel.Columns;
using DataGenerator.ViewModel.StartUp;
using SharedComponents.Common.Helpers;
using SharedComponents.WpfEntities;
using System;
using System.Windows.Forms;

namespace DataGenerator.ViewModel.Details
{
	/// <summary>
	/// Binding data for panel with global properties
	/// </summary>
	public class GlobalDetailViewModel : BaseDetailViewModel
	{
		#region Properties
		private string _ScriptFolder;
		public string ScriptFolder
		{
			get { return _ScriptFolder; }
			set
			{
				_ScriptFolder = value;
				// Every assignment also writes the application settings, including the default set
				// in the constructor.
				Settings.ScriptFolder = value;
				OnPropertyChanged("ScriptFolder");
			}
		}

		private int? _Reseed;
		public int? Reseed
		{
			get { return _Reseed; }
			set
			{
				_Reseed = value;
				OnReseedChanged();
				OnPropertyChanged("Reseed");
			}
		}

		private int? _Seed;
		public int? Seed
		{
			get { return _Seed; }
			set
			{
				_Seed = value;
				OnSeedChanged();
				OnPropertyChanged("Seed");
			}
		}

		public override string Header => DataGenerator.Resources.Languages.Languages.headerGlobal.ToUpper() ?? "";

		public GlobalWpfEntity Global { get; set; }
		#endregion Properties

		public GlobalDetailViewModel(GlobalWpfEntity global)
		{
			// Global must be set before SetDefaultScriptFolder runs, and the default folder can
			// later be replaced by SetConfiguration.
			Global = global;
			SetDefaultScriptFolder();
		}

		public override DetailConfigurationEntity GetConfiguration()
		{
			return new GlobalNodeConfigurationEntity()
			{
				IsSelected = Global.IsSelected,
				DisableAllIndexes = Global.DisableAllIndexes,
				ScriptAfterExecution = Global.ScriptAfterExecution,
				ScriptBeforeExecution = Global.ScriptBeforeExecution,
				ScriptFolder = ScriptFolder,
				Reseed = Reseed,
				Seed = Seed,
				DbExplorerSearch = InsertVM.DbExplorerSearch,
				SortDesc = InsertVM.SortDesc,
				SelectedSorting = InsertVM.SelectedSorting
			};
		}

		/// <summary>
		/// Ignores configurations of other types. The Reseed and Seed setters walk every table, so
		/// InsertVM.Database must already be loaded.
		/// </summary>
		public override void SetConfiguration(DetailConfigurationEntity configuration)
		{
			GlobalNodeConfigurationEntity conf = configuration as GlobalNodeConfigurationEntity;

			if (conf == null)
				return;

			Global.IsSelected = conf.IsSelected;
			Global.DisableAllIndexes = conf.DisableAllIndexes;
			Global.ScriptAfterExecution = conf.ScriptAfterExecution;
			Global.ScriptBeforeExecution = conf.ScriptBeforeExecution;
			ScriptFolder = conf.ScriptFolder;
			Reseed = conf.Reseed;
			Seed = conf.Seed;
			InsertVM.DbExplorerSearch = conf.DbExplorerSearch;
			InsertVM.SortDesc = conf.SortDesc;
			InsertVM.SelectedSorting = conf.SelectedSorting;
		}

		/// <summary>
		/// Default script folder
		/// </summary>
		public void SetDefaultScriptFolder()
		{
			ScriptFolder = DataGenerator.Common.Helper.ScriptHelper.GetDefaultPathToScriptFolder();
		}

		/// <summary>
		/// Browse folder where script will be placed
		/// </summary>
		public void BrowseForScriptFolder()
		{
			FolderBrowserDialog folderDlg = new FolderBrowserDialog();
			// A cancelled dialog leaves the folder unchanged.
			if (folderDlg.ShowDialog() == DialogResult.OK)
			{
				ScriptFolder = folderDlg.SelectedPath;
			}
		}

		public void DisableAllTriggers()
		{
			foreach (var table in InsertVM.Database.Tables.Values)
			{
				foreach (var trigger in table.TriggersList.Triggers)
				{
					trigger.IsChecked = false;
				}
			}

			InsertVM.ReloadTreeSummary();
		}

		/// <summary>
		/// Checks each trigger whose IsDisabled is false, then refreshes the tree summary.
		/// </summary>
		public void DefaultAllTriggers()
		{
			foreach (var table in InsertVM.Database.Tables.Values)
			{
				foreach (var trigger in table.TriggersList.Triggers)
				{
					trigger.IsChecked = !trigger.IsDisabled;
				}
			}

			InsertVM.ReloadTreeSummary();
		}

		/// <summary>
		/// Only identity columns whose cached view model is an IdentityViewModel get the new value;
		/// others are skipped.
		/// </summary>
		private void OnReseedChanged()
		{
			foreach (var table in InsertVM.Database.Tables.Values)
			{
				foreach (var column in table.Columns.Values)
				{
					if (column.IsIdentity)
					{
						IdentityViewModel cvm = InsertVM.GetCachedColumnVM(column) as IdentityViewModel;
						if (cvm != null)
						{
							cvm.Reseed = Reseed;
						}
					}
				}
			}
		}

		private void OnSeedChanged()
		{
			// With a Seed, tables receive successive Next() values in enumeration order, so the
			// same seed and table order give the same table seeds. A null Seed sets every table's
			// Seed to null.
			Random random = null;
			if (Seed != null)
			{
				random = new Random(Seed.Value);
			}

			foreach (var table in InsertVM.Database.Tables.Values)
			{
				TableDetailViewModel tvm = InsertVM.GetCachedDetailVM<TableDetailViewModel>(table);
				tvm.Seed = random?.Next();
			}
		}
	}
}
