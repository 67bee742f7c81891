/*
 * Builds and runs a script that removes generated data from the selected tables.
 * GenerateDeleteScript asks DeleteManager for the script, passing it the insert view model's
 * truncate setting. It also lists tables outside the selection that cascading foreign keys reach,
 * and shows that list only when it is not empty. ExecuteDeleteScriptAsync runs the stored Script
 * against the configured connection on a worker thread and then refreshes the main window's row
 * counts. Generation must come first, because execution does nothing while Script is empty.
 */
using SharedComponents.Common.Enums;
using SharedComponents.Common.Logic;
using SharedComponents.Common.Helpers;
using DataGenerator.Common.Helper;
using DataGenerator.Helpers;
using DataGenerator.ViewModel.StartUp;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using DataLoaders.Sql;
using SharedComponents.DataContainers.Common;
using SharedComponents.WpfEntities;

namespace DataGenerator.ViewModel.Operations
{
	/// <summary>
	/// Delete from the database all data already generated
	/// </summary>
	public class DeleteViewModel : BaseViewModel
	{
		#region Binding properties
		/// <summary>
		/// Collapsed until a generated script produces at least one cascade entry.
		/// </summary>
		private Visibility _CascadeDeleteVisibility;
		public Visibility CascadeDeleteVisibility
		{
			get { return _CascadeDeleteVisibility; }
			set { _CascadeDeleteVisibility = value; OnPropertyChanged(); }
		}

		private string _CascadeDeletes;
		public string CascadeDeletes
		{
			get { return _CascadeDeletes; }
			set { _CascadeDeletes = value; OnPropertyChanged(); }
		}

		private bool _IsDeletingData;
		public bool IsDeletingData
		{
			get { return _IsDeletingData; }
			set { _IsDeletingData = value; OnPropertyChanged(); }
		}

		private string _Script;
		public string Script
		{
			get { return _Script; }
			set { _Script = value; OnPropertyChanged(); }
		}

		#endregion

		public DeleteViewModel()
		{
			CascadeDeleteVisibility = Visibility.Collapsed;
		}

		#region Methods
		#region Delete
		/// <summary>
		/// Execute delete script and update number of rows in MainWindow
		/// </summary>
		public async Task ExecuteDeleteScriptAsync()
		{
			// Nothing has been generated, so the database is not called and the row counts are not
			// refreshed.
			if (string.IsNullOrEmpty(Script))
			{
				return;
			}
			try
			{
				// Set before the work starts so bindings can show a busy state. The finally block
				// clears it even when the delete or the refresh throws.
				IsDeletingData = true;
				// Task.Run keeps the blocking database call off the UI thread. Row counts are
				// refreshed only after the delete finishes without an exception, and a failure in
				// either call is reported through ShowError under the Deletes group.
				await Task.Run(() =>
				{
					ExecuteDeleteScript();
				});
				await MainWindowViewModel.Instance.RefreshExistingNumberOfRowsAsync();
			}
			catch (Exception ex)
			{
				ShowError(ex, TelemetryGroup.Deletes);
			}
			finally
			{
				IsDeletingData = false;
			}
		}
		#endregion Delete

		/// <summary>
		/// Generates the SQL script to delete, but does not execute it
		/// </summary>
		public void GenerateDeleteScript(System.Collections.Generic.List<TableWpfEntity> tables)
		{
			// The truncate option is read from the insert view model, so until that exists Script
			// and CascadeDeletes keep their previous values.
			if (!MainWindowViewModel.Instance.IsInsertVMInitialized)
			{
				return;
			}

			var deleteManager = new DeleteManager()
			{
				UseTruncate = MainWindowViewModel.Instance.InsertVM.UseTruncate
			};
			// An empty selection clears both texts without calling DeleteManager.
			if (tables.Count == 0)
			{
				Script = string.Empty;
				CascadeDeletes = string.Empty;
			}
			else
			{
				var scripts = deleteManager.GenerateDeleteScript(tables);
				Script = scripts.Script;
				CascadeDeletes = GetCascadeDelete(scripts.Deletes);
			}
			CascadeDeleteVisibility = Converter.ParseVisibility(!string.IsNullOrEmpty(CascadeDeletes));
		}

		/// <summary>
		/// Collects, one full name per line, every EndTwoTable of a cascade-delete foreign key on a
		/// table being deleted, unless that table is itself in deletes. For example, if Orders is
		/// deleted and has a cascading key whose EndTwoTable is OrderLines, and OrderLines is not
		/// selected, the text contains "dbo.OrderLines". A table reached through several such keys
		/// is listed once per key.
		/// </summary>
		private string GetCascadeDelete(System.Collections.Generic.List<DataGenerator.Operations.DeleteOperation> deletes)
		{
			var builder = new StringBuilder();
			foreach (var table in deletes)
			{
				foreach (var fk in table.Table.ForeignKeys)
				{
					if (fk.CascadeDelete
						&& !deletes.Any(x => x.Table == fk.EndTwoTable))
					{
						builder.AppendLine(fk.EndTwoTable.FullName);
					}
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Execute the query generated that deletes all the generated data.
		/// </summary>
		private void ExecuteDeleteScript()
		{
			// Opens a connection from the current settings for this single execution and disposes
			// it afterwards. The whole script is sent as one query and returns no result.
			using (var executionDal = new ExecutionDal(Settings.Connection.ConnectionString))
			{
				executionDal.ExecuteNoResultQuery(Script);
			}
		}
		#endregion Methods
	}
}
