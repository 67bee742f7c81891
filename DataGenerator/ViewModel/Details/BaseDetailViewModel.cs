using DataGenerator.Entities.Configuration;
using DataGenerator.ViewModel.Operations;
using DataGenerator.ViewModel.StartUp;
using System;

namespace DataGenerator.ViewModel.Details
{
  /// <summary>
  /// Base detail view model class
  /// </summary>
  public abstract class BaseDetailViewModel : BaseViewModel
  {
    #region Properties

    /// <summary>
    /// The main header for the detail view
    /// </summary>
    public abstract string Header { get; }

    
    /// <summary>
    /// Quick to insert vm
    /// </summary>
    public InsertViewModel InsertVM
    {
      get
      {
        // Always the InsertViewModel of the single main window, so every detail shares it.
        return MainWindowViewModel.Instance.InsertVM;
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// Creates the view model of a detail tab (its constructor takes this detail, e.g. TableDataPreviewViewModel) with its view,
    /// to be set as the detail's panel view model
    /// </summary>
    public T CreateDetailPanelVM<T>() where T : BaseViewModel
    {
      // T needs a public constructor that accepts this detail, or Activator throws. The view's
      // DataContext is bound before the view model is returned.
      T panelVM = (T)Activator.CreateInstance(typeof(T), this);
      panelVM.GetView().DataContext = panelVM;
      return panelVM;
    }

    /// <summary>
    /// Gets the configuration
    /// </summary>
    public virtual DetailConfigurationEntity GetConfiguration()
    {
      // Null means this detail has no configuration to store.
      return null;
    }

    /// <summary>
    /// Sets the new configuration
    /// </summary>
    /// <param name="configuration">The new configuration</param>
    public virtual void SetConfiguration(DetailConfigurationEntity configuration)
    {
    }
    #endregion
  }
}
