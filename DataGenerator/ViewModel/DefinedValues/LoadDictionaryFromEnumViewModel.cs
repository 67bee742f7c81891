namespace DataGenerator.ViewModel.DefinedValues
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows;

    using DataGenerator.Common.Enums;
    using DataGenerator.DataAccess.Models;
    using DataGenerator.Entities;
    using DataGenerator.Resources.Messages;
    using DataGenerator.Common.Helper;

    using SharedComponents.Common.Logging;
    using System.Windows.Forms;
    using SharedComponents.Common.Enums;

    /// <summary>
    /// LoadDictionaryFromEnumViewModel class.
    /// </summary>
    /// <seealso cref="DataGenerator.ViewModel.DefinedValues.LoadDictionaryViewModel"/>
    public class LoadDictionaryFromEnumViewModel : LoadDictionaryViewModel
    {
        /// <summary>
        /// The assemblies loaded so far, by key.
        /// </summary>
        private static Dictionary<string, AssemblyData> _loadedAssemblies = new Dictionary<string, AssemblyData>();

        /// <summary>
        /// Gets or sets the ".csproj" filenames.
        /// </summary>
        private List<string> _csprojFiles;

        /// <summary>
        /// Gets or sets the search results.
        /// </summary>
        private List<EnumDetails> _SearchResults;

        /// <summary>
        /// Gets or sets the search value.
        /// </summary>
        private string _SearchValue;

        /// <summary>
        /// Gets or sets the selected use as description.
        /// </summary>
        private EnumDictionaryColumn? _SelectedUseAsDescription;

        /// <summary>
        /// Gets or sets the use as description items.
        /// </summary>
        private List<EnumDictionaryColumn?> _UseAsDescriptionItems;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is use as description enabled.
        /// </summary>
        private bool _IsUseAsDescriptionEnabled;

        /// <summary>
        /// Gets or sets the enum section visibility.
        /// </summary>
        private Visibility _EnumSectionVisibility;

        /// <summary>
        /// Gets or sets a value indicating whether to use selected enum name as group name.
        /// </summary>
        private bool _UseSelectedEnumNameAsGroupName;

        /// <summary>
        /// Gets or sets a value indicating whether to show only DLLs that are part of C# Project.
        /// </summary>
        private bool _ShowOnlyDllFromCsProj;

        /// <summary>
        /// Gets or sets a value indicating whether to load from DLL.
        /// </summary>
        private bool _LoadFromDll;

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        private string _FilePath;

        /// <summary>
        /// Gets or sets the selected enum.
        /// </summary>
        private EnumDetails _SelectedEnum;

        /// <summary>
        /// Gets or sets the enums list.
        /// </summary>
        private List<EnumDetails> _EnumsList;

        /// <summary>
        /// Gets or sets the search results.
        /// </summary>
        public List<EnumDetails> SearchResults
        {
            get
            {
                return _SearchResults;
            }

            set
            {
                _SearchResults = value;
                OnPropertyChanged(nameof(SearchResults));
            }
        }

        /// <summary>
        /// Gets or sets the search value.
        /// </summary>
        public string SearchValue
        {
            get
            {
                return _SearchValue;
            }

            set
            {
                _SearchValue = value;
                // Refilters SearchResults from EnumsList on every change.
                SearchValueChanged();
                OnPropertyChanged(nameof(SearchValue));
            }
        }

        /// <summary>
        /// Gets or sets the selected use as description.
        /// </summary>
        public EnumDictionaryColumn? SelectedUseAsDescription
        {
            get
            {
                return _SelectedUseAsDescription;
            }

            set
            {
                _SelectedUseAsDescription = value;
                OnPropertyChanged(nameof(SelectedUseAsDescription));
            }
        }

        /// <summary>
        /// Gets or sets the use as description items.
        /// </summary>
        public List<EnumDictionaryColumn?> UseAsDescriptionItems
        {
            get
            {
                return _UseAsDescriptionItems;
            }

            set
            {
                _UseAsDescriptionItems = value;
                OnPropertyChanged(nameof(UseAsDescriptionItems));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is use as description enabled.
        /// </summary>
        public bool IsUseAsDescriptionEnabled
        {
            get
            {
                return _IsUseAsDescriptionEnabled;
            }

            set
            {
                _IsUseAsDescriptionEnabled = value;
                OnPropertyChanged(nameof(IsUseAsDescriptionEnabled));
            }
        }

        /// <summary>
        /// Gets or sets the enum section visibility.
        /// </summary>
        public Visibility EnumSectionVisibility
        {
            get
            {
                return _EnumSectionVisibility;
            }

            set
            {
                _EnumSectionVisibility = value;
                OnPropertyChanged(nameof(EnumSectionVisibility));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use selected enum name as group name.
        /// </summary>
        public bool UseSelectedEnumNameAsGroupName
        {
            get
            {
                return _UseSelectedEnumNameAsGroupName;
            }

            set
            {
                _UseSelectedEnumNameAsGroupName = value;
                OnPropertyChanged(nameof(UseSelectedEnumNameAsGroupName));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to show only DLLs that are part of C# Project.
        /// </summary>
        public bool ShowOnlyDllFromCsProj
        {
            get
            {
                return _ShowOnlyDllFromCsProj;
            }

            set
            {
                _ShowOnlyDllFromCsProj = value;
                // This also runs during construction, when EnumsList is still null and nothing is
                // filtered.
                SearchValueChanged();
                OnPropertyChanged(nameof(ShowOnlyDllFromCsProj));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to load from DLL.
        /// </summary>
        public bool LoadFromDll
        {
            get
            {
                return _LoadFromDll;
            }

            set
            {
                _LoadFromDll = value;
                OnPropertyChanged(nameof(LoadFromDll));
            }
        }

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        public string FilePath
        {
            get
            {
                return _FilePath;
            }

            set
            {
                _FilePath = value;
                OnPropertyChanged(nameof(FilePath));
            }
        }

        /// <summary>
        /// Gets or sets the selected enum.
        /// </summary>
        public EnumDetails SelectedEnum
        {
            get
            {
                return _SelectedEnum;
            }

            set
            {
                _SelectedEnum = value;
                OnPropertyChanged(nameof(SelectedEnum));
            }
        }

        /// <summary>
        /// Gets or sets the enums list.
        /// </summary>
        public List<EnumDetails> EnumsList
        {
            get
            {
                return _EnumsList;
            }

            set
            {
                _EnumsList = value;
                OnPropertyChanged(nameof(EnumsList));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoadDictionaryFromEnumViewModel"/> class.
        /// </summary>
        public LoadDictionaryFromEnumViewModel()
        {
            // Defaults: the group name follows the chosen enum and the enum section stays hidden
            // until something is loaded. Directory scans show only files named like a project.
            UseSelectedEnumNameAsGroupName = true;
            EnumSectionVisibility = Visibility.Collapsed;
            ShowOnlyDllFromCsProj = true;
        }

        /// <summary>
        /// Called when the selected enum changed.
        /// </summary>
        public void OnSelectedEnumChanged()
        {
            // Placeholder entries for files that failed to load carry no Type, so they only clear
            // the grid.
            if (SelectedEnum == null || SelectedEnum.FailedToLoad)
            {
                CleanEnumEntriesData();
                return;
            }

            // Entries are read once per EnumDetails and kept, so choosing the same enum again
            // skips reflection.
            if (SelectedEnum.EnumEntries == null)
            {
                SelectedEnum.EnumEntries = GetEnumEntriesForSelectedEnum();
            }

            if (UseSelectedEnumNameAsGroupName)
            {
                DictionaryGroup = SelectedEnum.Name;
            }

            // DictionaryData must be set before the combo check, which reads its columns.
            DictionaryData = LoadDictionaryDataFromEnum();
            ManageUseAsDescriptionComboAccessibility();
            DataGridVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Loads the enums from project directory.
        /// </summary>
        public async Task LoadEnumsFromProjectDirectoryAsync()
        {
            // Cancelling the dialog leaves the current list as it is.
            var dialog = new FolderBrowserDialog();

            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            IsWorking = true;

            try
            {
                IsUseAsDescriptionEnabled = false;
                // Set before the scan so SearchValueChanged applies the project-name filter to
                // directory results.
                LoadFromDll = false;
                // The background scan reads FilePath, so it must be set before Task.Run.
                FilePath = dialog.SelectedPath;
                // Scanning and loading assemblies runs off the UI thread; the result is assigned
                // after the await.
                EnumsList = await Task.Run(() => { return LoadEnumsFromProjectDirectory(); });
                // Applies the current search text and project filter to the new list.
                SearchValueChanged();
                EnumSectionVisibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                ShowError(ex, TelemetryGroup.CreateDictionary);
            }
            finally
            {
                IsWorking = false;
            }
        }

        /// <summary>
        /// Loads the enums from DLL.
        /// </summary>
        public async Task LoadEnumsFromDllAsync()
        {
            var dialog = new OpenFileDialog();
            // Both .dll and .exe files are offered; either is loaded as an assembly.
            dialog.Filter = "DLL and EXE files | *.dll; *.exe;";

            if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return;
            }

            IsWorking = true;
            
            try
            {
                IsUseAsDescriptionEnabled = false;
                // DLL mode turns off the project-name filter in SearchValueChanged.
                LoadFromDll = true;
                FilePath = dialog.FileName;
                EnumsList = await Task.Run(() => { return LoadEnumsFromDll(FilePath); });
                SearchValueChanged();
                EnumSectionVisibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                ShowError(ex, TelemetryGroup.CreateDictionary);
            }
            finally
            {
                IsWorking = false;
            }
        }

        /// <summary>
        /// Gets the dictionary values for the columns.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>The dictionary values.</returns>
        protected override List<DictionaryValue> GetDictionaryValues(DictionaryColumnEntity column)
        {
            // Adds the chosen column's text as each value's description. With no choice, the base
            // values are returned unchanged.
            List<DictionaryValue> values = base.GetDictionaryValues(column);

            if (SelectedUseAsDescription.HasValue)
            {
                // Indexes 0, 1 and 2 are the Id, Value and Description columns set up in
                // GetDictionaryDataWithColumnHeaders.
                switch (SelectedUseAsDescription.Value)
                {
                    case EnumDictionaryColumn.Id:
                        AddDescriptionToDictionaryValues(0, values);
                        break;
                    case EnumDictionaryColumn.Value:
                        AddDescriptionToDictionaryValues(1, values);
                        break;
                    case EnumDictionaryColumn.Description:
                        AddDescriptionToDictionaryValues(2, values);
                        break;
                }
            }

            return values;
        }

        /// <summary>
        /// Cleans the data after save.
        /// </summary>
        protected override void CleanDataAfterSave()
        {
            SelectedEnum = null;
            base.CleanDataAfterSave();

            // After a DLL load the section is hidden and the path cleared. After a directory scan
            // the list stays, so another enum can be chosen.
            if (LoadFromDll)
            {
                EnumSectionVisibility = Visibility.Collapsed;
                FilePath = null;
            }
        }

        /// <summary>
        /// Called when [search value changed].
        /// </summary>
        private void SearchValueChanged()
        {
            if(EnumsList == null)
            {
                return;
            }

            SearchResults = EnumsList;

            if (!LoadFromDll && ShowOnlyDllFromCsProj)
            {
                // Keeps only entries whose file name, without extension, equals a project name
                // found under the scanned folder. For example, Foo.Core.dll stays when
                // Foo.Core.csproj exists.
                SearchResults = SearchResults.Where(x => _csprojFiles.Contains(Path.GetFileNameWithoutExtension(x.FilePath))).ToList();
            }

            if (string.IsNullOrEmpty(SearchValue))
            {
                return;
            }

            // Case-insensitive substring match on name or namespace; a null name or namespace
            // counts as no match.
            string searchValue = SearchValue.ToLower();
            SearchResults = SearchResults.Where(x => (x.Name?.ToLower().Contains(searchValue) ?? false) || (x.Namespace?.ToLower().Contains(searchValue) ?? false)).ToList();
        }

        /// <summary>
        /// Adds the description to dictionary values.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="values">The values.</param>
        private void AddDescriptionToDictionaryValues(int index, List<DictionaryValue> values)
        {
            // Precondition: values holds one item per grid row, in row order, with no more values
            // than rows.
            for (int i = 0; i < values.Count; i++)
            {
                values[i].Description = DictionaryData.Rows[i].Cells[index].Value;
            }
        }

        /// <summary>
        /// Cleans the enum entries data.
        /// </summary>
        private void CleanEnumEntriesData()
        {
            // Resets everything that depends on a loaded enum, including the description choice.
            IsUseAsDescriptionEnabled = false;
            SelectedUseAsDescription = null;
            UseAsDescriptionItems = null;
            DataGridVisibility = Visibility.Collapsed;
            DictionaryGroup = string.Empty;
            DictionaryData = null;
        }

        /// <summary>
        /// Loads the dictionary data from enum.
        /// </summary>
        /// <returns>The dictionary data.</returns>
        private DictionaryDataEntity LoadDictionaryDataFromEnum()
        {
            DictionaryDataEntity data = GetDictionaryDataWithColumnHeaders();
            FillRows(data);
            return data;
        }

        /// <summary>
        /// Fills in the rows.
        /// </summary>
        /// <param name="data">The data.</param>
        private void FillRows(DictionaryDataEntity data)
        {
            // Cell order must match the column indexes 0, 1 and 2, since descriptions are read by
            // cell index.
            foreach (EnumEntryDetail item in SelectedEnum.EnumEntries)
            {
                DictionaryRowData row = new DictionaryRowData();
                row.Cells.Add(new DictionaryCellData() { Value = item.Id.ToString() });
                row.Cells.Add(new DictionaryCellData() { Value = item.Value });
                row.Cells.Add(new DictionaryCellData() { Value = item.Description });
                data.Rows.Add(row);
            }
        }

        /// <summary>
        /// Gets the dictionary data with column headers.
        /// </summary>
        /// <returns>The dictionary data.</returns>
        private DictionaryDataEntity GetDictionaryDataWithColumnHeaders()
        {
            // Each column index is also the cell index in every row and the switch key in
            // ManageUseAsDescriptionComboAccessibility.
            return new DictionaryDataEntity()
            {
                Columns =
                {
                    GetColumnHeader(0, EnumDictionaryColumn.Id, ColumnDataType.Int),
                    GetColumnHeader(1, EnumDictionaryColumn.Value, ColumnDataType.NVarChar),
                    GetColumnHeader(2, EnumDictionaryColumn.Description, ColumnDataType.NVarChar)
                }
            };
        }

        /// <summary>
        /// Gets the column header.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="name">The name.</param>
        /// <param name="type">The type.</param>
        /// <returns>The column header.</returns>
        private DictionaryColumnEntity GetColumnHeader(int index, EnumDictionaryColumn name, ColumnDataType type)
        {
            DictionaryColumnEntity column = new DictionaryColumnEntity()
            {
                Included = true,
                Index = index,
                Name = name.ToString(),
                SelectedType = type
            };

            // Toggling Included on a column re-evaluates which description sources are offered.
            column.PropertyChanged += ColumnHeaderPropertyChanged;
            return column;
        }

        /// <summary>
        /// Called when column header properties changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void ColumnHeaderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(DictionaryColumnEntity.Included))
            {
                return;
            }

            ManageUseAsDescriptionComboAccessibility();
        }

        /// <summary>
        /// Manages the use as description combo accessibility.
        /// </summary>
        private void ManageUseAsDescriptionComboAccessibility()
        {
            // A description source is offered only when exactly one column is included. The list
            // starts with null for no description, followed by the two other columns. With only
            // Value included, the choices are none, Id and Description. The choice is reset each
            // time, so it never names the included column.
            List<DictionaryColumnEntity> columns = DictionaryData?.Columns.FindAll(c => c.Included).ToList();

            if (columns?.Count == 1)
            {
                IsUseAsDescriptionEnabled = true;
                SelectedUseAsDescription = null;
                List<EnumDictionaryColumn?> items = new List<EnumDictionaryColumn?>();
                items.Add(null);

                switch (columns[0].Index)
                {
                    case 0:
                        {
                            items.Add(EnumDictionaryColumn.Value);
                            items.Add(EnumDictionaryColumn.Description);
                            break;
                        }
                    case 1:
                        {
                            items.Add(EnumDictionaryColumn.Id);
                            items.Add(EnumDictionaryColumn.Description);
                            break;
                        }
                    case 2:
                        {
                            items.Add(EnumDictionaryColumn.Id);
                            items.Add(EnumDictionaryColumn.Value);
                            break;
                        }
                }

                UseAsDescriptionItems = items;
            }
            else
            {
                // With none or several columns included, no description can be taken from another
                // column.
                SelectedUseAsDescription = null;
                UseAsDescriptionItems = null;
                IsUseAsDescriptionEnabled = false;
            }
        }

        /// <summary>
        /// Gets the enums from dll.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The enums details.</returns>
        private List<EnumDetails> LoadEnumsFromDll(string filePath)
        {
            // Other .dll and .exe files in the same folder are candidate dependencies. Any failure
            // yields a single entry marked FailedToLoad, with the error text in Namespace, instead
            // of an exception.
            List<EnumDetails> enumsDetails = new List<EnumDetails>();

            try
            {
                string folderOfPath = Path.GetDirectoryName(filePath);
                List<string> dllPaths = GetAllDllFilesFromFolders(new List<string> { folderOfPath });
                // The chosen file is removed so it is not matched as its own dependency.
                dllPaths.Remove(filePath);
                AssemblyData assData = LoadAssemblyWithDependencies(filePath, dllPaths);
                enumsDetails = LoadEnumsFromAssembly(assData);
                return enumsDetails;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, TelemetryGroup.CreateDictionary);
                EnumDetails enumDetails = new EnumDetails();
                enumDetails.FilePath = filePath;
                enumDetails.FailedToLoad = true;
                enumDetails.Namespace = Messages.ErrorLoadingType;
                enumsDetails.Add(enumDetails);
            }

            return enumsDetails;
        }

        /// <summary>
        /// Loads the assembly with dependencies.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="dllPaths">The DLL paths.</param>
        /// <returns>The assembly with dependencies loaded.</returns>
        private AssemblyData LoadAssemblyWithDependencies(string filePath, List<string> dllPaths)
        {
            // Loaded assemblies go into a static map shared by all instances. Loading the same key
            // again reuses the cached assembly. On a cache hit, references are not walked again.
            AssemblyData assData = new AssemblyData(filePath);

            if (_loadedAssemblies.ContainsKey(assData.Key))
            {
                assData.Assembly = _loadedAssemblies[assData.Key].Assembly;
                return assData;
            }

            assData.Assembly = Assembly.LoadFrom(filePath);
            // Cached before its references are walked, so a reference cycle ends at the cache
            // check instead of recursing without end.
            _loadedAssemblies.Add(assData.Key, assData);
            LoadReferencedAssemblies(dllPaths, assData);
            return assData;
        }

        /// <summary>
        /// Loads the referenced assemblies.
        /// </summary>
        /// <param name="dllPaths">The DLL paths.</param>
        /// <param name="assData">The ass data.</param>
        private void LoadReferencedAssemblies(List<string> dllPaths, AssemblyData assData)
        {
            AssemblyName[] assemblyNames = assData.Assembly.GetReferencedAssemblies();

            if(assemblyNames == null)
            {
                return;
            }

            foreach (AssemblyName assName in assemblyNames)
            {
                // References are matched to candidate files by simple name only, so version and
                // culture are ignored. References with no matching file are skipped.
                string dllPath = dllPaths.Find(x => Path.GetFileNameWithoutExtension(x) == assName.Name);

                if (!string.IsNullOrEmpty(dllPath))
                {
                    LoadAssemblyWithDependencies(dllPath, dllPaths);
                }
            }
        }

        /// <summary>
        /// Loads the enums from project directory.
        /// </summary>
        /// <returns>The enums details.</returns>
        private List<EnumDetails> LoadEnumsFromProjectDirectory()
        {
            // Must run first, because SearchValueChanged later filters by these project names.
            GetAllCsProjFileNames();
            List<EnumDetails> enumsDetails = new List<EnumDetails>();
            // Only bin\Debug folders below the chosen root are scanned.
            List<string> binFolders = GetBinDebugFolders();
            List<string> dllPaths = GetAllDllFilesFromFolders(binFolders);
            List<AssemblyData> assemblies = LoadAssemblies(enumsDetails, dllPaths);

            foreach (AssemblyData assData in assemblies)
            {
                if (ShouldSkipAssemblyFromGettingEnumEntries(assData))
                {
                    continue;
                }

                var enumDetailsForCurrentDll = LoadEnumsFromAssembly(assData);
                enumsDetails.AddRange(enumDetailsForCurrentDll);
            }

            // false sorts before true, so failed placeholders go to the end; the rest are sorted
            // by name.
            enumsDetails = enumsDetails.OrderBy(x => x.FailedToLoad).ThenBy(x => x.Name).ToList();
            return enumsDetails;
        }

        /// <summary>
        /// Gets the names of the c sharp project files.
        /// </summary>
        private void GetAllCsProjFileNames()
        {
            // Project names without extension, from every depth under the root.
            _csprojFiles = Directory.GetFiles(FilePath, "*.csproj", SearchOption.AllDirectories).Select(x => Path.GetFileNameWithoutExtension(x)).ToList();
        }

        /// <summary>
        /// Loads the assemblies.
        /// </summary>
        /// <param name="enumsDetails">The enums details.</param>
        /// <param name="dllPaths">The DLL paths.</param>
        /// <returns>The loaded assemblies.</returns>
        private List<AssemblyData> LoadAssemblies(List<EnumDetails> enumsDetails, List<string> dllPaths)
        {
            // One bad file does not stop the scan; it becomes a FailedToLoad placeholder in
            // enumsDetails.
            List<AssemblyData> assemblies = new List<AssemblyData>();

            foreach (string dllPath in dllPaths)
            {
                try
                {
                    AssemblyData assData = new AssemblyData(dllPath);

                    // Files ending in .vshost.exe are skipped.
                    if (dllPath.EndsWith(".vshost.exe"))
                    {
                        continue;
                    }

                    // The same assembly copied into several bin\Debug folders is kept once,
                    // compared by Key.
                    if (assemblies.Find(x => x.Key == assData.Key) != null)
                    {
                        continue;
                    }

                    // Reuses an assembly loaded by an earlier scan or DLL load.
                    if (_loadedAssemblies.ContainsKey(assData.Key))
                    {
                        assData.Assembly = _loadedAssemblies[assData.Key].Assembly;
                        assemblies.Add(assData);
                        continue;
                    }
                    
                    assData.Assembly = Assembly.LoadFrom(dllPath);
                    _loadedAssemblies.Add(assData.Key, assData);
                    assemblies.Add(assData);
                }
                catch (Exception ex)
                {
                    Logger.Exception(ex, TelemetryGroup.CreateDictionary);
                    EnumDetails enumDetails = new EnumDetails();
                    enumDetails.FilePath = dllPath;
                    enumDetails.FailedToLoad = true;
                    enumDetails.Namespace = Messages.ErrorLoadingType;
                    enumsDetails.Add(enumDetails);
                }
            }

            return assemblies;
        }

        /// <summary>
        /// Gets the enum entries for selected enum.
        /// </summary>
        /// <returns>The enum entries.</returns>
        private List<EnumEntryDetail> GetEnumEntriesForSelectedEnum()
        {
            try
            {
                List<EnumEntryDetail> enumEntries = new List<EnumEntryDetail>();

                // Enum.GetValues returns one item per member. Members sharing a value therefore
                // appear twice, and Enum.GetName gives both the same name.
                foreach (object enumValue in Enum.GetValues(SelectedEnum.Type))
                {
                    EnumEntryDetail entry = new EnumEntryDetail();

                    try
                    {
                        // Convert.ToInt32 throws for values outside the int range, such as a
                        // long-based member above 2147483647. That entry gets Id 0 and an error
                        // text, while the others still load.
                        entry.Id = Convert.ToInt32(enumValue);
                        entry.Value = Enum.GetName(SelectedEnum.Type, enumValue);
                        entry.Description = GetDescriptionAttribute(enumValue, entry);
                    }
                    catch (Exception ex)
                    {
                        Logger.Exception(ex, TelemetryGroup.CreateDictionary);
                        entry.Id = 0;
                        entry.Value = Messages.ErrorLoadingEnumValue;
                    }

                    enumEntries.Add(entry);
                }

                return enumEntries;
            }
            catch (Exception ex)
            {
                // If the enum cannot be enumerated at all, a single entry carries the error text
                // in Description.
                Logger.Exception(ex, TelemetryGroup.CreateDictionary);
                return new List<EnumEntryDetail> { new EnumEntryDetail() { Description = Messages.ErrorLoadingEnumDetails } };
            }
        }

        /// <summary>
        /// Check if assembly should be skipped from getting enum entries.
        /// </summary>
        /// <param name="assData">The assembly.</param>
        /// <returns>True if should be skipped, false otherwise.</returns>
        private bool ShouldSkipAssemblyFromGettingEnumEntries(AssemblyData assData)
        {
            // Names are compared case-sensitively, including the extension, against FileName.
            HashSet<string> skipDlls = new HashSet<string>() { "EntityFramework.dll", "EntityFramework.SqlServer.dll", "MahApps.Metro.dll", "Excel.dll", "ExtendedGrid.dll" };

            if (skipDlls.Contains(assData.FileName))
            {
                return true;
            }

            // Libraries whose names start with these prefixes are skipped.
            if (assData.FileName.StartsWith("System."))
            {
                return true;
            }

            if (assData.FileName.StartsWith("Microsoft."))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets all DLL and EXE files from the given folders.
        /// </summary>
        /// <param name="dirs">The directories</param>
        /// <returns>List of file paths.</returns>
        private List<string> GetAllDllFilesFromFolders(List<string> dirs)
        {
            // Top-level files only. For each folder .exe files come before .dll files, and
            // duplicates across folders are kept here.
            List<string> dllPaths = new List<string>();

            foreach (string dir in dirs)
            {
                string[] exeFiles = Directory.GetFiles(dir, "*.exe", SearchOption.TopDirectoryOnly);
                string[] dllFiles = Directory.GetFiles(dir, "*.dll", SearchOption.TopDirectoryOnly);
                dllPaths.AddRange(exeFiles);
                dllPaths.AddRange(dllFiles);
            }

            return dllPaths;
        }

        /// <summary>
        /// Gets the bin debug folders.
        /// </summary>
        /// <returns>List of bin debug folders.</returns>
        private List<string> GetBinDebugFolders()
        {
            List<string> folders = new List<string>();
            // Every folder named bin at any depth, then only its direct Debug child.
            string[] binFolders = Directory.GetDirectories(FilePath, "bin", SearchOption.AllDirectories);

            foreach (string binFolder in binFolders)
            {
                string[] debugFolders = Directory.GetDirectories(binFolder, "Debug", SearchOption.TopDirectoryOnly);

                if (debugFolders != null && debugFolders.Length > 0)
                {
                    folders.AddRange(debugFolders);
                }
            }

            return folders;
        }

        /// <summary>
        /// Loads the enums from assembly.
        /// </summary>
        /// <param name="assData">The assembly data.</param>
        /// <returns>The enums details.</returns>
        private List<EnumDetails> LoadEnumsFromAssembly(AssemblyData assData)
        {
            List<EnumDetails> enumsDetails = new List<EnumDetails>();
            var types = LoadAssemblyTypes(assData, enumsDetails);

            if (types == null)
            {
                return enumsDetails;
            }

            foreach (Type type in types)
            {
                if (type == null)
                {
                    continue;
                }

                if (type.IsEnum)
                {
                    EnumDetails enumData = new EnumDetails();
                    // The path is shown relative to the chosen root by removing the root text from
                    // it.
                    enumData.FilePath = assData.Path.Replace(FilePath, string.Empty);
                    enumData.Name = type.Name;
                    enumData.Type = type;
                    enumData.Namespace = TryGetDynamicTypeNamespace(type);
                    enumsDetails.Add(enumData);
                }
            }

            return enumsDetails;
        }

        /// <summary>
        /// Loads the assembly types.
        /// </summary>
        /// <param name="assData">The ass data.</param>
        /// <param name="enumsDetails">The enums details.</param>
        /// <returns>The loaded types.</returns>
        private List<Type> LoadAssemblyTypes(AssemblyData assData, List<EnumDetails> enumsDetails)
        {
            try
            {
                return assData.Assembly.GetTypes().ToList();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Some types failed while others loaded. The loaded types are kept with nulls
                // removed, and the assembly is also listed as a failed entry.
                LogFailedAssemblyTypesLoading(assData, enumsDetails, ex);
                var types = ex.Types.ToList();
                types.RemoveAll(x => x == null);
                return types;
            }
            catch (Exception ex)
            {
                // Any other failure lists only the placeholder and returns null, which the caller
                // treats as no enums.
                LogFailedAssemblyTypesLoading(assData, enumsDetails, ex);
            }

            return null;
        }

        /// <summary>
        /// Logs the failed assembly types loading.
        /// </summary>
        /// <param name="assData">The ass data.</param>
        /// <param name="enumsDetails">The enums details.</param>
        /// <param name="ex">The ex.</param>
        private void LogFailedAssemblyTypesLoading(AssemblyData assData, List<EnumDetails> enumsDetails, Exception ex)
        {
            // The placeholder keeps the assembly's full path, unlike the relative path given to
            // enum entries.
            Logger.Exception(ex, TelemetryGroup.CreateDictionary);
            var enumDetails = new EnumDetails();
            enumDetails.FilePath = assData.Path;
            enumDetails.FailedToLoad = true;
            enumDetails.Namespace = Messages.ErrorLoadingType;
            enumsDetails.Add(enumDetails);
        }

        /// <summary>
        /// Tries to get dynamic type namespace.
        /// </summary>
        /// <param name="type">The type</param>
        /// <returns>The namespace of the type.</returns>
        private string TryGetDynamicTypeNamespace(Type type)
        {
            try
            {
                // Any exception while reading the namespace gives null, which search treats as no
                // match.
                return type.Namespace;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the description attribute.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="entry">The entry.</param>
        /// <returns>The description, or null if there is none.</returns>
        private string GetDescriptionAttribute(object value, EnumEntryDetail entry)
        {
            // Finds the member by the name taken from Enum.GetName; returns null when it has no
            // DescriptionAttribute.
            MemberInfo[] memInfo = value.GetType().GetMember(entry.Value);

            if (memInfo != null && memInfo.Length > 0)
            {
                DescriptionAttribute attr = memInfo[0].GetCustomAttribute<DescriptionAttribute>();
                
                if (attr != null)
                {
                    return attr.Description;
                }
            }

            return null;
        }
    }
}
