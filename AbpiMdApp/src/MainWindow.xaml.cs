/*
 * Ties a pressure-measuring device, its measurement history, report printing and export, a cloud
 * account login and a GDT file exchange into one window. The constructor restores the saved
 * settings, language, online state and GDT settings. It then starts watchers on the GDT input and
 * output files and waits for a login. UserLoggedIn binds the window to the MeasurementModel, sets
 * up the four plots, connects the device and builds the document and report view models that most
 * handlers depend on. A finished measurement passes through Model_MeasurementCompleted into
 * UploadToGDT, which writes a PDF and a GDT reply, and into a background cloud upload. USB
 * messages from the window procedure reconnect or reset the device and recheck the lock-gated PWV
 * and DCBP features.
 */
using AbpiMdApp.Connectivity;
using AbpiMdApp.Converters;
using AbpiMdApp.Export;
using AbpiMdApp.GDT;
using AbpiMdApp.mRECORDS;
using AbpiMdApp.Report;
using AbpiMdApp.Report.Components;
using AbpiMdApp.Report.Interfaces;
using AbpiMdApp.Report.Models;
using AbpiMdApp.Settings;
using ReportMetadataViewModel = AbpiMdApp.Report.Interfaces.ReportMetadataViewModel;
using GDTParser.V21;
using GDTParser.V21.Enums;
using log4net;
using Microsoft.WindowsAPICodePack.Dialogs;
using Microsoft.Win32;
using OxyPlot;
using ProtoBuf;
using PWV_Module.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Windows.Xps;

namespace AbpiMdApp
{
public partial class MainWindow : Window, INotifyPropertyChanged
{
    /// <summary>
    /// Maps each language key to the name shown for it, written in that language. Its keys match
    /// ShortToValidLanguageList one for one. A key added here without a match there makes
    /// mCurrentCulture throw, and LocalizeInterface falls back to en-GB.
    /// </summary>
    public static readonly Dictionary<string, string> languageList = new Dictionary<string, string>() {
    { "bg","български"},
    { "cs","Čeština"},
    { "da","Dansk"},
    { "de","Deutsch"},
    { "et","Eesti"},
    { "el","ελληνικά"},
    { "enus","English (US)"},
    { "engb","English (GB)"},
    { "enaus","English (AU)"},
    { "es","Español"},
    { "fr","Français"},
    { "hr","Hrvatski"},
    { "it","Italiano"},
    { "lv","Latviski"},
    { "hu","Magyar"},
    { "mk","Македонски"},
    { "no","Norsk"},
    { "nl","Nederlands"},
    { "pl","Polski"},
    { "pt","Português"},
    { "ro","Română"},
    { "sk","Slovenčina"},
    { "sl","Slovenski"},
    { "sr","Srpski"},
    { "fi","Suomi"},
    { "sv","Svenska"},
    { "tr","Türkçe"},
    { "ru","Русский"}
    };

    /// <summary>
    /// Turns a language key into a .NET culture name, e.g. "engb" into "en-GB" and "sr" into the
    /// Latin-script "sr-Latn-RS". Wherever a culture is built from SelectedLanguage, that value
    /// must be one of these keys.
    /// </summary>
    public static readonly Dictionary<string, string> ShortToValidLanguageList = new Dictionary<string, string>() {
    { "bg","bg-BG"},
    { "cs","cs-CZ"},
    { "da","da-DK"},
    { "de","de-DE"},
    { "et","et-EE"},
    { "el","el-GR"},
    { "enus","en-US"},
    { "engb","en-GB"},
    { "enaus","en-AU"},
    { "es","es-ES"},
    { "fr","fr-FR"},
    { "hr","hr-HR"},
    { "it","it-IT"},
    { "lv","lv-LV"},
    { "hu","hu-HU"},
    { "mk","mk-MK"},
    { "no","no-NO"},
    { "nl","nl-NL"},
    { "pl","pl-PL"},
    { "pt","pt-PT"},
    { "ro","ro-RO"},
    { "sk","sk-SK"},
    { "sl","sl-SI"},
    { "sr","sr-Latn-RS"},
    { "fi","fi-FI"},
    { "sv","sv-SE"},
    { "tr","tr-TR"},
    { "ru","ru-RU"}
    };

    /// <summary>
    /// Backing key for SelectedLanguage, holding one of the dictionary keys above. It is assigned
    /// only through the property, so every change relocalizes the interface.
    /// </summary>
    private string selectedLanguage;

    /// <summary>
    /// Builds a new CultureInfo on every read. A key missing from ShortToValidLanguageList throws
    /// KeyNotFoundException here, with no fallback.
    /// </summary>
    public System.Globalization.CultureInfo mCurrentCulture
    {
        get
        {
            return new System.Globalization.CultureInfo(MainWindow.ShortToValidLanguageList[this.SelectedLanguage]);
        }
    }

    /// <summary>
    /// Returns the shared static dictionary itself, not a copy.
    /// </summary>
    public Dictionary<string, string> LanguageList
    {
        get
        {
            return MainWindow.languageList;
        }
    }

    public string SelectedLanguage
    {
        get
        {
            return selectedLanguage;
        }
        // The interface is relocalized and the key saved before PropertyChanged is raised, so
        // listeners see the new culture already in effect. Assigning the same key again still
        // relocalizes and saves.
        set
        {
            this.selectedLanguage = value;
            LocalizeInterface(selectedLanguage);
            this.NotifyPropertyChanged("SelectedLanguage");
        }
    }

    /// <summary>
    /// Applies the culture of SelectedLanguage to the localization engine and to the updater,
    /// stores the key, and refreshes values whose text depends on the culture. The culture is read
    /// from SelectedLanguage. The Language argument is only what gets saved, so callers pass the
    /// same key.
    /// </summary>
    public void LocalizeInterface(string Language)
    {
        System.Globalization.CultureInfo culture = null;

        try
        {
            // An unknown key throws KeyNotFoundException and an unsupported name throws
            // CultureNotFoundException. The catch below turns either one into en-GB.
            culture = System.Globalization.CultureInfo.GetCultureInfo(MainWindow.ShortToValidLanguageList[SelectedLanguage]);

            if (culture == null)
            {
                culture = System.Globalization.CultureInfo.GetCultureInfo("en-GB");
            }
        }
        catch (Exception)
        {
            culture = System.Globalization.CultureInfo.GetCultureInfo("en-GB");
        }

        WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.Culture = culture;
        AutoUpdaterDotNET.AutoUpdater.CurrentCulture = culture;

        // When this runs from the constructor, Model is still null. Only the culture, the saved
        // key and the report view model are touched then.
        SaveLanguageSettings(Language);
        this.InvalidateVisual();
        // A null property name tells WPF that every property of the report view model changed, so
        // all of its bindings are read again in the new culture.
        this.ReportUserInterfaceViewModel.NotifyPropertyChanged((string)null);
        if (this.Model != null)
        {
            if (this.Model.Measurement != null)
            {
                // Assigning each value to itself runs its setter again, so whatever that setter
                // raises or recomputes is redone under the new culture.
                this.Model.Measurement.LeftAbpi = this.Model.Measurement.LeftAbpi;
                this.Model.Measurement.RightAbpi = this.Model.Measurement.RightAbpi;
                this.Model.Measurement.PWVData = this.Model.Measurement.PWVData;
            }
            this.Model.Measurement.Patient.Gender = this.Model.Measurement.Patient.Gender;
            // The stored "SyncTime" string is shown if one exists. Otherwise the localized
            // not-synchronized text is shown, read in the culture just set.
            Model.LastSynchronizationTime = (DataSerializer.LoadFileOrDefault<string>("SyncTime", silent: true)) ?? Localization.Get("NotSynchronized");
        }

        // The three error values are OR-ed together, and any nonzero one reloads the measurement.
        // Example: brachial 0, left ankle 0 and right ankle 0 give 0, so nothing is reloaded. When
        // Model is null the whole expression is null and null != 0 is true, but the
        // null-conditional call then does nothing.
        if ((this.Model?.Measurement?.MeasurementErrors?.BrachialError | this.Model?.Measurement?.MeasurementErrors?.LeftAnkleError | this.Model?.Measurement?.MeasurementErrors?.RightAnkleError) != 0)
        {
            this.Model?.LoadMeasurement(this.Model?.Measurement);
        }
    }

    /// <summary>
    /// Reads the saved language key. When the stored value is missing or blank, "engb" is saved. A
    /// missing value also returns "engb".
    /// </summary>
    public string GetLanguageSettings()
    {
        string language = DataSerializer.LoadFileOrDefault<string>("language", silent: true);
        if (string.IsNullOrWhiteSpace(language))
        {
            SaveLanguageSettings("engb");
        }
        return language ?? "engb";
    }

    /// <summary>
    /// Stores the key under the name "language". ClearHistory_MouseUp deletes that entry, so the
    /// next start falls back to "engb".
    /// </summary>
    public void SaveLanguageSettings(string Language)
    {
        DataSerializer.SaveObject<string>(Language, "language", "");
    }

    /// <summary>
    /// Restores whether this installation was put into offline mode. Settings in the older format
    /// are converted first. If there are none, a fresh record with offline off is created and
    /// saved, so later reads find a file.
    /// </summary>
    public void GetOnlineState()
    {
        var c = DataSerializer.ConvertOnlineSettings() ?? DataSerializer.LoadFileOrDefault<OnlineSettingsModel>(silent: true);
        System.Random random = new System.Random();

        if (c == null)
        {
            c = new OnlineSettingsModel() { HasBeenPutOffline = false };
            // Garbage gets 30 characters, each picked at random from the 36 capital letters and
            // digits. Nothing in this window reads it back.
            c.Garbage = new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 30)
                                .Select(s => s[random.Next(s.Length)]).ToArray());

            DataSerializer.SaveObject(c, null);
        }
        // Connectivity is checked first, because the offline decision below combines it with the
        // stored flag.
        LoginSettings.CheckInternet();
        // A user name already held by the login settings wins over the saved one. An empty string
        // replaces null.
        LoginSettings.UserName = LoginSettings.UserName ?? (c.UserName ?? "");

