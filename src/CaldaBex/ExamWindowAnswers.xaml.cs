/*
 * Shows a finished practice session for review, with one row per question in the side list and one
 * question at a time rendered as HTML in two embedded browsers. The header shows the score, the
 * grade and the correct and incorrect counts. All data comes from shared GlobalVar state
 * (Questions_List, Topics_List, session_detail, start_detail), which loadQuestions reads once to
 * fill the list, the counters and the starting selection. Only the list's selection handler
 * renders a question; Previous, Next and start-up just move SelectedIndex. The Retake entries
 * store a new SessionExam row, reset and renumber the chosen questions, and hand over to
 * ExamWindow.
 */
using Newtonsoft.Json.Linq;
using System;
using X.PagedList;
using System.Linq;
using System.Drawing;
using System.Windows;
using DotNetBrowser.Wpf;
using System.Diagnostics;
using DotNetBrowser.Browser;
using DotNetBrowser.Browser.Handlers;
using DotNetBrowser.Handlers;
using DotNetBrowser.Js;
using System.Collections.Generic;
using System.Windows.Controls;
using ImageResources;
using ExamImport;
using QuestionRendering;
using GlobalVar = CaldaBex.GlobalVar;
using static CaldaBex.MyEnums;

namespace CaldaBex
{
    /// <summary>
    /// Interaction logic for ExamWindowAnswers.xaml
    /// </summary>
    public partial class ExamWindowAnswers : Window
    {
        // this window is used to reply exam from exam history
        private static string configurationPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        private static string mainFolder = GlobalVar.MainFolder;
        /// <summary>
        /// Source of the user's stored options, read in the constructor for the start zoom, and of
        /// the exam file record that is stored into GlobalVar.exam_file_detail.
        /// </summary>
        private MainModel _mainModel = new MainModel();
        /// <summary>
        /// Supplies the style tag and the script block that open every HTML page loaded into either
        /// browser, so question pages and case-study pages share the same styling and scripts.
        /// </summary>
        private EmbeddedImageProvider _DefaultHtml = new EmbeddedImageProvider();
        private long sessionExamID;
        private ExamXmlParser _XMLHelperClass = new ExamXmlParser();
        /// <summary>
        /// Rows bound to the side list, one per entry of GlobalVar.Questions_List and in the same
        /// order. Row position i therefore holds the question whose question_id is i+1 while the
        /// ids run 1..n in list order, which every "SelectedIndex = id - 1" below relies on.
        /// </summary>
        private List<Questions> templistItems = new List<Questions>();
        /// <summary>
        /// Holds the user's options after the constructor replaces this default instance; only
        /// option_text_size is read here, to pick the starting zoom of both browsers.
        /// </summary>
        private OptionsViewModel mySelectedOption = new OptionsViewModel();
        public static long total_session_seconds = 0;
        public static long ten_prec_time = 0;
        /// <summary>
        /// Filter that paging and navigation follow: 0 all questions, 1 unanswered, 2 marked, 3
        /// noted, 4 incorrect. It is static, so the value is shared by all instances and survives
        /// between windows until loadQuestions sets it again.
        /// </summary>
        public static long review_mode = (long)ReviewMode.Full;
        /// <summary>
        /// Builds the question, answer and explanation fragments that the render code concatenates,
        /// in that order, inside one HTML page for the question browser.
        /// </summary>
        private QuestionHtmlRenderer _HtmlWrap = new QuestionHtmlRenderer();
        private Color question_background = ColorTranslator.FromHtml("#f0f5f9");
        private Color review_question_background = ColorTranslator.FromHtml("#fff0d9");
        /// <summary>
        /// Converts the stored text-size option into a browser zoom level and turns an answer's
        /// position into the label shown in the Answer column.
        /// </summary>
        private DatalayerClass _DatalayerClass = new DatalayerClass();
        public int default_font_size = 11;
        /// <summary>
        /// The question_id of the question currently shown, 1-based, not a list index; list rows
        /// are selected with this value minus one, and Previous and Next compute the next value
        /// from the selected row.
        /// </summary>
        private int selectedQuestionId = 1;
        /// <summary>
        /// Total number of questions at load time, used only for the "Question x of y" text set in
        /// loadQuestions.
        /// </summary>
        private int question_count;
        /// <summary>
        /// Page of size one that holds the question on screen; its HasPreviousPage and HasNextPage
        /// flags enable Previous and Next. It is rebuilt on every selection change, and the
        /// filtered helpers return null when their subset is empty.
        /// </summary>
        private static IPagedList<XMLQuestionsListViewModel> pagedListmylistitems;
        /// <summary>
        /// Static handle to the most recently constructed instance of this window, set first thing
        /// in the constructor.
        /// </summary>
        public static ExamWindowAnswers _ExamForm;
        /// <summary>
        /// Browser that renders the question, its answers and the explanation; the second browser
        /// renders only the case-study overview of the question's topic.
        /// </summary>
        private IBrowser _Browser1;
        private IBrowser _Browser2;

        /// <summary>
        /// The order of steps matters. The browsers are created from the engine held by MainWindow
        /// before InitializeComponent, but they can only be attached to the BrowserView controls
        /// after InitializeComponent has created those controls. The question data are loaded last
        /// because loadQuestions writes HTML into _Browser1 and selects a list row.
        /// </summary>
        public ExamWindowAnswers()
        {
            _ExamForm = this;

            // GlobalVar.WindowMaximized carries the maximized state from window to window;
            // MyWindow_StateChanged writes it back whenever this window is resized.
            if (GlobalVar.WindowMaximized == true)
            {
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                this.WindowState = WindowState.Normal;
            }

            // Создаём экземпляр IBrowser.
            _Browser1 = MainWindow.engine.CreateBrowser();
            _Browser2 = MainWindow.engine.CreateBrowser();
            // Помещаем IBrowser в BrowserView для отображения контента на экране.
            // BrowserView - это WPF контрол.
            InitializeComponent();

            // get all user options from configuration
            mySelectedOption = _mainModel.GetAllOptions();
            // Both browsers start at the zoom level that the stored text-size option maps to; the
            // A+, A and A- buttons change it from there for the lifetime of the window.
            DotNetBrowser.Zoom.Level zoomLevel = _DatalayerClass.GetLevel((Int32)mySelectedOption.option_text_size);

            webView.InitializeFrom(_Browser1);
            // Set default encoding to UTF-8
            _Browser1.Settings.DefaultEncoding = "UTF-8";
            _Browser1.ShowContextMenuHandler = null;
            // Loads an empty page.
            _Browser1.MainFrame?.LoadHtml("<html><body></body></html>");
            // Handle the InjectJsHandler to expose a DotNetMessage object under the "dotNetMessage"
            // property of "window" for every frame loaded in the Browser instance.
            _Browser1.InjectJsHandler = new Handler<FrameParameters>(args =>
            {
                // Inject DotNetMessage object under the "dotNetMessage" property of "window".
                args.Frame.ExecuteJavaScript<IJsObject>("window", false).Result.Properties["dotNetMessage"] = new DotNetMessage();
            });
            // Intercepts every navigation request of the question browser so that clicking a link
            // inside rendered question HTML cannot replace the page on screen.
            _Browser1.Navigation.StartNavigationHandler = new Handler<DotNetBrowser.Navigation.Handlers.StartNavigationParameters, DotNetBrowser.Navigation.Handlers.StartNavigationResponse>(
p =>
{
    // Absolute web links are handed to the operating system shell, which opens them in the default
    // browser; any other URL is only ignored.
    if (p.Url.StartsWith("http:") || p.Url.StartsWith("https:"))
    {
        Process.Start(new ProcessStartInfo
        {
            FileName = p.Url,
            UseShellExecute = true
        });
    }
    // Ignore is returned for every request, including web links that were just opened outside, so
    // the content shown in the view stays as loaded.
    return DotNetBrowser.Navigation.Handlers.StartNavigationResponse.Ignore();
});
            // Reset is called first, then the level derived from the options is applied, so the
            // view starts at exactly that level.
            _Browser1.Zoom.Reset();
            _Browser1.Zoom.Level = zoomLevel;

            // The case-study browser gets the same setup (UTF-8 encoding, message object, link
            // handling and starting zoom), so both tabs behave and scale alike.
            webViewCS.InitializeFrom(_Browser2);
            // Set default encoding to UTF-8
            _Browser2.Settings.DefaultEncoding = "UTF-8";
            _Browser2.ShowContextMenuHandler = null;
            // Loads an empty page.
            _Browser2.MainFrame?.LoadHtml("<html><body></body></html>");
            // Handle the InjectJsHandler to expose a DotNetMessage object under the "dotNetMessage"
            // property of "window" for every frame loaded in the Browser instance.
            _Browser2.InjectJsHandler = new Handler<FrameParameters>(args =>
            {
                // Inject DotNetMessage object under the "dotNetMessage" property of "window".
                args.Frame.ExecuteJavaScript<IJsObject>("window", false).Result.Properties["dotNetMessage"] = new DotNetMessage();
            });
            _Browser2.Navigation.StartNavigationHandler = new Handler<DotNetBrowser.Navigation.Handlers.StartNavigationParameters, DotNetBrowser.Navigation.Handlers.StartNavigationResponse>(
p =>
{
    if (p.Url.StartsWith("http:") || p.Url.StartsWith("https:"))
    {
        Process.Start(new ProcessStartInfo
        {
            FileName = p.Url,
            UseShellExecute = true
        });
    }
    return DotNetBrowser.Navigation.Handlers.StartNavigationResponse.Ignore();
});
            _Browser2.Zoom.Reset();
            _Browser2.Zoom.Level = zoomLevel;

            // Keeps the id of the session under review; a retake later overwrites
            // session_detail.session_exam_id with the id of the new session.
            sessionExamID = GlobalVar.session_detail.session_exam_id;

            // get current exam file detail
            GlobalVar.exam_file_detail = _mainModel.GetSingleFileDetail(GlobalVar.session_detail.file_id);

            // Runs only after both browsers are attached, because it loads the first question into
            // _Browser1 and sets the list selection that triggers rendering.
            loadQuestions();
        }



