/*
 * Opens an exam session window: the constructor builds two embedded browsers from the shared
 * engine, sets their zoom from the saved text-size option, hides the exam controls and then starts
 * InitBrowser. InitBrowser either decrypts and parses the exam file on a background task, storing
 * the questions, topics and exam detail in GlobalVar, or assumes they are already there. It then
 * renders a welcome page with the exam header and a sections accordion, and sets the window title.
 * A DispatcherTimer tick counts the static session seconds down to zero and then ends the exam.
 * The pause button stops that timer until a modal dialog is confirmed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using X.PagedList;

using DotNetBrowser.Browser;
using DotNetBrowser.Browser.Events;
using DotNetBrowser.Browser.Handlers;
using DotNetBrowser.Handlers;
using DotNetBrowser.Navigation.Handlers;
using DotNetBrowser.Zoom;

using ExamImport;
using ImageResources;
using QuestionRendering;
using static CaldaBex.MyEnums;

namespace CaldaBex
{
    public partial class ExamWindow : Window
    {
        #region Classed declarations  
        /// <summary>
        /// Per-user application data folder; LoadXmlAsync builds the exam file path under it.
        /// </summary>
        private static string ApplicationDataRoot = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Static initializers run once per type, so this keeps the value GlobalVar.MainFolder had
        /// when ExamWindow was first used; later changes to it are not seen here.
        /// </summary>
        private static string ProductFolderName = GlobalVar.MainFolder;

        MainModel ExamModel = new MainModel();
        EmbeddedImageProvider PageAssets = new EmbeddedImageProvider();

        long SessionExamId;
        ExamXmlParser ExamParser = new ExamXmlParser();
        List<Questions> QuestionList = new List<Questions>();

        OptionsViewModel Options = new OptionsViewModel();
        #endregion

        #region Declarations
        /// <summary>
        /// Static, so it is shared by every ExamWindow instance; OnSessionTick lowers it by one per
        /// tick. For example, 3725 is shown as 01:02:05.
        /// </summary>
        public static long total_session_seconds;
        /// <summary>
        /// Threshold in seconds: once the remaining time is at or below it, the clock text turns
        /// red. With 600, the change happens on the tick that reaches 600.
        /// </summary>
        public static long ten_prec_time;
        public static long review_mode;

        /// <summary>
        /// A DispatcherTimer raises its ticks on the UI thread, so the tick handler can update
        /// controls directly.
        /// </summary>
        public DispatcherTimer timer_session = new DispatcherTimer();
        public bool exam_began = false;

        QuestionHtmlRenderer PageRenderer = new QuestionHtmlRenderer();
        /// <summary>
        /// These are System.Drawing colors parsed from hex in the constructor, not WPF brushes.
        /// </summary>
        System.Drawing.Color PanelColor;
        System.Drawing.Color NoteColor;
        internal DatalayerClass DataLayer = new DatalayerClass();

        public int default_font_size = 11;

        private int current_question_index = 1;
        private int QuestionCount;
        /// <summary>
        /// Static, so one paged list is shared across all instances.
        /// </summary>
        private static IPagedList<XMLQuestionsListViewModel> PagedQuestions;
        private int targetQuestionId;
        private int QuestionId;
        private int selectedQuestionId;

        /// <summary>
        /// Points at the most recently constructed window; the constructor sets it.
        /// </summary>
        public static ExamWindow _ExamForm;

        IBrowser QuestionBrowser;
        IBrowser CaseStudyBrowser;
        #endregion

        #region Constructor
        public ExamWindow()
        {
            PanelColor = System.Drawing.ColorTranslator.FromHtml("#f0f5f9");
            NoteColor = System.Drawing.ColorTranslator.FromHtml("#fff0d9");
            _ExamForm = this;

            //maximize application
            if(GlobalVar.WindowMaximized == true) WindowState = WindowState.Maximized;
            else WindowState = WindowState.Normal;

            // Each window gets its own two browsers, both created from the engine held by
            // MainWindow.
            QuestionBrowser = MainWindow.engine.CreateBrowser();
            CaseStudyBrowser = MainWindow.engine.CreateBrowser();

            // Must run before the browser views are bound and the controls are hidden below,
            // because it creates webView, webViewCS and the buttons.
            InitializeComponent();

            // Options have to be loaded first, because the text-size option is mapped through
            // DataLayer.GetLevel to the zoom level applied to both browsers.
            Options = ExamModel.GetAllOptions();
            Level level = DataLayer.GetLevel((int)Options.option_text_size);

            //setup the browser
            webView.InitializeFrom(QuestionBrowser);
            // Matches the utf-8 charset meta that InitBrowser writes into the welcome page.
            QuestionBrowser.Settings.DefaultEncoding = "UTF-8";
            QuestionBrowser.ShowContextMenuHandler = null;
            // Gives the frame an empty document until InitBrowser loads the welcome page; the ?.
            // skips this when there is no main frame.
            QuestionBrowser.MainFrame?.LoadHtml("<html><body></body></html>");
            //put dotNetMessage on the page; web links open outside and navigation is ignored
            QuestionBrowser.InjectJsHandler = new Handler<FrameParameters>(PredicateCache.Instance.SetDotNetMessage);
            QuestionBrowser.Navigation.StartNavigationHandler = new Handler<StartNavigationParameters, StartNavigationResponse>(PredicateCache.Instance.OpenExternalLink);
            //fix zoom level of question display
            QuestionBrowser.Zoom.Reset();
            // Reset first and then apply the stored level, so both browsers start at the same
            // zoom.
            QuestionBrowser.Zoom.Level = level;

            //setup the browser
            webViewCS.InitializeFrom(CaseStudyBrowser);
            CaseStudyBrowser.Settings.DefaultEncoding = "UTF-8";
            CaseStudyBrowser.ShowContextMenuHandler = null;
            CaseStudyBrowser.MainFrame?.LoadHtml("<html><body></body></html>");
            //put dotNetMessage on the page; web links open outside and navigation is ignored
            CaseStudyBrowser.InjectJsHandler = new Handler<FrameParameters>(PredicateCache.Instance.SetDotNetMessage);
            CaseStudyBrowser.Navigation.StartNavigationHandler = new Handler<StartNavigationParameters, StartNavigationResponse>(PredicateCache.Instance.OpenExternalLink);
            //fix zoom level of question display
            CaseStudyBrowser.Zoom.Reset();
            CaseStudyBrowser.Zoom.Level = level;

            //Set session id
            SessionExamId = GlobalVar.session_detail.session_exam_id;

            //get the selected file details
            GlobalVar.exam_file_detail = ExamModel.GetSingleFileDetail(GlobalVar.session_detail.file_id);

            //Hide course selection
            mmarkQuestionBtn.Visibility = Visibility.Hidden;
            // Exam controls stay hidden while the welcome page loads.
            buttonPrev.Visibility = Visibility.Hidden;
            buttonNext.Visibility = Visibility.Hidden;
            PictureBox_font_plus.Visibility = Visibility.Hidden;
            PictureBox_font_normal.Visibility = Visibility.Hidden;
            PictureBox_font_minus.Visibility = Visibility.Hidden;
            comment_btn.Visibility = Visibility.Hidden;
            ButtonShowAnswer.Visibility = Visibility.Hidden;
            ButtonReview.Visibility = Visibility.Hidden;
            ButtonShowList.Visibility = Visibility.Hidden;
            save_session_btn.Visibility = Visibility.Hidden;
            end_exam_btn.Visibility = Visibility.Hidden;
            QuestionTabControl.Visibility = Visibility.Hidden;
            CaseStudyTabControl.Visibility = Visibility.Hidden;
            // A zero width collapses the question list and timer columns entirely, unlike Hidden,
            // which would keep their space.
            questions_list_col.Width = new GridLength(0.0);
            timer_control_col.Width = new GridLength(0.0);
            questionsNumbers.Visibility = Visibility.Hidden;

            // InitBrowser is async void, so the constructor returns before loading finishes and
            // the window first shows the loading panel.
            InitBrowser();
        }
        #endregion

        #region FormWindowState
        /// <summary>
        /// Any state other than Normal, Minimized included, is stored as maximized, and the
        /// constructor uses this flag the next time a window opens.
        /// </summary>
        private void OnWindowStateChanged(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Normal)
                GlobalVar.WindowMaximized = false;
            else
                GlobalVar.WindowMaximized = true;
        }
        #endregion

        #region Timer
        /// <summary>
        /// Trace from 1 second left: this tick lowers the count to 0 and shows 00:00:00; the next
        /// tick takes the else branch.
        /// </summary>
        private void OnSessionTick(object sender, EventArgs e)
        {
            //count down the time
            if (total_session_seconds > 0)
            {
                total_session_seconds--;

                // Once red, the text stays red; nothing here switches it back.
                if (total_session_seconds <= ten_prec_time)
                {
                    timer_label.Foreground = Brushes.Red;
                    ButtonPauseExamClock.Foreground = Brushes.Red;
                }
                TimeSpan ts = TimeSpan.FromSeconds(total_session_seconds);
                timer_label.Text = ts.ToString(@"hh\:mm\:ss");
            }
            else //show the popup for end exam
            {
                // Stopping before the modal dialog keeps further ticks from reaching this branch
                // again while it is open.
                timer_session.Stop();

                if(Xceed.Wpf.Toolkit.MessageBox.Show("Your time has expired. Press OK to end the exam.",
                    "Time Expired",
                    MessageBoxButton.OK) == MessageBoxResult.OK)
                {
                    FinishExam();
                }
            }
        }
        #endregion

        #region Pause Exam/Session
        /// <summary>
        /// Only acts while the timer runs; clicking when it is already stopped does nothing. The
        /// modal dialog blocks until OK, then the clock and button are restored.
        /// </summary>
        private void OnPauseButtonClick(object sender, RoutedEventArgs e)
        {
            if (timer_session.IsEnabled)
            {
                //It is running  
                timer_session.Stop();

                ButtonPauseExamIcon.Icon = FontAwesome5.EFontAwesomeIcon.Solid_PlayCircle;
                ButtonPauseExamText.Text = "Resume";

                if (Xceed.Wpf.Toolkit.MessageBox.Show("Exam paused. Click OK to resume.",
                    "Exam Paused", MessageBoxButton.OK) == MessageBoxResult.OK)
                {
                    timer_session.Start();
                    ButtonPauseExamIcon.Icon = FontAwesome5.EFontAwesomeIcon.Solid_PauseCircle;
                    ButtonPauseExamText.Text = "Pause";
                }

            }
        }
        #endregion

        #region InitBrowser
        /// <summary>
        /// Shows the loading panel, loads the exam when needed and then either renders the welcome
        /// page and title or reports the file error. Being async void, its exceptions cannot be
        /// awaited by the constructor.
        /// </summary>
        public async void InitBrowser()
        {
            bool result = false;
            loading_panel.Visibility = Visibility.Visible;
            Begin_stackpanel.Visibility = Visibility.Hidden;

            // Only this value triggers a file load; for any other value the questions and topics
            // are expected to be in GlobalVar already.
            if (GlobalVar.start_detail.from_window_global == (long)Scratch.Yes)
            {
                // Task.Run unwraps the Task<bool> the lambda returns. The await resumes on the UI
                // thread, so the control updates after it are valid.
                result = await Task.Run(() => LoadXmlAsync()); //use the defined background task loader
            }
            else
            {
                result = true;
            }

            if (result == true) //if loaded correctly - display layout
            {
                // The head carries the style and script tags from PageAssets, which the accordion
                // markup below relies on for its classes.
                string html = "<!DOCTYPE html><html><head><meta charset=\"utf-8\">" +
                       PageAssets.GetStyleTag() +
                       PageAssets.GetScriptTag() +
                       "</head><body style=\"font-family:Arial;font-size:11pt; padding:0 15px 0 15px\">";
                
                string endhtml = "</body></html>";
                string bodyStart = "";

                // The logo is embedded as a data URI. Vendor, code, description and version are
                // HTML-encoded so their text cannot break the markup.
                bodyStart += "<center><p></p><img src='" + PageAssets.GetPngDataUri() + "' /><p><b>" +
                             System.Net.WebUtility.HtmlEncode(GlobalVar.exam_detail.exam_vendor + " " + GlobalVar.exam_detail.exam_code) + 
                             "</b></p><p><b>" + System.Net.WebUtility.HtmlEncode(GlobalVar.exam_detail.exam_desc) +
                             "</b></p><p><b>Version " + System.Net.WebUtility.HtmlEncode(Convert.ToString(GlobalVar.exam_file_detail.file_version)) + "</b></p></center>";

                // Starts null: C# treats a null string as empty in concatenation, so with no
                // topics it adds nothing to the page.
                string courseOverview = null;

                if (GlobalVar.Topics_List.Count > 0)
                {
                    courseOverview += "<center><p style='margin-top:50px'><b>Sections:</b></p></center>";
                    courseOverview += "<section class=\"ac-container\">";

                    // The index is shifted to start at 1, so three topics get ids ac-1, ac-2 and
                    // ac-3, all in the group accordion-1.
                    foreach (var item in GlobalVar.Topics_List.Select((val, i) => new { val, i = i + 1 }))
                    {
                        // Only the first section is opened (checked), and only when it has
                        // overview text. section_overview goes in unencoded, so its own HTML
                        // markup renders.
                        if (item.i == 1)
                        {
                            //select the first one
                            courseOverview += "<div>";
                            if (item.val.section_overview != "") //only add checkbox if the overview has text
                            {
                                courseOverview += "<input id=\"ac-" + item.i + "\" name=\"accordion-1\" type=\"checkbox\" checked/>";
                                courseOverview += "<label for=\"ac-" + item.i + "\">" + System.Net.WebUtility.HtmlEncode(item.val.section_text) + "</label>";
                                courseOverview += "<article class=\"ac-large\">";
                                courseOverview += item.val.section_overview;
                                courseOverview += "</article>";
                            }
                            else
                            {
                                // A first section without overview text gets neither the checked
                                // state nor an article, leaving nothing to expand.
                                courseOverview += "<input id=\"ac-" + item.i + "\" name=\"accordion-1\" type=\"checkbox\"/>";
                                courseOverview += "<label for=\"ac-" + item.i + "\">" + System.Net.WebUtility.HtmlEncode(item.val.section_text) + "</label>";
                            }
                            courseOverview += "</div>";
                        }
                        else
                        {
                            // Later sections are always unchecked; an article is added only when
                            // the overview is non-empty.
                            courseOverview += "<div>";
                            courseOverview += "<input id=\"ac-" + item.i + "\" name=\"accordion-1\" type=\"checkbox\"/>";
                            courseOverview += "<label for=\"ac-" + item.i + "\">" + System.Net.WebUtility.HtmlEncode(item.val.section_text) + "</label>";
                            if (item.val.section_overview != "")
                            {
                                courseOverview += "<article class=\"ac-large\">";
                                courseOverview += item.val.section_overview;
                                courseOverview += "</article>";
                            }
                            courseOverview += "</div>";
                        }
                    }
                    courseOverview += "</section>";
                }

                // If loading the page throws, the Begin panel is still shown so the exam can be
                // started.
                try
                {
                    if (QuestionBrowser != null)
                    {
                        webView.Visibility = Visibility.Visible;
                        loading_panel.Visibility = Visibility.Hidden;
                        QuestionBrowser.MainFrame?.LoadHtml(html + bodyStart + courseOverview + endhtml);
                        Begin_stackpanel.Visibility = Visibility.Visible;
                    }
                }
                catch (Exception)
                {
                    //show begin button
                    Begin_stackpanel.Visibility = Visibility.Visible;
                }

                //set some display (title, buttons and others)
                string modeText = null;
                string exam_type = null;

                // Session type 1, 2 and 3 map to Training, Test and Rapid. Any other value leaves
                // modeText null, which concatenates as empty.
                if (GlobalVar.session_detail.session_type == 1)
                {
                    modeText = "Training Mode";
                }
                else if (GlobalVar.session_detail.session_type == 2)
                {
                    modeText = "Test Mode";
                }
                else if (GlobalVar.session_detail.session_type == 3)
                {
                    modeText = "Rapid Mode";
                }

                // File type 2 marks a demo file and adds " - Demo" to the title.
                if(GlobalVar.exam_file_detail.file_type == 2)
                {
                    exam_type = " - Demo";
                }
                
                // For example, vendor V, code 100, description D, session type 2, 50 questions and
                // file type 2 give "V 100 (D) - Test Mode - 50 Questions - Demo".
                this.Title = GlobalVar.exam_detail.exam_vendor + " " + GlobalVar.exam_detail.exam_code + " (" + GlobalVar.exam_detail.exam_desc + ") - " + modeText + " - " + GlobalVar.Questions_List.Count().ToString() + " Questions" + exam_type;
            }
            else
            {
                // A file that is missing, fails to decrypt or fails to parse is reported as the
                // main window's import reports it, rather than leaving "Loading..." up.
                loading_panel.Visibility = Visibility.Hidden;
                Xceed.Wpf.Toolkit.MessageBox.Show("Unable to open this file", "File Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        #endregion

        #region Load XML file - (async task load xml using Task.Run)
        /// <summary>
        /// Returns true only when the file exists, the decrypted text does not start with "Error:"
        /// and the parser's fourth result is null. In that case it stores the questions, topics and
        /// exam detail in GlobalVar.
        /// </summary>
        public async Task<bool> LoadXmlAsync()
        {
            bool loaded = false;
            // The path is the application data folder, then MainFolder, then files, then the
            // file's folder name, joined with backslashes.
            string filepath = null;
            string contents = null;

            //build the full path
            filepath = System.IO.Path.Combine(ApplicationDataRoot, ProductFolderName + "\\files\\" + GlobalVar.exam_file_detail.file_folder_name);

            //check if file exists
            if (File.Exists(filepath)){
                contents = await Task.Run(() => decrypt_exam_file(filepath)); //use the defined background task loader

                //load from raw
                if (contents.StartsWith("Error:") == false)
                {   
                    // The parser returns a tuple: questions, topics, exam detail, and a fourth
                    // item whose non-null value is treated as failure.
                    var result = await ExamParser.LoadExamFileAsync(contents, GlobalVar.session_detail, GlobalVar.exam_file_detail);
                    
                    if (result.Item4 == null)
                    {

                        GlobalVar.Questions_List = result.Item1;
                        GlobalVar.Topics_List = result.Item2;
                        GlobalVar.exam_detail = result.Item3;
                        loaded = true;
                    }
                    else
                    {
                        loaded = false;
                    }
                }
                else
                {
                    loaded = false;
                }
            }
            else
            {
                loaded = false;
            }

            return loaded;
        }

        //decrypted XML of the exam file, or a text starting "Error:"
        private Task<string> decrypt_exam_file(string path)
        {
            // The window is passed as Owner and the file path as EncryptedFilePath; the caller
            // gets the decryption context's task unchanged.
            return new XmlDecryptionContext { Owner = this, EncryptedFilePath = path }.DecryptXmlFile();
        }
        #endregion
    }
}
