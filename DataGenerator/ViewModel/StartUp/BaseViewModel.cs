/*
 * Base class for view models that can be shown either embedded or inside a modal window, and that
 * share error reporting, licence checks and background-work helpers. A parent view model opens a
 * child through ShowModal or OpenModalWindow. InitializeModalView marks the child as modal, which
 * runs the child's InitializeModalWindow override to set its title and size. It then builds the
 * child's view by name lookup, binds it, and wraps it in a ModalWindow held in the parent's _modal
 * field. The child later calls CloseModalWindow, which reaches back through its stored parent to
 * close that window and, for a blocking dialog, report a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DataGenerator.Entities;
using DataGenerator.Operations;
using DataGenerator.Resources.Languages;
using DataGenerator.Views.Windows;
using Newtonsoft.Json;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using SharedComponents.Common.Logging;
using SharedComponents.WpfEntities.Base;
using SharedComponents.WpfEntities.Validations;

namespace DataGenerator.ViewModel.StartUp
{
    public abstract class BaseViewModel : BaseNotifyObject
    {
        #region Properties

        [JsonIgnore]
        public DefaultsViewModel DefaultValues
        {
            get
            {
                // Reads through the static MainWindowViewModel.Instance, so this is null until the
                // main view model has been constructed.
                return MainWindowViewModel.Instance?.InsertVM.DefaultValues;
            }
        }

        /// <summary>
        /// Window this view model created for the child it is currently showing; set by
        /// InitializeModalView and cleared only after a blocking OpenModalWindow returns.
        /// </summary>
        private ModalWindow _modal;

        /// <summary>
        /// On a child shown modally, points to the view model that opened it, so CloseModalWindow
        /// can close the window that parent owns.
        /// </summary>
        private BaseViewModel _modalParentVM;

        private string _ModalTitle;
        public string ModalTitle
        {
            get
            {
                return _ModalTitle;
            }
            set
            {
                _ModalTitle = value;
                OnPropertyChanged("ModalTitle");
            }
        }

        /// <summary>
        /// A null height leaves the window's own height as it is; only a value is copied to the
        /// window in InitializeModalView.
        /// </summary>
        private int? _ModalHeigth;
        public int? ModalHeigth
        {
            get
            {
                return _ModalHeigth;
            }
            set
            {
                _ModalHeigth = value;
                OnPropertyChanged("ModalHeigth");
            }
        }

        private int _ModalWidth;
        public int ModalWidth
        {
            get
            {
                return _ModalWidth;
            }
            set
            {
                _ModalWidth = value;
                OnPropertyChanged("ModalWidth");
            }
        }

        private Visibility _ModalVisibility;
        public Visibility ModalVisibility
        {
            get
            {
                return _ModalVisibility;
            }
            set
            {
                _ModalVisibility = value;
                OnPropertyChanged("ModalVisibility");
            }
        }

        /// <summary>
        /// True only while a blocking OpenModalWindow call is running; CloseModalWindow checks it
        /// because WPF accepts DialogResult only on a window shown with ShowDialog.
        /// </summary>
        [JsonIgnore]
        public bool IsWaitingForModal { get; protected set; }

        private bool _IsModal;
        /// <summary>
        /// If window is modal - it shows user control in modal window
        /// </summary>
        public bool IsModal
        {
            get
            {
                return _IsModal;
            }
            set
            {
                _IsModal = value;
                OnPropertyChanged("IsModal");
            }
        }

        private bool _IsWorking;
        [JsonIgnore]
        public bool IsWorking
        {
            get
            {
                return _IsWorking;
            }
            set
            {
                _IsWorking = value;
                OnPropertyChanged("IsWorking");
            }
        }

        [JsonIgnore]
        public UserControl View { get; set; }

        #endregion


        #region Constructors

        public BaseViewModel()
        {
            // Every instance starts non-modal with ModalVisibility collapsed;
            // InitializeModalWindow is not called here, so overrides run only when the instance is
            // actually shown modally.
            SetAsModal(false);
        }

        #endregion

        #region Public methods

        public string GetExceptionFormattedMessage(Exception ex)
        {
            string message = string.Empty;

            // For an AggregateException only the first inner exception's message is used; a null
            // exception yields an empty string.
            ex = GetFirstAggregateException(ex);

            if (ex != null)
            {
                message = ex.Message;
            }

            return message;
        }

        public bool ShowError(Exception ex, TelemetryGroup section)
        {
            string message = GetExceptionFormattedMessage(ex);

            // Long messages are cut to the first 1000 characters plus "...", so a 1500-character
            // message becomes 1003 characters.
            if (message.Length > 1000)
            {
                message = message.Substring(0, 1000) + "...";
            }

            // The text goes in as an argument to "{0}", so braces inside the exception message are
            // not parsed as format placeholders.
            return ShowError(ex, section, "{0}", message);
        }

        public bool ShowError(string message, params object[] parameters)
        {
            // Passes no exception and no telemetry group, so only the formatted message box is
            // shown and nothing is logged.
            return ShowError(null, null, message, parameters);
        }

        public bool ShowError(Exception ex, TelemetryGroup? section, string message, params object[] parameters)
        {
            if (ex != null)
            {
                ex = GetFirstAggregateException(ex);
                Logger.Exception(ex, section.Value);
            }

            MessageBox.Show(string.Format(message, parameters));
            // Always false, so callers that report success as a bool can write return
            // ShowError(...).
            return false;
        }

        /// <summary>
        /// view model has no errors
        /// </summary>
        public bool IsViewModelValid(BaseViewModel vm)
        {
            // Inspects the passed view model, not this instance; it is valid when no validation
            // entry has errors, and an empty set counts as valid.
            if (vm.Validations.Any(x => x.Value.HasErrors))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets view of object - ViewModel is transform to View
        /// </summary>
        public virtual UserControl GetView()
        {
            // The view type name is the class name with "ViewModel" replaced by "View", e.g.
            // SchemaDifferenceViewModel maps to SchemaDifferenceView. All types in this view
            // model's assembly are searched by simple name, and the first match is created with
            // its parameterless constructor.
            var viewTypeName = GetType().Name.Replace("ViewModel", "View");

            var type = GetType().Assembly.GetTypes().Where(t => t.Name == viewTypeName).FirstOrDefault();

            // Each call creates a fresh control and replaces any earlier View.
            View = Activator.CreateInstance(type) as UserControl;

            return View;
        }

        public void ShowModal<VM>(VM modalVM) where VM : BaseViewModel
        {
            InitializeModalView(modalVM);

            // Non-blocking: _modal stays set after Show returns, and nothing here resets it when
            // the window closes.
            _modal.Show();
        }

        public void ShowModal()
        {
            // Shows this view model in a window it owns itself, so it also becomes its own modal
            // parent.
            InitializeModalView(this);

            _modal.Show();
        }

        public bool? OpenModalWindow<VM>(VM modalVM) where VM : BaseViewModel
        {
            // Set before the window is built, so a CloseModalWindow call from the child during
            // ShowDialog sets DialogResult.
            IsWaitingForModal = true;

            var view = InitializeModalView(modalVM);

            // Blocks until the window closes; the result is true when the child closed it through
            // CloseModalWindow.
            bool? result = _modal.ShowDialog();

            IsWaitingForModal = false;
            // Once the dialog is gone, the view is detached from the child view model and the
            // window reference is dropped.
            view.DataContext = null;
            _modal = null;

            return result;
        }

        public bool? OpenModalWindow<VM>() where VM : BaseViewModel, new()
        {
            var modalVM = new VM();

            // Convenience overload that creates a new instance of the view model on each call.
            return OpenModalWindow<VM>(modalVM);
        }

        public void CloseModalWindow()
        {
            if (_modalParentVM == null)
            {
                // A view model that was never opened by a parent has no window to close, so the
                // call does nothing.
                return;
            }

            if (_modalParentVM.IsWaitingForModal)
            {
                _modalParentVM._modal.DialogResult = true;
            }

            _modalParentVM._modal.Close();
        }

        public bool CheckLicenceWithMessage(LicenceVersion requiredVersion)
        {
            if (CheckLicence(requiredVersion))
            {
                return true;
            }
            else
            {
                MessageBox.Show(string.Format(Languages.InfoFeatureRequireHigherLicence, requiredVersion));
                return false;
            }
        }

        #endregion

        #region Protected methods

        protected bool CheckLicence(LicenceVersion requiredVersion)
        {
            return LicenceManager.CheckLicence(requiredVersion);
        }

        protected Visibility CheckLicenceVisibility(LicenceVersion requiredVersion, Visibility visibility = Visibility.Collapsed)
        {
            return LicenceManager.CheckLicenceVisibility(requiredVersion, visibility);
        }

        protected Exception GetFirstAggregateException(Exception ex)
        {
            if (ex == null)
            {
                return ex;
            }

            if (ex is AggregateException)
            {
                AggregateException aggregateException = ex as AggregateException;

                // An aggregate with no inner exceptions is returned unchanged. Only the first
                // inner exception is taken, and it is not unwrapped again if it is itself an
                // aggregate.
                if (aggregateException.InnerExceptions?.Count > 0)
                {
                    ex = aggregateException.InnerExceptions.First();
                }
            }

            return ex;
        }

        /// <summary>
        /// Merge generated script from operations
        /// </summary>
        protected string GetScript(List<BaseOperation> operations)
        {
            StringBuilder scriptString = new StringBuilder();

            foreach (BaseOperation operation in operations)
            {
                // Scripts are concatenated in list order with no separator added between them.
                scriptString.Append(operation.GenerateScript());
            }

            return scriptString.ToString();
        }

        /// <summary>
        /// Runs some action in async and manage <see cref="IsWorking"/> property in view model
        /// </summary>
        protected async Task RunAsnycWithProgressRing(Action action, TelemetryGroup telemetryGroup)
        {
            // IsWorking is reset in finally, so anything bound to it clears on success and on
            // failure alike.
            IsWorking = true;
            try
            {
                // The action runs on a thread-pool thread, so it must not touch WPF elements
                // directly. Its exceptions surface at the await and are shown through ShowError,
                // not passed on to the caller.
                await Task.Run(() =>
                {
                    action.Invoke();
                });
            }
            catch (Exception ex)
            {
                ShowError(ex, telemetryGroup);
            }
            finally
            {
                IsWorking = false;
            }
        }

        /// <summary>
        /// Operation is not supported - throws <see cref="NotSupportedException"/>
        /// </summary>
        protected void ThrowNotSupported(string message, params object[] parameters)
        {
            throw new NotSupportedException(string.Format(message, parameters));
        }

        protected virtual void InitializeModalWindow()
        {
            // Default width for modal windows; overrides such as SchemaDifferenceViewModel call
            // this first and then set their own title and width.
            ModalWidth = 1000;
        }

        #endregion

        #region Private methods

        private UserControl InitializeModalView<VM>(VM modalVM) where VM : BaseViewModel
        {
            // Marking the child modal runs its InitializeModalWindow first, so its title and size
            // are set before they are copied to the window below.
            modalVM.SetAsModal(true);

            var view = modalVM.GetView();

            // The parent link lets the child close this window later through CloseModalWindow.
            modalVM._modalParentVM = this;

            view.DataContext = modalVM;

            _modal = new ModalWindow(view);
            _modal.Width = modalVM.ModalWidth;

            if (modalVM.ModalHeigth.HasValue)
            {
                _modal.Height = modalVM.ModalHeigth.Value;
            }

            // A null title becomes an empty string.
            _modal.Title = modalVM.ModalTitle ?? string.Empty;

            return view;
        }

        private void SetAsModal(bool isModal)
        {
            IsModal = isModal;
            // ModalVisibility mirrors IsModal: visible when modal, collapsed otherwise.
            ModalVisibility = isModal ? Visibility.Visible : Visibility.Collapsed;

            if (isModal)
            {
                InitializeModalWindow();
            }
        }

        #endregion
    }
}