        /// <summary>
        /// Wired to SizeChanged, so it runs on every resize as well as on maximize and restore. Any
        /// state other than Normal, which includes Minimized, is stored as true, and the next
        /// window the constructor builds reads the flag to open maximized.
        /// </summary>
        private void MyWindow_StateChanged(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                GlobalVar.WindowMaximized = false;
            }
            else
            {
                GlobalVar.WindowMaximized = true;
            }
        }


        //load questions
        private void loadQuestions()
        {
            // Count shown as the total in the opening "Question x of y" text; the selection
            // handler later uses the live Questions_List count instead.
            question_count = GlobalVar.Questions_List.Count;
            // Builds one list row per question in Questions_List order, which keeps row position
            // and question_id aligned for the index arithmetic used throughout the window.
            foreach (XMLQuestionsListViewModel item in GlobalVar.Questions_List)
            {
                bool question_noted = false;
                // Comparing with true makes a null flag count as not noted; the marked flag below
                // is handled the same way.
                if (item.question_noted == true)
                {
                    question_noted = true;
                }

                bool question_marked = false;
                if (item.question_marked == true)
                {
                    question_marked = true;
                }
                string question_marked_icon = "";
                string question_noted_icon = "";
                string question_answered_icon = "";
                if (question_marked == true)
                {
                    question_marked_icon = "✔";
                }
                if (question_noted == true)
                {
                    question_noted_icon = "✐";
                }
                // A question with no stored user map has an empty Answer column, whatever its
                // type.
                if (item.question_map_user != null)
                {
                    // For types 1 and 2 the user map is JSON whose "answers" array has one entry
                    // per option. Every entry with answer_by_user true adds the label getAlphabet
                    // returns for its position. For example, entries 0 and 2 chosen give
                    // getAlphabet(0) followed by getAlphabet(2).
                    if (item.question_type == 1 || item.question_type == 2)
                    {

                        var nextMapObj = JObject.Parse(item.question_map_user);
                        int answerIndex = 0;
                        foreach (var value in nextMapObj["answers"].Children())
                        {
                            // The position counter advances for every entry, chosen or not, so
                            // each label reflects where the answer sits in the map, not how many
                            // answers were picked.
                            if (Convert.ToBoolean(value["answer_by_user"].ToString()) == true)
                            {
                                question_answered_icon = question_answered_icon + _DatalayerClass.getAlphabet(answerIndex);
                            }
                            answerIndex += 1;
                        }
                    }
                    else if (item.question_type == 3)
                    {
                        // Types 3 to 6 show a fixed tag instead of per-answer labels; a type
                        // outside 1 to 6 leaves the column empty.
                        question_answered_icon = "[DRAG DROP]";
                    }
                    else if (item.question_type == 4)
                    {
                        question_answered_icon = "[HOT SPOT]";
                    }
                    else if (item.question_type == 5)
                    {
                        question_answered_icon = "[FILL BLANK]";
                    }
                    else if (item.question_type == 6)
                    {
                        question_answered_icon = "[SIMULATION]";
                    }
                }

                // Fills the bound row: the # column shows question_id, and the marked and noted
                // columns show their symbols or stay empty.
                var myObject = new Questions();
                myObject.question = (int)item.question_id;
                myObject.answer = question_answered_icon;
                myObject.marked = question_marked_icon;
                myObject.noted = question_noted_icon;
                myObject.q_id = Convert.ToString(item.question_unique_id);
                // Every row starts enabled; the review-mode blocks below disable rows that fall
                // outside their filter.
                myObject.IsEnabled = true;

                // The row style binds Foreground to q_correct, so WPF turns these colour names
                // into brushes. Any question not recorded as correct, including one with a null
                // flag, is drawn in red.
                string GridViewTextStyle = null;
                if (item.question_user_answer_correct == true)
                {
                    GridViewTextStyle = "Green";
                }
                else
                {
                    GridViewTextStyle = "Red";
                }
                myObject.q_correct = GridViewTextStyle;

                templistItems.Add(myObject);
            }
            // No row is selected yet, so nothing renders until SelectedIndex is set in the
            // review-mode block below.
            questionsfastObjectListView1.ItemsSource = templistItems;





            // Each Retake entry shows the size of its subset and is disabled when that size is
            // zero, so the retake handlers are only reached with at least one question to take.
            int CountCommentedQuestions1 = 0;
            CountCommentedQuestions1 = GlobalVar.Questions_List.Where(p => p.question_noted == true).Count();
            if (CountCommentedQuestions1 > 0)
            {
                retakeCommentedToolStripMenuItem.IsEnabled = true;
                retakeCommentedToolStripMenuItem.Header = "Retake Noted Questions (" + Convert.ToString(CountCommentedQuestions1) + ")";
            }
            else
            {
                retakeCommentedToolStripMenuItem.IsEnabled = false;
                retakeCommentedToolStripMenuItem.Header = "Retake Noted Questions (0)";
            }

            int CountMarkedQuestions1 = 0;
            CountMarkedQuestions1 = GlobalVar.Questions_List.Where(p => p.question_marked == true).Count();
            if (CountMarkedQuestions1 > 0)
            {
                retakeMarkedToolStripMenuItem.IsEnabled = true;
                retakeMarkedToolStripMenuItem.Header = "Retake Marked Questions (" + Convert.ToString(CountMarkedQuestions1) + ")";
            }
            else
            {
                retakeMarkedToolStripMenuItem.IsEnabled = false;
                retakeMarkedToolStripMenuItem.Header = "Retake Marked Questions (0)";
            }


            // The Incorrect counter matches only a flag equal to false. If the flag is null, the
            // question counts in neither Correct nor Incorrect, and the two counters can then add
            // up to less than the total.
            int totalIncorrectQuestions = GlobalVar.Questions_List.Where(p => p.question_user_answer_correct == false).Count();
            totalIncorrectQuestionsLabel.Text = "Incorrect: " + Convert.ToString(totalIncorrectQuestions);
            if (totalIncorrectQuestions > 0)
            {
                retakeIncorrectToolStripMenuItem.IsEnabled = true;
                retakeIncorrectToolStripMenuItem.Header = "Retake Incorrect Questions (" + Convert.ToString(totalIncorrectQuestions) + ")";
            }
            else
            {
                retakeIncorrectToolStripMenuItem.IsEnabled = false;
                retakeIncorrectToolStripMenuItem.Header = "Retake Incorrect Questions (0)";
            }

            int totalCorrectQuestions = GlobalVar.Questions_List.Where(p => p.question_user_answer_correct == true).Count();
            totalCorrectQuestionsLabel.Text = "Correct: " + Convert.ToString(totalCorrectQuestions);
            if (totalCorrectQuestions > 0)
            {
                retakeCorrectToolStripMenuItem.IsEnabled = true;
                retakeCorrectToolStripMenuItem.Header = "Retake Correct Questions (" + Convert.ToString(totalCorrectQuestions) + ")";
            }
            else
            {
                retakeCorrectToolStripMenuItem.IsEnabled = false;
                retakeCorrectToolStripMenuItem.Header = "Retake Correct Questions (0)";
            }

            // Retake All is enabled whenever the session has any question.
            int allQuestionsCount = GlobalVar.Questions_List.Count();
            if (allQuestionsCount > 0)
            {
                retakeAllToolStripMenuItem.IsEnabled = true;
                retakeAllToolStripMenuItem.Header = "Retake All Questions (" + Convert.ToString(allQuestionsCount) + ")";
            }
            else
            {
                retakeAllToolStripMenuItem.IsEnabled = false;
                retakeAllToolStripMenuItem.Header = "Retake All Questions (0)";
            }

            // session_obtained_score is held at a tenth of the displayed score, and a "0" is
            // appended to its text: 85 shows as "850" and 79 as "790/1000". The threshold 80 thus
            // stands for 800 displayed. At or above it the text has no "/1000" suffix and is
            // green; below it the suffix is added and the colour is maroon, with zero printed as
            // "0/1000".
            if (GlobalVar.session_detail.session_obtained_score >= 80)
            {
                string scoreV = null;
                if (GlobalVar.session_detail.session_obtained_score == 0)
                {
                    scoreV = Convert.ToString(GlobalVar.session_detail.session_obtained_score);
                }
                else
                {
                    scoreV = Convert.ToString(GlobalVar.session_detail.session_obtained_score) + "0";
                }
                yourScoreLabel.Text = "Score: " + scoreV;
                yourScoreLabel.Foreground = System.Windows.Media.Brushes.Green;
                yourScorePanel.BorderBrush = System.Windows.Media.Brushes.Green;
            }
            else
            {
                string scoreV = null;
                if (GlobalVar.session_detail.session_obtained_score == 0)
                {
                    scoreV = Convert.ToString(GlobalVar.session_detail.session_obtained_score) + "/1000";
                }
                else
                {
                    scoreV = Convert.ToString(GlobalVar.session_detail.session_obtained_score) + "0/1000";
                }
                yourScoreLabel.Text = "Score: " + scoreV;
                yourScoreLabel.Foreground = System.Windows.Media.Brushes.Maroon;
                yourScorePanel.BorderBrush = System.Windows.Media.Brushes.Maroon;
            }
            // Pass and fail use the same threshold of 80 as the score colour, so the grade box and
            // the score box always agree in colour.
            if (GlobalVar.session_detail.session_obtained_score >= 80)
            {
                yourGradeLabel.Text = "Grade: Pass";
                yourGradeLabel.Foreground = System.Windows.Media.Brushes.Green;
                yourGradePanel.BorderBrush = System.Windows.Media.Brushes.Green;
            }
            else
            {
                yourGradeLabel.Text = "Grade: Fail";
                yourGradeLabel.Foreground = System.Windows.Media.Brushes.Maroon;
                yourGradePanel.BorderBrush = System.Windows.Media.Brushes.Maroon;
            }


            // start_detail.review_type_global selects the opening filter and is copied into
            // review_mode. For modes 1 to 4, nothing is set up when the filter would be empty, and
            // review_mode, the paging state and the selection stay as they were.
            if (GlobalVar.start_detail.review_type_global == (long)ReviewType.Full)
            {
                review_mode = (long)ReviewMode.Full;
                pagedListmylistitems = null;
                // With page size one, page 1 is the first question in list order.
                pagedListmylistitems = getQuestionsList(1);
                this.buttonPrev.IsEnabled = pagedListmylistitems.HasPreviousPage;
                this.buttonNext.IsEnabled = pagedListmylistitems.HasNextPage;


                // Mode 0 shows every question, so every row is enabled explicitly, undoing any
                // disabling left by an earlier filtered review.
                foreach (var item2 in questionsfastObjectListView1.Items)
                {
                    Questions row = item2 as Questions;
                    row.IsEnabled = true;
                }

                // The lowest question_id becomes the current question; ordering by id makes this
                // independent of list order.
                var firstQuestion = GlobalVar.Questions_List.OrderBy(p => p.question_id).Take(1).SingleOrDefault();
                this.selectedQuestionId = Convert.ToInt32(firstQuestion.question_id);
                // The page holds exactly one item, so SingleOrDefault yields the first question.
                // It is rendered here directly, and selecting its row below runs the selection
                // handler, which renders it again together with its comment and case-study tab.
                XMLQuestionsListViewModel one_single_question = pagedListmylistitems.SingleOrDefault();


                // Copies each stored answer into the shape the HTML builders take: content, the
                // correct flag, the user's choice and both answer ids, all tagged with the
                // question's unique id.
                List<AnswersList> questionAnswerObjects = new System.Collections.Generic.List<AnswersList>();
                foreach (XMLAnswerViewModel innerItem in one_single_question.XMLAnswer)
                {
                    AnswersList xmlAnswers = new AnswersList();

                    xmlAnswers.nQuestionId = one_single_question.question_unique_id;
                    xmlAnswers.qAnswerContent = innerItem.answer_html;
                    xmlAnswers.qCorrect = innerItem.answer_correct;
                    xmlAnswers.aAnswerId = innerItem.answer_unique_id;
                    xmlAnswers.AnswerId = innerItem.answer_id;
                    xmlAnswers.selectedCorrect = innerItem.answer_user_correct;

                    questionAnswerObjects.Add(xmlAnswers);
                }

                // Every page starts with the shared style and script and a fixed 11pt body font;
                // browser zoom scales on top of that size.
                string pageHead = "<!DOCTYPE html><html><head><meta charset=\"utf-8\">" + _DefaultHtml.GetStyleTag() + _DefaultHtml.GetScriptTag() + "</head><body style=\"font-size:11pt; \">";
                string pageEnd = "</body></html>";                


                // 0 is passed as the position argument, where the selection handler passes the
                // selected list index; for the first row the two are the same.
                string qQHtml = _HtmlWrap.BuildQuestionHtml(one_single_question.question_html, one_single_question.question_type, one_single_question.question_unique_id, one_single_question.question_map, 0, GlobalVar.session_detail );               
                string qAHtml = _HtmlWrap.BuildAnswerHtml(one_single_question.question_type, one_single_question.question_unique_id, questionAnswerObjects, one_single_question.question_map, one_single_question.question_map_user, GlobalVar.session_detail);                
                string qEHtml = _HtmlWrap.BuildExplanationHtml(one_single_question.question_explaination, one_single_question.question_type, one_single_question.question_unique_id, questionAnswerObjects, GlobalVar.session_detail);                

                // Question, answers and explanation are joined in that order between the shared
                // head and the closing tags and loaded as one document.
                _Browser1.MainFrame?.LoadHtml(pageHead + qQHtml + qAHtml + qEHtml + pageEnd);

                questionsNumbers.Text = $"Question {selectedQuestionId} of {question_count}";
                // Selecting row id-1 fires SelectionChanged, which rebuilds the page for this id
                // and refreshes the buttons, comment text and case-study tab.
                questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                // Makes the list re-read its rows so that changed IsEnabled values show.
                questionsfastObjectListView1.Items.Refresh();
            }
            else if (GlobalVar.start_detail.review_type_global == (long)ReviewType.Incomplete)
            {
                // The unanswered filter uses question_answered == false; the count guard keeps the
                // FirstOrDefault further down from meeting an empty result.
                var IncompleteQuestionsCount = GlobalVar.Questions_List.Where(p => p.question_answered == false).Count();
                if (IncompleteQuestionsCount > 0)
                {
                    review_mode = (long)ReviewMode.Incomplete;
                    pagedListmylistitems = null;
                    // Page 1 of the unanswered subset is its first entry in list order; the
                    // Previous and Next buttons follow that subset's bounds.
                    pagedListmylistitems = getQuestionsListIncomplete(1);
                    this.buttonPrev.IsEnabled = pagedListmylistitems.HasPreviousPage;
                    this.buttonNext.IsEnabled = pagedListmylistitems.HasNextPage;

                    // This list is only checked for being non-empty before rows are enabled or
                    // disabled.
                    var LVAnyData = GlobalVar.Questions_List.OrderBy(p => p.question_id).ToList();
                    if (LVAnyData.Count > 0)
                    {
                        // Rows outside the filter are disabled through the IsEnabled binding, so
                        // the user can only click questions in the subset; the Refresh call below
                        // makes the list apply the new values.
                        foreach (var listItem in questionsfastObjectListView1.Items)
                        {
                            Questions row = listItem as Questions;
                            int lvqid = row.question;
                            if (GlobalVar.Questions_List.Where(p => p.question_id == lvqid && p.question_answered == false).Count() == 0)
                            {
                                row.IsEnabled = false;
                            }
                            else
                            {
                                row.IsEnabled = true;
                            }
                        }
                    }
                    // FirstOrDefault cannot be null here because the count check above found at
                    // least one unanswered question; the lowest such id is selected first.
                    this.selectedQuestionId = Convert.ToInt32(GlobalVar.Questions_List.OrderBy(p => p.question_id).Where(p => p.question_answered == false).Take(1).FirstOrDefault().question_id);



                    // Setting the selection hands rendering to the selection handler, which pages
                    // the unanswered subset with this id.
                    questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                    questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    questionsfastObjectListView1.Items.Refresh();
                }
            }
            else if (GlobalVar.start_detail.review_type_global == (long)ReviewType.Marked)
            {
                // Marked mode repeats the unanswered pattern with the question_marked flag: guard
                // on a non-empty subset, page 1, disable rows outside, select the lowest marked
                // id.
                var MarkedQuestionsCount = GlobalVar.Questions_List.Where(p => p.question_marked == true).Count();
                if (MarkedQuestionsCount > 0)
                {

                    review_mode = (long)ReviewMode.Marked;

                    pagedListmylistitems = null;
                    pagedListmylistitems = getQuestionsListMarked(1);
                    this.buttonPrev.IsEnabled = pagedListmylistitems.HasPreviousPage;
                    this.buttonNext.IsEnabled = pagedListmylistitems.HasNextPage;

                    var LVAnyData = GlobalVar.Questions_List.OrderBy(p => p.question_id).ToList();
                    if (LVAnyData.Count > 0)
                    {
                        foreach (var listItem in questionsfastObjectListView1.Items)
                        {
                            Questions row = listItem as Questions;
                            int lvqid = row.question;
                            // A row stays enabled only when its question_id belongs to a marked
                            // question.
                            if (GlobalVar.Questions_List.Where(p => p.question_id == lvqid && p.question_marked == true).Count() == 0)
                            {
                                row.IsEnabled = false;
                            }
                            else
                            {
                                row.IsEnabled = true;
                            }
                        }
                    }

                    // The count guard above ensures a marked question exists, so question_id is
                    // read from a real item.
                    this.selectedQuestionId = Convert.ToInt32(GlobalVar.Questions_List.OrderBy(p => p.question_id).Where(p => p.question_marked == true).Take(1).FirstOrDefault().question_id);


                    questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                    questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    questionsfastObjectListView1.Items.Refresh();
                }
            }
            else if (GlobalVar.start_detail.review_type_global == (long)ReviewType.Reviewed)
            {
                // Noted mode follows the same pattern, filtering on question_noted.
                var ReviewedQuestionsCount = GlobalVar.Questions_List.Where(p => p.question_noted == true).Count();
                if (ReviewedQuestionsCount > 0)
                {
                    review_mode = (long)ReviewMode.Reviewed;
                    pagedListmylistitems = null;
                    pagedListmylistitems = getQuestionsListReviewed(1);
                    this.buttonPrev.IsEnabled = pagedListmylistitems.HasPreviousPage;
                    this.buttonNext.IsEnabled = pagedListmylistitems.HasNextPage;

                    var LVAnyData = GlobalVar.Questions_List.OrderBy(p => p.question_id).ToList();
                    if (LVAnyData.Count > 0)
                    {
                        foreach (var listItem in questionsfastObjectListView1.Items)
                        {
                            Questions row = listItem as Questions;
                            int lvqid = row.question;
                            // A row stays enabled only when its question carries a note.
                            if (GlobalVar.Questions_List.Where(p => p.question_id == lvqid && p.question_noted == true).Count() == 0)
                            {
                                row.IsEnabled = false;
                            }
                            else
                            {
                                row.IsEnabled = true;
                            }
                        }
                    }

                    this.selectedQuestionId = Convert.ToInt32(GlobalVar.Questions_List.OrderBy(p => p.question_id).Where(p => p.question_noted == true).Take(1).FirstOrDefault().question_id);

                    questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                    questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    questionsfastObjectListView1.Items.Refresh();
                }
            }
            else if (GlobalVar.start_detail.review_type_global == (long)ReviewType.Incorrect)
            {
                // Incorrect mode follows the same pattern, filtering on a correctness flag equal
                // to false.
                var IncorrectCount = GlobalVar.Questions_List.Where(p => p.question_user_answer_correct == false).Count();
                if (IncorrectCount > 0)
                {
                    review_mode = (long)ReviewMode.Incorrect;
                    pagedListmylistitems = null;
                    pagedListmylistitems = getQuestionsListIncorrect(1);
                    this.buttonPrev.IsEnabled = pagedListmylistitems.HasPreviousPage;
                    this.buttonNext.IsEnabled = pagedListmylistitems.HasNextPage;

                    var LVAnyData = GlobalVar.Questions_List.OrderBy(p => p.question_id).ToList();
                    if (LVAnyData.Count > 0)
                    {
                        foreach (var listItem in questionsfastObjectListView1.Items)
                        {
                            Questions row = listItem as Questions;
                            int lvqid = row.question;
                            // A row stays enabled only when its question was answered incorrectly;
                            // correct questions are disabled.
                            if (GlobalVar.Questions_List.Where(p => p.question_id == lvqid && p.question_user_answer_correct == false).Count() == 0)
                            {
                                row.IsEnabled = false;
                            }
                            else
                            {
                                row.IsEnabled = true;
                            }
                        }
                    }

                    this.selectedQuestionId = Convert.ToInt32(GlobalVar.Questions_List.OrderBy(p => p.question_id).Where(p => p.question_user_answer_correct == false).Take(1).FirstOrDefault().question_id);

                    questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                    questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    questionsfastObjectListView1.Items.Refresh();
                }
            }
        }
        /// <summary>
        /// With one item per page, page n is the n-th question in list order, so mode 0 passes the
        /// question_id itself as the page number. For example, question_id 12 gives page 12, whose
        /// HasPreviousPage is true and whose HasNextPage is true unless 12 is the last question.
        /// </summary>
        public IPagedList<XMLQuestionsListViewModel> getQuestionsList( int pageNumber = 1, int pageSize = 1)
        {
            return GlobalVar.Questions_List.ToPagedList(pageNumber, pageSize);
        }

