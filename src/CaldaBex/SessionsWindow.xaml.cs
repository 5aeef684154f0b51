/*
 * Lists saved, unfinished exam sessions and lets the user resume or delete them. SetupSessionsView
 * reads every session through mainModel, turns each into a HistoryListViewModel row, and enables
 * the buttons only when at least one row exists. Resuming, by button or double-click, runs
 * load_xml on a worker thread. load_xml chains session lookup, file lookup, decryption and
 * parsing, and publishes the results into GlobalVar before ExamWindow opens. Deletions go straight
 * through MyDBContext and then call SetupSessionsView again so the list and buttons match the
 * database.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Xml.Serialization;
using Xceed.Wpf.Toolkit;
using System.IO;
using System.Runtime.ConstrainedExecution;
using System.IO.Compression;
using Microsoft.EntityFrameworkCore;
using ExamImport;
using static CaldaBex.MyEnums;

namespace CaldaBex
{
    /// <summary>
    /// Interaction logic for SessionsWindow.xaml
    /// </summary>
    public partial class SessionsWindow : Window
    {

        /// <summary>
        /// Roaming application data folder, the root under which load_xml builds each exam file
        /// path.
        /// </summary>
        static string AppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// One parser reused for every resume; its ParseSessionQuestionsAsync result signals
        /// failure through a non-null Item4.
        /// </summary>
        ExamXmlParser examParser = new ExamXmlParser();
        /// <summary>
        /// Static initializer, so GlobalVar.MainFolder is read once when the class is first used,
        /// and later changes to it are not seen here.
        /// </summary>
        static string mainFolder = GlobalVar.MainFolder;


        private DatalayerClass datalayerClass;
        private MainModel mainModel;

        public SessionsWindow()
        {
            datalayerClass = new DatalayerClass();
            mainModel = new MainModel();
            // SetupSessionsView touches named controls, so it has to run after InitializeComponent
            // has created them.
            InitializeComponent();
            SetupSessionsView();
        }

        #region "Sessions Data"
        /// <summary>
        /// Rebuilds the whole list from the database; deleting one or all sessions calls it again
        /// to refresh rows and button states.
        /// </summary>
        private void SetupSessionsView()
        {

            var sessions = mainModel.GetAllSissions();
            if (sessions.Count > 0)
            {
                resume_session_btn.IsEnabled = true;
                del_all_btn.IsEnabled = true;
                del_btn.IsEnabled = true;
                var sessionsViewModel = new List<HistoryListViewModel>();

                foreach (var item in sessions)
                {
                    string sessionDate = null;
                    string sessionTime = null;

                    // With no save time, date and time stay null and those two columns show blank.
                    if (item.session_save_time != null)
                    {
                        var dt = datalayerClass.UnixTimeStampToDateTime(Convert.ToInt64(item.session_save_time));
                        // Formats as abbreviated month, two-digit day and four-digit year, with
                        // the time on a 12-hour clock plus an AM/PM marker.
                        sessionDate = dt.ToString("MMM dd, yyyy");
                        sessionTime = dt.ToString("hh:mm tt");
                    }


                    // Null parts concatenate as empty strings, e.g. version "2.1" and description
                    // "Networking" give "(v2.1) Networking", while a null version gives "(v)
                    // Networking"; the id is kept as a string and parsed back with Convert.ToInt32
                    // on resume and delete.
                    var sessionModel = new HistoryListViewModel
                    {
                        history_candidate = item.session_candidate_name,
                        history_date = sessionDate,
                        history_time = sessionTime,
                        history_code = item.file_vendor + " " + item.file_code,
                        history_code_desc = "(v" + item.file_version + ")" + " " + item.file_desc,
                        history_session_id = item.session_exam_id.ToString(),
                        history_questions = item.session_take_questions.ToString()
                    };
                    sessionsViewModel.Add(sessionModel);
                }
                objectListViewHistory.ItemsSource = sessionsViewModel;
                // Preselects the first row so Resume and Delete act on something without the user
                // clicking a row first.
                objectListViewHistory.SelectedIndex = 0;
                objectListViewHistory.Items.Refresh();
            }
            else
            {
                // With no sessions, all three actions are disabled, so none of them runs against
                // an empty list.
                resume_session_btn.IsEnabled = false;
                del_all_btn.IsEnabled = false;
                del_btn.IsEnabled = false;
                objectListViewHistory.ItemsSource = null;
            }


        }


        /// <summary>
        /// Does nothing without a selected row. The loading panel and the disabled list block
        /// further clicks while load_xml runs. ConfigureAwait(true) resumes on the UI thread, which
        /// the control updates and the new window need.
        /// </summary>
        private async void resume_session_btn_event(object sender, RoutedEventArgs e)
        {

            if (objectListViewHistory.SelectedItem is HistoryListViewModel lvItem)
            {
                if (MainWindow.engine != null)
                {
                    var history_session_id = Convert.ToInt32(lvItem.history_session_id);
                    LoadingPanel.Visibility = Visibility.Visible;
                    objectListViewHistory.IsEnabled = false;
                    var loaded = await Task.Run(async () => await load_xml(history_session_id)).ConfigureAwait(true);
                    if (loaded == true)
                    {
                        LoadingPanel.Visibility = Visibility.Hidden;
                        objectListViewHistory.IsEnabled = true;
                        // Both start_detail flags are set before ExamWindow is constructed, and
                        // this window is hidden rather than closed.
                        GlobalVar.start_detail.from_window_global = (int)Scratch.Revise;
                        GlobalVar.start_detail.review_type_global = (int)ReviewType.Full;
                        ExamWindow window = new ExamWindow();
                        window.Show();
                        Hide();
                    }
                    else
                    {
                        LoadingPanel.Visibility = Visibility.Hidden;
                        objectListViewHistory.IsEnabled = true;
                        string message = "Unable to resume session.";
                        string title = "Error";
                        Xceed.Wpf.Toolkit.MessageBox.Show(message, title);
                    }
                }
                else
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show("Error 1001 - Engine not found", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Returns true only when every step succeeds: session found, file record found, file
        /// present on disk, decryption without an "Error:" prefix, and parsing with a null Item4.
        /// Any failed step leaves response false, and no exception is caught here.
        /// </summary>
        public async Task<bool> load_xml(long session_id_history)
        {
            bool response = false;
            string path = null;


            var session_detail = mainModel.GetSingleSessionDetail(session_id_history);
            if (session_detail != null)
            {
                // Assigned before the later checks, so a load that fails further on still leaves
                // GlobalVar.session_detail and exam_file_detail updated.
                GlobalVar.session_detail = session_detail;
                var file_detail = mainModel.GetSingleFileDetail(session_detail.file_id);
                if (file_detail != null)
                {
                    GlobalVar.exam_file_detail = file_detail;
                    // With mainFolder "E" and folder name "abc", the path is
                    // AppData\E\files\abc, and File.Exists requires that to be a file.
                    path = Path.Combine(AppData, mainFolder + "\\files\\" + file_detail.file_folder_name);

                    if (File.Exists(path))
                    {
                        // Decryption failure is reported as a string starting with "Error:" rather
                        // than as an exception, hence the prefix check below.
                        string examXml = await Task.Run(async () => await datalayerClass.decrpt_xml_file(path));

                        if (examXml.StartsWith("Error:") == false)
                        {
                            // The saved session detail is passed in so the parser builds questions
                            // for that session.
                            var parseResult = await examParser.ParseSessionQuestionsAsync(examXml, session_detail);
                            if (parseResult.Item4 == null)
                            {
                                // Questions, topics and exam detail are published only together,
                                // and only after a successful parse.
                                GlobalVar.Questions_List = parseResult.Item1;
                                GlobalVar.Topics_List = parseResult.Item2;
                                GlobalVar.exam_detail = parseResult.Item3;
                                response = true;
                            }
                            else
                            {
                                response = false;
                            }
                        }
                        else
                        {
                            response = false;
                        }
                    }
                    else
                    {
                        response = false;
                    }

                }
                else
                {
                    response = false;
                }
            }
            else
            {
                response = false;
            }

            return response;
        }
        #endregion

        #region "Session Data"

        /// <summary>
        /// Deletion runs only when the user answers Yes.
        /// </summary>
        private void del_all_sessions_btn_event(object sender, RoutedEventArgs e)
        {

            string message = "Are you sure you want to permanently delete all saved exam sessions?";
            string title = "Delete Exam Sessions";
            MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(message, title, MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                del_all_sessions();
            }
        }

        private void del_all_sessions()
        {

            using (var db = new MyDBContext())
            {
                // Only rows with session_ended equal to 0 are removed, so ended sessions survive
                // "Delete All"; SaveChanges is skipped when nothing matches.
                var openSessions = db.SessionExam.Where(p => p.session_ended == 0).ToList();
                if (openSessions.Count > 0)
                {
                    db.SessionExam.RemoveRange(openSessions);
                    db.SaveChanges();
                }
            }
            SetupSessionsView();
        }



        /// <summary>
        /// The confirmation appears before the selection is checked, so answering Yes with no row
        /// selected deletes nothing. A session id with no matching row is ignored.
        /// </summary>
        private void del_session_event(object sender, RoutedEventArgs e)
        {
            string message = "Are you sure you want to delete this exam session?";
            string title = "Delete Exam Session";
            MessageBoxResult result = Xceed.Wpf.Toolkit.MessageBox.Show(message, title, MessageBoxButton.YesNo);

            if (result == MessageBoxResult.Yes)
            {
                if (objectListViewHistory.SelectedItem is HistoryListViewModel lvItem)
                {
                    int history_session_id = Convert.ToInt32(lvItem.history_session_id);
                    using (var db = new MyDBContext())
                    {
                        var session_details = db.SessionExam.FirstOrDefault(p => p.session_exam_id == history_session_id);
                        if (session_details != null)
                        {
                            db.SessionExam.Remove(session_details);
                            db.SaveChanges();
                        }
                    }
                    SetupSessionsView();
                }
            }
        }

        #endregion

        #region "Navigation"
        /// <summary>
        /// Opens a new MainWindow and hides this one rather than closing it.
        /// </summary>
        private void exit_result_btn_event(object sender, RoutedEventArgs e)
        {
            MainWindow window = new MainWindow();
            window.Show();
            Hide();
        }

        /// <summary>
        /// e.Cancel is not set, so the close still proceeds after the new MainWindow is shown.
        /// </summary>
        private void Window_WindowClosing(object sender, CancelEventArgs e)
        {
            MainWindow window = new MainWindow();
            window.Show();
            Hide();
        }
        #endregion

        /// <summary>
        /// Takes the same path as the Resume button for the row that was double-clicked.
        /// </summary>
        private async void objectListViewHistory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (objectListViewHistory.SelectedItem is HistoryListViewModel lvItem)
            {
                if (MainWindow.engine != null)
                {
                    var history_session_id = Convert.ToInt32(lvItem.history_session_id);
                    LoadingPanel.Visibility = Visibility.Visible;
                    objectListViewHistory.IsEnabled = false;
                    var loaded = await Task.Run(async () => await load_xml(history_session_id)).ConfigureAwait(true);
                    if (loaded == true)
                    {
                        LoadingPanel.Visibility = Visibility.Hidden;
                        objectListViewHistory.IsEnabled = true;
                        GlobalVar.start_detail.from_window_global = (int)Scratch.Revise;
                        GlobalVar.start_detail.review_type_global = (int)ReviewType.Full;
                        ExamWindow window = new ExamWindow();
                        window.Show();
                        Hide();
                    }
                    else
                    {
                        LoadingPanel.Visibility = Visibility.Hidden;
                        objectListViewHistory.IsEnabled = true;
                        string message = "Unable to resume session.";
                        string title = "Error";
                        Xceed.Wpf.Toolkit.MessageBox.Show(message, title);
                    }
                }
                else
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show("Error 1001 - Engine not found", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }
}
