/*
 * Holds the application settings shown in the settings flyout and applies several of them as soon
 * as they change. The timeout is pushed to the data loader, the telemetry choice sets the global
 * telemetry type, the licence key decides whether activation is possible, and the remote-server
 * flag fills in a default path. Activation goes through the licence activator, after which
 * CheckLicenceVersion refreshes the licence fields, feature visibility, ad region and telemetry
 * mode. The indexer supplies validation messages for the path and numeric fields.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using DataGenerator.Entities;
using DataGenerator.Helpers;
using DataGenerator.Resources.Messages;
using DataGenerator.ViewModel.StartUp;
using DataLoaders;
using SharedComponents.Common;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Helpers;
using SharedComponents.Common.Logging;
using SharedComponents.Common.Logic;
using SharedComponents.DataContainers.Common;

namespace DataGenerator.ViewModel.Flyouts
{
    public class SettingsViewModel : BaseViewModel
    {
        #region Variables

        /// <summary>
        /// Default timeout; the constructor also uses it as the starting script batch size.
        /// </summary>
        public const int DEFAULT_TIMEOUT = 300;

        private bool _SendTelemetry;
        private bool _IsActivating;
        private string _LicenceType;
        /// <summary>
        /// Starts hidden; CheckLicenceVersion sets it according to the licence.
        /// </summary>
        private Visibility _UseParallelismVisibility = Visibility.Collapsed;
        private string _LicenceKey;
        private string _RemoteServerPath;
        private bool _IsBtnActivateEnabled;
        private bool _RemoteServer;
        private bool _UseFullScriptNotation;
        private bool _ZipScript;
        private bool _RibbonAutoHide;
        private bool _UseParallelism;
        private string _Timeout;
        private string _ScriptBatchSize;
        private string _PreviewSize;
        private string _MaxTryForUnique;
        private bool _ShowEstimatedScriptSize;
        private bool _IsSendTelemetryEnabled;
        #endregion

        #region Properties

        public bool SendTelemetry
        {
            get => _SendTelemetry;
            set
            {
                _SendTelemetry = value;
                // Applied before notifying, so the telemetry mode already matches when bindings
                // react.
                ManageTelemetryUsage();
                OnPropertyChanged();
            }
        }

        public bool IsActivating
        {
            get => _IsActivating;
            set
            {
                _IsActivating = value;
                OnPropertyChanged();
            }
        }

        public string LicenceType
        {
            get => _LicenceType;
            set
            {
                _LicenceType = value;
                OnPropertyChanged();
            }
        }

        public Visibility UseParallelismVisibility
        {
            get => _UseParallelismVisibility;
            set
            {
                _UseParallelismVisibility = value;
                OnPropertyChanged();
            }
        }

        public string LicenceKey
        {
            get => _LicenceKey;
            set
            {
                _LicenceKey = value;
                // Recomputes IsBtnActivateEnabled on every change, including when
                // CheckLicenceVersion writes the stored key.
                LicenceKeyChanged();
                OnPropertyChanged();
            }
        }

        public string RemoteServerPath
        {
            get => _RemoteServerPath;
            set
            {
                _RemoteServerPath = value;
                OnPropertyChanged();
            }
        }

        public bool IsBtnActivateEnabled
        {
            get => _IsBtnActivateEnabled;
            set
            {
                _IsBtnActivateEnabled = value;
                OnPropertyChanged();
            }
        }

        public bool RemoteServer
        {
            get => _RemoteServer;
            set
            {
                _RemoteServer = value;
                // The path is filled or cleared before this notification, so both change in one
                // step.
                RemoteServerChanged();
                OnPropertyChanged();
            }
        }

        public bool UseFullScriptNotation
        {
            get => _UseFullScriptNotation;
            set
            {
                _UseFullScriptNotation = value;
                OnPropertyChanged();
            }
        }

        public bool ZipScript
        {
            get => _ZipScript;
            set
            {
                _ZipScript = value;
                OnPropertyChanged();
            }
        }

        public bool RibbonAutoHide
        {
            get => _RibbonAutoHide;
            set
            {
                _RibbonAutoHide = value;
                OnRibbonAutoHideChanged();
                OnPropertyChanged();
            }
        }

        public bool UseParallelism
        {
            get => _UseParallelism;
            set
            {
                _UseParallelism = value;
                OnPropertyChanged();
            }
        }

        public string Timeout
        {
            get => _Timeout;
            set
            {
                _Timeout = value;
                // Pushed to the static DataLoader.Timeout on every change; text that is not an
                // integer makes int.Parse throw after the field is stored, so the notification is
                // skipped.
                DataLoader.Timeout = int.Parse(value);
                OnPropertyChanged();
            }
        }

        public string ScriptBatchSize
        {
            get => _ScriptBatchSize;
            set
            {
                _ScriptBatchSize = value;
                OnPropertyChanged();
            }
        }

        public string PreviewSize
        {
            get => _PreviewSize;
            set
            {
                _PreviewSize = value;
                OnPropertyChanged();
            }
        }

        public string MaxTryForUnique
        {
            get => _MaxTryForUnique;
            set
            {
                _MaxTryForUnique = value;
                OnPropertyChanged();
            }
        }

        public bool ShowEstimatedScriptSize
        {
            get => _ShowEstimatedScriptSize;
            set
            {
                _ShowEstimatedScriptSize = value;
                OnPropertyChanged();
            }
        }

        public bool IsSendTelemetryEnabled { get => _IsSendTelemetryEnabled; set { _IsSendTelemetryEnabled = value;  OnPropertyChanged(); } }

        #endregion

        #region Constructor

        public SettingsViewModel()
        {
            // Set first, so ManageTelemetryUsage runs during construction using the activator's
            // licence state at that moment.
            SendTelemetry = true;
            // Numeric settings are kept as strings for text-box binding and checked through the
            // indexer.
            Timeout = DEFAULT_TIMEOUT.ToString();
            ScriptBatchSize = DEFAULT_TIMEOUT.ToString();
            PreviewSize = 200.ToString();
            MaxTryForUnique = 500.ToString();
            UseParallelism = true;
            UseFullScriptNotation = false;
            // Setting this calls into MainWindow.Instance, so the main window must exist before
            // this view model is created.
            RibbonAutoHide = false;
            ZipScript = false;
            ShowEstimatedScriptSize = true;
        }

        #endregion

        #region Activation
        
        public async Task<ActivationResultEntity> ActivateProductAsync()
        {
            IsActivating = true;
            try
            {
                // A null result is returned as is, without refreshing the licence state.
                ActivationResultEntity result = await  LicenceActivator.ActivateProductAsync(LicenceKey, AppType.DataGenerator);
                if(result == null)
                {
                    return result;
                }
                CheckLicenceVersion();
                return result;
            }
            catch(Exception ex)
            {
                // Exceptions are logged and turned into a null result, so callers see any failure
                // only as null.
                Telemetry.Exception(ex, TelemetryGroupExt.UnknownError);
                return null;
            }
            finally
            {
                // Reset in finally so the busy flag clears on every path.
                IsActivating = false;
            }
        }

        public void CheckLicenceVersion()
        {
            // Writing the key runs LicenceKeyChanged, so the activate button follows the stored
            // key.
            LicenceKey = LicenceActivator.LicenceKey;
            LicenceType = LicenceActivator.LicenceVersion.ToString();
            IsSendTelemetryEnabled = CheckLicence(LicenceManager.DgSendTelemetry);
            UseParallelismVisibility = CheckLicenceVisibility(LicenceManager.DgParallelExecution, Visibility.Collapsed);
            // Skipped when no main window view model exists; Community licences hide the ad region
            // and every other version shows it.
            if (MainWindowViewModel.Instance != null)
            {
                if (LicenceActivator.LicenceVersion == LicenceVersion.Community)
                {
                    MainWindowViewModel.Instance.AddsRegionVisibility = Visibility.Collapsed;         
                }
                else
                {
                    MainWindowViewModel.Instance.AddsRegionVisibility = Visibility.Visible;
                }
            }

            // Re-run because the new licence can change whether the user's telemetry choice is
            // honoured.
            ManageTelemetryUsage();
        }
        #endregion

        #region Methods

        private void ManageTelemetryUsage()
        {
            // Without the telemetry feature in the licence, telemetry stays fully on whatever
            // SendTelemetry says; only licences with the feature let the user turn it off.
            if (!CheckLicence(LicenceManager.DgSendTelemetry))
            {
                Telemetry.Type = Telemetry.TelemetryType.All;
            }
            else if(SendTelemetry)
            {
                Telemetry.Type = Telemetry.TelemetryType.All;
            }
            else
            {
                Telemetry.Type = Telemetry.TelemetryType.None;
            }
        }

        private void LicenceKeyChanged()
        {
            if (string.IsNullOrEmpty(LicenceKey))
            {
                IsBtnActivateEnabled = false;
                return;
            }
            Guid guid;
            // Only a GUID-shaped key enables activation: "abc" gives false, while
            // "0f8fad5b-d9cb-469f-a165-70867728950e" gives true.
            IsBtnActivateEnabled = Guid.TryParse(LicenceKey, out guid);
        }

        private void RemoteServerChanged()
        {
            if (RemoteServer)
            {
                // The default path is applied when the option is switched on; switching it off
                // clears the path.
                RemoteServerPath = @"C:\ProgramData\DataGenerator";
            }
            else
            {
                RemoteServerPath = string.Empty;
            }
        }

        private void OnRibbonAutoHideChanged()
        {
            MainWindow.Instance.OnRibbonAutoHideChanged();
        }
        #endregion

        #region Override

        public override string this[string columnName]
        {
            get
            {
                if (columnName == "RemoteServerPath")
                {
                    // RemoteServer is passed to Check together with the column name, tying the
                    // required rule to the remote-server switch.
                    return Check(columnName, RemoteServer).Required();
                }
                if (columnName == "PreviewSize")
                {
                    // Raising a change for ScriptBatchSize makes bindings re-query its rule, which
                    // depends on PreviewSize, whenever PreviewSize is validated.
                    OnPropertyChanged(nameof(ScriptBatchSize));
                    return Check(columnName).Int(10);
                }
                if (columnName == "ScriptBatchSize")
                {                    
                    // The batch-size rule also receives the current PreviewSize text and that
                    // property's name.
                    return Check(columnName).Int(50).BiggerNumber(PreviewSize, nameof(PreviewSize));
                }
                if (columnName == nameof(MaxTryForUnique))
                {
                    return Check(columnName).Int(10);
                }
                // Other columns fall back to the base validation.
                return base[columnName];
            }
        }

        #endregion


    }
}
