/*
 * Backs the main window by holding the brand list, the selected brand and the two chosen file
 * paths. It exposes four commands that browse for files or register and unregister the selected
 * brand through the Registration manager. The constructor builds the commands first and then fills
 * Brands with three built-in entries. SelectedBrand starts null, so Register and UnRegister cannot
 * execute until a brand is chosen. App's command-line path reuses this class by adding and
 * selecting its own brand, setting the paths, and checking CanExecute before calling Execute. Each
 * property setter raises PropertyChanged through cached event arguments.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using Privevex.Noah.Modules;
using static Privevex.Noah.Modules.Registration;
using System;
using System.Collections.Generic;
using System.IO;

namespace Noah4RegistrationTool
{
    public class MainWindowViewModel : INotifyPropertyChanged
    {

        private BrandInfo _SelectedBrand;
        private ObservableCollection<BrandInfo> _Brands = new ObservableCollection<BrandInfo>();
        /// <summary>
        /// The paths start empty rather than null, so CanExecuteRegister reports false until both
        /// have been set.
        /// </summary>
        private string _ExePath = string.Empty;
        private string _DllPath = string.Empty;

        /// <summary>
        /// Each instance is built once and reused on every change, so its string must match its
        /// property name exactly; renaming a property without updating its string leaves bindings
        /// unrefreshed.
        /// </summary>
        private static readonly PropertyChangedEventArgs _BrandsEventArgs = new PropertyChangedEventArgs("Brands");
        private static readonly PropertyChangedEventArgs _SelectedBrandEventArgs = new PropertyChangedEventArgs("SelectedBrand");
        private static readonly PropertyChangedEventArgs _ExePathEventArgs = new PropertyChangedEventArgs("ExePath");
        private static readonly PropertyChangedEventArgs _DllPathEventArgs = new PropertyChangedEventArgs("DllPath");

        /// <summary>
        /// Fixed identifiers for the three built-in brands created in GetBrands, plus the module
        /// category sent with every registration.
        /// </summary>
        private static class Constants
        {
            public const int CyvezoManufacturerId = 79;
            public const int CyvezoModuleId = 3;

            public const int ObrirexManufacturerId = 35;
            public const int ObrirexModuleId = 3;

            public const int FenvoraManufacturerId = 18;
            public const int FenvoraModuleId = 181;

            public const int FittingModuleCategory = 0; // AdaptationLab (not sure what this is used for anymore in the Noah realm)
        }

        /// <summary>
        /// Format codes paired with each data type code in the list built by ExecuteRegister.
        /// </summary>
        public static class NOAHDataFormats
        {
            /// <summary> 
            /// Data Format = Any
            /// </summary> 
            public const short Any = 0;
            /// <summary> 
            /// Data Format = Type 100
            /// </summary> 
            public const short Type100 = 100;
            /// <summary> 
            /// Data Format = Type 200
            /// </summary> 
            public const short Type200 = 200;
            /// <summary> 
            /// Data Format = Type 500
            /// </summary> 
            public const short Type500 = 500;
        }

        /// <summary>
        /// Data type codes used in the registration list; left and right variants sit in adjacent
        /// pairs, but parity is not a rule, e.g. REM is left 3 and right 4 while OtherFitting is
        /// left 136 and right 137.
        /// </summary>
        public static class NoahDataTypes
        {
            /// <summary>Audiogram</summary>
            public const short dtcAudiogram = 1;
            /// <summary>Real Ear (Left)</summary>
            public const short dtcREM_L = 3;
            /// <summary>Real Ear (Right)</summary>
            public const short dtcREM_R = 4;
            /// <summary>HI Test Measurement (Left)</summary>
            public const short dtcHITest_L = 5;
            /// <summary>HI Test Measurement (Right)</summary>
            public const short dtcHITest_R = 6;
            /// <summary>EchoG/AEP (Left)</summary>
            public const short dtcERA_L = 7;
            /// <summary>EchoG/AEP (Right)</summary>
            public const short dtcERA_R = 8;
            /// <summary>SOAE (Left)</summary>
            public const short dtcSOE_L = 9;
            /// <summary>SOAE (Right)</summary>
            public const short dtcSOE_R = 10;
            /// <summary>TEOAE (Left) </summary>
            public const short dtcTEOE_L = 11;
            /// <summary>TEOAE (Right)</summary>
            public const short dtcTEOE_R = 12;
            /// <summary>DPOAE (Left)</summary>
            public const short dtcDPOE_L = 13;
            /// <summary>DPOAE (Right)</summary>
            public const short dtcDPOE_R = 14;
            /// <summary>Impedance L</summary>
            public const short dtcImpedance_L = 15;
            /// <summary>Impedance R</summary>
            public const short dtcImpedance_R = 16;
            /// <summary>Loudness Scaling (Left)</summary>
            public const short dtcLoudnessScaling_L = 17;
            /// <summary>Loudness Scaling (Right)</summary>
            public const short dtcLoudnessScaling_R = 18;
            /// <summary>UCL Equal Loudness (Left)</summary>
            public const short dtcMCR_L = 19;
            /// <summary>UCL Equal Loudness (Right)</summary>
            public const short dtcMCR_R = 20;
            /// <summary>NYS (Left)</summary>
            public const short dtcNYS_L = 21;
            /// <summary>NYS (Right)</summary>
            public const short dtcNYS_R = 22;
            /// <summary>Video Otoscopy (Left)</summary>
            public const short dtcVideoOtoscopy_L = 23;
            /// <summary>Video Otoscopy (Right)</summary>
            public const short dtcVideoOtoscopy_R = 24;
            /// <summary>DPOAE I/O (Left)</summary>
            public const short dtcDPIOC_L = 25;
            /// <summary>DPOAE I/O (Right)</summary>
            public const short dtcDPIOC_R = 26;
            /// <summary>OAE Probe Fitting (Left)</summary>
            public const short dtcOAEProbeFitting_L = 27;
            /// <summary>OAE Probe Fitting (Right)</summary>
            public const short dtcOAEProbeFitting_R = 28;
            /// <summary>OAE Screening (Left)</summary>
            public const short dtcOAEScreening_L = 29;
            /// <summary>OAE Screening (Right)</summary>
            public const short dtcOAEScreening_R = 30;
            /// <summary>Uncategorized OM (Left)</summary>
            public const short dtcOtherMeasurement_L = 125;
            /// <summary>Uncategorized OM (Right)</summary>
            public const short dtcOtherMeasurement_R = 126;
            /// <summary>HISelection (Left)</summary>
            public const short dtcHISelection_L = 129;
            /// <summary>HISelection (Right)</summary>
            public const short dtcHISelection_R = 130;
            /// <summary>HIFitting (Left)</summary>
            public const short dtcHIFitting_L = 131;
            /// <summary>HIFitting (Right)</summary>
            public const short dtcHIFitting_R = 132;
            /// <summary>RCSelectione</summary>
            public const short dtcRCSelection = 133;
            /// <summary>HIInfo</summary>
            public const short dtcHIInfo = 135;
            /// <summary>Uncategorized OF (Left)</summary>
            public const short dtcOtherFitting_L = 136;
            /// <summary>Uncategorized OF (Right)</summary>
            public const short dtcOtherFitting_R = 137;
            /// <summary>Journal</summary>
            public const short dtcJournalEntry = 256;
            /// <summary>Other</summary>
            public const short dtcOtherInfo = 257;
            /// <summary>Order Form</summary>
            public const short dtcOrderForm = 258;
            /// <summary>Questionnaire</summary>
            public const short dtcQuestionaireInfo = 259;
            /// <summary>File Attachment</summary>
            public const short dtcFileAttachment = 260;
            public const short dtceTONAProductOrder = 300;
            public const short dtceTONAStatusUpdate = 301;
            public const short dtceTONATransactionProductOrder = 302;
            public const short dtcReserved = 512; 
        }


        /// <summary>
        /// Commands are built before the brand list is filled; neither step selects a brand, so
        /// SelectedBrand stays null until the view or App sets it.
        /// </summary>
        public MainWindowViewModel()
        {
            this.BuildCommands();
            this.Load();
        }
        #region Commands

        public DelegateCommand OpenFittingModule { get; private set; }
        /// <summary>
        /// ShowDialog returns a nullable bool, so comparing with true treats both Cancel (false)
        /// and null as no choice and leaves the current ExePath unchanged.
        /// </summary>
        private void ExecuteOpenFittingModule()
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "Fitting Module (*.exe)|*.exe";
            dialog.RestoreDirectory = true;
            var result = dialog.ShowDialog();
            if (result == true)
            {
                this.ExePath = dialog.FileName;
            }
        }

        public DelegateCommand OpenLogoDll { get; private set; }
        /// <summary>
        /// Same flow as ExecuteOpenFittingModule, but filtered to .dll files and writing DllPath.
        /// </summary>
        private void ExecuteOpenLogoDll()
        {
            var dialog = new OpenFileDialog();
            dialog.Filter = "Logo DLL (*.dll)|*.dll";
            dialog.RestoreDirectory = true;
            var result = dialog.ShowDialog();
            if (result == true)
            {
                this.DllPath = dialog.FileName;
            }
        }

        public DelegateCommand Register { get; private set; }
        /// <summary>
        /// Builds a RegistrationData from the selected brand and the two paths and hands it to a
        /// short-lived Registration manager; both objects are disposed by their using blocks.
        /// SelectedBrand is dereferenced without a check, so callers must pass CanExecuteRegister
        /// first, as App does. Unlike ExecuteUnRegister, exceptions from RegisterModule are not
        /// caught here and reach the caller; App's command-line path turns them into the failure
        /// exit code.
        /// </summary>
        private void ExecuteRegister()
        {
            using (var reg = new RegistrationData())
            {
                reg.ModuleName = this.SelectedBrand.ModuleName;
                reg.ManufacturerId = this.SelectedBrand.ManufacturerId;
                reg.ManufacturerModuleId = this.SelectedBrand.ManufacturerModuleId;
                reg.ModuleCategory = Constants.FittingModuleCategory; //REGISTERED_FITTING_MODULE
                reg.ModuleAlias = null;
                reg.ExePath = this.ExePath;
                reg.ButtonDLLPath = this.DllPath;
                reg.Show = true;
                reg.Protocols = null;
                reg.IMCServer = string.Empty;
                reg.UninstallCmd = string.Empty;

                // Fifteen entries: audiograms in formats 100, 200 and 500, real-ear measurements
                // in 100 and 200, and every other listed type in format 100 only. To register
                // another type or format, add a DataType here.
                var dataTypes = new List<DataType>
                {
                    new DataType { DataTypeCode = NoahDataTypes.dtcAudiogram, DataFmtStd = NOAHDataFormats.Type100},
                    new DataType { DataTypeCode = NoahDataTypes.dtcAudiogram, DataFmtStd = NOAHDataFormats.Type200},
                    new DataType { DataTypeCode = NoahDataTypes.dtcAudiogram, DataFmtStd = NOAHDataFormats.Type500},

                    new DataType { DataTypeCode = NoahDataTypes.dtcOtherMeasurement_L, DataFmtStd = NOAHDataFormats.Type100},
                    new DataType { DataTypeCode = NoahDataTypes.dtcOtherMeasurement_R, DataFmtStd = NOAHDataFormats.Type100},

                    new DataType { DataTypeCode = NoahDataTypes.dtcHISelection_L, DataFmtStd = NOAHDataFormats.Type100},
                    new DataType { DataTypeCode = NoahDataTypes.dtcHISelection_R, DataFmtStd = NOAHDataFormats.Type100},

                    new DataType { DataTypeCode = NoahDataTypes.dtcHIFitting_L, DataFmtStd = NOAHDataFormats.Type100},
                    new DataType { DataTypeCode = NoahDataTypes.dtcHIFitting_R, DataFmtStd = NOAHDataFormats.Type100},

                    new DataType { DataTypeCode = NoahDataTypes.dtcOtherFitting_L, DataFmtStd = NOAHDataFormats.Type100},
                    new DataType { DataTypeCode = NoahDataTypes.dtcOtherFitting_R, DataFmtStd = NOAHDataFormats.Type100},

                    new DataType { DataTypeCode = NoahDataTypes.dtcREM_L, DataFmtStd = NOAHDataFormats.Type100},
                    new DataType { DataTypeCode = NoahDataTypes.dtcREM_R, DataFmtStd = NOAHDataFormats.Type100},

                    new DataType { DataTypeCode = NoahDataTypes.dtcREM_L, DataFmtStd = NOAHDataFormats.Type200},
                    new DataType { DataTypeCode = NoahDataTypes.dtcREM_R, DataFmtStd = NOAHDataFormats.Type200}
                };

                // Both ActionMake and ActionShow receive the same list, so they advertise the
                // identical fifteen type and format pairs; to make them differ, build two separate
                // lists.
                reg.ActionMake = dataTypes;
                reg.ActionShow = dataTypes;

                using (var manager = new Privevex.Noah.Modules.Registration())
                {
                    // The manager is disposed when the block exits, including when RegisterModule
                    // throws.
                    manager.RegisterModule(reg);
                }
            }
        }
        /// <summary>
        /// Checks only that a brand is selected and both paths are non-empty, not that the files
        /// exist; App's command-line validation checks existence before this runs. Example: ExePath
        /// set with DllPath still empty gives false.
        /// </summary>
        private bool CanExecuteRegister()
        {
            return this.SelectedBrand != null && !string.IsNullOrEmpty(this.ExePath) && !string.IsNullOrEmpty(this.DllPath);
        }

        public DelegateCommand UnRegister { get; private set; }
        /// <summary>
        /// Removes the registration identified only by manufacturer id and module id; ModuleName is
        /// not passed. This method returns normally either way, so any exception is caught and
        /// reported through App.HandleException. That call also sets the flag App's command-line
        /// path checks in order to exit with the failure code.
        /// </summary>
        private void ExecuteUnRegister()
        {
            try
            {
                using (var manager = new Privevex.Noah.Modules.Registration())
                {
                    manager.UnRegisterModule(this.SelectedBrand.ManufacturerId, this.SelectedBrand.ManufacturerModuleId);
                }
            }
            catch (Exception ex)
            {
                App.HandleException("Error trying to Un-register.", ex);
            }
        }
        /// <summary>
        /// Unregistering needs no file paths, so a selected brand is enough.
        /// </summary>
        private bool CanExecuteUnRegister()
        {
            return this.SelectedBrand != null;
        }

        #endregion // Commands

        #region Public Properties
        /// <summary>
        /// Adding to or clearing the collection notifies bindings through ObservableCollection
        /// itself; PropertyChanged for Brands fires only when the whole collection is replaced.
        /// </summary>
        public ObservableCollection<BrandInfo> Brands
        {
            get => _Brands;
            private set
            {
                _Brands = value;
                this.OnPropertyChanged(_BrandsEventArgs);
            }
        }

        public BrandInfo SelectedBrand
        {
            get => _SelectedBrand;
            // Raises PropertyChanged on every set, even when the value is unchanged. Command
            // availability is not refreshed from here: the commands' CanExecuteChanged is tied to
            // CommandManager.RequerySuggested, which WPF raises on its own after input or focus
            // changes.
            set
            {
                _SelectedBrand = value;
                this.OnPropertyChanged(_SelectedBrandEventArgs);
            }
        }

        public string ExePath
        {
            get => _ExePath;
            // Set by the browse dialog or directly by App; any string is accepted, including a
            // path to a file that does not exist.
            set
            {
                _ExePath = value;
                this.OnPropertyChanged(_ExePathEventArgs);
            }
        }

        public string DllPath
        {
            get => _DllPath;
            // Same rules as ExePath; this value is sent to the registration as ButtonDLLPath.
            set
            {
                _DllPath = value;
                this.OnPropertyChanged(_DllPathEventArgs);
            }
        }


        #endregion // Public Properties


        #region Private Helpers
        /// <summary>
        /// Wraps each action in the non-generic DelegateCommand. The lambdas ignore the command
        /// parameter p, so a CommandParameter bound in XAML has no effect. Only Register and
        /// UnRegister get a predicate, so the two browse commands can always execute.
        /// </summary>
        private void BuildCommands()
        {
            this.OpenFittingModule = new DelegateCommand(p => this.ExecuteOpenFittingModule());
            this.OpenLogoDll = new DelegateCommand(p => this.ExecuteOpenLogoDll());
            this.Register = new DelegateCommand(p => this.ExecuteRegister(), p => this.CanExecuteRegister());
            this.UnRegister = new DelegateCommand(p => this.ExecuteUnRegister(), p => this.CanExecuteUnRegister());
        }

        private void Load()
        {
            this.GetBrands();
        }


        /// <summary>
        /// Clears first so that a repeated call does not duplicate entries, then adds the three
        /// built-in brands; the add order is the order they appear in a bound list.
        /// </summary>
        private void GetBrands()
        {
            this.Brands.Clear();

            var cyvezo = new BrandInfo
            {
                DisplayName = "Talrelio",
                ManufacturerId = Constants.CyvezoManufacturerId,
                ManufacturerModuleId = Constants.CyvezoModuleId,
                ModuleName = "Talrelio 3",
            };

            var obrirex = new BrandInfo
            {
                DisplayName = "Solus",
                ManufacturerId = Constants.ObrirexManufacturerId,
                ManufacturerModuleId = Constants.ObrirexModuleId,
                ModuleName = "SolusPro 1",

            };

            var widex = new BrandInfo
            {
                DisplayName = "Appraise",
                ManufacturerId = Constants.FenvoraManufacturerId,
                ManufacturerModuleId = Constants.FenvoraModuleId,
                ModuleName = "Appraise 2",
            };

            this.Brands.Add(cyvezo);
            this.Brands.Add(obrirex);
            this.Brands.Add(widex);
        }


        #endregion // Private Helpers


        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional invoke makes raising with no subscribers a no-op; handlers run
        /// synchronously on the calling thread.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion
    }
}
