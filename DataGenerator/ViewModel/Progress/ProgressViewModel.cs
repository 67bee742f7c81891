/*
 * Drives the progress window for generating and executing scripts. The Show methods build the
 * ordered Steps list and the per-table counters. StartNewStep moves the Working status and step
 * stopwatch from one phase to the next. Callers report counts through ModifyProgress and
 * CompleteProgress into a private dictionary, and a DispatcherTimer copies them into the bound
 * TablesToScript and updates the elapsed time. Cancel and error are only flags:
 * ThrowCancelOrErrorException turns them into exceptions, and FinishProgress settles the last
 * step, stops the timer and clears the flags.
 */
using SharedComponents.Common.Enums;
using SharedComponents.Common.Extensions;
using SharedComponents.Common.Helpers;
using SharedComponents.Common.Logging;
using DataGenerator.Common.Helper;
using DataGenerator.Entities;
using DataGenerator.Helpers;
using DataGenerator.Resources.Languages;
using DataGenerator.ViewModel.Operations;
using DataGenerator.ViewModel.StartUp;
using DataGenerator.Views.Progress;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace DataGenerator.ViewModel.Progress
{
	public class ProgressViewModel : BaseViewModel
	{
		/// <summary>
		/// Between ticks the displayed counts and clock stay stale for at most this long.
		/// </summary>
		private const int PROGRESS_TIMER_MS_INTERVAL = 400;

		private ProgressView _progressView;
		/// <summary>
		/// Measures the whole run for ExecutionTime, independently of each step's own Time.
		/// </summary>
		private Stopwatch _executionStopwatch = new Stopwatch();

		/// <summary>
		/// Keyed by table full name and written by ModifyProgress and CompleteProgress.
		/// ClearProgressData replaces it at every new step, so counts restart from zero per phase.
		/// </summary>
		private Dictionary<string, ProgressEntity> _tablesWithProgress;

		#region Binding properties
		private string _ExecutionTime;

		public string ExecutionTime
		{
			get { return _ExecutionTime; }
			set { _ExecutionTime = value; OnPropertyChanged(); }
		}
		/// <summary>Determines if on cancel process button pressed it should confirm before showing cancellation</summary>
		public bool ShouldConfirmOnCancelButton { get; set; }
		public string CancelConfirmationMessage { get; set; }

		public bool IsExecutionError { get; set; }
		public bool IsExecutionCanceled { get; set; }

		private ObservableCollection<ProgressStepWpfEntity> _Steps;

		public ObservableCollection<ProgressStepWpfEntity> Steps
		{
			get { return _Steps; }
			set { _Steps = value; OnPropertyChanged(); }
		}

		private Visibility _VisibilityCancelButton;
		public Visibility VisibilityCancelButton
		{
			get { return _VisibilityCancelButton; }
			set { _VisibilityCancelButton = value; OnPropertyChanged(); }
		}

		public DispatcherTimer Timer { get; private set; }

		private Dictionary<string, TableProgressWpfEntity> _TablesToScript;
		public Dictionary<string, TableProgressWpfEntity> TablesToScript
		{
			get { return _TablesToScript; }
			set
			{
				_TablesToScript = value;
				OnPropertyChanged();
			}
		}

		private string _Title;
		public string Title
		{
			get { return _Title; }
			set { _Title = value; OnPropertyChanged(); }
		}
		#endregion

		/// <summary>
		/// The view is created here and bound to this instance. The timer is wired up but not
		/// started until TimerStart.
		/// </summary>
		public ProgressViewModel(bool isModal)
		{
			_progressView = new ProgressView();
			_progressView.DataContext = this;
			IsModal = isModal;
			if (IsModal)
			{
				_progressView.Width = 720;
				_progressView.MaxHeight = 700;
				ModalTitle = Languages.titleProgressGeneratingData;
			}
			Steps = new ObservableCollection<ProgressStepWpfEntity>();
			VisibilityCancelButton = Visibility.Collapsed;

			Timer = new DispatcherTimer();
			Timer.Interval = TimeSpan.FromMilliseconds(PROGRESS_TIMER_MS_INTERVAL);
			Timer.Tick += new EventHandler(ProgressTimerTick);
		}

		#region Methods

		/// <summary>
		/// Asks only while the timer runs and a message is set; otherwise cancelling is allowed
		/// without a prompt. A Yes answer confirms.
		/// </summary>
		public bool ConfirmCancelExecution()
		{
			if (!Timer.IsEnabled)
			{
				return true;
			}
			if (string.IsNullOrEmpty(CancelConfirmationMessage))
			{
				return true;
			}

			var result = MessageBox.Show(CancelConfirmationMessage, Languages.headerConfirmation, MessageBoxButton.YesNo);
			if (result == MessageBoxResult.OK
				|| result == MessageBoxResult.Yes)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Only raises the flag, and the running work stops when it next calls
		/// ThrowCancelOrErrorException. Confirmation is asked only when ShouldConfirmOnCancelButton
		/// is set.
		/// </summary>
		public bool CancelExecution()
		{
			if (!ShouldConfirmOnCancelButton
				|| ConfirmCancelExecution())
			{
				IsExecutionCanceled = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Cancel takes precedence when both flags are set.
		/// </summary>
		public void ThrowCancelOrErrorException()
		{
			if (IsExecutionCanceled)
			{
				throw new OperationCanceledException();
			}
			if (IsExecutionError)
			{
				throw new ErrorException();
			}
		}

		/// <summary>
		/// Adds each step as "Status-elapsed" under its type name, in list order, and stops at the
		/// first step whose type equals finishOnType, which is left out.
		/// </summary>
		public void AddStepsToTelemetry(TelemetryData data, ProgressType? finishOnType = null)
		{
			foreach(var step in Steps)
			{
				if(step.Type == finishOnType)
				{
					return;
				}
				data.Add(step.Type.ToString(), $"{step.Status}-{step.Time.Elapsed.Format()}", true);
			}
		}

		/// <summary>
		/// Error overrides the canceled title when both flags are set. TimerStop forces a last tick
		/// that copies the reported counts, so marking 100% must come after it or that tick would
		/// overwrite it. The flags are cleared last for the next run.
		/// </summary>
		public void FinishProgress()
		{
			VisibilityCancelButton = Visibility.Collapsed;
			if (IsExecutionCanceled)
			{
				Title = Languages.lblTitleCanceled;
			}
			if (IsExecutionError)
			{
				Title = Languages.lblTitleError;
			}
			FinishLastStep(IsExecutionCanceled, IsExecutionError);
			TimerStop();
			MarkProgressOfLastValidStepAs100Percent();

			IsExecutionCanceled = false;
			IsExecutionError = false;
		}

		/// <summary>
		/// Runs only when every step is Completed, so never after a cancel, an error or a step that
		/// never started. Each done count is then set to its table's total, because the reported
		/// counts were reset at each step.
		/// </summary>
		private void MarkProgressOfLastValidStepAs100Percent()
		{
			// check that all steps are completed
			if (Steps.ToList().Any(x => x.Status != ProgressStepStatus.Completed))
			{
				return;
			}

			foreach (var table in TablesToScript)
			{
				table.Value.NumberOfOperationsDone = table.Value.NumberOfOperations;
			}
		}

		/// <summary>
		/// The stopwatch is restarted only if it is stopped, so a repeated call during a run keeps
		/// the measured time, and the next tick replaces the zero shown here.
		/// </summary>
		public void TimerStart()
		{
			SetExecutionTime(TimeSpan.Zero);
			if (!_executionStopwatch.IsRunning)
			{
				_executionStopwatch.Restart();
			}
			Timer.Start();
		}

		/// <summary>
		/// The manual tick shows the final time and counts right away instead of waiting for an
		/// interval that will never come.
		/// </summary>
		public void TimerStop()
		{
			_executionStopwatch.Stop();
			Timer.Stop();
			ProgressTimerTick(this, EventArgs.Empty);
		}
		#endregion Methods

		#region Generate or execute script
		/// <summary>
		/// Builds the step list without starting any step, and resets the counters and table rows
		/// for the given tables.
		/// </summary>
		public void ShowProgressExecuteScript(List<TableWpfEntity> tables, GlobalInfoFile globalInfo)
		{
			Title = Languages.lblExecutingScript;

			var steps = GetExecuteProcessSteps(
				globalInfo.IncludeBackup,
				ScriptHelper.IsIncludedDeleteScript(),
				ScriptHelper.HasBinariesToUpdate(),
				ScriptHelper.IsIncludedDisabledIndexesFile());

			Steps = new ObservableCollection<ProgressStepWpfEntity>(steps);
			SetExecutionTime(TimeSpan.Zero);
			ClearProgressData(tables);
			CreateTablesToScript(tables);
		}

		/// <summary>
		/// The order is fixed, with optional steps slotted in. For example, with only a backup the
		/// list is Initialize, SchemaCompare, CreateBackup, ExecutingInserts, ExecutingUpdates,
		/// FinalizeExecution, which is 6 steps.
		/// </summary>
		private List<ProgressStepWpfEntity> GetExecuteProcessSteps(
			bool includeBackup,
			bool includeDeleteScript,
			bool hasBinariesToUpdate,
			bool rebuildIndexes)
		{
			var steps = new List<ProgressStepWpfEntity>();
			steps.Add(new ProgressStepWpfEntity(ProgressType.InitializeExeecution));
			steps.Add(new ProgressStepWpfEntity(ProgressType.SchemaCompare));

			if (includeBackup)
			{
				steps.Add(new ProgressStepWpfEntity(ProgressType.CreateBackup));
			}
			if (includeDeleteScript)
			{
				steps.Add(new ProgressStepWpfEntity(ProgressType.ExecutingDelete));
			}
			steps.Add(new ProgressStepWpfEntity(ProgressType.ExecutingInserts));
			steps.Add(new ProgressStepWpfEntity(ProgressType.ExecutingUpdates));
			if (hasBinariesToUpdate)
			{
				steps.Add(new ProgressStepWpfEntity(ProgressType.UpdatingBinaries));
			}
			if (rebuildIndexes)
			{
				steps.Add(new ProgressStepWpfEntity(ProgressType.RebuildIndexes));
			}
			steps.Add(new ProgressStepWpfEntity(ProgressType.FinalizeExecution));
			return steps;
		}

		/// <summary>
		/// Unlike the execute variant, the first step is started immediately.
		/// </summary>
		public void ShowProgressGenerateScript(List<TableWpfEntity> selectedTables)
		{
			Title = Languages.lblGeneratingScript;
			Steps = new ObservableCollection<ProgressStepWpfEntity>
			{
				new ProgressStepWpfEntity(ProgressType.GeneratingPrimaryKeys),
				new ProgressStepWpfEntity(ProgressType.GeneratingRows),
				new ProgressStepWpfEntity(ProgressType.GeneratingCustomData),
			};
			StartNewStep(selectedTables, ProgressType.GeneratingPrimaryKeys);
			CreateTablesToScript(selectedTables);
		}

		public bool ContainsStep(ProgressType step)
		{
			return Steps.FirstOrDefault(x => x.Type == step) != null;
		}

		/// <summary>
		/// Generation steps come first and execution steps follow. With no optional parts that
		/// gives 3 + 5 = 8 steps. A new collection goes through the Steps setter so the view
		/// receives the change notification.
		/// </summary>
		public void ShowProgressGenerateAndExecuteScript(InsertViewModel insertVM)
		{
			ShowProgressGenerateScript(insertVM.SelectedTables);
			var stepsToAdd = GetExecuteProcessSteps(
					insertVM.IncludeBackup,
					insertVM.IncludeDeleteScript,
					insertVM.IsReusingBinaries(),
					insertVM.IsDisablingIndexes());

			var allSteps = Steps.ToList();
			allSteps.AddRange(stepsToAdd);
			Steps = new ObservableCollection<ProgressStepWpfEntity>(allSteps);
		}

		/// <summary>
		/// In one pass, every Working step is stopped and marked Completed, and the step of the new
		/// type starts. The per-table counters then restart at zero for the new phase.
		/// </summary>
		public void StartNewStep(List<TableWpfEntity> tables, ProgressType newStepType)
		{
			foreach(var step in Steps)
			{
				if(step.Status == ProgressStepStatus.Working)
				{
					step.Time.Stop();
					step.Status = ProgressStepStatus.Completed;
				}
				if(step.Type == newStepType)
				{
					step.Time.Start();
					step.Status = ProgressStepStatus.Working;
				}
			}
			
			ClearProgressData(tables);
		}
		#endregion Generate or execute script

		#region Progress
		/// <summary>
		/// The indexer throws KeyNotFoundException for a table missing from the last
		/// ClearProgressData list.
		/// </summary>
		public void ModifyProgress(TableWpfEntity table, int numberOfDataToGenerate)
		{
			_tablesWithProgress[table.FullName].NumberOfDone += numberOfDataToGenerate;
		}

		public void CompleteProgress(TableWpfEntity table)
		{
			_tablesWithProgress[table.FullName].NumberOfDone = table.NumberOfRows.Value;
		}

		/// <summary>
		/// Every step stopwatch is stopped, but only the first Working step changes status:
		/// Canceled, otherwise Error, otherwise Completed.
		/// </summary>
		private void FinishLastStep(bool isCanceled, bool isError)
		{
			foreach(var step in Steps)
			{
				step.Time.Stop();
				if(step.Status == ProgressStepStatus.Working)
				{
					if(isCanceled)
					{
						step.Status = ProgressStepStatus.Canceled;
						break;
					}
					if (isError)
					{
						step.Status = ProgressStepStatus.Error;
						break;
					}
					step.Status = ProgressStepStatus.Completed;
					break;
				}
			}
		}
		#endregion Progress

		/// <summary>
		/// Example: 1 h 5 min 3 s shows "1:05:03". Days are dropped, so 25 hours shows "1:00:00".
		/// </summary>
		private void SetExecutionTime(TimeSpan time)
		{
			ExecutionTime = string.Format("{0}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
		}

		/// <summary>
		/// Dictionary.Add throws if two tables share a full name.
		/// </summary>
		private void ClearProgressData(List<TableWpfEntity> selectedTables)
		{
			_tablesWithProgress = new Dictionary<string, ProgressEntity>();

			foreach (TableWpfEntity table in selectedTables)
			{
				_tablesWithProgress.Add(table.FullName, new ProgressEntity());
			}
		}

		/// <summary>
		/// Parses the text after the first colon of the given line, so ["Rows: 12"] with index 0
		/// gives 12. An index beyond the array gives 0, and a line with no colon or no number
		/// throws.
		/// </summary>
		private int GetNumberFromInformationLine(string[] infos, int lineNumber)
		{
			if (infos.Length > lineNumber)
			{
				return int.Parse(infos[lineNumber].Split(':')[1].Trim());
			}
			return 0;
		}

		/// <summary>
		/// Totals come from each table's row count. The whole dictionary is replaced so the view is
		/// notified through the setter.
		/// </summary>
		private void CreateTablesToScript(List<TableWpfEntity> selectedTables)
		{
			var tables = new Dictionary<string, TableProgressWpfEntity>();

			foreach (TableWpfEntity table in selectedTables)
			{
				var tableToScript = new TableProgressWpfEntity();
				tableToScript.TableName = table.FullName;
				tableToScript.NumberOfOperations = table.NumberOfRows.Value;
				tables.Add(table.FullName, tableToScript);
			}
			TablesToScript = tables;
		}

		/// <summary>
		/// Does nothing until a Show method has created TablesToScript. The reset runs first so
		/// that every displayed key exists in _tablesWithProgress before the lookups.
		/// </summary>
		private void ProgressTimerTick(object sender, EventArgs e)
		{
			if(TablesToScript == null)
			{
				return;
			}
			SetExecutionTime(_executionStopwatch.Elapsed);
			ResetTablesToScriptIfCountsNotEqual();
			foreach (var tableWithProgress in TablesToScript)
			{
				tableWithProgress.Value.NumberOfOperationsDone = _tablesWithProgress[tableWithProgress.Key].NumberOfDone;
			}
		}

		/// <summary>
		/// Only the counts are compared. When they differ, for example when the displayed rows are
		/// A, B and C but the current step tracks A and C, only tables in both dictionaries are
		/// kept. Their existing rows are reused, so the totals stay.
		/// </summary>
		private void ResetTablesToScriptIfCountsNotEqual()
		{
			if (TablesToScript.Count == _tablesWithProgress.Count)
			{
				return;
			}

			// Remove tables that are no longer being processed
			var newTableToScript = new Dictionary<string, TableProgressWpfEntity>();
			
			foreach(var table in _tablesWithProgress)
			{
				if (TablesToScript.ContainsKey(table.Key))
				{
					newTableToScript.Add(table.Key, TablesToScript[table.Key]);
				}
			}

			TablesToScript = newTableToScript;
		}
	}
}