        /// <summary>
        /// Turns a question_id into the 1-based position of that question within the unanswered
        /// subset, then pages the subset with one item per page; it returns null when nothing is
        /// unanswered. Example: with unanswered ids 2, 5 and 9, pageNumber 5 is found at index 1,
        /// giving page 2, which holds question 5 and has both a previous and a next page.
        /// </summary>
        public IPagedList<XMLQuestionsListViewModel> getQuestionsListIncomplete( int pageNumber = 1, int pageSize = 1)
        {
            var CountingAnyIncompleteQuestion = GlobalVar.Questions_List.Where(p => p.question_answered == false).Count();
            if (CountingAnyIncompleteQuestion > 0)
            {
                // Page 1 skips the lookup; when question 1 is in the subset it is the lowest id
                // and therefore also position 1.
                if (pageNumber == 1)
                {
                    return GlobalVar.Questions_List.Where(p => p.question_answered == false).ToPagedList(pageNumber, pageSize);
                }
                else
                {
                    List<int> tempIDs = new System.Collections.Generic.List<int>();
                    // The ids are sorted here while the page is built from the unsorted filter
                    // below. The two positions agree when Questions_List is in question_id order,
                    // as it is after a retake renumbers it 1..n.
                    foreach (XMLQuestionsListViewModel item in GlobalVar.Questions_List.Where(p => p.question_answered == false).OrderBy(p => p.question_id))
                    {
                        tempIDs.Add((int)item.question_id);
                    }

                    // FindIndex gives the zero-based position of the id among the sorted subset
                    // ids, and adding one turns it into a page number.
                    int pos = tempIDs.FindIndex(x => x == pageNumber);
                    pageNumber = pos + 1;

                    // question pagination
                    return GlobalVar.Questions_List.Where(p => p.question_answered == false).ToPagedList(pageNumber, pageSize);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same id-to-position paging as the unanswered helper, over marked questions; it returns
        /// null when none are marked. Example: marked ids 4 and 10 with pageNumber 10 give page 2,
        /// which has a previous page but no next page.
        /// </summary>
        public IPagedList<XMLQuestionsListViewModel> getQuestionsListMarked( int pageNumber = 1, int pageSize = 1)
        {
            if (GlobalVar.Questions_List.Where(p => p.question_marked == true).Count() > 0)
            {
                if (pageNumber == 1)
                {
                    return GlobalVar.Questions_List.Where(p => p.question_marked == true).ToPagedList(pageNumber, pageSize);
                }
                else
                {
                    List<int> tempIDs = new System.Collections.Generic.List<int>();
                    foreach (XMLQuestionsListViewModel item in GlobalVar.Questions_List.Where(p => p.question_marked == true).OrderBy(p => p.question_id))
                    {
                        tempIDs.Add((int)item.question_id);
                    }

                    int pos = tempIDs.FindIndex(x => x == pageNumber);
                    pageNumber = pos + 1;

                    // question pagination
                    return GlobalVar.Questions_List.Where(p => p.question_marked == true).ToPagedList(pageNumber, pageSize);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same id-to-position paging over noted questions, returning null when no question carries
        /// a note.
        /// </summary>
        public IPagedList<XMLQuestionsListViewModel> getQuestionsListReviewed( int pageNumber = 1, int pageSize = 1)
        {

            if (GlobalVar.Questions_List.Where(p => p.question_noted == true).Count() > 0)
            {
                if (pageNumber == 1)
                {
                    return GlobalVar.Questions_List.Where(p => p.question_noted == true).ToPagedList(pageNumber, pageSize);
                }
                else
                {
                    List<int> tempIDs = new System.Collections.Generic.List<int>();
                    foreach (XMLQuestionsListViewModel item in GlobalVar.Questions_List.Where(p => p.question_noted == true).OrderBy(p => p.question_id))
                    {
                        tempIDs.Add((int)item.question_id);
                    }

                    int pos = tempIDs.FindIndex(x => x == pageNumber);
                    pageNumber = pos + 1;

                    // question pagination
                    return GlobalVar.Questions_List.Where(p => p.question_noted == true).ToPagedList(pageNumber, pageSize);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same id-to-position paging over questions whose correctness flag is false, returning
        /// null when there are none.
        /// </summary>
        public IPagedList<XMLQuestionsListViewModel> getQuestionsListIncorrect( int pageNumber = 1, int pageSize = 1)
        {
            if (GlobalVar.Questions_List.Where(p => p.question_user_answer_correct == false).Count() > 0)
            {
                if (pageNumber == 1)
                {
                    return GlobalVar.Questions_List.Where(p => p.question_user_answer_correct == false).ToPagedList(pageNumber, pageSize);
                }
                else
                {
                    List<int> tempIDs = new System.Collections.Generic.List<int>();
                    foreach (XMLQuestionsListViewModel item in GlobalVar.Questions_List.Where(p => p.question_user_answer_correct == false).OrderBy(p => p.question_id))
                    {
                        tempIDs.Add((int)item.question_id);
                    }

                    int pos = tempIDs.FindIndex(x => x == pageNumber);
                    pageNumber = pos + 1;

                    // question pagination
                    return GlobalVar.Questions_List.Where(p => p.question_user_answer_correct == false).ToPagedList(pageNumber, pageSize);
                }
            }
            else
            {
                return null;
            }
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            buttonPrevFunction();
        }
        /// <summary>
        /// Moves the selection instead of rendering. It works out the question_id of the previous
        /// question in the current filter and selects row id-1, and the selection handler then
        /// renders that question and re-enables the buttons.
        /// </summary>
        private void buttonPrevFunction()
        {
            // Does nothing when the shown question is already the first page of the active subset.
            if (pagedListmylistitems.HasPreviousPage == true)
            {
                int getSelectedIndex = questionsfastObjectListView1.SelectedIndex;
                if (getSelectedIndex != -1)
                {
                    // The current id is read from the selected row rather than from
                    // selectedQuestionId.
                    int currentQuestion = (questionsfastObjectListView1.Items[getSelectedIndex] as Questions).question;
                    if (review_mode == (long)ReviewMode.Full)
                    {
                        // Example: question 7 shown in mode 0 leads to id 6, and row 5 is
                        // selected.
                        selectedQuestionId = currentQuestion - 1;
                    }
                    else if (review_mode == (long)ReviewMode.Incomplete)
                    {
                        // In unanswered mode, a descending sort makes the first match the nearest
                        // lower unanswered id.
                        XMLQuestionsListViewModel one_review_question = GlobalVar.Questions_List.OrderByDescending(p => p.question_id).Where(p => p.question_answered == false && p.question_id < currentQuestion).Take(1).SingleOrDefault();
                        selectedQuestionId = (Int32)one_review_question.question_id;

                    }
                    else if (review_mode == (long)ReviewMode.Marked)
                    {
                        // In marked mode, the nearest lower id among marked questions is chosen
                        // the same way.
                        XMLQuestionsListViewModel one_review_question = GlobalVar.Questions_List.OrderByDescending(p => p.question_id).Where(p => p.question_marked == true && p.question_id < currentQuestion).Take(1).SingleOrDefault();
                        selectedQuestionId = (Int32)one_review_question.question_id;
                    }
                    else if (review_mode == (long)ReviewMode.Reviewed)
                    {
                        XMLQuestionsListViewModel one_review_question = GlobalVar.Questions_List.OrderByDescending(p => p.question_id).Where(p => p.question_noted == true && p.question_id < currentQuestion).Take(1).SingleOrDefault();
                        selectedQuestionId = (Int32)one_review_question.question_id;
                    }
                    else if (review_mode == (long)ReviewMode.Incorrect)
                    {
                        XMLQuestionsListViewModel one_review_question = GlobalVar.Questions_List.OrderByDescending(p => p.question_id).Where(p => p.question_user_answer_correct == false && p.question_id < currentQuestion).Take(1).SingleOrDefault();
                        selectedQuestionId = (Int32)one_review_question.question_id;
                    }
                    buttonPrev.Focus();
                    questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                    questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                }
            }



        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            buttonNextFunction();
        }
        /// <summary>
        /// Mirror of the Previous logic: it finds the next id in the current filter and selects row
        /// id-1, leaving rendering to the selection handler.
        /// </summary>
        private void buttonNextFunction()
        {
            // Does nothing when the shown question is already the last page of the active subset.
            if (pagedListmylistitems.HasNextPage == true)
            {

                int getSelectedIndex = questionsfastObjectListView1.SelectedIndex;
                if (getSelectedIndex != -1)
                {
                    int currentQuestion = (questionsfastObjectListView1.Items[getSelectedIndex] as Questions).question;
                    this.selectedQuestionId = currentQuestion;

                    if (review_mode == (long)ReviewMode.Full)
                    {
                        // Example: question 7 shown in mode 0 leads to id 8, and row 7 is
                        // selected.
                        selectedQuestionId = currentQuestion + 1;
                    }
                    else if (review_mode == (long)ReviewMode.Incomplete)
                    {
                        // An ascending sort makes the first match the nearest higher unanswered
                        // id.
                        XMLQuestionsListViewModel one_review_question = GlobalVar.Questions_List.OrderBy(p => p.question_id).Where(p => p.question_answered == false && p.question_id > currentQuestion).Take(1).SingleOrDefault();
                        selectedQuestionId = (Int32)one_review_question.question_id;
                    }

                    else if (review_mode == (long)ReviewMode.Marked)
                    {
                        // In marked mode, the nearest higher id among marked questions is chosen.
                        XMLQuestionsListViewModel one_review_question = GlobalVar.Questions_List.OrderBy(p => p.question_id).Where(p => p.question_marked == true && p.question_id > currentQuestion).Take(1).SingleOrDefault();
                        selectedQuestionId = (Int32)one_review_question.question_id;
                    }
                    else if (review_mode == (long)ReviewMode.Reviewed)
                    {
                        XMLQuestionsListViewModel one_review_question = GlobalVar.Questions_List.OrderBy(p => p.question_id).Where(p => p.question_noted == true && p.question_id > currentQuestion).Take(1).SingleOrDefault();
                        selectedQuestionId = (Int32)one_review_question.question_id;
                    }
                    else if (review_mode == (long)ReviewMode.Incorrect)
                    {
                        XMLQuestionsListViewModel one_review_question = GlobalVar.Questions_List.OrderBy(p => p.question_id).Where(p => p.question_user_answer_correct == false && p.question_id > currentQuestion).Take(1).SingleOrDefault();
                        selectedQuestionId = (Int32)one_review_question.question_id;
                    }

                    buttonNext.Focus();

                    questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                    questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                }
            }
        }

        /// <summary>
        /// The comment panel and the tab control share the same grid cell, so showing one hides the
        /// other. The selection handler also switches back to the tabs whenever a new question is
        /// picked.
        /// </summary>
        private void CommentBtn_Click(object sender, RoutedEventArgs e)
        {
            if (panel_comment.Visibility == Visibility.Visible)
            {
                panel_comment.Visibility = Visibility.Hidden;
                tabControl.Visibility = Visibility.Visible;
            }
            else
            {

                panel_comment.Visibility = Visibility.Visible;
                tabControl.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The column width doubles as the state. Exactly 230 counts as shown, so the column
        /// collapses to 0; any other width restores 230 and the caption changes to match.
        /// </summary>
        private void questions_show_list(object sender, RoutedEventArgs e)
        {
            if (questions_list_col.Width.Value == 230)
            {
                ButtonShowListText.Text = "Show List";
                questions_list_col.Width = new System.Windows.GridLength(0);
            }
            else
            {
                ButtonShowListText.Text = "Hide List";
                questions_list_col.Width = new System.Windows.GridLength(230);
            }
        }

        /// <summary>
        /// Disposal errors are caught and dropped so they do not stop the return to the history
        /// window. Hide is used rather than Close, so Window_Closing does not run from here.
        /// </summary>
        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_Browser1 != null)
                {
                    _Browser1.Dispose();
                }
                if (_Browser2 != null)
                {
                    _Browser2.Dispose();
                }
            }
            catch (Exception)
            {
            }

            HistoryWindow frm = new HistoryWindow();
            frm.Show();
            this.Hide();
        }

        /// <summary>
        /// Zoom steps go to both browsers together, keeping the question and the case study at the
        /// same scale.
        /// </summary>
        private void PictureBox_font_plus_Click(object sender, RoutedEventArgs e)
        {
            _Browser1.Zoom.In();
            _Browser2.Zoom.In();

        }

        /// <summary>
        /// Returns both views to 100 percent, not to the level derived from the options at
        /// start-up.
        /// </summary>
        private void PictureBox_font_normal_Click(object sender, RoutedEventArgs e)
        {
            _Browser1.Zoom.Level = DotNetBrowser.Zoom.Level.P100;
            _Browser2.Zoom.Level = DotNetBrowser.Zoom.Level.P100;

        }

        private void PictureBox_font_minus_Click(object sender, RoutedEventArgs e)
        {
            _Browser1.Zoom.Out();
            _Browser2.Zoom.Out();
        }

        /// <summary>
        /// Every question display goes through this handler. It records the selected id, rebuilds
        /// the one-item page for the active review_mode, sets the buttons, fills the comment box
        /// and the case-study tab, and loads the question HTML.
        /// </summary>
        private void questionsfastObjectListView1_SelectionChanged(object sender, EventArgs e)
        {
            int getSelectedIndex = questionsfastObjectListView1.SelectedIndex;
            if (getSelectedIndex != -1)
            {
                Questions targetQuestion = questionsfastObjectListView1.SelectedItem as Questions;
                this.selectedQuestionId = targetQuestion.question;
                // Picking a new question always returns from the comment panel to the question
                // tabs.
                if (panel_comment.Visibility == Visibility.Visible)
                {
                    panel_comment.Visibility = Visibility.Hidden;
                    tabControl.Visibility = Visibility.Visible;
                }


                // The selected id is passed as the page number. getQuestionsList uses it directly,
                // while the filtered helpers convert it into a position within their subset. The
                // null branch covers a selection made before any page was built.
                if (review_mode == (long)ReviewMode.Full)
                {
                    if (pagedListmylistitems == null)
                    {
                        pagedListmylistitems = getQuestionsList(1);
                    }
                    else { pagedListmylistitems = getQuestionsList( selectedQuestionId); }
                }
                else if (review_mode == (long)ReviewMode.Incomplete)
                {
                    if (pagedListmylistitems == null)
                    {
                        pagedListmylistitems = getQuestionsListIncomplete(1);
                    }
                    else { pagedListmylistitems = getQuestionsListIncomplete(selectedQuestionId); }
                }
                else if (review_mode == (long)ReviewMode.Marked)
                {
                    if (pagedListmylistitems == null)
                    {
                        pagedListmylistitems = getQuestionsListMarked(1);
                    }
                    else { pagedListmylistitems = getQuestionsListMarked(selectedQuestionId); }
                }
                else if (review_mode == (long)ReviewMode.Reviewed)
                {
                    if (pagedListmylistitems == null)
                    {
                        pagedListmylistitems = getQuestionsListReviewed(1);
                    }
                    else { pagedListmylistitems = getQuestionsListReviewed(selectedQuestionId); }
                }
                else if (review_mode == (long)ReviewMode.Incorrect)
                {
                    if (pagedListmylistitems == null)
                    {
                        pagedListmylistitems = getQuestionsListIncorrect(1);
                    }
                    else { pagedListmylistitems = getQuestionsListIncorrect(selectedQuestionId); }
                }

                // With one item per page, these flags say whether another question exists before
                // or after the current one within the active filter.
                buttonPrev.IsEnabled = pagedListmylistitems.HasPreviousPage;
                buttonNext.IsEnabled = pagedListmylistitems.HasNextPage;


                XMLQuestionsListViewModel one_single_question = pagedListmylistitems.SingleOrDefault();

                // A null or empty stored comment shows as an empty box, so text from the previous
                // question never remains.
                if (one_single_question.question_comment == null || one_single_question.question_comment == "")
                {
                    textBox_comment.Text = "";
                }
                else
                {
                    textBox_comment.Text = one_single_question.question_comment;

                }

                // Same answer mapping as at start-up, built fresh for the selected question.
                List<AnswersList> questionAnswerObjects = new System.Collections.Generic.List<AnswersList>();
                foreach (XMLAnswerViewModel innerItem in one_single_question.XMLAnswer)
                {
                    AnswersList xmlAnswers = new AnswersList();

                    xmlAnswers.nQuestionId = one_single_question.question_unique_id;
                    xmlAnswers.qAnswerContent = innerItem.answer_html;
                    xmlAnswers.aAnswerId = innerItem.answer_unique_id;
                    xmlAnswers.qCorrect = innerItem.answer_correct;
                    xmlAnswers.selectedCorrect = innerItem.answer_user_correct;
                    xmlAnswers.AnswerId = innerItem.answer_id;

                    questionAnswerObjects.Add(xmlAnswers);
                }

               


                // The question's topic is looked up through question_topic_unique_id. A topic
                // whose section_text starts with "Case Study" has its section_overview loaded into
                // the second browser, and both tab headers are shown. Otherwise both headers are
                // hidden; hiding TabItem headers does not hide the selected tab's content, so the
                // question stays visible.
                if (GlobalVar.Topics_List.Count > 0)
                {
                    var temTopicRow = GlobalVar.Topics_List.Where(p => p.section_unique_id == one_single_question.question_topic_unique_id).Take(1).SingleOrDefault();
                    if (temTopicRow.section_text.StartsWith("Case Study"))
                    {
                        QuestionTabControl.Visibility = Visibility.Visible;
                        CaseStudyTabControl.Visibility = Visibility.Visible;
                        string caseStudyHead = "<!DOCTYPE html><html><head><meta charset=\"utf-8\">" + _DefaultHtml.GetStyleTag() + _DefaultHtml.GetScriptTag() + "</head><body style=\"font-size:11pt; \">";
                        string caseStudyEnd = "</body></html>";
                        var caseStudyPage = caseStudyHead + temTopicRow.section_overview + caseStudyEnd;
                        // Load errors are caught and discarded so that a failing case-study page
                        // does not stop the question itself from rendering below.
                        try
                        {
                            if (_Browser2 != null)
                            {
                                _Browser2.MainFrame?.LoadHtml(caseStudyPage);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        CaseStudyTabControl.Visibility = Visibility.Hidden;
                        QuestionTabControl.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    CaseStudyTabControl.Visibility = Visibility.Hidden;
                    QuestionTabControl.Visibility = Visibility.Hidden;
                }



                string pageHead = "<!DOCTYPE html><html><head><meta charset=\"utf-8\">" + _DefaultHtml.GetStyleTag() + _DefaultHtml.GetScriptTag() + "</head><body style=\"font-size:11pt; \">";
                string pageEnd = "</body></html>";


                // Here the position argument is the selected list index, where start-up passed 0.
                string QuestionHtml = _HtmlWrap.BuildQuestionHtml(one_single_question.question_html, one_single_question.question_type, one_single_question.question_unique_id, one_single_question.question_map, getSelectedIndex, GlobalVar.session_detail);                
                string AnswerHtml = _HtmlWrap.BuildAnswerHtml(one_single_question.question_type, one_single_question.question_unique_id, questionAnswerObjects, one_single_question.question_map, one_single_question.question_map_user, GlobalVar.session_detail);                
                string QuestionExplanationHtml = _HtmlWrap.BuildExplanationHtml(one_single_question.question_explaination, one_single_question.question_type, one_single_question.question_unique_id, questionAnswerObjects, GlobalVar.session_detail);
                                
                string questionPage = pageHead + QuestionHtml + AnswerHtml + QuestionExplanationHtml + pageEnd;
                // Same handling as the case-study load: a load failure is swallowed and the rest
                // of the handler still runs.
                try
                {
                    if (_Browser1 != null)
                    {
                        _Browser1.MainFrame?.LoadHtml(questionPage);
                    }
                }
                catch (Exception)
                {
                }


                // The header uses question_id and the current total, not the filtered count;
                // question 5 of a 40-question session reads "Question 5 of 40" even in marked
                // mode.
                questionsNumbers.Text = $"Question {one_single_question.question_id} of {GlobalVar.Questions_List.Count()}";

            }
            else
            {

                // When the selection has been cleared, the first row of the active filter is
                // selected again, which re-enters this handler with a valid index.
                if (questionsfastObjectListView1.Items.Count > 0)
                {


                    if (review_mode == (long)ReviewMode.Full)
                    {
                        // Mode 0 has no filter, so the first row is taken.
                        questionsfastObjectListView1.SelectedIndex = 0;
                        questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    }
                    else if (review_mode == (long)ReviewMode.Incomplete)
                    {
                        // Modes 1 to 4 pick the lowest id that matches their filter and select row
                        // id-1.
                        XMLQuestionsListViewModel one_review_question = GlobalVar.Questions_List.OrderBy(p => p.question_id).Where(p => p.question_answered == false).Take(1).SingleOrDefault();
                        selectedQuestionId = (Int32)one_review_question.question_id;

                        questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                        questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    }
                    else if (review_mode == (long)ReviewMode.Marked)
                    {
                        XMLQuestionsListViewModel one_review_question = GlobalVar.Questions_List.OrderBy(p => p.question_id).Where(p => p.question_marked == true).Take(1).SingleOrDefault();
                        selectedQuestionId = (Int32)one_review_question.question_id;

                        questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                        questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    }
                    else if (review_mode == (long)ReviewMode.Reviewed)
                    {
                        XMLQuestionsListViewModel one_review_question = GlobalVar.Questions_List.OrderBy(p => p.question_id).Where(p => p.question_noted == true).Take(1).SingleOrDefault();
                        selectedQuestionId = (Int32)one_review_question.question_id;

                        questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                        questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    }
                    else if (review_mode == (long)ReviewMode.Incorrect)
                    {
                        XMLQuestionsListViewModel one_review_question = GlobalVar.Questions_List.OrderBy(p => p.question_id).Where(p => p.question_user_answer_correct == false).Take(1).SingleOrDefault();
                        selectedQuestionId = (Int32)one_review_question.question_id;

                        questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                        questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    }
                }
            }

            // After any selection change the Question tab is brought to the front, so a case-study
            // tab left open for the previous question does not stay in view.
            if (CaseStudyTabControl.IsSelected == true)
            {
                QuestionTabControl.IsSelected = true;
                CaseStudyTabControl.IsSelected = false;
            }
        }

        /// <summary>
        /// Opens the Retake menu on an ordinary left click, not only on the right click that a
        /// context menu normally needs.
        /// </summary>
        private void ButtonReview_Click(object sender, RoutedEventArgs e)
        {
            review_context_menu.StaysOpen = true;
            review_context_menu.IsOpen = true;
        }



        /// <summary>
        /// Starts a new practice session from the noted questions. It inserts a SessionExam row
        /// with type 2 and passing score 800, copying shuffle, timer and show-answer settings from
        /// the current session. It points GlobalVar.session_detail at that row, clears and
        /// renumbers the chosen questions, and opens ExamWindow in place of this window.
        /// </summary>
        private void retakeCommentedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Sorting by question_id before renumbering keeps the questions in their original
            // relative order.
            var LVAnyData = GlobalVar.Questions_List.Where(p => p.question_noted == true).OrderBy(p => p.question_id).ToList();
            if (LVAnyData.Count > 0)
            {
                // The start time is stored as the text of the local clock's tick count.
                string exam_session_date = DateTime.Now.Ticks.ToString();


                using (var app_current_db_disposable = new MyDBContext())
                {
                    SessionExam newSession = new SessionExam
                    {
                        file_id = (int)GlobalVar.exam_file_detail.file_id,
                        session_exam_start_time = exam_session_date,
                        session_candidate_name = GlobalVar.session_detail.session_candidate_name,
                        session_passing_score = 800,
                        session_shuffle_options = (int)GlobalVar.session_detail.session_shuffle_options,
                        session_shuffle_questions = (int)GlobalVar.session_detail.session_shuffle_questions,
                        session_timer_on = (int)GlobalVar.session_detail.session_timer_on,
                        session_timer_min = (int)GlobalVar.session_detail.session_timer_min,
                        session_type = 2,
                        session_take_questions = LVAnyData.Count,
                        session_enable_show_answer_btn = (int)GlobalVar.session_detail.session_enable_show_answer_btn,
                        session_index = 0
                    };
                    app_current_db_disposable.SessionExam.Add(newSession);
                    // SaveChanges has the database assign the new row's key, which is read back
                    // from newSession right after.
                    app_current_db_disposable.SaveChanges();

                    // From here on, session_detail describes the new session rather than the one
                    // under review.
                    GlobalVar.session_detail.session_exam_id = newSession.session_exam_id;
                    GlobalVar.session_detail.file_id = (int)GlobalVar.exam_file_detail.file_id;                                        
                    GlobalVar.session_detail.session_exam_start_time = exam_session_date;                   
                    GlobalVar.session_detail.session_candidate_name = GlobalVar.session_detail.session_candidate_name;                    
                    GlobalVar.session_detail.session_passing_score = 800;                    
                    GlobalVar.session_detail.session_shuffle_options = (int)GlobalVar.session_detail.session_shuffle_options;                    
                    GlobalVar.session_detail.session_shuffle_questions = (int)GlobalVar.session_detail.session_shuffle_questions;                    
                    GlobalVar.session_detail.session_timer_on = (int)GlobalVar.session_detail.session_timer_on;                    
                    GlobalVar.session_detail.session_timer_min = (int)GlobalVar.session_detail.session_timer_min;                   
                    GlobalVar.session_detail.session_type = 2;                    
                    GlobalVar.session_detail.session_take_questions = LVAnyData.Count;
                    GlobalVar.session_detail.session_enable_show_answer_btn = (int)GlobalVar.session_detail.session_enable_show_answer_btn;
                    // The new session carries no selected sections and starts at index 0 with no elapsed time.
                    GlobalVar.session_detail.session_selected_sections = null;
                    GlobalVar.session_detail.session_index = 0;
                    GlobalVar.session_detail.session_timer_elapsed_min = 0;


                    // Reuses the same question objects. Each one's noted, marked, answered,
                    // comment and correctness state is cleared in place, along with every answer's
                    // user state, and question_id is rewritten as 1..n. Example: noted ids 3, 8
                    // and 15 become questions 1, 2 and 3. Replacing Questions_List leaves only
                    // this subset for the exam window.
                    System.Collections.Generic.List<XMLQuestionsListViewModel> MyNewList_Questions_1 = new System.Collections.Generic.List<XMLQuestionsListViewModel>();
                    int x = 1;
                    foreach (XMLQuestionsListViewModel question in LVAnyData)
                    {
                        question.question_noted = null;
                        question.question_marked = null;
                        question.question_answered = false;
                        question.question_map_user =  null;
                        question.question_comment = null;
                        question.question_user_answer_correct = false;
                        question.question_id = x;

                        foreach (XMLAnswerViewModel answer in question.XMLAnswer)
                        {
                            answer.answer_user_correct = null;
                            answer.answer_user_map = null;
                        }
                        MyNewList_Questions_1.Add(question);
                        x += 1;
                    }
                    GlobalVar.Questions_List = MyNewList_Questions_1;
                }


                // Releases both browsers before the exam window opens. Hiding instead of
                // closing keeps Window_Closing, which would open the history window, from running.
                if (_Browser1.IsDisposed != true)
                {
                    _Browser1.Dispose();
                }
                if (_Browser2.IsDisposed != true)
                {
                    _Browser2.Dispose();
                }

                // The exam window is opened with from_window_global 1 and review type 0, so a
                // later review of the new session starts in all-questions mode.
                GlobalVar.start_detail.from_window_global = 1;
                GlobalVar.start_detail.review_type_global = (int)ReviewType.Full;

                new ExamWindow().Show();
                this.Hide();
            }
        }

        /// <summary>
        /// Same steps as the noted retake, applied to the marked questions in question_id order.
        /// </summary>
        private void retakeMarkedToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var LVAnyData = GlobalVar.Questions_List.Where(p => p.question_marked == true).OrderBy(p => p.question_id).ToList();
            if (LVAnyData.Count > 0)
            {
                // Same start-time value, the tick count as text, for the new session.
                string exam_session_date = DateTime.Now.Ticks.ToString();


                using (var app_current_db_disposable = new MyDBContext())
                {
                    SessionExam newSession = new SessionExam
                    {
                        file_id = (int)GlobalVar.exam_file_detail.file_id,
                        session_exam_start_time = exam_session_date,
                        session_candidate_name = GlobalVar.session_detail.session_candidate_name,
                        session_passing_score = 800,
                        session_shuffle_options = (int)GlobalVar.session_detail.session_shuffle_options,
                        session_shuffle_questions = (int)GlobalVar.session_detail.session_shuffle_questions,
                        session_timer_on = (int)GlobalVar.session_detail.session_timer_on,
                        session_timer_min = (int)GlobalVar.session_detail.session_timer_min,
                        session_type = 2,
                        session_take_questions = LVAnyData.Count,
                        session_enable_show_answer_btn = (int)GlobalVar.session_detail.session_enable_show_answer_btn,
                        session_index = 0
                    };
                    app_current_db_disposable.SessionExam.Add(newSession);
                    app_current_db_disposable.SaveChanges();

                    // The generated key becomes the current session id for the exam window that
                    // opens next.
                    GlobalVar.session_detail.session_exam_id = newSession.session_exam_id;
                    GlobalVar.session_detail.file_id = (int)GlobalVar.exam_file_detail.file_id;                    
                    GlobalVar.session_detail.session_exam_start_time = exam_session_date;
                    GlobalVar.session_detail.session_candidate_name = GlobalVar.session_detail.session_candidate_name;
                    GlobalVar.session_detail.session_passing_score = 800;
                    GlobalVar.session_detail.session_shuffle_options = (int)GlobalVar.session_detail.session_shuffle_options;
                    GlobalVar.session_detail.session_shuffle_questions = (int)GlobalVar.session_detail.session_shuffle_questions;
                    GlobalVar.session_detail.session_timer_on = (int)GlobalVar.session_detail.session_timer_on;
                    GlobalVar.session_detail.session_timer_min = (int)GlobalVar.session_detail.session_timer_min;
                    GlobalVar.session_detail.session_type = 2;
                    GlobalVar.session_detail.session_take_questions = LVAnyData.Count;                    
                    GlobalVar.session_detail.session_enable_show_answer_btn = (int)GlobalVar.session_detail.session_enable_show_answer_btn;
                    GlobalVar.session_detail.session_selected_sections = null;
                    GlobalVar.session_detail.session_index = 0;
                    GlobalVar.session_detail.session_timer_elapsed_min = 0;


                    // Marked questions are cleared and renumbered from 1 in id order, in place,
                    // exactly like the noted subset.
                    System.Collections.Generic.List<XMLQuestionsListViewModel> MyNewList_Questions_1 = new System.Collections.Generic.List<XMLQuestionsListViewModel>();
                    int x = 1;
                    foreach (XMLQuestionsListViewModel question in LVAnyData)
                    {
                        question.question_noted = null;
                        question.question_marked = null;
                        question.question_answered = false;
                        question.question_map_user = null;
                        question.question_comment = null;
                        question.question_user_answer_correct = false;
                        question.question_id = x;

                        foreach (XMLAnswerViewModel answer in question.XMLAnswer)
                        {
                            answer.answer_user_correct = null;
                            answer.answer_user_map = null;
                        }
                        MyNewList_Questions_1.Add(question);
                        x += 1;
                    }
                    GlobalVar.Questions_List = MyNewList_Questions_1;
                }


                if (_Browser1.IsDisposed != true)
                {
                    _Browser1.Dispose();
                }
                if (_Browser2.IsDisposed != true)
                {
                    _Browser2.Dispose();
                }

                GlobalVar.start_detail.from_window_global = 1;
                GlobalVar.start_detail.review_type_global = (int)ReviewType.Full;

                new ExamWindow().Show();
                this.Hide();
            }
        }

        /// <summary>
        /// Same steps as the other retakes over questions whose correctness flag is exactly false;
        /// questions with a null flag are left out.
        /// </summary>
        private void retakeIncorrectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var LVAnyData = GlobalVar.Questions_List.Where(p => p.question_user_answer_correct == false).OrderBy(p => p.question_id).ToList();
            if (LVAnyData.Count > 0)
            {
                string exam_session_date = DateTime.Now.Ticks.ToString();


                using (var app_current_db_disposable = new MyDBContext())
                {
                    SessionExam newSession = new SessionExam
                    {
                        file_id = (int)GlobalVar.exam_file_detail.file_id,
                        session_exam_start_time = exam_session_date,
                        session_candidate_name = GlobalVar.session_detail.session_candidate_name,
                        session_passing_score = 800,
                        session_shuffle_options = (int)GlobalVar.session_detail.session_shuffle_options,
                        session_shuffle_questions = (int)GlobalVar.session_detail.session_shuffle_questions,
                        session_timer_on = (int)GlobalVar.session_detail.session_timer_on,
                        session_timer_min = (int)GlobalVar.session_detail.session_timer_min,
                        session_type = 2,
                        session_take_questions = LVAnyData.Count,
                        session_enable_show_answer_btn = (int)GlobalVar.session_detail.session_enable_show_answer_btn,
                        session_index = 0
                    };
                    app_current_db_disposable.SessionExam.Add(newSession);
                    app_current_db_disposable.SaveChanges();

                    GlobalVar.session_detail.session_exam_id = newSession.session_exam_id;
                    GlobalVar.session_detail.file_id = (int)GlobalVar.exam_file_detail.file_id;                    
                    GlobalVar.session_detail.session_exam_start_time = exam_session_date;
                    GlobalVar.session_detail.session_candidate_name = GlobalVar.session_detail.session_candidate_name;
                    GlobalVar.session_detail.session_passing_score = 800;
                    GlobalVar.session_detail.session_shuffle_options = (int)GlobalVar.session_detail.session_shuffle_options;
                    GlobalVar.session_detail.session_shuffle_questions = (int)GlobalVar.session_detail.session_shuffle_questions;
                    GlobalVar.session_detail.session_timer_on = (int)GlobalVar.session_detail.session_timer_on;
                    GlobalVar.session_detail.session_timer_min = (int)GlobalVar.session_detail.session_timer_min;
                    GlobalVar.session_detail.session_type = 2;
                    GlobalVar.session_detail.session_take_questions = LVAnyData.Count;                    
                    GlobalVar.session_detail.session_enable_show_answer_btn = (int)GlobalVar.session_detail.session_enable_show_answer_btn;
                    GlobalVar.session_detail.session_selected_sections = null;
                    GlobalVar.session_detail.session_index = 0;
                    GlobalVar.session_detail.session_timer_elapsed_min = 0;


                    System.Collections.Generic.List<XMLQuestionsListViewModel> MyNewList_Questions_1 = new System.Collections.Generic.List<XMLQuestionsListViewModel>();
                    int x = 1;
                    // Each incorrect question is reset and renumbered, so the new session starts
                    // with none answered.
                    foreach (XMLQuestionsListViewModel question in LVAnyData)
                    {
                        question.question_noted = null;
                        question.question_marked = null;
                        question.question_answered = false;
                        question.question_map_user = null;
                        question.question_comment = null;
                        question.question_user_answer_correct = false;
                        question.question_id = x;

                        foreach (XMLAnswerViewModel answer in question.XMLAnswer)
                        {
                            answer.answer_user_correct = null;
                            answer.answer_user_map = null;
                        }
                        MyNewList_Questions_1.Add(question);
                        x += 1;
                    }
                    GlobalVar.Questions_List = MyNewList_Questions_1;
                }


                if (_Browser1.IsDisposed != true)
                {
                    _Browser1.Dispose();
                }
                if (_Browser2.IsDisposed != true)
                {
                    _Browser2.Dispose();
                }

                GlobalVar.start_detail.from_window_global = 1;
                GlobalVar.start_detail.review_type_global = (int)ReviewType.Full;

                new ExamWindow().Show();
                this.Hide();
            }
        }

        /// <summary>
        /// Same steps as the other retakes over questions recorded as correct.
        /// </summary>
        private void retakeCorrectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var LVAnyData = GlobalVar.Questions_List.Where(p => p.question_user_answer_correct == true).OrderBy(p => p.question_id).ToList();
            if (LVAnyData.Count > 0)
            {
                string exam_session_date = DateTime.Now.Ticks.ToString();


                using (var app_current_db_disposable = new MyDBContext())
                {
                    SessionExam newSession = new SessionExam
                    {
                        file_id = (int)GlobalVar.exam_file_detail.file_id,
                        session_exam_start_time = exam_session_date,
                        session_candidate_name = GlobalVar.session_detail.session_candidate_name,
                        session_passing_score = 800,
                        session_shuffle_options = (int)GlobalVar.session_detail.session_shuffle_options,
                        session_shuffle_questions = (int)GlobalVar.session_detail.session_shuffle_questions,
                        session_timer_on = (int)GlobalVar.session_detail.session_timer_on,
                        session_timer_min = (int)GlobalVar.session_detail.session_timer_min,
                        session_type = 2,
                        session_take_questions = LVAnyData.Count,
                        session_enable_show_answer_btn = (int)GlobalVar.session_detail.session_enable_show_answer_btn,
                        session_index = 0
                    };
                    app_current_db_disposable.SessionExam.Add(newSession);
                    app_current_db_disposable.SaveChanges();

                    GlobalVar.session_detail.session_exam_id = newSession.session_exam_id;
                    GlobalVar.session_detail.file_id = (int)GlobalVar.exam_file_detail.file_id;                    
                    GlobalVar.session_detail.session_exam_start_time = exam_session_date;
                    GlobalVar.session_detail.session_candidate_name = GlobalVar.session_detail.session_candidate_name;
                    GlobalVar.session_detail.session_passing_score = 800;
                    GlobalVar.session_detail.session_shuffle_options = (int)GlobalVar.session_detail.session_shuffle_options;
                    GlobalVar.session_detail.session_shuffle_questions = (int)GlobalVar.session_detail.session_shuffle_questions;
                    GlobalVar.session_detail.session_timer_on = (int)GlobalVar.session_detail.session_timer_on;
                    GlobalVar.session_detail.session_timer_min = (int)GlobalVar.session_detail.session_timer_min;
                    GlobalVar.session_detail.session_type = 2;
                    GlobalVar.session_detail.session_take_questions = LVAnyData.Count;                    
                    GlobalVar.session_detail.session_enable_show_answer_btn = (int)GlobalVar.session_detail.session_enable_show_answer_btn;
                    GlobalVar.session_detail.session_selected_sections = null;
                    GlobalVar.session_detail.session_index = 0;
                    GlobalVar.session_detail.session_timer_elapsed_min = 0;


                    System.Collections.Generic.List<XMLQuestionsListViewModel> MyNewList_Questions_1 = new System.Collections.Generic.List<XMLQuestionsListViewModel>();
                    int x = 1;
                    // Each correct question loses its recorded answer and takes the next number
                    // from 1.
                    foreach (XMLQuestionsListViewModel question in LVAnyData)
                    {
                        question.question_noted = null;
                        question.question_marked = null;
                        question.question_answered = false;
                        question.question_map_user = null;
                        question.question_comment = null;
                        question.question_user_answer_correct = false;
                        question.question_id = x;

                        foreach (XMLAnswerViewModel answer in question.XMLAnswer)
                        {
                            answer.answer_user_correct = null;
                            answer.answer_user_map = null;
                        }
                        MyNewList_Questions_1.Add(question);
                        x += 1;
                    }
                    GlobalVar.Questions_List = MyNewList_Questions_1;
                }

                if (_Browser1.IsDisposed != true)
                {
                    _Browser1.Dispose();
                }
                if (_Browser2.IsDisposed != true)
                {
                    _Browser2.Dispose();
                }

                GlobalVar.start_detail.from_window_global = 1;
                GlobalVar.start_detail.review_type_global = (int)ReviewType.Full;

                new ExamWindow().Show();
                this.Hide();
            }
        }

        /// <summary>
        /// Same steps over the whole session. Ordering by id and renumbering leaves the ids 1..n
        /// even if the stored ids had gaps.
        /// </summary>
        private void retakeAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var LVAnyData = GlobalVar.Questions_List.OrderBy(p => p.question_id).ToList();
            if (LVAnyData.Count > 0)
            {
                string exam_session_date = DateTime.Now.Ticks.ToString();


                using (var app_current_db_disposable = new MyDBContext())
                {
                    SessionExam newSession = new SessionExam
                    {
                        file_id = (int)GlobalVar.exam_file_detail.file_id,
                        session_exam_start_time = exam_session_date,
                        session_candidate_name = GlobalVar.session_detail.session_candidate_name,
                        session_passing_score = 800,
                        session_shuffle_options = (int)GlobalVar.session_detail.session_shuffle_options,
                        session_shuffle_questions = (int)GlobalVar.session_detail.session_shuffle_questions,
                        session_timer_on = (int)GlobalVar.session_detail.session_timer_on,
                        session_timer_min = (int)GlobalVar.session_detail.session_timer_min,
                        session_type = 2,
                        session_take_questions = LVAnyData.Count,
                        session_enable_show_answer_btn = (int)GlobalVar.session_detail.session_enable_show_answer_btn,
                        session_index = 0
                    };
                    app_current_db_disposable.SessionExam.Add(newSession);
                    app_current_db_disposable.SaveChanges();

                    GlobalVar.session_detail.session_exam_id = newSession.session_exam_id;
                    GlobalVar.session_detail.file_id = (int)GlobalVar.exam_file_detail.file_id;                    
                    GlobalVar.session_detail.session_exam_start_time = exam_session_date;
                    GlobalVar.session_detail.session_candidate_name = GlobalVar.session_detail.session_candidate_name;
                    GlobalVar.session_detail.session_passing_score = 800;
                    GlobalVar.session_detail.session_shuffle_options = (int)GlobalVar.session_detail.session_shuffle_options;
                    GlobalVar.session_detail.session_shuffle_questions = (int)GlobalVar.session_detail.session_shuffle_questions;
                    GlobalVar.session_detail.session_timer_on = (int)GlobalVar.session_detail.session_timer_on;
                    GlobalVar.session_detail.session_timer_min = (int)GlobalVar.session_detail.session_timer_min;
                    GlobalVar.session_detail.session_type = 2;
                    GlobalVar.session_detail.session_take_questions = LVAnyData.Count;
                    GlobalVar.session_detail.session_enable_show_answer_btn = (int)GlobalVar.session_detail.session_enable_show_answer_btn;
                    GlobalVar.session_detail.session_selected_sections = null;
                    GlobalVar.session_detail.session_index = 0;
                    GlobalVar.session_detail.session_timer_elapsed_min = 0;


                    System.Collections.Generic.List<XMLQuestionsListViewModel> MyNewList_Questions_1 = new System.Collections.Generic.List<XMLQuestionsListViewModel>();
                    int x = 1;
                    // Every question, answered or not, is reset and numbered from 1 in id order.
                    foreach (XMLQuestionsListViewModel question in LVAnyData)
                    {
                        question.question_noted = null;
                        question.question_marked = null;
                        question.question_answered = false;
                        question.question_map_user = null;
                        question.question_comment = null;
                        question.question_user_answer_correct = false;
                        question.question_id = x;

                        foreach (XMLAnswerViewModel answer in question.XMLAnswer)
                        {
                            answer.answer_user_correct = null;
                            answer.answer_user_map = null;
                        }
                        MyNewList_Questions_1.Add(question);
                        x += 1;
                    }
                    GlobalVar.Questions_List = MyNewList_Questions_1;
                }


                if (_Browser1.IsDisposed != true)
                {
                    _Browser1.Dispose();
                }
                if (_Browser2.IsDisposed != true)
                {
                    _Browser2.Dispose();
                }

                GlobalVar.start_detail.from_window_global = 1;
                GlobalVar.start_detail.review_type_global = (int)ReviewType.Full;

                new ExamWindow().Show();
                this.Hide();
            }
        }

        /// <summary>
        /// The close is not cancelled, so after both browsers are disposed and HistoryWindow is
        /// shown, this window still closes; disposal errors are caught so the history window opens
        /// regardless.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (_Browser1 != null)
                {
                    _Browser1.Dispose();
                }
                if (_Browser2 != null)
                {
                    _Browser2.Dispose();
                }
            }
            catch (Exception)
            {
            }

            HistoryWindow frm = new HistoryWindow();
            frm.Show();
            this.Hide();
        }
    }
}