        LoginSettings.HasBeenPutOffline = c.HasBeenPutOffline;
        // Offline mode is offered only when there is no internet and the installation had been put
        // offline before.
        if (!LoginSettings.HasInternet && LoginSettings.HasBeenPutOffline)
        {
            LoginSettings.GoingOfflineViewModel.UserName = LoginSettings.UserName;
            LoginSettings.CanBePutOffline = true;
        }
    }

    #region Singleton Properties

    public ReportData ReportData { get; set; } = new ReportData();

    /// <summary>
    /// Raises the change notification on every set, even for the same instance.
    /// </summary>
    public ReportsArchiveViewModel ReportsArchive
    {
        get
        {
            return reportArchive;
        }
        set
        {
            reportArchive = value;
            NotifyPropertyChanged("ReportsArchive");
        }
    }

    /// <summary>
    /// Starts out empty. UserLoggedIn fills its List from saved report files.
    /// </summary>
    private ReportsArchiveViewModel reportArchive = new ReportsArchiveViewModel();

    /// <summary>
    /// The constructor copies the saved values into this instance instead of replacing it.
    /// </summary>
    public AbpiMdApp.Settings.GlobalAppSettingsViewModel Settings { get; set; } = new AbpiMdApp.Settings.GlobalAppSettingsViewModel();

    #endregion Singleton Properties

    #region ViewModels

    /// <summary>
    /// Created in the constructor after InitializeComponent. It becomes the DataContext only at the
    /// first login, in UserLoggedIn.
    /// </summary>
    public MeasurementModel Model { get; set; }

    /// <summary>
    /// The sample document built at startup. DocumentModel and DocumentBrachialModel share its
    /// Institution object, and the logo browser writes into that object.
    /// </summary>
    public DocumentViewModel DocumentSampleModel { get; set; }

    /// <summary>
    /// Null until the first login, when UserLoggedIn creates it. UploadToGDT,
    /// UpdateDocumentViewModel and the report code all dereference it.
    /// </summary>
    public DocumentViewModel DocumentModel { get; set; }

    /// <summary>
    /// Returns the brachial-only document when the loaded measurement is brachial-only and the full
    /// document otherwise, and null while Model does not exist. The setter stores nothing. It only
    /// raises PropertyChanged, which makes bindings call the getter again.
    /// </summary>
    public DocumentViewModel CurrentDocumentModel
    {
        get
        {
            if (this.Model == null)
                return null;

            if (this.Model.Measurement.IsBrachialOnly)
            {
                return DocumentBrachialModel;
            }
            else
            {
                return DocumentModel;
            }
        }
        set
        {
            NotifyPropertyChanged("CurrentDocumentModel");
        }
    }

    /// <summary>
    /// Brachial-only counterpart of DocumentModel, also created at the first login.
    /// </summary>
    public DocumentBrachialViewModel DocumentBrachialModel { get; set; }

    /// <summary>
    /// Static, so one login state is shared by every window instance. Each MainWindow constructor
    /// replaces it with a new instance.
    /// </summary>
    public static mRECORDSLoginViewModel LoginSettings { get; set; }

    #endregion ViewModels

    #region Properties

    /// <summary>
    /// Raises PropertyChanged only on a real change. Several handlers reset it to false when the
    /// export view is left.
    /// </summary>
    public bool Exporting
    {
        get
        {
            return exporting;
        }
        set
        {
            if (value != exporting)
            {
                exporting = value;
                NotifyPropertyChanged("Exporting");
            }
        }
    }

    #endregion Properties

    #region Fields

    /// <summary>
    /// True until the first login has set the window up. UserLoggedOut sets it back to true, and
    /// Usb_DeviceAdded clears it after its connect.
    /// </summary>
    public bool FirstConnect = true;
    private bool exporting = false;

    #endregion Fields

    /// <summary>
    /// NonSerialized on the backing field keeps attached handlers out of binary serialization of
    /// the window.
    /// </summary>
    [field: NonSerialized]
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged on the caller's thread. Nothing happens when no handler is attached.
    /// </summary>
    private void NotifyPropertyChanged(string propertyName)
    {
        if (this.PropertyChanged != null)
            this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Wraps the GDT test request last parsed from the input file. It is null when there is none or
    /// parsing failed.
    /// </summary>
    private NewTestRequestObjectViewModel inputRequest;

    /// <summary>
    /// Backing field for GDTSettings, set once in the constructor.
    /// </summary>
    private GDTSettingsViewModel _GDTSettings;

    /// <summary>
    /// Only the input watcher is kept in a field. It is created when GDT is enabled, and disposed
    /// and set to null when GDT is disabled.
    /// </summary>
    private FileSystemWatcher GDTInputWatcher;
    /// <summary>
    /// Printout for the report being edited. It is rebuilt whenever that report's metadata changes.
    /// </summary>
    private PrintoutFormViewModel printoutFormViewModel;
    /// <summary>
    /// Printout for the sample report, built at login from fixed sample data.
    /// </summary>
    private PrintoutFormViewModel sampleDocumentViewModel;

    /// <summary>
    /// The order of steps matters. The login view model must exist before GetOnlineState writes to
    /// it, and InitializeComponent must run before the password boxes are wired. Model must exist
    /// before the GDT watchers can attach requests to it. The document models do not exist yet; the
    /// first login creates them.
    /// </summary>
    public MainWindow()
    {
        App.Log.Info("Process starting.");
        // Deserialize settings
        Extensions.EntityHelper<GlobalAppSettingsViewModel, GlobalAppSettingsViewModel>.Copy((DataSerializer.LoadFileOrDefault<GlobalAppSettingsViewModel>(null, silent: true)) ?? new GlobalAppSettingsViewModel(), this.Settings);
        // The saved settings have just been copied into this.Settings. Any change reported by the
        // static GlobalAppSettings event saves this.Settings at once, without the one-second
        // throttle used for the GDT settings.
        AbpiMdApp.Settings.GlobalAppSettings.PropertyChanged += (s, e) =>
        {
            DataSerializer.SaveObject(this.Settings, null);
        };

        // Model is still null here, so LocalizeInterface only sets the culture, saves the key and
        // refreshes the report view model.
        this.SelectedLanguage = GetLanguageSettings();

        WPFLocalizeExtension.Engine.LocalizeDictionary.Instance.IncludeInvariantCulture = false;

        // Both events can arrive on a thread other than the UI thread. The two handlers marshal to
        // the dispatcher themselves.
        LoginSettings = new mRECORDSLoginViewModel();
        LoginSettings.UserLoggedIn += UserLoggedIn;
        LoginSettings.UserLoggedOut += UserLoggedOut;

        // Setup Document Model
        this.DocumentSampleModel = DocumentViewModel.GetSampleModel();
        // The institution comes from the older stored format if one converts. Otherwise it is
        // loaded from its own file, and failing that a new empty one is used.
        DocumentSampleModel.Institution = DataSerializer.ConvertInstitution() ?? (DataSerializer.LoadFileOrDefault<InstitutionData>(null, silent: true)) ?? new InstitutionData();

        // Must run after LoginSettings exists, because it writes the user name and offline flags
        // into it.
        GetOnlineState();

        #region GUI Initialization

        InitializeComponent();

        #endregion GUI Initialization

        // Set up Model with loaded data
        this.Model = new MeasurementModel();
        // Token data loads before the history. The handler below reloads the history whenever the
        // settings report that measurement files were transferred.
        LoginSettings.LoadTokenData();
        Model.LoadMeasurementHistory();

        this.Settings.MeasurementFilesTransfered += (s, e) =>
        {
            App.Log.Debug("Reloading measurement history.");
            this.Model.LoadMeasurementHistory();
        };

        // PasswordBox.Password is not a dependency property and cannot be bound, so each change is
        // copied into the login view model by hand. The subscription at the end of the constructor
        // copies the other way.
        mRECORDSPasswordBox.PasswordChanged += (s, e) => LoginSettings.Password = mRECORDSPasswordBox.Password;

        mRECORDSSMSBox.PasswordChanged += (s, e) => LoginSettings.SmsCode = mRECORDSSMSBox.Password;

        #region ImplementAutoUpdater

        // Starts the update check against the server set in the application settings.
        // LocalizeInterface sets the culture the updater uses.
        AutoUpdaterDotNET.AutoUpdater.Start(AbpiMdApp.Properties.Settings.Default.mrecords_update_server, null);
        AutoUpdaterDotNET.AutoUpdater.ShowRemindLaterButton = true;
        AutoUpdaterDotNET.AutoUpdater.ShowSkipButton = false;
        #endregion ImplementAutoUpdater

        #region ConfigSubscriptions

        // GDT settings come from the old format if it converts, otherwise from their file,
        // otherwise from defaults. The two subscriptions below attach to this instance.
        GDTSettings = (DataSerializer.ConvertGDTSettings()) ?? (DataSerializer.LoadFileOrDefault<GDTSettingsViewModel>(null, silent: true)) ?? new GDTSettingsViewModel();

            #region SettingsDataAutoSave
            // Throttle waits for one second without further changes. A burst of edits, such as
            // typing a path, therefore ends in a single save of the final state.
            Observable
                .FromEventPattern<PropertyChangedEventArgs>(this.GDTSettings, "PropertyChanged")
                .Throttle(TimeSpan.FromSeconds(1))
                .SubscribeOnDispatcher()
                .Subscribe((e) =>
                {
                    DataSerializer.SaveObject(GDTSettings, null);
                });

            #endregion SettingsDataAutoSave

            #region LoadGDTWatcher
            // Reacts only to GDTEnabled changes. Enabling creates the input watcher and an output
            // watcher; disabling disposes the input watcher. This path hooks Created only, while
            // the startup path below also hooks Renamed.
            Observable
                .FromEventPattern<PropertyChangedEventArgs>(this.GDTSettings, "PropertyChanged")
                 .SubscribeOnDispatcher()
                .Subscribe((e) =>
                {
                    if (e.EventArgs.PropertyName == "GDTEnabled")
                    {
                        if (GDTSettings.GDTEnabled)
                        {
                            // Enabling again while the watcher exists does nothing, so repeated
                            // toggles do not stack watchers.
                            if (GDTInputWatcher == null)
                            {
                                // FileInfo splits the configured path into folder and file name,
                                // because the watcher watches a folder filtered to that one name.
                                FileInfo fi = new FileInfo(GDTSettings.InputFilePath);
                                this.GDTInputWatcher = new FileSystemWatcher(fi.DirectoryName, fi.Name) { EnableRaisingEvents = true };
                                this.GDTInputWatcher.Created += GDTInputWatcher_Created;
                                App.Log.Info("GDT Watcher started");

                                // A request file that already exists gets no Created event, so it
                                // is processed at once on a pool task.
                                if (fi.Exists)
                                {
                                    new Task(() =>
                                    {
                                        GDTInputWatcher_Created(null, new FileSystemEventArgs(WatcherChangeTypes.Created, fi.DirectoryName, fi.Name));
                                    }).Start();
                                }

                                // The output watcher lives only in a local. When the output file
                                // is deleted, TrySync writes the next measurement that is still
                                // waiting for GDT, on a new thread.
                                FileInfo outputInfo = new FileInfo(GDTSettings.OutputFilePath);
                                FileSystemWatcher outputWatcher = new FileSystemWatcher(outputInfo.DirectoryName, outputInfo.Name)
                                {
                                    EnableRaisingEvents = true
                                };
                                outputWatcher.Deleted += (object a, FileSystemEventArgs o) =>
                                {TrySync(false);};
                            }
                        }
                        else
                        {
                            // If the watcher was never created, Dispose throws
                            // NullReferenceException. That lands in this catch and is logged as
                            // not found.
                            try
                            {
                                this.GDTInputWatcher.Dispose();
                                this.GDTInputWatcher = null;
                                App.Log.Info("GDT Watcher stopped");
                            }
                            catch (Exception ex)
                            {
                                App.Log.Info("GDT Watcher not found.", ex);
                            }
                        }
                    }
                });
            #endregion LoadGDTWatcher

        // Startup path for GDT already enabled in the saved settings. The subscription above fires
        // only on later changes.
        if (GDTSettings.GDTEnabled && GDTInputWatcher == null)
        {
            FileInfo fi = new FileInfo(GDTSettings.InputFilePath);
            this.GDTInputWatcher = new FileSystemWatcher(fi.DirectoryName, fi.Name) { EnableRaisingEvents = true };
            this.GDTInputWatcher.Created += GDTInputWatcher_Created;
            // Renamed also goes to the Created handler. RenamedEventArgs derives from
            // FileSystemEventArgs, and its FullPath is the new name, which the handler compares
            // with the input path.
            this.GDTInputWatcher.Renamed += GDTInputWatcher_Created;
            App.Log.Info("GDT Watcher started");

            // As in the toggle path, deleting the output file triggers an asynchronous TrySync.
            FileInfo outputInfo = new FileInfo(GDTSettings.OutputFilePath);
            FileSystemWatcher outputWatcher = new FileSystemWatcher(outputInfo.DirectoryName, outputInfo.Name) { EnableRaisingEvents = true };
            outputWatcher.Deleted += (object a, FileSystemEventArgs o) =>
            {TrySync(false);};

            if (fi.Exists)
            {
                new Task(() =>
                {
                    GDTInputWatcher_Created(null, new FileSystemEventArgs(WatcherChangeTypes.Created, fi.DirectoryName, fi.Name));
                }).Start();
            }

            // This call is synchronous, so a pending result is written before NewMeasurement runs.
            // NewMeasurement comes last, so the screen ends on a fresh measurement and not the one
            // UploadToGDT loaded. The document models exist only after a login; without one the
            // result waits for the output watcher or the next start.
            if (DocumentModel != null)
                TrySync(true);
            this.Model.NewMeasurement();
        }

        #endregion ConfigSubscriptions

        // forward empty password box update
        Observable
            .FromEventPattern<PropertyChangedEventArgs>(LoginSettings, "PropertyChanged")
            .ObserveOnDispatcher()
            .Subscribe(e =>
            {
                // Only empty values are pushed back to the boxes, for example when Password is
                // cleared. Non-empty values already came from the box itself through
                // PasswordChanged.
                if (e.EventArgs.PropertyName == "Password")
                {
                    if (string.IsNullOrEmpty(LoginSettings.Password))
                    {
                        this.mRECORDSPasswordBox.Password = LoginSettings.Password;
                    }
                }
                else if (e.EventArgs.PropertyName == "SmsCode")
                {
                    if (string.IsNullOrEmpty(LoginSettings.SmsCode))
                    {
                        this.mRECORDSSMSBox.Password = LoginSettings.SmsCode;
                    }
                }
            });
    }

    /// <summary>
    /// Runs the one-time window setup after a login. FirstConnect makes later login events do
    /// nothing until UserLoggedOut sets it to true again; the next login then runs the whole block
    /// again. Exceptions inside the dispatcher call are rethrown by Invoke and logged below.
    /// </summary>
    private void UserLoggedIn(object sender, EventArgs e)
    {
        try
        {
            // The login can finish on a pool task (see LoginButton_Click), so all UI and model
            // setup is marshalled to the dispatcher and waited for.
            Application.Current.Dispatcher.Invoke(new System.Action(() =>
            {
                if (!FirstConnect)
                    return;
                // Bindings in the window resolve against the model only from here on.
                this.DataContext = this.Model;
                FirstConnect = false;
                // Measurements are saved per user, so the signed-in user's history is read here.
                this.Model.LoadMeasurementHistory();
                this.Model.Connector.PropertyChanged += Connector_PropertyChanged;
                this.Model.MeasurementCompleted += Model_MeasurementCompleted;
                // Each plot gets fixed axes and one line series. setupPlot picks the colour from
                // the control it is given.
                setupPlot(plot1, this.Model.PlotModelArm);
                setupPlot(plotBrachial, this.Model.PlotModelBrachial);
                setupPlot(plot2, this.Model.PlotModelLeftAnkle);
                setupPlot(plot3, this.Model.PlotModelRightAnkle);

                // Where with an index keeps every eighth item: of 24 samples, indices 0, 8 and 16
                // pass. This subscription leaves export mode and forces the measuring tab while
                // data arrives.
                Model.MeasurementObserver.Where((x, i) => (i % 8) == 0).ObserveOnDispatcher().Subscribe(r =>
                {
                    if (this.Exporting)
                    {
                        this.Exporting = false;
                    }

                    if (NavigationControl.SelectedIndex != 0)
                    {
                        NavigationControl.SelectedIndex = 0;
                    }
                });

                // A separate subscription redraws all four plots on every eighth sample, so
                // redraws happen at an eighth of the sample rate.
                Model.MeasurementObserver.Where((x, i) => (i % 8) == 0).ObserveOnDispatcher().Subscribe(r =>
                {
                    plotBrachial.InvalidatePlot(true);
                    plot1.InvalidatePlot(true);
                    plot2.InvalidatePlot(true);
                    plot3.InvalidatePlot(true);
                });

                // Connects the device during login. FirstConnect is already false here, so the
                // later Usb_DeviceAdded call connects with firstConnect false if the device is
                // still not connected.
                Model.Connector.Connect(firstConnect: true);

                // Both document models get the same Institution object and the current patient.
                // UpdateDocumentViewModel replaces Patient later.
                DocumentModel = new DocumentViewModel() { Institution = DocumentSampleModel.Institution, Patient = Model.Measurement.Patient };
                DocumentBrachialModel = new DocumentBrachialViewModel() { Institution = DocumentSampleModel.Institution, Patient = Model.Measurement.Patient };

                #region ConfigureDataSaving

                // Saves the measurement data for the current user when patient, physician or
                // description change, and saves the institution on its own when it changes.
                // ObserveOnDispatcher runs the saves on the UI thread.
                Observable.FromEventPattern<PropertyChangedEventArgs>(DocumentModel, "PropertyChanged").ObserveOnDispatcher().Subscribe(ev =>
                {
                    if (ev.EventArgs.PropertyName == "PatientData" || ev.EventArgs.PropertyName == "Physician" || ev.EventArgs.PropertyName == "Description")
                    {
                        DataSerializer.SaveObject(DocumentModel.MeasurementData, DocumentModel.MeasurementData.Id, LoginSettings.UserName, null);
                    }

                    if (ev.EventArgs.PropertyName == "InstitutionData")
                    {
                        DataSerializer.SaveObject(DocumentModel.Institution, null);
                    }
                });

                Observable.FromEventPattern<PropertyChangedEventArgs>(DocumentBrachialModel, "PropertyChanged").ObserveOnDispatcher().Subscribe(ev =>
                {
                    if (ev.EventArgs.PropertyName == "PatientData" || ev.EventArgs.PropertyName == "Physician" || ev.EventArgs.PropertyName == "Description")
                    {
                        DataSerializer.SaveObject(DocumentBrachialModel.MeasurementData, DocumentBrachialModel.MeasurementData.Id, LoginSettings.UserName, null);
                    }

                    // Saves DocumentModel.Institution, which is the same object this model was
                    // given at creation.
                    if (ev.EventArgs.PropertyName == "InstitutionData")
                    {
                        DataSerializer.SaveObject(DocumentModel.Institution, null);
                    }
                });

                #endregion ConfigureDataSaving

                #region ReportMetadataCreation

                // Builds a fixed sample report for the preview, with demo texts, two preset
                // diagnoses and report type 1. SetDefaultOptions then sets its options.
                ReportMetadataViewModel reportView = new ReportMetadataViewModel();
                reportView.ICDDiagnoses = new ICDDiagnosesViewModel(true);
                reportView.ReportSymptoms = new ReportSymptomsViewModel(true);
                reportView.RiskFactors = new RiskFactorsViewModel(new RiskFactorsModel());
                // Skip(3).First() takes the fourth diagnosis and Skip(5).First() the sixth. First
                // throws if the list is shorter than that.
                reportView.ICDDiagnoses.First = reportView.ICDDiagnoses.List.Skip(3).First();
                reportView.ICDDiagnoses.Second = reportView.ICDDiagnoses.List.Skip(5).First();
                reportView.MeasurementDescription = "Lorem ipsum dolor sit amet.";
                reportView.OperatorName = "Dr. House";
                reportView.ReportType = reportView.ReportTypes.FirstOrDefault(rt => rt.Value == 1);

                SetDefaultOptions(reportView);

                // The sample measurement is read from a file relative to the application and
                // flagged as the left-arm measurement.
                reportView.LeftArmMeasurement = new ReportMeasurementData(DataSerializer.LoadRelativeFileOrDefault<MeasurementData>(@"SampleData\ABIMeasurementData.garridor", null, silent: true)) { IsLeftArmMeasurement = true };

                // generate the sample document
                this.SampleDocumentViewModel = new PrintoutFormViewModel(reportView, DocumentModel.Institution, Guid.NewGuid(), PrintoutFormViewModel?.MeasurementCharts);
                // The printout copies the institution, so the sample is made anew when it changes.
                DocumentSampleModel.PropertyChanged += (s, ev) =>
                {
                    // Only the property name SampleDocumentViewModel triggers a rebuild, and the
                    // rebuild reuses the charts of the current sample printout.
                    if (ev.PropertyName == "SampleDocumentViewModel")
                        this.SampleDocumentViewModel = new PrintoutFormViewModel(reportView, DocumentModel.Institution, Guid.NewGuid(), SampleDocumentViewModel.MeasurementCharts);
                };

                // Shared reports, loaded with a null user from the "v2 AIO" subfolder, are sorted
                // newest first. The signed-in user's reports are then appended in load order, so
                // they are not interleaved with the shared ones by date.
                ReportsArchive.List = new ObservableCollection<ReportMetadataViewModel>((DataSerializer.LoadFiles<ReportMetadataViewModel>(null, Path.Combine(this.Settings.MeasurementsFolderPath, "v2 AIO"), null)?.OrderByDescending(f => f.CreatedAt)));
                if (!string.IsNullOrWhiteSpace(LoginSettings.UserName))
                {
                    foreach (var f in DataSerializer.LoadFiles<ReportMetadataViewModel>(null, Path.Combine(this.Settings.MeasurementsFolderPath, "v2 AIO"), LoginSettings.UserName))
                    {
                        ReportsArchive.List.Add(f);
                    }
                }
                #endregion ReportMetadataCreation

                // Starts a fresh measurement on the first tab. Usb_DeviceAdded then tries the
                // device again, and CheckUsbModules switches off features whose lock is not found.
                this.Model.NewMeasurement();
                this.NavigationControl.SelectedIndex = 0;
                this.InvalidateVisual();
                Usb_DeviceAdded();
                CheckUsbModules();
            }));
        }
        catch (Exception ex)
        {
            // Any failure in the setup, including one rethrown by Invoke, is only logged.
            App.Log.Warn("Error loading login settings.", ex);
        }
    }

    /// <summary>
    /// Only rearms FirstConnect. The bindings, subscriptions and models already set up stay in
    /// place.
    /// </summary>
    private void UserLoggedOut(object sender, EventArgs e)
    {
        Application.Current.Dispatcher.Invoke(new System.Action(() =>
        {
            this.FirstConnect = true;
        }));
    }

    /// <summary>
    /// Treats MeasurementList[0] as the measurement just finished. It clears a pending GDT request
    /// and writes the GDT reply and PDF. Then, when the user is logged in online and cloud sync is
    /// on, it uploads every not-yet-uploaded measurement of the selected working group.
    /// </summary>
    private void Model_MeasurementCompleted(object sender, EventArgs e)
    {
        // unset current input request
        if (Model.MeasurementList[0].InputRequest != null)
        {
            // Deletes the input file and clears InputRequest. The measurement keeps its own
            // reference to the request for UploadToGDT below.
            GDTClearButton_Click(null, null);
        }

        UploadToGDT(Model.MeasurementList[0], silent: true);

        // upload measurement to server
        if (!LoginSettings.IsOffline && !string.IsNullOrEmpty(LoginSettings.UserToken))
        {
            // When cloud sync is disabled the method returns here, after the GDT step and before
            // OwnerId is set.
            if (this.Settings.DisableCloudSync)
                return;

            // The owner is set before the filter below, so the new measurement matches the
            // working-group condition.
            Model.MeasurementList[0].OwnerId = LoginSettings.WorkingGroupViewModel.SelectedWorkingGroup.OwnerId;

            // The uploads run on a pool thread, one after another, over the entries picked here on
            // the UI thread, so that list changes meanwhile do not disturb them.
            var toUpload = Model.MeasurementList.Where(f => !f.UploadedTomRECORDS && f.OwnerId == LoginSettings.WorkingGroupViewModel.SelectedWorkingGroup.OwnerId).ToList();
            Task t = new Task(() =>
            {
                foreach (var measurement in toUpload)
                {
                    try
                    {
                        // A thrown exception leaves UploadedTomRECORDS unchanged. The measurement
                        // is saved either way, so the result of each attempt persists.
                        var result = mRECORDS.mCLOUDUploader.TryUploadMeasurement(LoginSettings, measurement);

                        App.Log.DebugFormat("Upload successful: {0}", result.ToString());
                        measurement.UploadedTomRECORDS = result;
                    }
                    catch
                    {
                    }
                    DataSerializer.SaveObject(measurement, measurement.Id, LoginSettings.UserName);
                }
            });
            t.Start();
        }
    }

    /// <summary>
    /// Writes the GDT reply for one measurement. It copies the patient names from the request and
    /// loads the measurement into the model and the document view. It then renders the PDF beside
    /// the output file and writes the reply only when no earlier output file is waiting. The
    /// measurement is saved at the end whether or not the GDT branch ran.
    /// </summary>
    private void UploadToGDT(MeasurementData Measurement, bool silent = false)
    {
        if (GDTSettings.GDTEnabled && Measurement.InputRequest != null)
        {
            // The request's patient data overwrite the measurement's own, so the reply and the PDF
            // carry the names the requester sent.
            Measurement.Patient.FirstName = Measurement.InputRequest.PatientFirstName;
            Measurement.Patient.LastName = Measurement.InputRequest.PatientName;
            Measurement.Patient.Address1 = Measurement.InputRequest.PatientResidence;
            Measurement.Patient.Address2 = Measurement.InputRequest.PatientStreet;
            // Marked unsynced and saved before any file work, so a failure in between leaves it
            // for TrySync to retry.
            Measurement.HasBeenGDTSynced = false;
            DataSerializer.SaveObject(Measurement, Measurement.Id, LoginSettings.UserName);

            TestDataTransferObject toTransfer = new TestDataTransferObject();

            // This is a reflection copy by name of the request's own properties, not GDTMessage's
            // SentenceName and Fields. Only properties whose name and type both match are copied;
            // all others keep the defaults of the new TestDataTransferObject.
            PropertyInfo[] sourceProperties = Measurement.InputRequest.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            PropertyInfo[] destinationProperties = toTransfer.GetType().GetProperties();

            foreach (PropertyInfo prop in sourceProperties)
            {
                PropertyInfo propFound = destinationProperties.FirstOrDefault(f => f.Name == prop.Name && f.PropertyType == prop.PropertyType);
                if (propFound != null)
                {
                    propFound.SetValue(toTransfer, prop.GetValue(Measurement.InputRequest, null), null);
                }
            }

            // UpdateDocumentViewModel reads Model.Measurement and the plots, so the measurement
            // must be loaded into the model first.
            Model.LoadMeasurement(Measurement);
            UpdateDocumentViewModel();

            // GetTempFileName creates an empty .tmp file. The PDF is written there and then
            // copied.
            string documentPath = Path.GetTempFileName();

            if (!this.Model.Measurement.IsBrachialOnly)
            {
                DocumentGenerator.SavePdf(this.DocumentModel, documentPath);
            }
            else
            {
                DocumentGenerator.SavePdf(this.DocumentBrachialModel, documentPath);
            }

            FileInfo documentInfo = new FileInfo(documentPath);
            // The copy goes to the output file's folder under the temp base name with .pdf, e.g.
            // temp "tmp4A2.tmp" becomes "tmp4A2.pdf" beside the output file. CopyTo does not
            // overwrite, so it throws if a file of that name already exists.
            FileInfo targetDocumentInfo = new FileInfo(new FileInfo(GDTSettings.OutputFilePath).DirectoryName + "\\" + documentInfo.Name.Replace(documentInfo.Extension, "") + ".pdf");

            documentInfo.CopyTo(targetDocumentInfo.FullName);

            toTransfer.GDTSender = Model.Measurement.DeviceSerial;
            // The reply is addressed to whoever sent the request, and it repeats the request's GDT
            // version.
            toTransfer.GDTReceiver = Model.Measurement.InputRequest.GDTSender;
            toTransfer.GDTVersion = Model.Measurement.InputRequest.GDTVersion;
            toTransfer.ReadingDate = Model.Measurement.MeasureStart;
            toTransfer.ReadingTime = Model.Measurement.MeasureStart;
            // The character set declared in the message matches the Windows-1252 bytes written
            // below.
            toTransfer.SetTypeUsed = SetType.ISO8859_1_CP_1252;
            toTransfer.SoftwareEntityResponsible = "GARRIDOR d.o.o.";
            toTransfer.SoftwareName = "PelraDex";
            toTransfer.SoftwareReleaseState = string.Format("{0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
            toTransfer.TestName = Model.Measurement.InputRequest.TestId;
            toTransfer.TestStatus = "Final";
            toTransfer.TreatmentDataDaySaved = Model.Measurement.MeasureStart;
            toTransfer.TreatmentDataTimeSaved = Model.Measurement.MeasureStart;
            // Each reply gets a fresh GUID as its file attribute, and FileReference points at the
            // copied PDF.
            toTransfer.FileAttributeList.Add(Guid.NewGuid().ToString());
            toTransfer.FileFormat = "PDF";
            toTransfer.FileContent = "Measurement results with basic patient data.";
            toTransfer.FileReference = targetDocumentInfo.FullName;

            try
            {
                FileInfo file = new FileInfo(GDTSettings.OutputFilePath);

                // The output file is a single slot. While an earlier reply still exists nothing is
                // written and the measurement stays unsynced; TrySync retries it once that file is
                // deleted.
                if (file.Exists)
                {
                    Measurement.HasBeenGDTSynced = false;
                    if (!silent)
                    {
                        System.Windows.MessageBox.Show(Localization.Get("GDTOutputExistsError"));
                    }
                }
                else
                {
                    using (FileStream o = file.OpenWrite())
                    {
                        // ToMessage builds the text, which is encoded as Windows-1252 to match
                        // SetTypeUsed.
                        byte[] data = Encoding.GetEncoding("Windows-1252").GetBytes(toTransfer.ToMessage());
                        o.Write(data, 0, data.Length);
                    }
                    Measurement.HasBeenGDTSynced = true;
                }
            }
            catch (IOException)
            {
                // An IOException, such as a locked file, shows the same message as an existing
                // file unless silent is set. HasBeenGDTSynced keeps the false value set above.
                if (!silent)
                {
                    System.Windows.MessageBox.Show(Localization.Get("GDTOutputExistsError"));
                }
            }
            catch (Exception ex)
            {
                App.Log.Warn("Could not write the GDT output file.", ex);
            }
        }
        DataSerializer.SaveObject(Measurement, Measurement.Id, LoginSettings.UserName);
    }

    /// <summary>
    /// Can only switch features off. PWV or DCBP stays enabled only while Locks.CheckCredentials
    /// still accepts its lock type, and a disabled feature is never switched on here.
    /// </summary>
    private void CheckUsbModules()
    {
        // deactivate pwv and dcbp module services based on available usb guards
        if (Settings.DCBPEnabled)
        {
            Settings.DCBPEnabled = Locks.CheckCredentials(Locks.LockType.DCBP_USB, null);
        }

        if (Settings.PWVEnabled)
        {
            Settings.PWVEnabled = Locks.CheckCredentials(Locks.LockType.PWV_USB, null);
        }
    }

    #region GDT Properties

    /// <summary>
    /// Raises PropertyChanged on every set, including null, so bound views follow each parse and
    /// each clear.
    /// </summary>
    public NewTestRequestObjectViewModel InputRequest
    {
        get
        {
            return inputRequest;
        }
        set
        {
            inputRequest = value;
            NotifyPropertyChanged("InputRequest");
        }
    }

    /// <summary>
    /// Runs on a watcher thread or a pool task, not on the UI thread. It parses the request file
    /// and uses one-shot subscriptions on the dispatcher to attach the request to the next
    /// measurement.
    /// </summary>
    private void GDTInputWatcher_Created(object sender, FileSystemEventArgs e)
    {
        try
        {
            // we dont want to react to output.gdt
            if (new FileInfo(e.FullPath).FullName.Equals(new FileInfo(GDTSettings.OutputFilePath).FullName))
            {
                // Paths are compared after FileInfo has expanded them to full form, using an
                // ordinal, case-sensitive comparison.
                return;
            }

            if (new FileInfo(e.FullPath).FullName.Equals(new FileInfo(GDTSettings.InputFilePath).FullName))
            {
                // Waits half a second before reading, so a writer that has just created the file
                // has time to finish.
                Thread.Sleep(500);

                NewTestRequestObject request = new NewTestRequestObject();

                // The file is read as Windows-1252. A failed parse clears InputRequest below.
                if (request.TryParse(System.IO.File.ReadAllText(e.FullPath, Encoding.GetEncoding("Windows-1252"))))
                {
                    this.InputRequest = new NewTestRequestObjectViewModel() { InputRequest = request };

                    // The request is not put on the running measurement. The code waits for the
                    // next Measurement change, then for the MeasurementInProgress change after it,
                    // and only then sets the request on the measurement current at that point.
                    if (Model.MeasurementInProgress)
                    {
                        // wait for end of measurement
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            // Take(1) ends each subscription after its first match, so a request
                            // is attached once. The Invoke calls create the subscriptions on the
                            // dispatcher.
                            Observable.FromEventPattern<PropertyChangedEventArgs>(this.Model, "PropertyChanged").Where(f => f.EventArgs.PropertyName == "Measurement").Take(1).ObserveOnDispatcher().Subscribe(f =>
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    Observable.FromEventPattern<PropertyChangedEventArgs>(this.Model, "PropertyChanged").Where(g => g.EventArgs.PropertyName == "MeasurementInProgress").Take(1).ObserveOnDispatcher().Subscribe(g =>
                                    {
                                        // InputRequest is read when the event fires, not when the
                                        // subscription was made, so a clear in between attaches
                                        // null.
                                        Model.Measurement.InputRequest = this.InputRequest?.InputRequest;
                                    });
                                }));
                            });
                        }));
                    }
                    else
                    {
                        // With no measurement running, the request waits for the next
                        // MeasurementInProgress change and is set on the measurement current at
                        // that moment.
                        System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                        {
                            Observable.FromEventPattern<PropertyChangedEventArgs>(this.Model, "PropertyChanged").Where(f => f.EventArgs.PropertyName == "MeasurementInProgress").Take(1).ObserveOnDispatcher().Subscribe(f =>
                            {
                                Model.Measurement.InputRequest = this.InputRequest?.InputRequest;
                            });
                        }));
                    }
                }
                else
                {
                    InputRequest = null;
                }
            }
        }
        catch (Exception ex)
        {
            // Any failure, including a locked or vanished file, is logged and the request cleared.
            App.Log.Error("Creating new GDT test request failed.", ex);
            InputRequest = null;
        }
    }

    /// <summary>
    /// Set once in the constructor. The auto-save and watcher subscriptions stay bound to that
    /// first instance.
    /// </summary>
    public GDTSettingsViewModel GDTSettings
    {
        get
        {
            return _GDTSettings;
        }
        set
        {
            _GDTSettings = value;
            NotifyPropertyChanged("GDTSettings");
        }
    }

    #endregion GDT Properties

    /// <summary>
    /// Only changes of Connected matter here; other connector properties are ignored.
    /// </summary>
    private void Connector_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Connected")
        {
            // Start History Synchronization
            if (this.Model.Connector.Connected)
                this.Model.SynchronizeHistory();

            // Clear Measurement History when connection is lost, in order to save RAM
            if (!this.Model.Connector.Connected)
            {
                this.Model.ClearHistoryBuffer();
            }
        }
    }

    #region USB Monitor

    /// <summary>
    /// The window handle exists only from this point on, so the message hook and the device
    /// registration cannot happen in the constructor.
    /// </summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);

        if (source != null)
        {
            windowHandle = source.Handle;
            // HwndHandler receives every window message and acts only on device-change messages.
            source.AddHook(HwndHandler);
            // Registers the handle with UsbNotification so that device-change messages carrying
            // arrival and removal codes reach the hook.
            UsbNotification.RegisterUsbDeviceNotification(windowHandle);
        }
    }

    /// <summary>
    /// Set in OnSourceInitialized and zero before then.
    /// </summary>
    private IntPtr windowHandle;

    /// <summary>
    /// Sets fixed axes and styles for one plot and attaches a single line series. The vertical axis
    /// runs from 0 to 300 with minor ticks every 50 units. The horizontal axis runs from 0 to 5000
    /// with minor ticks every 1500 units. Major ticks have zero size, and StringFormat " " prints
    /// every label as a blank, so the axes show unlabeled ticks.
    /// </summary>
    private void setupPlot(OxyPlot.Wpf.Plot plot, PlotModel model)
    {
        var verticalAxis = new OxyPlot.Axes.LinearAxis
        {
            Position = OxyPlot.Axes.AxisPosition.Left,
            Minimum = 0,
            Maximum = 300,
            TicklineColor = OxyColor.FromUInt32(0xffB3B2B2u),
            TickStyle = OxyPlot.Axes.TickStyle.Outside,
            MajorTickSize = 0,
            MajorGridlineThickness = 0,
            MinorTickSize = 15,
            AxisTickToLabelDistance = 0,
            MajorStep = 5000,
            MinorGridlineThickness = 0,
            MinorStep = 50,
            MinimumPadding = 0,
            MaximumPadding = 0,
            StringFormat = " ",
        };
        var horizontalAxis = new OxyPlot.Axes.LinearAxis
        {
            Position = OxyPlot.Axes.AxisPosition.Bottom,
            Minimum = 0,
            Maximum = 5000,
            TicklineColor = OxyColor.FromUInt32(0xffB3B2B2u),
            TickStyle = OxyPlot.Axes.TickStyle.Outside,
            MajorTickSize = 0,
            MajorGridlineThickness = 0,
            MinorTickSize = 15,
            AxisTickToLabelDistance = 0,
            MajorStep = 5000,
            MinorGridlineThickness = 0,
            MinorStep = 1500,
            MinimumPadding = 0,
            MaximumPadding = 0,
            StringFormat = " ",
        };

        model.PlotAreaBorderThickness = new OxyThickness(3);
        // FromUInt32 reads ARGB, so the leading 00 makes the 3-unit border fully transparent.
        model.PlotAreaBorderColor = OxyColor.FromUInt32(0x00FFFFFF);
        model.PlotMargins = new OxyThickness(0, 4, 0, 0);

        // The negative bottom margin lets the plot extend 10 units into the space below it.
        plot.Margin = new Thickness(0, 0, 0, -10);

        model.Axes.Add(verticalAxis);
        model.Axes.Add(horizontalAxis);
        // Four separate checks, one per plot control. The arm and brachial plots get red lines,
        // the left ankle yellow and the right ankle green; any other plot gets no series.
        if (plot == plot1)
        {
            model.Series.Add(new OxyPlot.Series.LineSeries() { StrokeThickness = 1.5, Color = OxyColor.FromRgb(220, 35, 35) });
        }
        if (plot == plotBrachial)
        {
            model.Series.Add(new OxyPlot.Series.LineSeries() { StrokeThickness = 1.5, Color = OxyColor.FromRgb(220, 35, 35) });
        }
        if (plot == plot2)
        {
            model.Series.Add(new OxyPlot.Series.LineSeries() { StrokeThickness = 1.5, Color = OxyColor.FromRgb(250, 220, 40) });
        }
        if (plot == plot3)
        {
            model.Series.Add(new OxyPlot.Series.LineSeries() { StrokeThickness = 1.5, Color = OxyColor.FromRgb(30, 170, 30) });
        }

        ((OxyPlot.Wpf.PlotView)plot).Model = model;
    }

    /// <summary>
    /// Arrival and removal messages are queued with BeginInvoke, so the window procedure returns at
    /// once. handled stays false, so the message still reaches default processing and other hooks.
    /// </summary>
    private IntPtr HwndHandler(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
    {
        if (msg == UsbNotification.WmDevicechange)
        {
            switch ((int)wparam)
            {
                case UsbNotification.DbtDeviceremovecomplete:
                    this.Dispatcher.BeginInvoke(new System.Action(Usb_DeviceRemoved));
                    break;

                case UsbNotification.DbtDevicearrival:
                    this.Dispatcher.BeginInvoke(new System.Action(Usb_DeviceAdded));
                    break;

                default:
                    break;
            }
        }
        handled = false;
        return IntPtr.Zero;
    }

    /// <summary>
    /// Connects only when not already connected. The first call passes FirstConnect as it stands,
    /// and every later call passes false.
    /// </summary>
    private void Usb_DeviceAdded()
    {
        if (!this.Model.Connector.Connected)
        {
            this.Model.Connector.Connect(firstConnect: FirstConnect);
            FirstConnect = false;
        }
    }

    /// <summary>
    /// Called for any USB removal. The features are rechecked first, because the removed device may
    /// be a lock. The measuring device is reset only when DetectConnectedDevice finds none.
    /// </summary>
    private void Usb_DeviceRemoved()
    {
        // deactivate pwv and dcbp module services based on available usb guards
        CheckUsbModules();
        if (AbpiMdConnector.DetectConnectedDevice() == null)
        {
            try
            {
                // Closing the port can fail when it is already gone. The error is ignored so that
                // the disconnect below still happens.
                Model.Connector.CloseSerial();
            }
            catch { }
            // set connected accordingly
            if (this.Model.Connector.Connected)
            {
                // The same reset runs whether the connection was up or still being made:
                // disconnect, clear the result and history buffers, start a new measurement.
                this.Model.Connector.Disconnect();
                App.Log.Info("Device disconnected");
                this.Model.ClearResultBuffer();
                this.Model.ClearHistoryBuffer();
                this.Model.NewMeasurement();
            }
            else if (this.Model.Connector.IsConnecting)
            {
                this.Model.Connector.Disconnect();
                App.Log.Info("Device disconnected");
                this.Model.ClearResultBuffer();
                this.Model.ClearHistoryBuffer();
                this.Model.NewMeasurement();
            }
        }
    }

    #endregion USB Monitor

    #region UI Actions

    /// <summary>
    /// Leaves export mode and starts a blank measurement.
    /// </summary>
    private void NewMeasurementButton_MouseUp(object sender, MouseButtonEventArgs e)
    {
        this.Exporting = false;
        this.Model.NewMeasurement();
    }

    /// <summary>
    /// The display text is read first and written back after the error is reset to None. The
    /// message on screen therefore stays while the error state is cleared.
    /// </summary>
    private void ErrorMessage_MouseUp(object sender, MouseButtonEventArgs e)
    {
        string error = this.Model.MeasurementErrorDisplayValue;
        this.Model.MeasurementError = MeasurementErrors.None;
        this.Model.MeasurementErrorDisplayValue = error;
    }

    /// <summary>
    /// The clicked control's Tag holds the MeasurementData. It is loaded into the model and the
    /// measuring tab is shown.
    /// </summary>
    private void HistoryDetailsButton_MouseUp(object sender, MouseButtonEventArgs e)
    {
        this.Model.LoadMeasurement((MeasurementData)((ContentControl)sender).Tag);
        this.Exporting = false;
        this.NavigationControl.SelectedIndex = 0;
    }

    /// <summary>
    /// Copies the chosen image into the application's folder under the roaming application-data
    /// directory and points the institution logo at the copy, not at the original.
    /// </summary>
    private void BrowseLogoButton_MouseUp(object sender, MouseButtonEventArgs e)
    {
        try
        {
            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Title = Localization.Get("ChooseLogoFile"),
                Filter = "Image Files (*.bmp, *.jpg, *.png)|*.bmp;*.jpg;*.png"
            };

            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                string sourceFile = openFileDialog.FileName;

                string fileName = Path.GetFileName(sourceFile);

                DirectoryInfo configInfo = new DirectoryInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GARRIDOR", "AbpiApp"));

                if (!configInfo.Exists)
                {
                    configInfo.Create();
                }

                // Only the file name is kept, so two logos with the same name from different
                // folders replace each other here.
                string destinationFile = Path.Combine(configInfo.FullName, fileName);

                // The chosen file is copied over one of the same name already in the folder, unless
                // it is that file itself.
                if (!string.Equals(Path.GetFullPath(sourceFile), destinationFile, StringComparison.OrdinalIgnoreCase))
                {
                    File.Copy(sourceFile, destinationFile, true);
                }

                // The Institution object is shared, so setting the logo changes it for every
                // document model.
                this.DocumentSampleModel.Institution.Logo = destinationFile;
            }
        }
        catch (Exception ex)
        {
            App.Log.Error("Error loading logo file.", ex);
        }
    }

    /// <summary>
    /// Only TempMeasurementsFolderPath is set here; MeasurementsFolderPath is left as it is.
    /// </summary>
    private void BrowseMeasurementsFolderBtn_MouseUp(object sender, MouseButtonEventArgs e)
    {
        try
        {
            var folderBrowser = new CommonOpenFileDialog { IsFolderPicker = true, Title = Localization.Get("ChooseMeasurementsFolder") };

            var result = folderBrowser.ShowDialog();
            if (result == CommonFileDialogResult.Ok)
            {
                this.Settings.TempMeasurementsFolderPath = folderBrowser.FileName;
            }
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(Localization.Get("MeasurementFolderBrowseError"));
            App.Log.Error("Error selecting measurements folder.", ex);
        }
    }

    private void NavigationControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (this.NavigationControl.SelectedIndex == 2)
        {
            System.Timers.Timer t = new System.Timers.Timer(500);
            t.Elapsed += (s1, e1) =>
            {
                t.Stop();
            };
            t.Start();
        }
        else if (this.NavigationControl.SelectedIndex == 1)
        {
            // Opening tab 1 resets the history filter to null.
            this.Model.MeasurementListFilter = null;
        }
        else if (this.NavigationControl.SelectedIndex == 0)
        {
            this.Exporting = false;
        }
    }

    /// <summary>
    /// Copies the loaded measurement into the document view model that matches its kind, and
    /// renders the plots to temp bitmaps for the PDF. It must run after Model.LoadMeasurement and
    /// after the plots show that measurement, because it saves whatever the plots show at that
    /// moment.
    /// </summary>
    private void UpdateDocumentViewModel()
    {
        CultureInfo invariant = CultureInfo.InvariantCulture;

        // Update DocumentModel with data from the measurement.
        if (!this.Model.Measurement.IsBrachialOnly)
        {
            this.DocumentModel.MeasurementData = this.Model.Measurement;
            this.DocumentModel.Patient = this.Model.Measurement.Patient;
            this.DocumentModel.Measurement.Synchronized = this.Model.Measurement.Synchronized;
            this.DocumentModel.Measurement.DisplayNoCharts = this.Model.Measurement.DisplayNoCharts;

            // Each value passes through IfMeasurementErrorConverter together with the brachial
            // error flag, with a format parameter naming the field.
            string bracialArmSystolic = (string)new IfMeasurementErrorConverter().Convert(new object[] { this.Model.Measurement.EndBrachialPressure.SystolicPressure, this.Model.Measurement.MeasurementErrors.BrachialError }, typeof(string), "{0,3}/Systolic", CultureInfo.CurrentCulture);
            string bracialArmDiastolic = (string)new IfMeasurementErrorConverter().Convert(new object[] { this.Model.Measurement.EndBrachialPressure.DiastolicPressure, this.Model.Measurement.MeasurementErrors.BrachialError }, typeof(string), "{0,3}/Diastolic", CultureInfo.CurrentCulture);
            string bracialHeartRate = (string)new IfMeasurementErrorConverter().Convert(new object[] { this.Model.Measurement.HeartRate, this.Model.Measurement.MeasurementErrors.BrachialError }, typeof(string), "{0,3}/HeartRate", CultureInfo.CurrentCulture);

            // The converted values are strings, and a format such as f0 is ignored for string
            // arguments. This simply joins them, e.g. "120" and "80" into "120/80".
            this.DocumentModel.Measurement.BracialPressure = string.Format("{0:f0}/{1:f0}", bracialArmSystolic, bracialArmDiastolic);
            this.DocumentModel.Measurement.HeartRate = bracialHeartRate;
            // ABI is written with two decimals in the invariant culture, e.g. 0.956 becomes "0.96"
            // with a dot in every UI language.
            this.DocumentModel.Measurement.LeftABPI = this.Model.Measurement.LeftAbpi.ToString("f2", invariant);
            this.DocumentModel.Measurement.RightABPI = this.Model.Measurement.RightAbpi.ToString("f2", invariant);

            // Each array is ordered brachial, left ankle, right ankle. Values are rounded to whole
            // numbers, e.g. 119.6 becomes "120".
            this.DocumentModel.Measurement.DiaPressureMeasurement = new string[] {
            this.Model.Measurement.EndBrachialPressure.DiastolicPressure.ToString("f0", invariant),
            this.Model.Measurement.EndLeftAnklePressure.DiastolicPressure.ToString("f0", invariant),
            this.Model.Measurement.EndRightAnklePressure.DiastolicPressure.ToString("f0", invariant)
        };
            this.DocumentModel.Measurement.SysPressureMeasurement = new string[] {
            this.Model.Measurement.EndBrachialPressure.SystolicPressure.ToString("f0", invariant),
            this.Model.Measurement.EndLeftAnklePressure.SystolicPressure.ToString("f0", invariant),
            this.Model.Measurement.EndRightAnklePressure.SystolicPressure.ToString("f0", invariant)
        };
            this.DocumentModel.Measurement.MeanPressureMeasurement = new string[] {
            this.Model.Measurement.EndBrachialPressure.MeanPressure.ToString("f0", invariant),
            this.Model.Measurement.EndLeftAnklePressure.MeanPressure.ToString("f0", invariant),
            this.Model.Measurement.EndRightAnklePressure.MeanPressure.ToString("f0", invariant)
        };

            this.DocumentModel.Measurement.Timestamp = this.Model.Measurement.MeasureStart;
            this.DocumentModel.Measurement.DisplayNoCharts = this.Model.Measurement.DisplayNoCharts;
            this.DocumentModel.Measurement.DCBP = this.Model.Measurement.DCBP;
            this.DocumentModel.Measurement.SPAMP = this.Model.Measurement.SPAMP;

            // GetTempFileName creates each file, and SaveBitmap then writes an 800 by 800 image on
            // white. The three files hold the arm, left ankle and right ankle charts, in that
            // order.
            string filenameChart1 = System.IO.Path.GetTempFileName();
            string filenameChart2 = System.IO.Path.GetTempFileName();
            string filenameChart3 = System.IO.Path.GetTempFileName();
            int chartSize = 800;

            plot1.SaveBitmap(filenameChart1, chartSize, chartSize, OxyColor.FromRgb(255, 255, 255));
            plot2.SaveBitmap(filenameChart2, chartSize, chartSize, OxyColor.FromRgb(255, 255, 255));
            plot3.SaveBitmap(filenameChart3, chartSize, chartSize, OxyColor.FromRgb(255, 255, 255));

            this.DocumentModel.Measurement.ChartImages = new[] { filenameChart1, filenameChart2, filenameChart3 };
        }
        else
        {
            // The brachial-only document takes single strings instead of arrays, and one chart
            // path from plotBrachial.
            this.DocumentBrachialModel.MeasurementData = this.Model.Measurement;
            this.DocumentBrachialModel.Patient = this.Model.Measurement.Patient;
            this.DocumentBrachialModel.Measurement.Synchronized = this.Model.Measurement.Synchronized;
            this.DocumentBrachialModel.Measurement.DisplayNoCharts = this.Model.Measurement.DisplayNoCharts;

            string bracialArmSystolic = (string)new IfMeasurementErrorConverter().Convert(new object[] { this.Model.Measurement.EndBrachialPressure.SystolicPressure, this.Model.Measurement.MeasurementErrors.BrachialError }, typeof(string), "{0,3}/Systolic", CultureInfo.CurrentCulture);
            string bracialArmDiastolic = (string)new IfMeasurementErrorConverter().Convert(new object[] { this.Model.Measurement.EndBrachialPressure.DiastolicPressure, this.Model.Measurement.MeasurementErrors.BrachialError }, typeof(string), "{0,3}/Diastolic", CultureInfo.CurrentCulture);
            this.DocumentBrachialModel.Measurement.BracialPressure = string.Format("{0:f0}/{1:f0}", bracialArmSystolic, bracialArmDiastolic);
            string bracialHeartRate = (string)new IfMeasurementErrorConverter().Convert(new object[] { this.Model.Measurement.HeartRate, this.Model.Measurement.MeasurementErrors.BrachialError }, typeof(string), "{0,3}/HeartRate", CultureInfo.CurrentCulture);
            this.DocumentBrachialModel.Measurement.HeartRate = bracialHeartRate;

            this.DocumentBrachialModel.Measurement.DiaPressureMeasurement = this.Model.Measurement.EndBrachialPressure.DiastolicPressure.ToString("f0", invariant);
            this.DocumentBrachialModel.Measurement.SysPressureMeasurement = this.Model.Measurement.EndBrachialPressure.SystolicPressure.ToString("f0", invariant);
            this.DocumentBrachialModel.Measurement.MeanPressureMeasurement = this.Model.Measurement.EndBrachialPressure.MeanPressure.ToString("f0", invariant);
            this.DocumentBrachialModel.Measurement.Timestamp = this.Model.Measurement.MeasureStart;
            this.DocumentBrachialModel.Measurement.DisplayNoCharts = this.Model.Measurement.DisplayNoCharts;
            this.DocumentBrachialModel.Measurement.DCBP = this.Model.Measurement.DCBP;
            this.DocumentBrachialModel.Measurement.SPAMP = this.Model.Measurement.SPAMP;

            string filenameChart1 = System.IO.Path.GetTempFileName();

            plotBrachial.SaveBitmap(filenameChart1, 800, 800, OxyColor.FromRgb(255, 255, 255));

            this.DocumentBrachialModel.Measurement.ChartImages = filenameChart1;
        }

        // The PWV values are written to DocumentModel for both kinds of measurement.
        this.DocumentModel.baPWV = this.Model.Measurement.PWVData.baPWVValue;
        this.DocumentModel.cfPWV = this.Model.Measurement.PWVData.PWVValue;

        // Assigning raises PropertyChanged, so the view reads CurrentDocumentModel again and gets
        // the model that matches the measurement.
        this.CurrentDocumentModel = this.DocumentModel;
    }

    /// <summary>
    /// Refreshes the document data, switches to tab 2 and builds a new report for the loaded
    /// measurement.
    /// </summary>
    private void ExportPdfButton_MouseUp(object sender, MouseButtonEventArgs e)
    {
        UpdateDocumentViewModel();
        this.NavigationControl.SelectedIndex = 2;
        GenerateNewReport(this.Model.Measurement);
    }

    private void ExportXls_MouseUp(object sender, MouseButtonEventArgs e)
    {
        SaveFileDialog saveFileDialog = new SaveFileDialog
        {
            Title = Localization.Get("ChooseReportFileName"),
            Filter = "Excel Workbook (*.xls)|*.xls",
        };

        if (saveFileDialog.ShowDialog().GetValueOrDefault())
        {
            // Exports the whole MeasurementList, not only the filtered view.
            ExcelGenerator.Export(this.Model.MeasurementList, saveFileDialog.FileName);
        }
    }

    /// <summary>
    /// After confirmation, deletes the stored file of each measurement and empties the list and the
    /// filter. It also resets the sync time and removes the saved language, so the next start uses
    /// "engb".
    /// </summary>
    private void ClearHistory_MouseUp(object sender, MouseButtonEventArgs e)
    {
        if (System.Windows.MessageBox.Show(Localization.Get("HistoryDeletePrompt"), Localization.Get("HistoryDeleteTitle"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            foreach (MeasurementData m in this.Model.MeasurementList)
            {
                DataSerializer.RemoveObject(m, m.Id, "");
            }
            this.Model.MeasurementList.Clear();
            this.Model.MeasurementListFilter = "";
            this.Model.LastSynchronizationTime = null;
            DataSerializer.RemoveObject<string>("language");
        }
    }

    /// <summary>
    /// Uses the Windows Forms print dialog. Nothing is printed when the dialog is cancelled.
    /// </summary>
    private void PrintButtonReport_MouseUp(object sender, MouseButtonEventArgs e)
    {
        using (System.Windows.Forms.PrintDialog dialog = new System.Windows.Forms.PrintDialog { UseEXDialog = true })
        {
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (!this.Model.Measurement.IsBrachialOnly)
                {
                    DocumentGenerator.PrintDocument(this.DocumentModel, dialog.PrinterSettings);
                }
                else
                {
                    DocumentGenerator.PrintDocument(this.DocumentBrachialModel, dialog.PrinterSettings);
                }
            }
        }
    }

    /// <summary>
    /// Saves the simple document, chosen by IsBrachialOnly, to the picked path and leaves export
    /// mode.
    /// </summary>
    private void ExportPdfReport_MouseUp(object sender, MouseButtonEventArgs e)
    {
        SaveFileDialog saveFileDialog = new SaveFileDialog
        {
            Title = Localization.Get("ChooseReportFileName"),
            Filter = "PDF File (*.pdf)|*.pdf",
        };

        if (saveFileDialog.ShowDialog().GetValueOrDefault())
        {
            if (!this.Model.Measurement.IsBrachialOnly)
            {
                DocumentGenerator.SavePdf(this.DocumentModel, saveFileDialog.FileName);
            }
            else
            {
                DocumentGenerator.SavePdf(this.DocumentBrachialModel, saveFileDialog.FileName);
            }
            this.Exporting = false;
        }
    }

    private void HistoryExportButton_MouseUp(object sender, MouseButtonEventArgs e)
    {
        this.Model.LoadMeasurement((MeasurementData)((ContentControl)sender).Tag);
        // Layout is forced on all plots after loading, so they are laid out for the loaded data
        // before UpdateDocumentViewModel saves them as bitmaps.
        plotBrachial.UpdateLayout(); plot1.UpdateLayout(); plot2.UpdateLayout(); plot3.UpdateLayout();
        ExportPdfButton_MouseUp(sender, e);
    }

    /// <summary>
    /// The item is taken from the control's DataContext. Anything whose exact type is not
    /// MeasurementData is ignored, subclasses included.
    /// </summary>
    private void DeleteEntry_MouseUp(object sender, MouseButtonEventArgs e)
    {
        var entry = ((ContentControl)sender).DataContext;
        if (entry.GetType() != typeof(MeasurementData)) return;

        MeasurementData m = (MeasurementData)entry;
        // The measurement is removed from both lists and from storage. PropertyChanged for
        // FilteredMeasurementList is raised on this window, not on the model.
        this.Model.MeasurementList.Remove(m);
        this.Model.FilteredMeasurementList.Remove(m);

        DataSerializer.RemoveObject(m, m.Id, "");

        NotifyPropertyChanged("FilteredMeasurementList");
    }

    /// <summary>
    /// Loads each filtered measurement into the model in turn and recalculates its DCBP, then saves
    /// every measurement of the full list. The last filtered measurement stays loaded.
    /// </summary>
    private void RecalculateAllEntries_MouseUp(object sender, MouseButtonEventArgs e)
    {
        foreach (MeasurementData f in this.Model.FilteredMeasurementList)
        {
            this.Model.LoadMeasurement(f);
            this.Model.Measurement.CalculateDCBP(false);
        }
        foreach (MeasurementData measurement in this.Model.MeasurementList)
        {
            DataSerializer.SaveObject(measurement, measurement.Id, LoginSettings.UserName);
        }
        NotifyPropertyChanged("FilteredMeasurementList");

        System.Windows.MessageBox.Show("Calculations done");
    }

    /// <summary>
    /// Does one step of RecalculateAllEntries and saves only the clicked measurement.
    /// </summary>
    private void RecalculateEntry_MouseUp(object sender, MouseButtonEventArgs e)
    {
        this.Model.LoadMeasurement((MeasurementData)((ContentControl)sender).Tag);
        this.Model.Measurement.CalculateDCBP(false);
        DataSerializer.SaveObject((MeasurementData)((ContentControl)sender).Tag, ((MeasurementData)((ContentControl)sender).Tag).Id, LoginSettings.UserName);
        NotifyPropertyChanged("FilteredMeasurementList");
    }

    private void StartMeasurementTest(object sender, MouseButtonEventArgs e)
    {
    }

    /// <summary>
    /// Deletes the GDT input file and clears the pending request. An IOException, such as a locked
    /// file, clears the request and shows an error. Any other exception is ignored and the request
    /// stays.
    /// </summary>
    private void GDTClearButton_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            FileInfo fileInfo = new FileInfo(GDTSettings.InputFilePath);

            if (fileInfo.Exists)
            {
                fileInfo.Delete();
            }

            InputRequest = null;
        }
        catch (IOException)
        {
            InputRequest = null;
            System.Windows.MessageBox.Show(Localization.Get("GDTInputFileError"));
        }
        catch
        {
            // ignored
        }
    }

    private void TryGDTUpload_MouseUp(object sender, MouseButtonEventArgs e)
    {
    }

    /// <summary>
    /// Switches to tab 2 and settings subpage 1, unless a measurement is running.
    /// </summary>
    private void GDTStatusBarItem_MouseUp(object sender, MouseButtonEventArgs e)
    {
        if (!Model.MeasurementInProgress)
        {
            NavigationControl.SelectedIndex = 2;
            SettingsNavigationControl.SelectedIndex = 1;
        }
    }

    private void GDTStartButton_Click(object sender, RoutedEventArgs e)
    {
        StartMeasurement();
    }

    /// <summary>
    /// Writes the GDT reply for the first measurement that is unsynced and has a request; any
    /// others wait for a later call. UploadToGDT always runs on the UI thread, since it loads the
    /// model and renders the plots.
    /// </summary>
    private void TrySync(bool Synchronous = false)
    {
        MeasurementData measurementToSync = Model.MeasurementList.FirstOrDefault(e => e.HasNotBeenGDTSynced && e.InputRequest != null);

        if (measurementToSync != null)
        {
            if (!Synchronous)
            {
                // The asynchronous path starts a new thread that blocks on Invoke, so the caller,
                // such as a watcher thread, returns at once. Exceptions on that thread are
                // swallowed.
                new Thread(() =>
                        {
                            try
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                                {
                                    UploadToGDT(measurementToSync, true);
                                }));
                            }
                            catch (Exception)
                            { }
                        }).Start();
            }
            else
            {
                // Invoke waits until the upload has finished. When called from the UI thread, it
                // runs the action directly.
                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                         {
                             UploadToGDT(measurementToSync, true);
                         }));
            }
        }
    }

    // starts measurement
    private void StartMeasurement()
    {
        // MeasurementStarting blocks a second start before MeasurementInProgress is set, for
        // example when both the GDT start button and the start button are used.
        if (Model != null && Model.Connector != null && !Model.MeasurementStarting && !Model.MeasurementInProgress)
        {
            Model.MeasurementStarting = true;
            Model.Connector.StartMeasurement();
        }
    }

    private void StartButton_Click(object sender, RoutedEventArgs e)
    {
        StartMeasurement();
    }

    private void LoginButton_Click(object sender, RoutedEventArgs e)
    {
        // The login runs on a pool task, and UserLoggedIn marshals back to the dispatcher.
        Task.Factory.StartNew(() => mRECORDSExtensions.Login(LoginSettings));
    }

    private void LogoutButton_Click(object sender, RoutedEventArgs e)
    {
        mRECORDSExtensions.Logout(LoginSettings);
    }

    /// <summary>
    /// Logs in locally when this installation was put offline before. It adds a random 32-character
    /// hex token valid for 7 days and raises the login event. Without saved settings, or with
    /// offline off, login page 2 is shown.
    /// </summary>
    private void RequestOfflineTab_Click(object sender, RoutedEventArgs e)
    {
        var c = DataSerializer.ConvertOnlineSettings() ?? DataSerializer.LoadFileOrDefault<OnlineSettingsModel>(silent: true);

        if (c == null)
        {
            LoginSettings.SelectedIndex = 2;
            return;
        }
        else
        {
            if (c.HasBeenPutOffline)
            {
                LoginSettings.CanBePutOffline = true;
                LoginSettings.HasBeenPutOffline = c.HasBeenPutOffline;
                string userToken = System.Guid.NewGuid().ToString().Replace("-", "");
                DateTime tokenExpires = DateTime.Now.AddDays(7);
                LoginSettings.AddUserToken(c.UserName, userToken, tokenExpires, true);
                LoginSettings.OnUserLoggedIn();
            }
            else
            {
                LoginSettings.SelectedIndex = 2;
            }
        }
    }

    /// <summary>
    /// Requires a valid offline code. It logs in locally with a random token valid for 7 days,
    /// saves settings with offline on and the user name, and allows offline mode from then on.
    /// </summary>
    private void GoOfflineButton_Click(object sender, RoutedEventArgs e)
    {
        if (LoginSettings.GoingOfflineViewModel.OfflineCodeValid)
        {
            OnlineSettingsModel offlineSettings = new OnlineSettingsModel();
            System.Random random = new System.Random();
            offlineSettings.HasBeenPutOffline = true;
            offlineSettings.UserName = LoginSettings.GoingOfflineViewModel.UserName;
            LoginSettings.UserName = LoginSettings.GoingOfflineViewModel.UserName;
            string userToken = System.Guid.NewGuid().ToString().Replace("-", "");
            DateTime tokenExpires = DateTime.Now.AddDays(7);
            LoginSettings.AddUserToken(LoginSettings.UserName, userToken, tokenExpires, true);
            LoginSettings.OnUserLoggedIn();

            offlineSettings.Garbage = new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 30)
                                .Select(s => s[random.Next(s.Length)]).ToArray());

            DataSerializer.SaveObject(offlineSettings, null);

            LoginSettings.HasBeenPutOffline = true;
            LoginSettings.CanBePutOffline = true;
        }
    }

    /// <summary>
    /// Shows login page 3.
    /// </summary>
    private void RegisterFormOpen_Click(object sender, RoutedEventArgs e)
    {
        LoginSettings.SelectedIndex = 3;
    }

    /// <summary>
    /// Logs out and returns to login page 0.
    /// </summary>
    private void CancelRegistrationButton_Click(object sender, RoutedEventArgs e)
    {
        mRECORDSExtensions.Logout(LoginSettings);
        LoginSettings.SelectedIndex = 0;
    }

    private void CancelAction_Click(object sender, RoutedEventArgs e)
    {
        mRECORDSExtensions.Logout(LoginSettings);
        LoginSettings.SelectedIndex = 0;
    }

    /// <summary>
    /// Steps the registration back one page. On the first page it logs out instead.
    /// </summary>
    private void RegistrationBackButton_Click(object sender, RoutedEventArgs e)
    {
        if (LoginSettings.RegistrationViewModel.SelectedIndex > 0)
            LoginSettings.RegistrationViewModel.SelectedIndex--;
        else
            mRECORDSExtensions.Logout(LoginSettings);
    }

    private void RegistrationCancelButton_Click(object sender, RoutedEventArgs e)
    {
        mRECORDSExtensions.Logout(LoginSettings);
        LoginSettings.SelectedIndex = 0;
    }

    /// <summary>
    /// Proceeds only with a selected working group and when GetUnknownPatient returns true. It then
    /// saves settings with offline off and shows login page 1.
    /// </summary>
    private void ConfirmWorkingGroupButton_Click(object sender, RoutedEventArgs e)
    {
        if (LoginSettings.WorkingGroupViewModel.SelectedWorkingGroup != null && mRECORDSExtensions.GetUnknownPatient(LoginSettings))
        {
            var offlineSettings = new OnlineSettingsModel();
            System.Random random = new System.Random();
            offlineSettings.HasBeenPutOffline = false;
            offlineSettings.Garbage = new string(Enumerable.Repeat("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 30).Select(s => s[random.Next(s.Length)]).ToArray());

            DataSerializer.SaveObject(offlineSettings, null);

            LoginSettings.SelectedIndex = 1;
            LoginSettings.HasBeenPutOffline = false;
            LoginSettings.CanBePutOffline = true;
        }
    }

    /// <summary>
    /// Going back from the working-group selection is a logout.
    /// </summary>
    private void WorkingGroupSelectBackButton_Click(object sender, RoutedEventArgs e)
    {
        this.LogoutButton_Click(sender, e);
    }

    /// <summary>
    /// Opens the link's absolute URI with the shell's default handler. Marking the event handled
    /// stops the window from navigating itself.
    /// </summary>
    private void openmRECORDS(object sender, RequestNavigateEventArgs e)
    {
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
        e.Handled = true;
    }

    /// <summary>
    /// Shares its body with the routed-event version below: back to login page 0 with a fresh
    /// offline view model. Offline mode is left only when internet is available.
    /// </summary>
    private void StatusBarLogin_Click(object sender, MouseButtonEventArgs e)
    {
        LoginSettings.SelectedIndex = 0;
        LoginSettings.GoingOfflineViewModel = new GoingOfflineViewModel();
        if (LoginSettings.HasInternet)
            LoginSettings.HasBeenPutOffline = false;
    }

    private void StatusBarLogin_Click(object sender, RoutedEventArgs e)
    {
        LoginSettings.SelectedIndex = 0;
        LoginSettings.GoingOfflineViewModel = new GoingOfflineViewModel();
        if (LoginSettings.HasInternet)
            LoginSettings.HasBeenPutOffline = false;
    }

    /// <summary>
    /// PWV needs the PWV lock. While the dialog is open, every PWVData change is saved at once, and
    /// the subscription is disposed on both exits. Example: ABI values 0.85 and 0.70 add the
    /// both-below-0.9 sentence to the message; 0.85 and 1.10 show only the localized text.
    /// </summary>
    private void CalculatePWV_MouseUp(object sender, MouseButtonEventArgs e)
    {
        if (!Locks.CheckCredentials(Locks.LockType.PWV_USB, null))
        {
            System.Windows.MessageBox.Show(Localization.Get("PWVUsbRequired"));
            return;
        }
        var data = (MeasurementData)((ContentControl)sender).Tag;
        var calcChange = Observable
            .FromEventPattern<PropertyChangedEventArgs>(data.PWVData, "PropertyChanged")
            .SubscribeOnDispatcher()
            .Subscribe((f) =>
            {
                DataSerializer.SaveObject(data, data.Id, LoginSettings.UserName);
            });
        string error = string.Empty;
        if (!data.CanCalculatePWV)
        {
            if (data.LeftAbpi < 0.9 && data.RightAbpi < 0.9)
            {
                error = Environment.NewLine + "As both ABI values are lower than 0.9 or missing, a dependable result PWV value cannot be calculated.";
            }
            System.Windows.MessageBox.Show(Localization.Get("PWVInsufficientData") + error);
            calcChange.Dispose();
            return;
        }
        PWVDialog pwv = new PWVDialog(data);
        pwv.ShowDialog();
        // Results are shown with two decimals in the current culture, e.g. 8.456 as "8.46" or
        // "8,46".
        if (pwv.DialogResult.GetValueOrDefault())
        {
            System.Windows.MessageBox.Show(Localization.Get("PWVCalculationSuccessful") + " " +
                Environment.NewLine + Environment.NewLine +
                Localization.Get("PWVEstimatedcfPWV") + ": " + data.PWVData.PWVValue.Value.ToString("N2") + ". " + Environment.NewLine +
                Localization.Get("PWVbaPWV") + ": " + data.PWVData.baPWVValue.Value.ToString("N2") + ".");
        }
        calcChange.Dispose();
    }

    /// <summary>
    /// Recalculates DCBP for the clicked measurement and saves it for the current user.
    /// </summary>
    private void CalculateDCBP_MouseUp(object sender, MouseButtonEventArgs e)
    {
        var data = (MeasurementData)((ContentControl)sender).Tag;

        data.CalculateDCBP(false);
        DataSerializer.SaveObject(data, data.Id, LoginSettings.UserName);
    }

    private void SetFirstRightAbi_Click(object sender, RoutedEventArgs e)
    {
    }

    #endregion UI Actions

    #region Report generation

    /// <summary>
    /// Report metadata shown in the report editor. GenerateNewReport and ViewReport replace it.
    /// </summary>
    private ReportMetadataViewModel reportUserInterfaceViewModel = new ReportMetadataViewModel();

    public ReportMetadataViewModel ReportUserInterfaceViewModel
    {
        get
        {
            return reportUserInterfaceViewModel;
        }
        set
        {
            reportUserInterfaceViewModel = value;
            NotifyPropertyChanged("ReportUserInterfaceViewModel");
        }
    }

    /// <summary>
    /// Rebuilt on every metadata change by the handler in GenerateNewReport. Both advanced report
    /// pages are given the same instance.
    /// </summary>
    public PrintoutFormViewModel PrintoutFormViewModel
    {
        get
        {
            return printoutFormViewModel;
        }
        set
        {
            printoutFormViewModel = value;
            NotifyPropertyChanged("PrintoutFormViewModel");
        }
    }

    public PrintoutFormViewModel SampleDocumentViewModel
    {
        get
        {
            return sampleDocumentViewModel;
        }
        set
        {
            sampleDocumentViewModel = value;
            NotifyPropertyChanged("SampleDocumentViewModel");
        }
    }

    /// <summary>
    /// With null, it resets the editor to a blank report that lists all non-brachial measurements.
    /// Otherwise it builds a report around the given measurement, picks the type and default
    /// options, creates the printout and subscribes to rebuild it on every change.
    /// </summary>
    private void GenerateNewReport(MeasurementData Measurement)
    {
        if (Measurement == null)
        {
            this.ReportUserInterfaceViewModel = new ReportMetadataViewModel()
            {
                MeasurementDescription = this.Model.Measurement.Description,
                MeasurementList = new ReportMeasurementDataSelectionViewModel(this.Model.MeasurementList.Where(f => !f.IsBrachialOnly).Select(f => new ReportMeasurementData(f))),
                ICDDiagnoses = new ICDDiagnosesViewModel(true),
                OperatorName = this.Model.Measurement.Physician,
                ReportSymptoms = new ReportSymptomsViewModel(true),
                RiskFactors = new RiskFactorsViewModel(new RiskFactorsModel())
            };
            return;
        }

        this.ReportUserInterfaceViewModel = new ReportMetadataViewModel()
        {
            MeasurementDescription = Measurement.Description,
            MeasurementList = new ReportMeasurementDataSelectionViewModel(this.Model.MeasurementList.Where(f => !f.IsBrachialOnly).Select(f => new ReportMeasurementData(f))),
            ICDDiagnoses = new ICDDiagnosesViewModel(true),
            OperatorName = Measurement.Physician,
            ReportSymptoms = new ReportSymptomsViewModel(true),
            RiskFactors = new RiskFactorsViewModel(new RiskFactorsModel()),
        };
        // The list holds only non-brachial measurements, so a brachial-only measurement is wrapped
        // on its own. Otherwise the list entry with the same Id is used, and First throws if none
        // matches.
        this.ReportUserInterfaceViewModel.LeftArmMeasurement = (Measurement.IsBrachialOnly) ? new ReportMeasurementData(Measurement) { IsLeftArmMeasurement = true } : this.ReportUserInterfaceViewModel.MeasurementList.List.First(f => f.Id == Measurement.Id);

        // The flag is set on the list entry itself, which LeftArmMeasurement now references too.
        if (!Measurement.IsBrachialOnly)
        {
            (this.ReportUserInterfaceViewModel.MeasurementList.List).First(f => f.Id == Measurement.Id).IsLeftArmMeasurement = true;
        }

        ReportUserInterfaceViewModel.ReportId = Guid.NewGuid();
        // Brachial-only measurements always get type 2. Others take the global default type and
        // its default options.
        if (Measurement.IsBrachialOnly)
        {
            ReportUserInterfaceViewModel.ReportType = new ReportType() { Value = 2 };
        }
        else
        {
            ReportUserInterfaceViewModel.ReportType = AbpiMdApp.Settings.GlobalAppSettings.DefaultReportType;
            SetDefaultOptions(ReportUserInterfaceViewModel);
        }
        // The handler below rebuilds the printout only while IsInitialized is true and the archive
        // is not shown.
        ReportUserInterfaceViewModel.IsInitialized = true;
        PrintoutFormViewModel = new PrintoutFormViewModel(ReportUserInterfaceViewModel, DocumentModel.Institution, ReportUserInterfaceViewModel?.ReportId, PrintoutFormViewModel?.MeasurementCharts);
        // Applying the options for a new type changes further properties, and each change raises
        // this handler again and rebuilds the printout. The ReportId and charts of the previous
        // printout are carried over.
        ReportUserInterfaceViewModel.PropertyChanged += (s, par) =>
        {
            if (par.PropertyName == "ReportType")
            {
                SetDefaultOptions(ReportUserInterfaceViewModel);
            }

            if (ReportUserInterfaceViewModel.IsInitialized && !ReportUserInterfaceViewModel.ShowArchive)
            {
                PrintoutFormViewModel = new PrintoutFormViewModel(ReportUserInterfaceViewModel, DocumentModel.Institution, PrintoutFormViewModel?.ReportMetadata?.ReportId, PrintoutFormViewModel?.MeasurementCharts);
                AdvancedReport_Page1.Model = PrintoutFormViewModel;
                AdvancedReport_Page2.Model = PrintoutFormViewModel;
            }
        };
    }

    /// <summary>
    /// Option table per type. Type 0 prints graphs and the reference scale only. Type 1 prints
    /// everything, with DCBP and PWV only when the feature is enabled globally and the dominant-arm
    /// measurement can be calculated. Type 2 prints graphs and PWV. Any other value leaves the
    /// options unchanged.
    /// </summary>
    private void SetDefaultOptions(ReportMetadataViewModel report)
    {
        switch (report.ReportType.Value)
        {
            case 0:
                {
                    report.PrintDCBP = false;
                    report.PrintGraphs = true;
                    report.PrintICDDiagnosis = false;
                    report.PrintPWV = false;
                    report.PrintReferenceScale = true;
                    report.PrintRiskFactors = false;
                    report.PrintSymptoms = false;
                }
                break;

            case 1:
                {
                    // The ?. chain with ?? false treats a missing dominant-arm measurement as not
                    // calculable.
                    report.PrintDCBP = (AbpiMdApp.Settings.GlobalAppSettings.DCBPEnabled && (report?.DominantArmMeasurement?.CanCalculateDCBP ?? false));
                    report.PrintGraphs = true;
                    report.PrintICDDiagnosis = true;
                    report.PrintPWV = (AbpiMdApp.Settings.GlobalAppSettings.PWVEnabled && (report?.DominantArmMeasurement?.CanCalculatePWV ?? false));
                    report.PrintReferenceScale = true;
                    report.PrintRiskFactors = true;
                    report.PrintSymptoms = true;
                }
                break;

            case 2:
                {
                    report.PrintDCBP = false;
                    report.PrintGraphs = true;
                    report.PrintICDDiagnosis = false;
                    report.PrintPWV = true;
                    report.PrintReferenceScale = false;
                    report.PrintRiskFactors = false;
                    report.PrintSymptoms = false;
                }
                break;
        }
    }

    /// <summary>
    /// Saves the report, keeping any Id and creation time from earlier saves, and adds it to the
    /// top of the archive once. It then prints by type.
    /// </summary>
    private void PrintReport_Click(object sender, RoutedEventArgs e)
    {
        ReportUserInterfaceViewModel.ReportId = ReportUserInterfaceViewModel.ReportId ?? Guid.NewGuid();
        ReportUserInterfaceViewModel.CreatedAt = ReportUserInterfaceViewModel.CreatedAt ?? DateTime.Now;
        ReportUserInterfaceViewModel.HasBeenSaved = true;
        DataSerializer.SaveObject(ReportUserInterfaceViewModel, ReportUserInterfaceViewModel.ReportId, LoginSettings.UserName);
        // Auto width makes ProblematicColumn size to its content.
        this.ProblematicColumn.Width = new GridLength(1.0, GridUnitType.Auto);

        if (!ReportsArchive.List.Any(f => f.ReportId == ReportUserInterfaceViewModel.ReportId))
        {
            ReportsArchive.List.Insert(0, ReportUserInterfaceViewModel);
        }

        switch (ReportUserInterfaceViewModel.ReportType.Value)
        {
            case 0:
                StandardReport.Print(null);
                break;

            case 1:
                // Type 1 prints two pages. The dialog returned for page 1 is reused for page 2, so
                // the printer is chosen once. A null return skips page 2.
                System.Windows.Controls.PrintDialog printDialog = AdvancedReport_Page1.Print(null);
                if (printDialog != null)
                {
                    AdvancedReport_Page2.Print(printDialog);
                }
                break;

            case 2:
                BpReport.Print(null);
                break;
        }
    }

    /// <summary>
    /// Saves and archives the report the same way as PrintReport_Click, then writes a PDF. Types 0
    /// and 2 use their control's own export. Type 1 is laid out as a two-page XPS document in
    /// memory and converted with PdfSharp.Xps.
    /// </summary>
    private void PrintPDF_Click(object sender, MouseButtonEventArgs e)
    {
        ReportUserInterfaceViewModel.ReportId = ReportUserInterfaceViewModel.ReportId ?? Guid.NewGuid();
        ReportUserInterfaceViewModel.CreatedAt = ReportUserInterfaceViewModel.CreatedAt ?? DateTime.Now;
        ReportUserInterfaceViewModel.HasBeenSaved = true;
        DataSerializer.SaveObject(ReportUserInterfaceViewModel, ReportUserInterfaceViewModel.ReportId, LoginSettings.UserName);
        this.ProblematicColumn.Width = new GridLength(1.0, GridUnitType.Auto);

        if (!ReportsArchive.List.Any(f => f.ReportId == ReportUserInterfaceViewModel.ReportId))
        {
            ReportsArchive.List.Insert(0, ReportUserInterfaceViewModel);
        }

        switch (ReportUserInterfaceViewModel.ReportType.Value)
        {
            case 0:
                StandardReport.PrintToPDF("", Model.Measurement?.ReportFileName);
                break;

            case 1:
                int A4XPSPagePixelWidth = 728;
                double A4XPSPagePixelHeight = 1104; //Smaller than logical size to avoid page breaks on generating XPS.

                var saveFileDialog = new SaveFileDialog
                {
                    CheckPathExists = true,
                    DefaultExt = "*.pdf",
                    Filter = "Adobe Acrobat File|*.pdf",
                    FileName = Model.Measurement?.ReportFileName,
                };

                if (saveFileDialog.ShowDialog() == true)
                {
                    try
                    {
                        MemoryStream memoryStream = new MemoryStream();
                        Package package = Package.Open(memoryStream, FileMode.Create);
                        FixedDocument fixedDocument = new FixedDocument();
                        System.Windows.Xps.Packaging.XpsDocument xpsDocument = new System.Windows.Xps.Packaging.XpsDocument(package);
                        XpsDocumentWriter xpsDocumentWriter = System.Windows.Xps.Packaging.XpsDocument.CreateXpsDocumentWriter(xpsDocument);

                        // Each page is a new control on the same printout model. It is measured
                        // and arranged at 728 by 1104, which lays it out without it being in the
                        // window's visual tree.
                        PrintoutFormAdvanced_Page1 printoutFormAdvanced_Page1 = new PrintoutFormAdvanced_Page1() { Model = PrintoutFormViewModel };
                        printoutFormAdvanced_Page1.InvalidateVisual();
                        // A null name makes the page's bindings read all properties again.
                        printoutFormAdvanced_Page1.NotifyPropertyChanged(null);

                        printoutFormAdvanced_Page1.Height = A4XPSPagePixelHeight; //Must match FixedPage width and height to eliminate a spurious  blank page
                        printoutFormAdvanced_Page1.Width = A4XPSPagePixelWidth;
                        printoutFormAdvanced_Page1.Measure(new System.Windows.Size(A4XPSPagePixelWidth, A4XPSPagePixelHeight));
                        printoutFormAdvanced_Page1.Arrange(new System.Windows.Rect(0, 0, A4XPSPagePixelWidth, A4XPSPagePixelHeight));
                        printoutFormAdvanced_Page1.UpdateLayout();
                        PageContent pageOne = new PageContent();
                        // The fixed page is 768 wide: the 728-wide content plus 20 on each side.
                        FixedPage fixedPageOne = new FixedPage
                        {
                            Width = A4XPSPagePixelWidth + 40,
                            Height = A4XPSPagePixelHeight,
                            Margin = new Thickness(20, 0, 20, 0),
                            ClipToBounds = false
                        }; //Margins added to prevent clipping
                        fixedPageOne.Children.Add(printoutFormAdvanced_Page1);
                        (pageOne as IAddChild).AddChild(fixedPageOne);
                        fixedDocument.Pages.Add(pageOne);

                        PrintoutFormAdvanced_Page2 printoutFormAdvanced_Page2 = new PrintoutFormAdvanced_Page2() { Model = PrintoutFormViewModel };
                        printoutFormAdvanced_Page2.InvalidateVisual();
                        printoutFormAdvanced_Page2.NotifyPropertyChanged(null);

                        printoutFormAdvanced_Page2.Height = A4XPSPagePixelHeight; //Must match FixedPage width and height to eliminate a spurious  blank page
                        printoutFormAdvanced_Page2.Width = A4XPSPagePixelWidth;
                        printoutFormAdvanced_Page2.Measure(new System.Windows.Size(A4XPSPagePixelWidth, A4XPSPagePixelHeight));
                        printoutFormAdvanced_Page2.Arrange(new System.Windows.Rect(0, 0, A4XPSPagePixelWidth, A4XPSPagePixelHeight));
                        printoutFormAdvanced_Page2.UpdateLayout();
                        PageContent pageTwo = new PageContent();
                        FixedPage fixedPageTwo = new FixedPage
                        {
                            Width = A4XPSPagePixelWidth + 40,
                            Height = A4XPSPagePixelHeight,
                            Margin = new Thickness(20, 0, 20, 0),
                            ClipToBounds = false
                        }; //Margins added to prevent clipping
                        fixedPageTwo.Children.Add(printoutFormAdvanced_Page2);
                        (pageTwo as IAddChild).AddChild(fixedPageTwo);
                        fixedDocument.Pages.Add(pageTwo);

                        xpsDocumentWriter.Write(fixedDocument);
                        xpsDocument.Close(); //Make sure document writer closes before writing to PDF
                        package.Close(); //Make sure package writer closes before writing to PDF

                        PdfSharp.Xps.XpsModel.XpsDocument xpsDocumentSave = PdfSharp.Xps.XpsModel.XpsDocument.Open(memoryStream);
                        // Converts the in-memory XPS into the chosen PDF file. Any failure in the
                        // whole block shows one localized error.
                        PdfSharp.Xps.XpsConverter.Convert(xpsDocumentSave, saveFileDialog.FileName, 0);
                    }
                    catch (Exception)
                    {
                        System.Windows.MessageBox.Show(Localization.Get("CouldNotSaveFile"));
                    }
                }
                break;

            case 2:
                BpReport.PrintToPDF("", Model.Measurement?.ReportFileName);
                break;
        }
    }

    /// <summary>
    /// The archived entry's values are copied into a new view model, so the report shown is a
    /// separate object from the archive entry. The printout is rebuilt without charts.
    /// </summary>
    private void ViewReport_MouseUp(object sender, MouseButtonEventArgs e)
    {
        var ctrl = sender as ContentControl;
        ReportMetadataViewModel rep = new ReportMetadataViewModel();
        Extensions.EntityHelper<ReportMetadataViewModel, ReportMetadataViewModel>.Copy(ctrl.Tag as ReportMetadataViewModel, rep);
        ReportUserInterfaceViewModel = rep;
        PrintoutFormViewModel = new PrintoutFormViewModel(ReportUserInterfaceViewModel, DocumentModel.Institution, ReportUserInterfaceViewModel?.ReportId, null);
        AdvancedReport_Page1.Model = PrintoutFormViewModel;
        AdvancedReport_Page2.Model = PrintoutFormViewModel;

        this.ProblematicColumn.Width = new GridLength(1.0, GridUnitType.Auto);
    }

    /// <summary>
    /// Deletes the stored report file by its Id, then removes the entry from the archive list. A
    /// failure while removing it from the list is ignored.
    /// </summary>
    private void DeleteReportEntry_MouseUp(object sender, MouseButtonEventArgs e)
    {
        ReportMetadataViewModel report = (sender as ContentControl).Tag as ReportMetadataViewModel;
        DataSerializer.RemoveObject<ReportMetadataViewModel>(report.ReportId.ToString(), "");
        try
        {
            ReportsArchive.List.Remove(report);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns the editor to a blank report.
    /// </summary>
    private void BackButton_Click(object sender, MouseButtonEventArgs e)
    {
        GenerateNewReport(null);
    }

    private void GridSplitter_ManipulationCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
    {
    }

    #endregion Report generation

    /// <summary>
    /// Toggles PWV. Switching it on needs the PWV lock; without it an error is shown and PWV stays
    /// off.
    /// </summary>
    private void PWVEnabled_Clicked(object sender, RoutedEventArgs e)
    {
        if (this.Settings.PWVEnabled)
        {
            this.Settings.PWVEnabled = false;
        }
        else if (Locks.CheckCredentials(Locks.LockType.PWV_USB, null))
        {
            this.Settings.PWVEnabled = true;
        }
        else
        {
            System.Windows.MessageBox.Show(Localization.Get("PWVUsbRequired"));
            this.Settings.PWVEnabled = false;
        }
    }

    /// <summary>
    /// Toggles DCBP. Switching it on needs the DCBP lock; without it an error is shown and DCBP
    /// stays off.
    /// </summary>
    private void DCBPEnabled_Clicked(object sender, RoutedEventArgs e)
    {
        if (this.Settings.DCBPEnabled)
        {
            this.Settings.DCBPEnabled = false;
        }
        else if (Locks.CheckCredentials(Locks.LockType.DCBP_USB, null))
        {
            this.Settings.DCBPEnabled = true;
        }
        else
        {
            System.Windows.MessageBox.Show(Localization.Get("DCBPUsbRequired"));
            this.Settings.DCBPEnabled = false;
        }
    }

    //Parent Window Button Bypass
    private void CalculateDCBP_MouseUp(object sender, RoutedEventArgs e)
    {
        // The as-cast yields null for non-mouse event args. The mouse handlers called from these
        // forwarders do not read their args.
        CalculateDCBP_MouseUp(sender, e as MouseButtonEventArgs);
    }

    private void CalculatePWV_MouseUp(object sender, RoutedEventArgs e)
    {
        CalculatePWV_MouseUp(sender, e as MouseButtonEventArgs);
    }

    private void HistoryExportButton_MouseUp(object sender, RoutedEventArgs e)
    {
        HistoryExportButton_MouseUp(sender, e as MouseButtonEventArgs);
    }

    private void HistoryDetailsButton_MouseUp(object sender, RoutedEventArgs e)
    {
        HistoryDetailsButton_MouseUp(sender, e as MouseButtonEventArgs);
    }

    private void DeleteEntry_MouseUp(object sender, RoutedEventArgs e)
    {
        DeleteEntry_MouseUp(sender, e as MouseButtonEventArgs);
    }

    /// <summary>
    /// Recalculates PWV for each filtered measurement that has a patient height. Measurements
    /// without one are skipped, and failures are ignored.
    /// </summary>
    private void RecalculatePWVValues_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        foreach (MeasurementData measurement in this.Model.FilteredMeasurementList)
        {
            if (measurement.Patient.Height.HasValue)
            {
                try
                {
                    measurement.CalculatePWV(measurement.Patient.Height.Value);
                }
                catch
                { }
            }
        }
        System.Windows.MessageBox.Show(Localization.Get("CalculationsDone"));
    }

    /// <summary>
    /// Recalculates DCBP for each filtered measurement, ignoring failures.
    /// </summary>
    private void RecalculateCBPValues_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        foreach (MeasurementData measurement in this.Model.FilteredMeasurementList)
        {
            try
            {
                measurement.CalculateDCBP(false);
            }
            catch { }
        }
        System.Windows.MessageBox.Show(Localization.Get("CalculationsDone"));
    }

    /// <summary>
    /// Protocol Buffers record of the offline state, saved through DataSerializer. The member
    /// numbers 1 to 3 identify the values in files already written, so changing them makes saved
    /// files read back wrong.
    /// </summary>
    [ProtoContract]
    public class OnlineSettingsModel
    {
        /// <summary>
        /// Filled with random letters and digits every time this window writes the record.
        /// </summary>
        [ProtoMember(1)]
        public string Garbage { get; set; }

        [ProtoMember(2)]
        public bool HasBeenPutOffline { get; set; }

        [ProtoMember(3)]
        public string UserName { get; set; }
    }
}
}
