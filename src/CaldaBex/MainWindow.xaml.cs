/*
 * Backs the main window of the exam simulator: it prepares the local database and the shared
 * browser engine, lists imported exam files, and routes each file to activation or a practice
 * session. The constructor copies an embedded database into AppData when none is found, builds the
 * static engine once on a worker thread, fills the list, and then starts four background checks:
 * date migration, premium validity, licence sections and updates. The exam_files snapshot from
 * update_files_listview is shared state that those checks read, so the list must be filled before
 * they start. Imports copy the picked file under a unique name, decrypt and parse it, then save it
 * and refresh the list.
 */
using DotNetBrowser;
using DotNetBrowser.Engine;
using ExamImport;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using X.PagedList;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using WpfMessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace CaldaBex
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Folder under AppData that holds the engine logs and, in the open_file and licence paths,
        /// the imported files.
        /// </summary>
        private static readonly string secure_obj_name = GlobalVar.MainFolder;
        /// <summary>
        /// Holds the roaming AppData folder, not the program folder; every data, file and log path
        /// here is built from it.
        /// </summary>
        public string installation_path;
        private MyDBContext dbCtx;
        private MainModel model;
        private DatalayerClass global_cls;
        private ExamXmlParser activation_cls;
        public static DotNetBrowser.Engine.IEngine engine;
        /// <summary>
        /// Latest list loaded by update_files_listview; the background checks filter this same
        /// list, so they only see files that were loaded before they ran.
        /// </summary>
        private List<ExamFileViewModel> current_exam_files;
        public List<ExamFileViewModel> exam_files { get { return current_exam_files; } set { current_exam_files = value; } }

        /// <summary>
        /// The steps run in a fixed order: the database is checked or restored before
        /// InitializeComponent, and the list is filled before the background tasks that read
        /// exam_files are started.
        /// </summary>
        public MainWindow()
        {
            // Intialize
            installation_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            dbCtx = new MyDBContext();
            model = new MainModel();
            global_cls = new DatalayerClass();
            activation_cls = new ExamXmlParser();

            // A true result gates both engine creation and the whole post-InitializeComponent
            // setup, so a missing database leaves the window empty apart from an error box.
            bool db = model.CheckDBAvailable();
            check_db:
            if (db == true)
            {
                // engine is static, so only the first window in a process builds it; later windows
                // reuse it or find it still null while creation runs.
                if (engine == null)
                {
                    // The key is read on the UI thread before the task starts, and the lambda only
                    // captures the string.
                    var obj_serial_no = global_cls.dnb_lic();

                    // Engine creation runs on the thread pool so the window can appear at once;
                    // start_session checks for null and reports Error 1002 until this finishes.
                    Task.Run(() => {
                        // Three sibling folders under logs are created before the engine is built:
                        // dnb receives the log file, chromium becomes ChromiumDirectory and user
                        // becomes UserDataDirectory.
                        var logDir = Path.Combine(installation_path + "\\" + secure_obj_name, @"logs\dnb");
                        var chromiumDir = Path.Combine(installation_path + "\\" + secure_obj_name, @"logs\chromium");
                        var userDir = Path.Combine(installation_path + "\\" + secure_obj_name, @"logs\user");

                        if (!Directory.Exists(logDir))
                        {
                            Directory.CreateDirectory(logDir);
                        }

                        if (!Directory.Exists(chromiumDir))
                        {
                            Directory.CreateDirectory(chromiumDir);
                        }

                        if (!Directory.Exists(userDir))
                        {
                            Directory.CreateDirectory(userDir);
                        }

                        // Seconds since the Unix epoch name the log file, so each launch in a
                        // different second writes its own file in the dnb folder.
                        long unixSeconds = new DateTimeOffset(DateTime.UtcNow).ToUnixTimeSeconds();

                        // Use logger of DotNetBrowser
                        DotNetBrowser.Logging.LoggerProvider.Instance.FileLoggingEnabled = true;

                        // Only error-level entries reach the log file.
                        DotNetBrowser.Logging.LoggerProvider.Instance.Level = System.Diagnostics.SourceLevels.Error;

                        DotNetBrowser.Logging.LoggerProvider.Instance.OutputFile = System.IO.Path.Combine(logDir, unixSeconds.ToString() +".txt");
                        // Configure and create the Chromium engine.
                        try
                        {
                            // Off-screen rendering is selected here; the built engine is stored in
                            // the static field that start_session tests.
                            engine = EngineFactory.Create(new EngineOptions.Builder()
                            {
                                RenderingMode = RenderingMode.OffScreen,
                                TouchMenuDisabled = true,
                                ChromiumDirectory = chromiumDir,
                                UserDataDirectory = userDir,
                                LicenseKey = obj_serial_no
                            }.Build());
                            // The handler is empty and does not reset engine, so after disposal
                            // the field still holds the disposed instance.
                            engine.Disposed += (s, e) =>
                            {
                            };
                        }
                        catch (Exception)
                        {
                            // This catch runs on a worker thread, so the message box is marshalled
                            // to the UI thread with BeginInvoke; engine stays null and later
                            // sessions report Error 1002.
                            Dispatcher.BeginInvoke((Action)(() =>
                            {
                                WpfMessageBox.Show("Error 1001 - Engine not found", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }));
                        }
                    });
                }
            }
            else
            {
                // Recovery path: the database is rebuilt at AppData\CalmeVel\MainDB.db from the
                // assembly resource named CaldaBex.MainDB.db, which overwrites any partial file.
                var dbDir = Path.Combine(installation_path, "CalmeVel");
                var dbPath = Path.Combine(installation_path, @"CalmeVel\MainDB.db");

                if (!Directory.Exists(dbDir))
                {
                    Directory.CreateDirectory(dbDir);
                }
                using Stream stream = typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream("CaldaBex.MainDB.db");
                using MemoryStream ms = new MemoryStream();
                // The resource is copied into a MemoryStream so it can be written to disk with a
                // single WriteAllBytes call.
                stream.CopyTo(ms);
                // The failed probe may have left a pooled connection holding the file open.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                File.WriteAllBytes(dbPath, ms.ToArray());
                // The check is repeated, and a successful restore goes back to build the engine
                // and then runs the list and background setup below.
                db = model.CheckDBAvailable();
                if (db == true) goto check_db;
            }

            // The XAML controls do not exist before this call, so any use of them has to come
            // after it.
            InitializeComponent();
            // The other windows return here through a new main window, so each one takes over as the
            // window that a later start hands its files to.
            Application.Current.MainWindow = this;

            if (db == true)
            {
                // The same version string is later compared part by part by the update checks.
                verion_info.Text = "v" + global_cls.Get_Current_Version();

                // Get File and list them in the list
                update_files_listview();

                // Recover sessions time
                Task.Run(recover_session_times);

                // Check File Activation Status
                Task.Run(check_activation_validity);

                // Check License File Availability
                Task.Run(LicenseFile_Check_OnLaunch);

                // Check Updates
                Task.Run(CheckUpdate_OnLaunch);

                // The first element is the program path, so index 1 is the first real argument,
                // such as a .calmevel file opened from the shell; it is taken once per run.
                var args = System.Environment.GetCommandLineArgs();

                if (args.Length > 1 && !GlobalVar.FirstLaunch)
                {
                    GlobalVar.FirstLaunch = true;
                    Add_File_From_Single_Instance(args[1]);
                }
            }
            else
            {
                WpfMessageBox.Show("Database not found", "DB Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Restores a hidden or minimised window and raises it above other windows.
        /// </summary>
        public void BringToForeground()
        {
            if (this.WindowState == WindowState.Minimized || this.Visibility == Visibility.Hidden)
            {
                this.Show();
                this.WindowState = WindowState.Normal;
            }

            // According to some sources these steps gurantee that an app will be brought to foreground.
            this.Activate();
            // Switching Topmost on and then off again raises the window in the z-order without
            // leaving it always on top.
            this.Topmost = true;
            this.Topmost = false;
            this.Focus();
        }
        /// <summary>
        /// Entry point for a file passed from outside; the window is made visible first, because
        /// the import shows a loading panel and may show message boxes.
        /// </summary>
        public async void Add_File_From_Single_Instance(string input_file)
        {
            if (this.WindowState == WindowState.Minimized || this.Visibility != Visibility.Visible)
            {
                this.Show();
                this.WindowState = WindowState.Normal;
            }
            await onOpenFile(input_file);
        }
        /// <summary>
        /// Reloads the list from the database and sets the buttons; it touches controls, so callers
        /// on worker threads must go through the Dispatcher.
        /// </summary>
        public void update_files_listview()
        {
            // The argument 0 is passed to the model as it stands; the returned list replaces
            // exam_files for every reader.
            exam_files = this.model.GetAllAddedFiles(0);

            if (exam_files.Count > 0)
            {
                start_btn.IsEnabled = true;
                remove_btn.IsEnabled = true;
                properties_btn.IsEnabled = true;

                // Builds the Type column text: file_type 1 with file_activated 1 gives "Premium",
                // file_type 1 with any other value gives "Premium (Inactive)", and every other
                // file_type gives "Demo".
                foreach (var m in exam_files)
                {

                    if (m.file_type == 1)
                    {
                        if (m.file_activated == 1)
                        {
                            m.file_type_s = "Premium";
                        }
                        else
                        {
                            m.file_type_s = "Premium (Inactive)";
                        }
                    }
                    else
                    {
                        m.file_type_s = "Demo";
                    }
                }

                // Refresh is called even after ItemsSource is set, because the same list instance
                // can come back and new file_type_s values would otherwise not be shown.
                examFilesListView.ItemsSource = exam_files;
                examFilesListView.SelectedIndex = 0;
                examFilesListView.Items.Refresh();
            }
            else
            {
                // With no files the source is cleared and Start, Remove and Properties are
                // disabled, so the handlers behind them only run with a selection available.
                examFilesListView.ItemsSource = null;
                start_btn.IsEnabled = false;
                remove_btn.IsEnabled = false;
                properties_btn.IsEnabled = false;
            }
        }
        /// <summary>
        /// Synchronous import: it follows the same steps as the async onOpenFile but stores files
        /// under secure_obj_name\files, decrypts on the calling thread and saves through
        /// SaveExamFileAlt.
        /// </summary>
        private void open_file(string input_file)
        {
            if (File.Exists(input_file))
            {
                // The check is a case-sensitive suffix test on the file name, so "exam.CALMEVEL"
                // is turned away.
                if (Path.GetFileName(input_file).EndsWith(".calmevel"))
                {

                    LoadingPanelText.Text = "Requesting Exam Key...";
                    LoadingPanel.Visibility = Visibility.Visible;
                    examFilesListView.IsEnabled = false;

                    var filesFolder = "";
                    var destinationFilePathWithFile = "";
                    var destinationFile = "";

                    filesFolder = Path.Combine(installation_path, @"" + secure_obj_name + "\\files");
                    if (!Directory.Exists(filesFolder))
                    {
                        Directory.CreateDirectory(filesFolder);
                    }

                    var selectedFile = Path.GetFileName(input_file);
                    // A null result means no file with this original name exists yet; any other
                    // value leads to a plain list refresh without copying.
                    var file_exist = model.IfFileAlreadyExist(selectedFile);

                    if (file_exist == null)
                    {
                        // The copy gets a generated name, while the original file name is what
                        // gets stored for the duplicate check.
                        destinationFile = global_cls.get_unique_string() + ".calmevel";
                        destinationFilePathWithFile = Path.Combine(filesFolder, destinationFile);

                        File.Copy(input_file, destinationFilePathWithFile, true);

                        // A decrypted text that starts with "Error:" marks failure, and the parse
                        // is skipped.
                        var xmlString = global_cls.decrpt_xml_file_sync(destinationFilePathWithFile);

                        if (!xmlString.StartsWith("Error:"))
                        {
                            var parseResult = activation_cls.ParseExamXml(xmlString);
                            // A parse counts as successful only when Item2 is set and Item3 is
                            // null; Item1, Item2 and Item4 are then saved with both file names.
                            if (parseResult.Item2 != null && parseResult.Item3 == null)
                            {
                                var addFile = activation_cls.SaveExamFileAlt(parseResult.Item1, parseResult.Item2, selectedFile, destinationFile, parseResult.Item4);
                                if (addFile.Item1)
                                {
                                    LoadingPanel.Visibility = Visibility.Collapsed;
                                    examFilesListView.IsEnabled = true;
                                    this.update_files_listview();
                                }
                                else
                                {
                                    WpfMessageBox.Show("Unable to open this file", "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                    LoadingPanel.Visibility = Visibility.Collapsed;
                                    examFilesListView.IsEnabled = true;
                                }
                            }
                            else
                            {
                                WpfMessageBox.Show("Unable to open this file", "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                LoadingPanel.Visibility = Visibility.Collapsed;
                                examFilesListView.IsEnabled = true;
                            }
                        }
                        else
                        {
                            WpfMessageBox.Show("Unable to open this file", "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            LoadingPanel.Visibility = Visibility.Collapsed;
                            examFilesListView.IsEnabled = true;
                        }
                    }
                    else
                    {
                        // The file was already imported, so the panel is hidden and the list
                        // reloaded with nothing copied.
                        LoadingPanel.Visibility = Visibility.Collapsed;
                        examFilesListView.IsEnabled = true;
                        this.update_files_listview();
                    }
                }
                else
                {
                    WpfMessageBox.Show("Unable to open this file", "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    LoadingPanel.Visibility = Visibility.Collapsed;
                    examFilesListView.IsEnabled = true;
                }

            }
            else
            {
                WpfMessageBox.Show("File do not exist", "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
                LoadingPanel.Visibility = Visibility.Collapsed;
                examFilesListView.IsEnabled = true;
            }
        }
        /// <summary>
        /// One-off migration that rewrites stored dates as DateTime tick strings, so later code can
        /// parse them as Int64; rows that already parse as numbers are left as they are.
        /// </summary>
        private void recover_session_times()
        {
            // A private context is used because this runs on a thread-pool task and must not share
            // dbCtx with the UI thread.
            using var ctx = new MyDBContext();
            // Loop on files
            var files = ctx.ExamFile.Select(p => p).ToList();
            if (files.Count > 0)
            {
                foreach (var file in files)
                {
                    long x_activation_date;
                    // Only file_added_date decides whether a row needs converting: a value such as
                    // "638000000000000000" parses and the row is skipped, including its activated
                    // and expiry dates.
                    if (!Int64.TryParse(file.file_added_date, out x_activation_date))
                    {
                        // X FILE ADD DATE IS NOT IN TICKS
                        var file_exp_date_u = "";
                        // fix_time returns a tuple whose first item is turned into a DateTime by
                        // Convert.ToDateTime; only that first item is used.
                        var file_add_date = global_cls.fix_time(file.file_added_date).Item1;
                        var file_activated_date = global_cls.fix_time(file.file_activated_date).Item1;
                        var ticks_file_add_date = Convert.ToDateTime(file_add_date).Ticks;
                        var ticks_file_activated_date = Convert.ToDateTime(file_activated_date).Ticks;

                        // The expiry date is stored encrypted: it is decrypted, turned into ticks
                        // and encrypted again with EncryptString, so the column stays encrypted
                        // but changes format.
                        var dec_string = global_cls.DecryptString(file.file_expiry_date);
                        if (dec_string != "error")
                        {
                            var file_exp_date = global_cls.fix_time(dec_string).Item1;
                            var file_ticks = Convert.ToDateTime(file_exp_date).Ticks;
                            file_exp_date_u = global_cls.EncryptString(file_ticks.ToString());
                        }
                        else
                        {
                            // couldnt decrypt, lets try one more time
                            dec_string = null;
                            // When DecryptString returns "error", the value is read with Decrypted
                            // instead, and its result goes through the same ticks-and-encrypt
                            // path.
                            dec_string = global_cls.Decrypted(file.file_expiry_date);
                            var file_exp_date = global_cls.fix_time(dec_string).Item1;

                            var file_ticks = Convert.ToDateTime(file_exp_date).Ticks;
                            file_exp_date_u = global_cls.EncryptString(file_ticks.ToString());
                        }
                        // Update
                        var ff = ctx.ExamFile.Where(p => p.file_id == file.file_id).FirstOrDefault();
                        // The row is loaded again by id and saved at once, so each converted file
                        // is committed on its own before the next one.
                        ff.file_added_date = ticks_file_add_date.ToString();
                        ff.file_activated_date = ticks_file_activated_date.ToString();
                        ff.file_expiry_date = file_exp_date_u;
                        ctx.SaveChanges();
                    }
                }
            }

            // Session rows get the same treatment, keyed on whether session_exam_start_time
            // already parses as Int64.
            var sessions_history = ctx.SessionExam.Select(p => p).ToList();
            if (sessions_history.Count > 0)
            {
                foreach (var session in sessions_history)
                {
                    long x_session_start_date;
                    if (!Int64.TryParse(session.session_exam_start_time, out x_session_start_date)) // Not in TICKS
                    {
                        string fixed_session_start = null;
                        string fixed_session_End = null;

                        var session_start_time = global_cls.fix_time(session.session_exam_start_time).Item1;

                        // An end time that was null stays null, so unfinished sessions keep an
                        // empty end after the migration.
                        DateTime? session_end_time = null;
                        if (session.session_exam_end_time != null)
                        {
                            session_end_time = global_cls.fix_time(session.session_exam_end_time).Item1;
                        }

                        Int64 fixed_start_ticks = Convert.ToDateTime(session_start_time).Ticks;
                        fixed_session_start = fixed_start_ticks.ToString();

                        if (session_end_time != null)
                        {
                            Int64 fixed_end_ticks = Convert.ToDateTime(session_end_time).Ticks;
                            fixed_session_End = fixed_end_ticks.ToString();
                        }
                        // Update
                        var ff = ctx.SessionExam.Where(p => p.session_exam_id == session.session_exam_id).FirstOrDefault();
                        // Both fields are written even when only the start changed; a null end is
                        // written back as null.
                        ff.session_exam_start_time = fixed_session_start;
                        ff.session_exam_end_time = fixed_session_End;
                        ctx.SaveChanges();
                    }
                }
            }
        }
        /// <summary>
        /// Sends every activated premium file to the vendor service and disables the ones it
        /// reports as invalid. It is async void, started through Task.Run, so it runs off the UI
        /// thread and its errors are not seen by the caller's Task.
        /// </summary>
        private async void check_activation_validity()
        {
            // Blocks this worker thread for five seconds before the check starts; the UI thread is
            // not held.
            Thread.Sleep(5000);
            // The static flag makes the check run once while it stays true, even if the window is
            // created again.
            if (!GlobalVar.CheckedFilesIfValid)
            {
                if (exam_files.Count(p => p.file_type == 1 && p.file_activated == 1) > 0)
                {
                    // Just validate premium activated files
                    List<FileValidViewModel> files = new List<FileValidViewModel>();
                    foreach (var file in exam_files.Where(p => p.file_type == 1 && p.file_activated == 1).ToList())
                    {
                        FileValidViewModel new_file = new FileValidViewModel();
                        new_file.file_id = file.file_id;
                        new_file.file_purchase_key = file.file_purchase_key;
                        new_file.te_status = file.file_activated == 1 ? true : false;
                        files.Add(new_file);
                    }

                    // Request body shape:
                    // {"files":[{"file_id":..,"file_purchase_key":..,"te_status":true}]};
                    // te_status is always true here because only activated files are picked.
                    var jsonObj = new JObject(new JProperty("files", new JArray(from j in files select
                    new JObject(new JProperty("file_id", j.file_id),
                        new JProperty("file_purchase_key", j.file_purchase_key),
                        new JProperty("te_status", j.te_status)))));
                    var model = jsonObj.ToString();

                    // A null or empty reply is ignored and changes no file.
                    var resultContent = await Task.Run(() => global_cls.CheckActivationValidity(model));
                    if (resultContent != null && resultContent.Count > 0)
                    {
                        // Only entries the service returns with te_status false are disabled;
                        // files the reply leaves out keep their state.
                        var disableFiles = resultContent.Where(p => p.te_status == false).ToList();

                        if (disableFiles.Count > 0)
                        {
                            // Update all invalid files as expired
                            this.model.disable_files(disableFiles);
                            // Invoke marshals the list refresh onto the UI thread, because
                            // update_files_listview sets controls.
                            Dispatcher.Invoke(() => update_files_listview());
                        }
                    }
                }
                // The flag is set after the check, including when no premium file qualified, so a
                // failed request is not retried while it stays true.
                GlobalVar.CheckedFilesIfValid = true;
            }
        }
        /// <summary>
        /// Launch-time update check: after five seconds it asks for the latest version and offers
        /// to run the updater when that number is higher.
        /// </summary>
        private async void CheckUpdate_OnLaunch()
        {
            Thread.Sleep(5000);
            // The flag is set before the network call, so a second window will not start another
            // check even if this one fails.
            if (!GlobalVar.CheckedLaunchUpdates)
            {
                GlobalVar.CheckedLaunchUpdates = true;
                var currentVersion = "";
                string foundVersion = null;
                string result = null;
                currentVersion = global_cls.Get_Current_Version();

                result = await Task.Run(() => global_cls.checkUpdate());
                if (result != null)
                {
                    foundVersion = result;
                    // Versions are compared part by part: installed "2.1.5" against found
                    // "2.1.6" offers the update, and so does "1.10.0" against "2.0.0".
                    Version installedVersion = new Version(currentVersion);
                    Version availableVersion = new Version(result);

                    if (availableVersion > installedVersion)
                    {
                        // The prompt is posted to the UI thread because this method runs on a
                        // worker thread.
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            // Update
                            string caption = "New Update Available";
                            string message = "New update version " + foundVersion + " is available, Do you want to update?";
                            var yesNo = WpfMessageBox.Show(message, caption, System.Windows.MessageBoxButton.YesNo);
                            if (yesNo == MessageBoxResult.Yes)
                            {
                                var appPath = Process.GetCurrentProcess().MainModule.FileName;
                                var getAppPath = Path.GetDirectoryName(appPath);
                                // The updater is expected next to the running executable; if it is
                                // missing, agreeing to the prompt does nothing.
                                var processName = Path.Combine(getAppPath, @"updater.exe");
                                if (File.Exists(processName))
                                {
                                    ProcessStartInfo app = new ProcessStartInfo();
                                    app.FileName = processName;
                                    app.Arguments = @"/checknow";
                                    app.UseShellExecute = true;

                                    // The updater is started with /checknow before the app ends
                                    // itself, so it keeps running after this process is gone.
                                    Process.Start(app);

                                    try
                                    {

                                        // Every process named CaldaBex is killed, including this
                                        // one, which ends the app at once without normal shutdown.
                                        foreach (Process process in Process.GetProcesses().Where(pr => pr.ProcessName == "CaldaBex"))
                                        {
                                            process.Kill();
                                        }
                                    }
                                    catch (ArgumentException)
                                    {
                                        // Fallback when enumeration throws ArgumentException: the
                                        // current process is killed directly.
                                        Process.GetCurrentProcess().Kill();
                                        Environment.Exit(Environment.ExitCode);
                                    }
                                }
                            }
                        }));
                    }
                }
            }
        }
        /// <summary>
        /// Checks premium files against GetOldExamFilesAsync and, for each file id it returns,
        /// decrypts the stored copy again and refreshes that file's section data with
        /// UpdateFileSectionJson. It runs without the start delay and once while the static flag
        /// stays true.
        /// </summary>
        private async void LicenseFile_Check_OnLaunch()
        {
            if (!GlobalVar.CheckedFilesSectionIfValid)
            {
                // Check if exam file exist
                if (exam_files.Count(p => p.file_type == 1) > 0) // 1 Premium else Demo
                {
                    // Validate License
                    var checkLicense = await Task.Run(() => this.activation_cls.GetOldExamFilesAsync());
                    // A false first item means some files need refreshing; Item2 holds their ids.
                    if (!checkLicense.Item1)
                    {
                        if (checkLicense.Item2.Count > 0)
                        {
                            foreach (var id in checkLicense.Item2)
                            {
                                var getModel = this.model.GetSingleFileDetail(id);
                                // These files are found under secure_obj_name\files, using the
                                // folder name stored for the file.
                                var getFilePath = Path.Combine(installation_path, secure_obj_name + "\\files\\" + getModel.file_folder_name);

                                if (File.Exists(getFilePath))
                                {
                                    // Decryption is awaited on the thread pool; a result starting
                                    // with "Error:" skips the file without updating it.
                                    var decString = await Task.Run(() => this.global_cls.decrpt_xml_file(getFilePath));
                                    if (!decString.StartsWith("Error:"))
                                    {
                                        var splitString = await this.activation_cls.ParseExamXmlAsync(decString);
                                        // The same success rule as import applies: Item2 set and
                                        // Item3 null; only Item4 is written back.
                                        if (splitString.Item2 != null && splitString.Item3 == null)
                                        {
                                            this.activation_cls.UpdateFileSectionJson(id, splitString.Item4);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Set once every listed file has been tried, whether or not each one could be
                // refreshed.
                GlobalVar.CheckedFilesSectionIfValid = true;
            }
        }

        /// <summary>
        /// Menu and button handler: lets the user pick one .calmevel file and passes it to the
        /// async import.
        /// </summary>
        private async void onOpenFile(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog choofdlog = new Microsoft.Win32.OpenFileDialog();
            // With Multiselect off FileNames holds a single path; the sorted loop just keeps the
            // last entry, which is that path.
            choofdlog.Multiselect = false;
            choofdlog.Filter = "CalmeVel Files|*.calmevel";
            choofdlog.Title = "Add Exam File";

            string filePath = null;
            if (choofdlog.ShowDialog() == true)
            {
                foreach (var m in choofdlog.FileNames.OrderBy(i => i))
                {
                    filePath = m;
                }

                if (filePath != null)
                    await onOpenFile(filePath);
            }
        }
        /// <summary>
        /// Async import used by the dialog, drag-and-drop and command-line paths. It copies the
        /// file into AppData\CalmeVel\files under a generated name, decrypts it on the thread pool,
        /// parses it, saves it with SaveExamFile, and then reloads and selects the list.
        /// </summary>
        private async Task onOpenFile(string input_file)
        {
            var filesFolder = "";

            // The target folder is created on first use, so the copy below always has a folder to
            // write to.
            filesFolder = Path.Combine(installation_path, @"CalmeVel\files");
            if (!Directory.Exists(filesFolder))
            {
                Directory.CreateDirectory(filesFolder);
            }



            if (input_file != null)
            {
                if (Path.GetFileName(input_file).EndsWith(".calmevel"))
                {
                    LoadingPanelText.Text = "Requesting Exam Key...";
                    LoadingPanel.Visibility = Visibility.Visible;
                    examFilesListView.IsEnabled = false;
                    var selectedFile = Path.GetFileName(input_file);
                    // The duplicate check uses the original file name; a match returns the stored
                    // file id.
                    long? file_exist = model.IfFileAlreadyExist(selectedFile);

                    string destinationFile = null;
                    string destinationFilePathWithFile = null;
                    if (file_exist == null)
                    {
                        // A generated name keeps two different source files with the same name
                        // from overwriting each other on disk.
                        destinationFile = global_cls.get_unique_string() + ".calmevel";
                        destinationFilePathWithFile = Path.Combine(filesFolder, destinationFile);

                        File.Copy(input_file, destinationFilePathWithFile, true);
                        string xmlString;
                        // Decryption runs on a worker thread so the loading panel stays
                        // responsive; a result starting with "Error:" is treated as a failure.
                        xmlString = await Task.Run(() => global_cls.decrpt_xml_file(destinationFilePathWithFile));
                        if (!xmlString.StartsWith("Error:"))
                        {
                            var parseResult = await activation_cls.ParseExamXmlAsync(xmlString);
                            // A successful parse needs Item2 set and Item3 null; otherwise the
                            // user sees "Unable to open this file".
                            if (parseResult.Item2 != null && parseResult.Item3 == null)
                            {

                                var addFile = activation_cls.SaveExamFile(parseResult.Item1, parseResult.Item2, selectedFile, destinationFile, parseResult.Item4);
                                if (addFile.Item1)
                                {
                                    LoadingPanel.Visibility = Visibility.Collapsed;
                                    examFilesListView.IsEnabled = true;
                                    this.update_files_listview();
                                    // The first row is selected after the reload, which only
                                    // matches the new file when it sorts first.
                                    examFilesListView.SelectedIndex = 0;
                                }
                                else
                                {
                                    LoadingPanel.Visibility = Visibility.Collapsed;
                                    examFilesListView.IsEnabled = true;
                                    WpfMessageBox.Show("Unable to open this file", "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
                                }

                            }
                            else
                            {
                                LoadingPanel.Visibility = Visibility.Collapsed;
                                examFilesListView.IsEnabled = true;
                                WpfMessageBox.Show("Unable to open this file", "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                        else
                        {
                            LoadingPanel.Visibility = Visibility.Collapsed;
                            examFilesListView.IsEnabled = true;
                            WpfMessageBox.Show("Unable to open this file", "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        LoadingPanel.Visibility = Visibility.Collapsed;
                        examFilesListView.IsEnabled = true;

                        // For a duplicate, the row whose file_id equals the stored id is selected,
                        // so dropping a known file highlights it instead of adding it again.
                        ExamFileViewModel existingFile = examFilesListView.Items.Cast<ExamFileViewModel>().FirstOrDefault(o => o.file_id == file_exist);
                        if (existingFile != null) examFilesListView.SelectedItem = existingFile;
                    }
                    selectedFile = null;
                    destinationFile = null;
                }
                else
                {
                    WpfMessageBox.Show("Unable to open this file", "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        // Delete file
        private void onDeleteFile(object sender, RoutedEventArgs e)
        {
            delete_file();
        }
        // Delete file
        public async void delete_file()
        {
            // Does nothing when no row is selected; otherwise it asks for confirmation, deletes
            // the stored copy, then removes the session history and the file row from the
            // database.
            var selectedItem = examFilesListView.SelectedItem as ExamFileViewModel;
            if (selectedItem != null)
            {

                // The id is cast to int for the model lookups and the EF queries below.
                var file_id = (int)selectedItem.file_id;
                string caption = "Delete File";

                var getModel = this.model.GetSingleFileDetail(file_id);
                if (getModel != null)
                {
                    var confirmMessage = "";

                    // Activated premium files get a stronger warning that their activation code
                    // will become unusable; everything else gets a plain question.
                    if (getModel.file_type == 1 && getModel.file_activated == 1)
                    {
                        confirmMessage = "This premium file is activated. Activation code of this file will be unusable." + Environment.NewLine + Environment.NewLine + "Are you sure you want to delete? ";
                    }
                    else
                    {
                        confirmMessage = "Are you sure you want to delete?";
                    }

                    var yesNo = WpfMessageBox.Show(confirmMessage, caption, System.Windows.MessageBoxButton.YesNo);
                    if (yesNo == MessageBoxResult.Yes)
                    {
                        var folderName = "";
                        var fileName = null as string;

                        folderName = Path.Combine(installation_path, @"CalmeVel\files");
                        fileName = Path.Combine(folderName, getModel.file_folder_name);
                        // The disk delete runs on the thread pool and swallows every exception, so
                        // the database rows are removed even if the file stays on disk.
                        await Task.Run(() => {
                            try
                            {
                                if (File.Exists(fileName))
                                {
                                    // Collection and pending finalizers run before and after the
                                    // delete, so objects still awaiting finalization release what
                                    // they hold first.
                                    GC.Collect();
                                    GC.WaitForPendingFinalizers();
                                    File.Delete(fileName);
                                    GC.Collect();
                                    GC.WaitForPendingFinalizers();
                                }

                            }
                            catch (Exception) { }

                        });
                        // Session history rows are removed before the ExamFile row, so no session
                        // is left with the id of a deleted file.
                        var getAllSession = this.model.GetALLSessionHistoryOfFile(file_id);
                        if (getAllSession.Count > 0)
                        {
                            foreach (var session in getAllSession)
                            {
                                // Each session is removed through its own short-lived context and
                                // saved at once.
                                using var ctxL = new MyDBContext();
                                var remChild = ctxL.SessionExam.Where(p => p.session_exam_id == session.session_exam_id).SingleOrDefault();
                                ctxL.SessionExam.Remove(remChild);
                                ctxL.SaveChanges();
                            }
                        }

                        // The file row is removed last, and the list is reloaded afterwards so the
                        // buttons match the new count.
                        using var ctx = new MyDBContext();
                        var rem = ctx.ExamFile.Where(p => p.file_id == file_id).SingleOrDefault();
                        ctx.ExamFile.Remove(rem);
                        ctx.SaveChanges();
                        this.update_files_listview();
                    }
                }
            }
        }

        private void onStart(object sender, RoutedEventArgs e)
        {
            start_session();
        }
        private void menuRemoveFile_Click(object sender, RoutedEventArgs e)
        {
            delete_file();
        }
        private void menuProperties_Click(object sender, RoutedEventArgs e)
        {

        }
        private void butStart_Click(object sender, RoutedEventArgs e)
        {
            start_session();
        }
        private void onDoubleClickSelectedFile(object sender, MouseButtonEventArgs e)
        {
            start_session();
        }
        /// <summary>
        /// Opens the right window for the selected file. Demo files go straight to a session.
        /// Inactive premium files open activation first. Activated premium files open a session
        /// only while the decrypted expiry lies in the future.
        /// </summary>
        public void start_session()
        {
            var selectedItem = examFilesListView.SelectedItem as ExamFileViewModel;
            // Until the background engine task has finished, the static field is null and only the
            // Error 1002 box is shown.
            if (engine != null)
            {
                if (selectedItem != null)
                {

                    // The stored copy is looked up by the folder name on the file's database row;
                    // if it is missing, a File Not Found box shows the full path.
                    var file_id = (int)selectedItem.file_id;

                    var getModel = this.model.GetSingleFileDetail(file_id);
                    var folderName = "";

                    folderName = Path.Combine(installation_path, @"CalmeVel\files\" + getModel.file_folder_name);
                    if (File.Exists(folderName))
                    {
                        if (engine != null)
                        {
                            if (getModel.file_type == 1) // If Premium
                            {
                                if (getModel.file_activated == 0)
                                {
                                    // Activate
                                    ActivationWindow act = new ActivationWindow(file_id) { Owner = this };
                                    act.ShowDialog();
                                    // The row is read again after the dialog closes, because the
                                    // activation window updates the database; both its flag and
                                    // the stored state must confirm activation before a session
                                    // opens.
                                    var getModel_after = this.model.GetSingleFileDetail(file_id);
                                    if (act.activation_status && (getModel_after.file_activated == 1))
                                    {
                                        this.update_files_listview();
                                        SessionStartWindow ssw = new SessionStartWindow(file_id) { Owner = this };
                                        ssw.ShowDialog();
                                    }
                                }
                                else
                                {
                                    var encryptedString = "";
                                    var decryptedString = "";
                                    encryptedString = getModel.file_expiry_date;
                                    decryptedString = global_cls.DecryptString(encryptedString);
                                    DateTime? getExpiryDate = null;
                                    // The expiry text is decrypted and read as a Unix timestamp;
                                    // when DecryptString returns "error", getExpiryDate stays
                                    // null.
                                    if (decryptedString != "error")
                                    {
                                        getExpiryDate = global_cls.UnixTimeStampToDateTime(Convert.ToInt64(decryptedString));
                                    }
                                    try
                                    {
                                        // A null expiry compared with DateTime.Now gives false, so
                                        // an unreadable expiry shows the expired message, not an
                                        // error.
                                        if (getExpiryDate > DateTime.Now)
                                        {
                                            // Open Start Page
                                            SessionStartWindow ssw = new SessionStartWindow(file_id) { Owner = this };
                                            ssw.ShowDialog();
                                        }
                                        else
                                        {
                                            var errorMsg = "Sorry, your activation key has expired. Please contact our support team or renew activation key using your member's products area.";
                                            var caption = "Activation Expired";
                                            WpfMessageBox.Show(errorMsg, caption, MessageBoxButton.OK);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        var errorMsg = "Invalid expiry date. Please send this screen to support.";
                                        var caption = "Error";
                                        WpfMessageBox.Show(errorMsg, caption);
                                    }
                                }
                            }
                            else
                            {
                                // Any file_type other than 1 opens a session with no activation or
                                // expiry check.
                                SessionStartWindow ssw = new SessionStartWindow(file_id) { Owner = this };
                                ssw.ShowDialog();
                            }
                        }
                        else
                        {
                            WpfMessageBox.Show("Error 1001 - Engine not found", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    else
                    {
                        var eMsg = "Cannot find file \"" + folderName + "\"." + Environment.NewLine + Environment.NewLine + "Make sure path and filename are correct.";
                        var caption = "File Not Found";
                        WpfMessageBox.Show(eMsg, caption);
                        return;
                    }
                }

            }
            else
            {
                // Posted through the Dispatcher, so the error box shows after the current input
                // event has finished.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    WpfMessageBox.Show("Error 1002 - Engine is not started yet", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }));
            }
        }
        private void Window_DragEnter(object sender, DragEventArgs e)
        {
            // Only file drops show the copy cursor; other drag data keeps the default effect.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop))
                return;
            e.Effects = DragDropEffects.Copy;
        }
        private async void Window_Drop(object sender, DragEventArgs e)
        {
            string filePath = null;
            var droppedFiles = e.Data.GetData(DataFormats.FileDrop) as string[];
            // Drops of anything but one file (text, or several files) are ignored; the one path is
            // passed to the same import as the dialog.
            if (droppedFiles != null && droppedFiles.Count() == 1)
            {

                foreach (string f in droppedFiles)
                {
                    filePath = f;
                }

                if (filePath != null)
                    await onOpenFile(filePath);
            }
        }

        private void Options_Click(object sender, RoutedEventArgs e)
        {
            OptionsWindow options = new OptionsWindow();
            options.Owner = this;
            options.ShowDialog();
        }
        /// <summary>
        /// Exit kills every process named CaldaBex, this one included, instead of closing windows
        /// normally.
        /// </summary>
        private void butExit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (Process process in Process.GetProcesses().Where(pr => pr.ProcessName == "CaldaBex"))
                {
                    process.Kill();
                }
            }
            catch (ArgumentException)
            {
                Process.GetCurrentProcess().Kill();
                Environment.Exit(Environment.ExitCode);
            }
        }
        /// <summary>
        /// Closing the window ends the process the same way as Exit, so no other window can keep
        /// the app running.
        /// </summary>
        private void Window_Closing(object sender, EventArgs e)
        {
            try
            {
                foreach (Process process in Process.GetProcesses().Where(pr => pr.ProcessName == "CaldaBex"))
                {
                    process.Kill();
                }
            }
            catch (ArgumentException)
            {
                Process.GetCurrentProcess().Kill();
                Environment.Exit(Environment.ExitCode);
            }


        }
        /// <summary>
        /// Opens history without blocking and hides the main window, which stays hidden until other
        /// code shows it again.
        /// </summary>
        private void l_History(object sender, RoutedEventArgs e)
        {
            HistoryWindow dWindow = new HistoryWindow();
            dWindow.Owner = this;
            dWindow.Show();
            this.Hide();
        }
        private void KitchenSinkMenu_Click(object sender, RoutedEventArgs e)
        {
            SessionsWindow sWindow = new SessionsWindow();
            sWindow.Owner = this;
            sWindow.Show();
            this.Hide();
        }
        /// <summary>
        /// Opens the modal properties window for the selected file id; with no selection, nothing
        /// happens.
        /// </summary>
        private void Click_Properties(object sender, RoutedEventArgs e)
        {
            var selectedItem = examFilesListView.SelectedItem as ExamFileViewModel;
            if (selectedItem != null)
            {
                PropertiesWindow pWindow = new PropertiesWindow((int)selectedItem.file_id);
                pWindow.Owner = this;
                pWindow.ShowDialog();
            }
        }
        private void MenuHomeClick(object sender, RoutedEventArgs e)
        {
            // UseShellExecute is required on .NET 6 for Process.Start to open a web address in the
            // default browser.
            var startInfo = new ProcessStartInfo
            {
                FileName = "https://vendor.example/test-engine-simulator/",
                UseShellExecute = true
            };
            Process.Start(startInfo);
        }

        /// <summary>
        /// Manual update check: it shows the loading panel while the version request runs, then
        /// follows the same compare-and-update path as the launch check but also reports when no
        /// update exists.
        /// </summary>
        private async void About_Click(object sender, RoutedEventArgs e)
        {
            LoadingPanelText.Text = "Checking for Updates...";
            LoadingPanel.Visibility = Visibility.Visible;
            examFilesListView.IsEnabled = false;
            var currentVersion = "";
            string result = null;
            currentVersion = global_cls.Get_Current_Version();


            // The request runs on the thread pool, so the panel stays on screen until the reply
            // arrives.
            result = await Task.Run(() => global_cls.checkUpdate());

            LoadingPanel.Visibility = Visibility.Collapsed;
            examFilesListView.IsEnabled = true;
            // A null reply hides the panel and shows nothing, not even the up-to-date message.
            if (result != null)
            {
                Version installedVersion = new Version(currentVersion);
                Version availableVersion = new Version(result);

                // Same part-by-part compare as the launch check: installed "2.1.5" against found
                // "2.1.5" is not greater, so the up-to-date box is shown.
                if (availableVersion > installedVersion)
                {
                    // Update
                    string caption = "New Update Available";
                    string newMessage = "New update version " + result + " is available, Do you want to update?";
                    var yesNo = WpfMessageBox.Show(newMessage, caption, System.Windows.MessageBoxButton.YesNo);
                    if (yesNo == MessageBoxResult.Yes)
                    {
                        var appPath = Process.GetCurrentProcess().MainModule.FileName;
                        var getAppPath = Path.GetDirectoryName(appPath);
                        var processName = Path.Combine(getAppPath, @"updater.exe");
                        if (File.Exists(processName))
                        {
                            ProcessStartInfo app = new ProcessStartInfo();
                            app.FileName = processName;
                            app.Arguments = @"/checknow";
                            app.UseShellExecute = true;

                            Process.Start(app);
                            try
                            {

                                foreach (Process process in Process.GetProcesses().Where(pr => pr.ProcessName == "CaldaBex"))
                                {
                                    process.Kill();
                                }
                            }
                            catch (ArgumentException)
                            {
                                Process.GetCurrentProcess().Kill();
                                Environment.Exit(Environment.ExitCode);
                            }
                        }
                    }

                }
                else
                {
                    // No update
                    string caption = "No Update Available";
                    WpfMessageBox.Show("Test engine software is up to date", caption, MessageBoxButton.OK);
                }
            }
        }
        private void ClickAbout(object sender, RoutedEventArgs e)
        {
            AboutWindow ab = new AboutWindow();
            ab.Owner = this;
            ab.ShowDialog();
        }
        
    }
}
