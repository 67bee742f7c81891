/*
 * Code-behind for the start screen, forwarding button clicks to the StartViewModel read from
 * DataContext. On the first Loaded event it connects using App.Args when they exist, then asks the
 * view model to check for a new version. Async handlers await the view model in turn, in order.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DataGenerator.DataAccess.Models;
using DataGenerator.ViewModel.Operations;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Logging;
using SharedComponents.Common.Logic;
using Button = System.Windows.Controls.Button;

namespace DataGenerator.Views.Operations
{
    public partial class StartView
    {
        #region Private fields

        /// <summary>
        /// Keeps StartView_Loaded's startup work to one run, since WPF can raise Loaded again when
        /// the view rejoins the visual tree.
        /// </summary>
        private bool _isLoaded;

        #endregion

        #region Public properties

        /// <summary>
        /// Read from DataContext on every access; null when DataContext is not a StartViewModel.
        /// </summary>
        public StartViewModel ViewModel => DataContext as StartViewModel;

        #endregion

        #region Ctor

        public StartView()
        {
            InitializeComponent();
            Loaded += StartView_Loaded;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Does nothing unless the app was started with arguments.
        /// </summary>
        public void SelectConnectionNameField()
        {
            if (App.Args == null)
            {
                return;
            }
            txtConnectionName.SelectAll();
            txtConnectionName.Focus();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Errors from opening the page are sent to telemetry rather than rethrown.
        /// </summary>
        private void GetNewVersion(object sender, RoutedEventArgs e)
        {
            try
            {
                Telemetry.Info("GetNewVersion", TelemetryGroup.Other);

                // UseShellExecute lets the operating system open the link with its associated
                // handler.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(LicenceActivator.GetLinkToDownloadPage()) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                Telemetry.Exception(ex, TelemetryGroup.Other);
            }
        }

        private void DeletePreselectedTable(object sender, RoutedEventArgs e)
        {
            ViewModel.DeletePreselectedTable();
        }

        private void DeleteRecentConnection(object sender, RoutedEventArgs e)
        {
            // The Connection is the DataContext of the clicked button, i.e. the list item it sits
            // in.
            Connection connection = (e.OriginalSource as Button).DataContext as Connection;
            ViewModel.DeleteRecentConnection(connection);
        }

        private void OpenDefaults(object sender, RoutedEventArgs e)
        {
            ViewModel.OpenDefaults();
        }

        private async void ConnectToSelectedRecentConnection(object sender, RoutedEventArgs e)
        {
            // Passes null on when sender is not a FrameworkElement or its context is not a
            // Connection.
            Connection connection = (sender as FrameworkElement)?.DataContext as Connection;
            await ViewModel.ConnectToSelectedRecentConnection(connection);
        }

        private void AddPooling(object sender, RoutedEventArgs e)
        {
            ViewModel.AddPooling();
        }

        private void OpenCreator(object sender, RoutedEventArgs e)
        {
            ViewModel.OpenCreator();
        }

        /// <summary>
        /// Manual connect passes true; the argument-driven connect at startup passes false.
        /// </summary>
        private async void Connect(object sender, RoutedEventArgs e)
        {
            await ViewModel.ConnectAsync(true);
        }

        private async void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        private async void StartView_Loaded(object sender, RoutedEventArgs e)
        {
            if(_isLoaded)
            {
                return;
            }
            // Set before the first await, so a Loaded raised during the awaits returns early.
            _isLoaded = true;
            await ConnectToLoadedArgsAsync();
            await ViewModel.CheckNewVersionAsync();
        }

        private async Task ConnectToLoadedArgsAsync()
        {
            if (App.Args == null)
            {
                return;
            }
            // InitAppArgs runs before ConnectAsync(false) on this path.
            ViewModel.InitAppArgs();
            await ViewModel.ConnectAsync(false);
        }

        #endregion
    }
}
