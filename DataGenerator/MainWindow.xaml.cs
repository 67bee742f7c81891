/*
 * The main window's code-behind turns ribbon and menu clicks into view switches and calls on the
 * view models held by one MainWindowViewModel, which is also the window's DataContext. Most view
 * changes go through ChangeView, which asks a view model for its view, binds the two, records it
 * as SelectedVM and puts the view into the transitioning control. Some handlers check a licence
 * feature first, some create a fresh view model on each click, and others reuse a shared one,
 * reloading its data before or starting work after the switch. The ribbon can auto-hide: a preview
 * mouse handler and OnRibbonAutoHideChanged decide which tab is open and where the content sits.
 * Closing is held back while the execute view model reports running work, unless the user
 * confirms.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using SharedComponents.Common.Enums;
using SharedComponents.Common.Logging;
using SharedComponents.Common.Logic;
using Settings = DataGenerator.Helpers.Settings;
using SharedComponents.Common.Helpers;
using DataGenerator.Common.Helper;
using SharedComponents.DataContainers.Common;
using DataGenerator.Entities.Other;
using DataGenerator.Resources.Messages;
using System.Windows.Threading;
using DataGenerator.ViewModel.StartUp;
using DataGenerator.ViewModel.DefinedValues;
using DataGenerator.ViewModel.Analyzers;
using DataGenerator.ViewModel.Operations;

namespace DataGenerator
{
    public partial class MainWindow : MetroWindow
    {
        public MainWindowViewModel ViewModel { get; set; }
        /// <summary>
        /// Set by the constructor, so it refers to the most recently constructed window.
        /// </summary>
        public static MainWindow Instance { get; private set; }

        public MainWindow()
        {
            InitializeComponent();
            Instance = this;

            ViewModel = new MainWindowViewModel();
            DataContext = ViewModel;

            // Shows the start view model as soon as the window is built, so the content area is
            // filled before Loaded runs.
            ChangeView(ViewModel.StartVM);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Telemetry initialisation is awaited before the licence version is reloaded, so that
            // step runs only after it has finished.
            await App.InitializeTelemetryTask;

            ViewModel.ReloadLicenceVersion();

            // Runs here rather than in the constructor because it reads tabHidden.ActualHeight,
            // which WPF leaves at zero until the first layout pass.
            OnRibbonAutoHideChanged();

            // The general App initialisation is awaited last, so the licence and ribbon layout are
            // applied without waiting for it.
            await App.InitializationTask;
        }

        #region -- Implement events for RADs menu --

        private void OpenDonatePage(object sender, RoutedEventArgs e)
        {
            // Passes a different identifier string from the Donate handler below, which opens the
            // same page from the menu.
            LicenceActivator.OpenDonatePage("AddDgDonate");
        }

        private void OpenRegisterPage(object sender, RoutedEventArgs e)
        {
            LicenceActivator.OpenRegisterPage();
        }

        private void OpenGetPremiumPage(object sender, RoutedEventArgs e)
        {
            LicenceActivator.OpenGetPremiumPage();
        }

        private async void ActivateProduct(object sender, RoutedEventArgs e)
        {
            ActivationResultEntity result = await ViewModel.SettingsVM.ActivateProductAsync();
            // A null result ends the handler with no message box at all.
            if (result == null) { return; }

            if (result.IsValid)
            {
                // On success the licence key input area is collapsed before the confirmation is
                // shown.
                ViewModel.LicenceKeyViewVisibility = Visibility.Collapsed;
                MessageBox.Show(
                    string.Format(DataGenerator.Resources.Languages.Languages.InfoActivationSuccess, result.LicenceVersion),
                    "Information",
                    MessageBoxButton.OK);
            }
            else
            {
                MessageBox.Show(result.Message, "Error", MessageBoxButton.OK);
            }
        }

        private void DeleteProfilingResult(object sender, RoutedEventArgs e)
        {
            ViewModel.InsertVM.DeleteProfilingResults();
        }

        private void Donate(object sender, RoutedEventArgs e)
        {
            LicenceActivator.OpenDonatePage("MenuDgDonate");
        }

        private async void StopProfiling(object sender, RoutedEventArgs e)
        {
            await ViewModel.InsertVM.StopProfilingAsync();
        }

        private async void StartProfiling(object sender, RoutedEventArgs e)
        {
            await ViewModel.InsertVM.StartProfilingAsync();
        }

        #endregion

        #region -- Implement events for Analyzers menu --

        public void OpenTableUsageView(object sender, RoutedEventArgs e)
        {
            // When the licence check fails the handler returns and the current view stays on
            // screen.
            if (!ViewModel.CheckLicenceWithMessage(LicenceManager.DgTableAndIndexUsage)) { return; }

            ChangeView(ViewModel.TableUsageVM);
        }

        private void OpenIndexUsageView(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.CheckLicenceWithMessage(LicenceManager.DgTableAndIndexUsage)) { return; }

            ChangeView(ViewModel.IndexUsageVM);
        }

        private void OpenInsertView(object sender, RoutedEventArgs e)
        {
            ChangeView(ViewModel.InsertVM);
        }

        private void OpenLoadDictionaryFromDatabase(object sender, RoutedEventArgs e)
        {
            // A new view model is created on every click, so no state carries over between
            // openings and the identity check in ChangeView never skips it.
            LoadDictionaryFromDbViewModel viewModel = new LoadDictionaryFromDbViewModel();
            ChangeView(viewModel);
        }

        private async void OpenMissingForeignKeysView(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.CheckLicenceWithMessage(LicenceManager.DgMissingFkAnalyzers)) { return; }
            
            ChangeView(ViewModel.MissingForeignKeysVM);
            // The view is switched before the data is prepared, so it is shown while the async
            // preparation is still running.
            await ViewModel.MissingForeignKeysVM.PrepareDataForFirstTimeAsync();
        }

        private void OpenTableInfoView(object sender, RoutedEventArgs e)
        {
            ChangeView(ViewModel.TablesInfoVM);
            // Analyze runs on every click, even when ChangeView returned early because this view
            // was already selected.
            ViewModel.TablesInfoVM.Analyze();
        }

        private void OpenMissingIndexesOnFkView(object sender, RoutedEventArgs e)
        {
            ChangeView(ViewModel.MissingIndexesOnFkColumnsVM);
        }

        private async void OpenMissingIndexesView(object sender, RoutedEventArgs e)
        {
            if (!ViewModel.CheckLicenceWithMessage(LicenceManager.DgMissingIndexes)) { return; }
            
            var viewModel = new MissingIndexesViewModel();
            ChangeView(viewModel);

            // A fresh view model is analysed each time, after its view is already on screen.
            await viewModel.AnalyzeAsync();
        }

        #endregion

        #region -- Implement events for defined values menu --

        private void OpenLoadDictionaryFromEnum(object sender, RoutedEventArgs e)
        {
            LoadDictionaryFromEnumViewModel viewModel = new LoadDictionaryFromEnumViewModel();
            ChangeView(viewModel);
        }

        private void OpenLoadDictionaryFromCsvFile(object sender, RoutedEventArgs e)
        {
            LoadDictionaryFromCsvFileViewModel viewModel = new LoadDictionaryFromCsvFileViewModel();
            ChangeView(viewModel);
        }

        private void OpenLoadDictionaryFromExcelFile(object sender, RoutedEventArgs e)
        {
            LoadDictionaryFromExcelFileViewModel viewModel = new LoadDictionaryFromExcelFileViewModel();
            ChangeView(viewModel);
        }

        private void OpenLoadDictionaryFromTxtFile(object sender, RoutedEventArgs e)
        {
            LoadDictionaryFromTxtFileViewModel viewModel = new LoadDictionaryFromTxtFileViewModel();
            ChangeView(viewModel);
        }

        #endregion

        #region -- Other --

        private async void GenerateInsertScript(object sender, RoutedEventArgs e)
        {
            if (ViewModel.InsertVM.ExecuteAfterGeneration)
            {
                // Validation happens before the tab changes, so invalid input leaves the user on
                // the current tab.
                if (!ViewModel.InsertVM.IsScriptGenerationDataValid()) { return; }

                tabExecuteScript.IsSelected = true; // change tab - insert window is hidden by changing the tab - means we need to use execute view model instead
                await ViewModel.ExecuteVM.GenerateAndExecuteScriptAsync(ViewModel.InsertVM);
            }
            else
            {
                await ViewModel.InsertVM.GenerateScriptAsync();
            }            
        }

        private void OpenRegularExpressionsView(object sender, RoutedEventArgs e)
        {
            // Reloading comes before ChangeView, so the data is refreshed even when this view is
            // already selected and ChangeView does nothing.
            ViewModel.RegularExpressionsVM.ReloadData();
            ChangeView(ViewModel.RegularExpressionsVM);
        }

        private void OpenCharacterSetsView(object sender, RoutedEventArgs e)
        {
            ViewModel.CharacterSetsVM.ReloadData();
            ChangeView(ViewModel.CharacterSetsVM);
        }

        private void DeleteFooterMessage(object sender, RoutedEventArgs e)
        {
            // Does nothing unless the sender is a Button whose DataContext is a
            // FooterMessageEntity.
            if (!(sender is Button button) || !(button.DataContext is FooterMessageEntity messageEntity)) { return; }
            ViewModel.FooterManager.HideMessages(messageEntity);
        }

        private void OpenDictionariesView(object sender, RoutedEventArgs e)
        {
            ViewModel.DictionariesVM.ReloadDictionaries();
            ChangeView(ViewModel.DictionariesVM);
        }

        private void ShowOnlySelectedTablesAndViews(object sender, RoutedEventArgs e)
        {
            Telemetry.Feature("ShowOnlySelectedTables", TelemetryGroup.GeneratorFeatures);

            ViewModel.InsertVM.ShowOnlySelectedTablesAndViews(true);
        }

        private void ShowAllTablesAndViews(object sender, RoutedEventArgs e)
        {
            ViewModel.InsertVM.ShowOnlySelectedTablesAndViews(false);
        }

        private void OpenScriptFolder(object sender, RoutedEventArgs e)
        {
            try
            {
                // UseShellExecute lets the shell open a folder path, which cannot be started as an
                // executable.
                Process.Start(new ProcessStartInfo(Settings.ScriptFolder) { UseShellExecute = true });
                Telemetry.Feature("OpenScriptFolder", TelemetryGroup.GeneratorFeatures);
            }
            catch (Exception)
            {
                // Any failure to start the process is reported with the missing-folder message.
                ViewModel.InsertVM.ShowError(Messages.ErrorNotExistingScriptFolder);
            }
        }

        private void ChangeView(BaseViewModel vm)
        {
            // Reference equality check, so selecting the already shown view model keeps its
            // current view and skips GetView.
            if (ViewModel.SelectedVM == vm) { return; }

            UserControl newView = vm.GetView();
            newView.DataContext = vm;

            ViewModel.SelectedVM = vm;
            transitioning.Content = newView;
        }

        #endregion

        #region -- Buttons with commands were temporary moved to here because binding doesnt work --

        private void AppButtonClick(object sender, RoutedEventArgs e)
        {
        }

        private async void RefreshGeneratorData(object sender, RoutedEventArgs e)
        {
            await ViewModel.RefreshGeneratorDataAsync();
            // Row counts are refreshed only when the current connection is not in analysis mode.
            if (!ViewModel.StartVM.CurrentConnection.IsAnalysisMode) { await ViewModel.RefreshExistingNumberOfRowsAsync(); }
            Telemetry.Feature("RefreshGeneratorData", TelemetryGroup.GeneratorFeatures);
        }

        private async void RefreshExistingNumberOfRows(object sender, RoutedEventArgs e)
        {
            await ViewModel.RefreshExistingNumberOfRowsAsync();
            Telemetry.Feature("RefreshCounts", TelemetryGroup.GeneratorFeatures);
        }

        private async void SaveConfiguration(object sender, RoutedEventArgs e)
        {
            await ViewModel.SaveConfigurationAsync();
            Telemetry.Feature("SaveConfiguration", TelemetryGroup.GeneratorFeatures);
        }

        #endregion

        #region -- Implement Ribbon logic --

        private void MainTabControlChanged(object sender, SelectionChangedEventArgs e)
        {
            // fix for ConverterError
            if (!(e.Source is TabControl)) { return; }

            // Only these three tabs map to a view, so selecting any other tab, such as tabHidden,
            // keeps the current view.
            if (tabGenerateScript.IsSelected)
            {
                ChangeView(ViewModel.InsertVM);
            }
            else if (tabExecuteScript.IsSelected)
            {
                ChangeView(ViewModel.ExecuteVM);
            }
            else if (tabStartAndConnect.IsSelected)
            {
                ChangeView(ViewModel.StartVM);
            }

        }

        #region - Opening Ribbon Tab -

        /// <summary>
        /// PreviewMouseDown tunnels, so this runs before the clicked control handles the click, and
        /// only while auto-hide is on.
        /// </summary>
        private void mainWindow_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!Settings.RibbonAutoHide) { return; }

            // clicking on TabItem
            if (e.Source is TabItem tabItem)
            {
                SetTabToSelected(tabControlMain, tabItem);
                return;
            }

            // When Tab is already opened, leave tabcontrol opened - ignore clicking inside Tab parent
            if (e.Source is DependencyObject clickedElement)
            {
                TabControl parent = WpfHelper.FindParent<TabControl>(clickedElement);
                if (parent != null && parent.Equals(tabControlMain)) { return; }
            }

            // A click outside the main tab control selects the hidden tab, which collapses the
            // ribbon.
            SetTabToSelected(tabControlMain, tabHidden);
        }

        public void OnRibbonAutoHideChanged()
        {
            Thickness frameContentMargins;

            if (Settings.RibbonAutoHide)
            {
                // In auto-hide mode the content moves to row 0 and gets a top margin equal to the
                // hidden tab's height, so it overlaps the ribbon row but stays below the tab
                // headers.
                frameContentMargins = new Thickness(0,tabHidden.ActualHeight,0,0);
                Grid.SetRow(contentGrid, 0);

                SetTabToSelected(tabControlMain, tabHidden);
            }
            else
            {
                Grid.SetRow(contentGrid, 1);
                frameContentMargins = new Thickness(0, 0, 0, 0);
            }

            transitioning.Margin = frameContentMargins;
        }

        private void SetTabToSelected(System.Windows.Controls.TabControl tabControl, System.Windows.Controls.TabItem selectedTab)
        {
            // Sets IsSelected on every TabItem explicitly, true only for the wanted tab; items
            // that are not TabItems are skipped.
            foreach (var item in tabControl.Items)
            {
                TabItem currentTab = item as TabItem;
                if (currentTab != null)
                {
                    if (currentTab == selectedTab) // we found wanted tab
                    { selectedTab.IsSelected = true; }
                    else
                    { currentTab.IsSelected = false; }
                }
            }
        }

        #endregion

        #region - Closing Ribbon Tab -
        private void MainWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // check if any operation is running (scripts are generated or executed)
            ExecuteViewModel executeVM = ViewModel.ExecuteVM;
            // A missing execute view model or one that is not working lets the window close
            // normally.
            if (executeVM == null) { return; }
            if (!executeVM.IsWorking) { return; }

            // user is informed about running query - app can be closed or wait (no exception is thrown no matter what use selects)
            if (executeVM.ProgressVM.ConfirmCancelExecution()) { return; }
            // Reached only when the user declines to cancel the running execution, so the window
            // stays open.
            e.Cancel = true;
        }

        #endregion

        #endregion
    }
}
