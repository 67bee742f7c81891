using DataGenerator.Entities;
using DataGenerator.Helpers;
using DataGenerator.Processes;
using DataGenerator.ViewModel.Operations;
using DataGenerator.ViewModel.StartUp;
using DataLoaders.Entities.Db;
using DataLoaders.Mappers;
using DataLoaders.Sql;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Logging;
using SharedComponents.WpfEntities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DataGenerator.Resources.Messages;

namespace DataGenerator.ViewModel.Details
{
  /// <summary>
  /// Base view model for any preview functionality.
  /// </summary>
  public abstract class BaseDataPreviewViewModel : BaseViewModel
  {
    #region Fields
    PreviewDataEntity _PreviewData;
    bool _IsGeneratingData;
    #endregion

    #region Properties

    /// <summary>
    /// The data preview process
    /// </summary>
    protected PreviewProcess PreviewProcess { get; set; }

    /// <summary>
    /// Quick access to insert vm
    /// </summary>
    public InsertViewModel InsertVM
    {
      get
      {
        return MainWindowViewModel.Instance.InsertVM;
      }
    }

    /// <summary>
    /// The selected table
    /// </summary>
    public TableWpfEntity Table { get; set; }

    /// <summary>
    /// The selected columns
    /// </summary>
    public List<ColumnEntity> Columns { get; protected set; }

    /// <summary>
    /// The preview data
    /// </summary>
    public PreviewDataEntity PreviewData
    {
      get
      {
        return _PreviewData;
      }
      set
      {
        _PreviewData = value;
        OnPropertyChanged(nameof(PreviewData));
      }
    }

    /// <summary>
    /// Indication whether is generating data or not
    /// </summary>
    public bool IsGeneratingData
    {
      get
      {
        return _IsGeneratingData;
      }
      set
      {
        _IsGeneratingData = value;
        OnPropertyChanged(nameof(IsGeneratingData));
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Generates the preview data
    /// </summary>
    public virtual async Task GeneratePreviewDataAsync()
    {
      // A second call while the current preview process is still executing returns at once and
      // leaves the existing data and flag untouched.
      if(PreviewProcess?.IsExecuting == true)
      {
        return;
      }

      try
      {
        IsGeneratingData = true;

        // Gets columns for the grid
        GetColumnsForGrid();

        // A new process is built on every call, after the columns for the grid have been gathered.
        PreviewProcess = GetPreviewProcess();

        await PreviewProcess.ExecuteAsync();

        // Transports the results for the UI
        PreviewData = PreviewProcess.Result;
      }
      catch(Exception exc)
      {
        Logger.Exception(exc, TelemetryGroup.GeneratorDetail);

        // On failure the previous rows are kept and the error is attached to them; an empty entity
        // is created only when nothing was shown yet.
        if(PreviewData == null)
        {
          PreviewData = new PreviewDataEntity();
        }

        PreviewData.Error = GetExceptionFormattedMessage(exc);
      }
      finally
      {
        // Reset even on failure, so the busy indicator never stays on.
        IsGeneratingData = false;
      }
    }

    /// <summary>
    /// Will load table data from database
    /// </summary>
    public virtual async Task LoadTableDataAsync()
    {
      // Unlike preview generation, this has no guard against overlapping calls.
      IsGeneratingData = true;

      try
      {
        // The query runs on a thread-pool thread, so GetColumnsForGrid inside GetTableData runs
        // there too.
        PreviewData = await Task.Run(() => GetTableData());
      }
      catch(Exception exc)
      {
        Logger.Exception(exc, TelemetryGroup.GeneratorDetail);

        if(PreviewData == null)
        {
          PreviewData = new PreviewDataEntity();
        }

        PreviewData.Error = GetExceptionFormattedMessage(exc);
      }
      finally
      {
        IsGeneratingData = false;
      }
    }

    /// <summary>
    /// Gets the database data
    /// </summary>
    private PreviewDataEntity GetTableData()
    {
      PreviewDataEntity entity = new PreviewDataEntity();

      var executionDal = new ExecutionDal(Settings.Connection.ConnectionString);

      // Gets columns for the grid
      GetColumnsForGrid();

      // With no selected columns no query is sent; the returned entity carries only the error.
      if(Columns == null || Columns.Count == 0)
      {
        entity.Error = Messages.ErrorPreviewNotSelectedAnyColumn;
        return entity;
      }

      var wpfToDb = new DatabaseMapper();

      var table = wpfToDb.Map(Table);

      // At most Settings.PreviewSize rows are read.
      entity.Rows = executionDal.GetQueryValues(table.FullName, Columns, Settings.PreviewSize);

      return entity;
    }

    #endregion

    #region Abstract members

    /// <summary>
    /// Gets the columns based on which the grid will be displayed
    /// </summary>
    protected abstract void GetColumnsForGrid();

    /// <summary>
    /// Gets the process how is the data preview going to be loaded
    /// </summary>
    protected abstract PreviewProcess GetPreviewProcess();

    #endregion
  }
}
