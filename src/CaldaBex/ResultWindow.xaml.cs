/*
 * Fills the result window from shared GlobalVar state and handles its buttons. The constructor
 * records from_form: 0 means scoring a session just taken, from GlobalVar.Questions_List, and any
 * other value means showing a stored session whose score and section breakdown come from
 * session_detail. It then sets up the review buttons and calls ShowResults to fill the
 * labels, score bar and section list. On exit from a live session, exit_result_btn_Click writes
 * the section breakdown and per-question answers as JSON into the SessionExam row, in the same
 * section format that ShowResults reads back for stored sessions. The review buttons pass a
 * review mode to ExamWindow only through GlobalVar.start_detail, and every navigation hides all
 * open windows rather than closing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json.Linq;
using ImageResources;
using static CaldaBex.MyEnums;

namespace CaldaBex
{
    /// <summary>
    /// Interaction logic for ResultWindow.xaml
    /// </summary>
    public partial class ResultWindow : Window
    {
        /// <summary>
        /// Source of the option set read once in the constructor; its option_review_btn decides
        /// button visibility for session type 2.
        /// </summary>
        MainModel mainModel = new MainModel();
        /// <summary>
        /// Used only to turn the stored start-time value into a DateTime.
        /// </summary>
        DatalayerClass dataLayer = new DatalayerClass();
        EmbeddedImageProvider tempobj = new EmbeddedImageProvider();
        public static List<AnswersList> Answers_List = new List<AnswersList>();
        OptionsViewModel optionsResult = new OptionsViewModel();
        /// <summary>
        /// 0 means the window follows a session finished in this run; any other value means a
        /// stored session is shown. It must be set before ShowResults runs, because both
        /// that method and the exit handler branch on it.
        /// </summary>
        public int from_form = 0;
        public ResultWindow(int from_form_temp)
        {
            from_form = from_form_temp;
            ShowInTaskbar = false;
            // Named controls such as reviewMarked exist only after InitializeComponent, so every
            // access to them must come after this call.
            InitializeComponent();

            optionsResult = mainModel.GetAllOptions();

            if (from_form == 0)
            {
                // Each of the four counts below sets both the button caption and whether it can be
                // clicked, so a filter with no matching questions shows "(0)" and stays disabled;
                // for example, 3 marked questions give the caption "Marked (3)".
                int remainingMarked = GlobalVar.Questions_List.Count(p => p.question_marked == true);
                if (remainingMarked > 0)
                {
                    reviewMarked.IsEnabled = true;
                    reviewMarkedText.Text = "Marked (" + remainingMarked.ToString() + ")";
                }
                else
                {
                    reviewMarked.IsEnabled = false;
                    reviewMarkedText.Text = "Marked (0)";
                }

                int remainingNoted = GlobalVar.Questions_List.Count(p => p.question_noted == true);
                if (remainingNoted > 0)
                {
                    reviewNoted.IsEnabled = true;
                    reviewNotedText.Text = "Noted (" + remainingNoted.ToString() + ")";
                }
                else
                {
                    reviewNoted.IsEnabled = false;
                    reviewNotedText.Text = "Noted (0)";
                }

                // Incomplete counts questions whose question_answered is false, and Incorrect
                // below counts those whose question_user_answer_correct is false; the two are
                // counted independently, so one question can appear in both.
                int remainingMIncomplete = GlobalVar.Questions_List.Count(p => p.question_answered == false);
                if (remainingMIncomplete > 0)
                {
                    reviewMIncomplete.IsEnabled = true;
                    reviewMIncompleteText.Text = "Incomplete (" + remainingMIncomplete.ToString() + ")";
                }
                else
                {
                    reviewMIncomplete.IsEnabled = false;
                    reviewMIncompleteText.Text = "Incomplete (0)";
                }

                int remainingIncorrect = GlobalVar.Questions_List.Count(p => p.question_user_answer_correct == false);
                if (remainingIncorrect > 0)
                {
                    reviewIncorrect.IsEnabled = true;
                    reviewIncorrectText.Text = "Incorrect (" + remainingIncorrect.ToString() + ")";
                }
                else
                {
                    reviewIncorrect.IsEnabled = false;
                    reviewIncorrectText.Text = "Incorrect (0)";
                }
                // Session type 2 lets the option_review_btn setting show or hide all five review
                // buttons together; every other session type always shows them.
                if (GlobalVar.session_detail.session_type == 2)
                {
                    if (optionsResult.option_review_btn == 1)
                    {
                        reviewAll.Visibility = Visibility.Visible;
                        reviewMarked.Visibility = Visibility.Visible;
                        reviewNoted.Visibility = Visibility.Visible;
                        reviewMIncomplete.Visibility = Visibility.Visible;
                        reviewIncorrect.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        // Hidden, unlike Collapsed, keeps the buttons' space in the horizontal
                        // StackPanel, so the Exit button stays in the same position.
                        reviewAll.Visibility = Visibility.Hidden;
                        reviewMarked.Visibility = Visibility.Hidden;
                        reviewNoted.Visibility = Visibility.Hidden;
                        reviewMIncomplete.Visibility = Visibility.Hidden;
                        reviewIncorrect.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    reviewAll.Visibility = Visibility.Visible;
                    reviewMarked.Visibility = Visibility.Visible;
                    reviewNoted.Visibility = Visibility.Visible;
                    reviewMIncomplete.Visibility = Visibility.Visible;
                    reviewIncorrect.Visibility = Visibility.Visible;
                }

            }
            else
            {
                // A stored session offers no review: only Exit is visible, and for this mode it
                // just closes the window.
                reviewAll.Visibility = Visibility.Hidden;
                reviewMarked.Visibility = Visibility.Hidden;
                reviewNoted.Visibility = Visibility.Hidden;
                reviewMIncomplete.Visibility = Visibility.Hidden;
                reviewIncorrect.Visibility = Visibility.Hidden;
            }
            // Runs last because it reads from_form and fills the controls created above.
            ShowResults();
        }
        /// <summary>
        /// Computes everything shown on the window and assigns it to the controls at the end. Both
        /// branches produce the same outputs: qTotal, examTitleText, perc, scoreBarValue, scoreText, the
        /// optional timer strings and the section rows.
        /// </summary>
        public void ShowResults()
        {
            string yourDuration = null;
            string yourElapsedDuration = null;

            double scoreBarValue = 0;
            string qTotal = null;
            string examTitleText = null;
            double correctGuess = 0;
            double perc = 0;
            string scoreText = null;

            var sections_list_new = new List<SectionsResultViewModel>();

            if (from_form == 0)
            {
                
                qTotal = GlobalVar.Questions_List.Count.ToString();

                examTitleText = GlobalVar.exam_detail.exam_vendor + " " + GlobalVar.exam_detail.exam_code + " (" + GlobalVar.exam_detail.exam_desc + ")";

                correctGuess = GlobalVar.Questions_List.Count(p => p.question_user_answer_correct == true);
                // Math.Round uses banker's rounding by default, so a midpoint goes to the even
                // integer: 7 of 8 correct gives 87.5 and rounds to 88, while 5 of 8 gives 62.5 and
                // rounds to 62.
                perc = Math.Round(100 * correctGuess / GlobalVar.Questions_List.Count());

                if (GlobalVar.Topics_List.Count() > 0)
                {
                    int sectionCounterIndex = 1;
                    foreach (var topics in GlobalVar.Topics_List)
                    {
                        string topicsName = null;
                        topicsName = topics.section_text;

                        string topicsUnique = null;
                        topicsUnique = topics.section_unique_id;

                        // Questions are matched to a topic by section_unique_id and counted as
                        // double, so the percentage below uses floating-point division.
                        double topicQuestions = GlobalVar.Questions_List.Count(p => p.question_topic_unique_id == topicsUnique);

                        // Topics with no questions are skipped, and the counter only advances for
                        // listed rows, so the numbering has no gaps: topics A with 3 questions, B
                        // with 0 and C with 2 become "1. A" and "2. C".
                        if (topicQuestions != 0)
                        {
                            double topicCorrect = GlobalVar.Questions_List.Count(p => p.question_user_answer_correct == true && p.question_topic_unique_id == topicsUnique);
                            double topicPercent = Math.Round(100 * topicCorrect / topicQuestions);

                            SectionsResultViewModel Sectionsdata = new SectionsResultViewModel();
                            Sectionsdata.sec_title = sectionCounterIndex.ToString() + ". " + topicsName;
                            Sectionsdata.sec_questions = topicQuestions.ToString();
                            Sectionsdata.sec_prec = topicPercent.ToString() + "%";
                            sections_list_new.Add(Sectionsdata);

                            sectionCounterIndex++;
                        }
                    }
                }
                else
                {
                    // With no topics at all, a single row covers the whole exam with the overall
                    // percentage.
                    SectionsResultViewModel Sectionsdata = new SectionsResultViewModel();
                    Sectionsdata.sec_title = "Without Section";
                    Sectionsdata.sec_questions = qTotal;
                    Sectionsdata.sec_prec = perc.ToString() + "%";
                    sections_list_new.Add(Sectionsdata);
                }


                // For the bar, a score of 4 shows 5 and a score of 63 shows 63; the score text and
                // the pass check still use perc itself.
                if (perc <= 10)
                {
                    scoreBarValue = 5;        //THIS IS FOR MARGIN - as progress bar will overlap the right border text
                }
                else
                {
                    scoreBarValue = perc;
                }
                // The displayed score appends a zero to the rounded percentage, so 75 appears as
                // "750"; zero is kept as "0" rather than "00".
                if (perc == 0)
                {
                    scoreText = "0";
                }
                else
                {
                    scoreText = perc.ToString() + "0";
                }

                // With the timer off, both time strings stay null and the two time labels are left
                // empty.
                if (GlobalVar.session_detail.session_timer_on == 1)
                {
                    // The configured length is held in minutes and multiplied by 60, while the
                    // elapsed value is used as seconds as it stands: session_timer_min 90 gives
                    // 5400 seconds and "01:30:00", and an elapsed value of 754 gives "00:12:34".
                    // The hh format shows only the hours part of a TimeSpan, so whole days do not
                    // appear. Both values must be set when the timer flag is 1, since .Value on an
                    // empty nullable throws InvalidOperationException.
                    var durationSeconds = (TimeSpan.FromSeconds(GlobalVar.session_detail.session_timer_min.Value * 60)).TotalSeconds;
                    var elapsedSeconds = (TimeSpan.FromSeconds(GlobalVar.session_detail.session_timer_elapsed_min.Value)).TotalSeconds;
                    yourDuration = TimeSpan.FromSeconds(durationSeconds).ToString(@"hh\:mm\:ss");
                    yourElapsedDuration = TimeSpan.FromSeconds(elapsedSeconds).ToString(@"hh\:mm\:ss");
                }

            }
            else
            {
                // For a stored session, the question count, score and section breakdown all come
                // from the saved session rather than being recomputed.
                qTotal = GlobalVar.session_detail.session_take_questions.ToString();
                examTitleText = GlobalVar.exam_file_detail.file_vendor + " " + GlobalVar.exam_file_detail.file_code + " (" + GlobalVar.exam_file_detail.file_desc + ")";
                // The saved score is used directly as the percentage and goes through the same bar
                // and text rules as the live branch.
                perc = Convert.ToDouble(GlobalVar.session_detail.session_obtained_score);

                if (perc <= 10)
                {
                    scoreBarValue = 5;        //THIS IS FOR MARGIN - as progress bar will overlap the right border text
                }
                else
                {
                    scoreBarValue = perc;
                }
                if (perc == 0)
                {
                    scoreText = "0";
                }
                else
                {
                    scoreText = perc.ToString() + "0";
                }

                if (GlobalVar.session_detail.session_timer_on == 1)
                {
                    var durationSeconds = (TimeSpan.FromSeconds(GlobalVar.session_detail.session_timer_min.Value * 60)).TotalSeconds;
                    var elapsedSeconds = (TimeSpan.FromSeconds(GlobalVar.session_detail.session_timer_elapsed_min.Value)).TotalSeconds;
                    yourDuration = TimeSpan.FromSeconds(durationSeconds).ToString(@"hh\:mm\:ss");
                    yourElapsedDuration = TimeSpan.FromSeconds(elapsedSeconds).ToString(@"hh\:mm\:ss");
                }

                // Reads the JSON written by exit_result_btn_Click: an object with a "sections"
                // array whose entries carry sec_name, sec_total_q and sec_prec_correct.
                if (GlobalVar.session_detail.session_sectiions_json != null)
                {
                    JObject json = JObject.Parse(GlobalVar.session_detail.session_sectiions_json);
                    int sectionCounterIndex = 1;
                    foreach (var item in json["sections"].Children())
                    {
                        string secTotalQ = item["sec_total_q"].ToString();
                        // The comparison is on the token's string form, so entries with a stored
                        // count of 0 are dropped; these are the zero-question topics that the
                        // writer includes, which matches the live branch's rule.
                        if (secTotalQ != "0")
                        {
                            SectionsResultViewModel Sectionsdata = new SectionsResultViewModel();
                            Sectionsdata.sec_title = sectionCounterIndex.ToString() + ". " + item["sec_name"].ToString();
                            Sectionsdata.sec_questions = item["sec_total_q"].ToString();
                            Sectionsdata.sec_prec = item["sec_prec_correct"].ToString() + "%";
                            sections_list_new.Add(Sectionsdata);

                            sectionCounterIndex++;
                        }
                    }
                }
                else
                {
                    // A null section JSON is what exit_result_btn_Click stores when the live
                    // session had no topics, so this mirrors the live "Without Section" row.
                    SectionsResultViewModel Sectionsdata = new SectionsResultViewModel();
                    Sectionsdata.sec_title = "Without Section";
                    Sectionsdata.sec_questions = qTotal;
                    Sectionsdata.sec_prec = perc.ToString() + "%";
                    sections_list_new.Add(Sectionsdata);
                }
            }

            string examDateTime = null;
            // With no start time the date label stays empty; otherwise the text is an abbreviated
            // month, a two-digit day and a four-digit year, then 12-hour time with AM/PM, all in
            // the current culture.
            if (GlobalVar.session_detail.session_exam_start_time != null)
            {

                DateTime startTime = dataLayer.UnixTimeStampToDateTime(Convert.ToInt64(GlobalVar.session_detail.session_exam_start_time));
                examDateTime = startTime.ToString("MMM dd, yyyy") + " " + startTime.ToString("hh:mm tt");
            }

            // The pass threshold is 80 percent inclusive; both outcomes set the same three
            // controls and differ only in text and color.
            if (perc >= 80)
            {
                this.yourGrade.Text = "Grade: Pass";
                this.yourGrade.Foreground = Brushes.Green;
                this.yourScore.Text = scoreText;
                this.yourScore.Foreground = Brushes.Green;
                this.yourScorePrec.Value = scoreBarValue;
                this.yourScorePrec.Foreground = Brushes.Green;
            }
            else
            {
                this.yourGrade.Text = "Grade: Fail";
                this.yourGrade.Foreground = Brushes.Red;
                this.yourScore.Text = scoreText;
                this.yourScore.Foreground = Brushes.Red;
                this.yourScorePrec.Value = scoreBarValue;
                this.yourScorePrec.Foreground = Brushes.Red;
            }

            this.examTitle.Text = examTitleText;
            this.candidateName.Text = GlobalVar.session_detail.session_candidate_name;
            this.examDateTime.Text = examDateTime;
            this.totalQuestions.Text = qTotal;
            this.totalMins.Text = yourDuration;
            this.elapsedMins.Text = yourElapsedDuration;
            // Section rows bind by property name to the GridView columns sec_title, sec_questions
            // and sec_prec.
            this.sections_list.ItemsSource = sections_list_new;

        }

        /// <summary>
        /// Exit from a live session saves it and returns to a new MainWindow; for a stored session
        /// it only closes this window.
        /// </summary>
        private void exit_result_btn_Click(object sender, RoutedEventArgs e)
        {
            if (from_form == 0)
            {

                string jsonTopics = null;

                // Section JSON is built only when topics exist; otherwise jsonTopics stays null.
                // Unlike the display code, every topic is written, including topics with no
                // questions, and the reader skips those by their sec_total_q of 0.
                // sec_prec_correct comes from percentCorrect, so 2 correct of 3 gives 67.
                if (GlobalVar.Topics_List.Count() > 0)
                {
                    jsonTopics = new JObject(
                        new JProperty("sections",
                            new JArray(
                                from x in GlobalVar.Topics_List
                                select new JObject(
                                    new JProperty("sec_id", x.section_unique_id),
                                    new JProperty("sec_name", x.section_text),
                                    new JProperty("sec_total_q", GlobalVar.Questions_List.Count(q => q.question_topic_unique_id == x.section_unique_id)),
                                    new JProperty("sec_prec_correct", (percentCorrect(GlobalVar.Questions_List.Count(q => q.question_topic_unique_id == x.section_unique_id), GlobalVar.Questions_List.Count(q => q.question_user_answer_correct == true && q.question_topic_unique_id == x.section_unique_id)))))))).ToString();
                }

                // Notes are Base64-encoded from their UTF-8 bytes in place on the shared question
                // objects, and empty or null notes become "". After this loop question_comment is
                // never null and holds encoded text for every later reader.
                foreach (var item in GlobalVar.Questions_List)
                {

                    if (item.question_comment != "" && item.question_comment != null)
                    {
                        item.question_comment = Convert.ToBase64String(Encoding.UTF8.GetBytes(item.question_comment));
                    }
                    else
                    {
                        item.question_comment = "";
                    }
                }

                // Writes one entry per question with its id, unique id, type, correctness, answered
                // flag, mark and encoded note. q_usr_map is kept only for question types 3, 4 and 5
                // and is null for the rest, and each question carries its answers, with the user's
                // selection flag in a_usr.
                var jsonQuestions = new JObject(
                    new JProperty("question",
                        new JArray(
                            from p in GlobalVar.Questions_List
                            select new JObject(
                            new JProperty("q_id", p.question_id),
                            new JProperty("q_u_id", p.question_unique_id),
                            new JProperty("q_t", p.question_type),
                            new JProperty("q_usr_corr", p.question_user_answer_correct),
                            new JProperty("q_usr_answered", p.question_answered),
                            new JProperty("q_usr_mark", p.question_marked),
                            new JProperty("q_usr_note", p.question_comment),
                            new JProperty("q_usr_map", (p.question_type == 3 || p.question_type == 4 || p.question_type == 5 ? p.question_map_user : null)),
                            new JProperty("answers",
                                new JArray(
                                    from x in p.XMLAnswer
                                    select new JObject(
                                        new JProperty("a_id", x.answer_id),
                                        new JProperty("a_u_id", x.answer_unique_id),
                                        new JProperty("a_usr", x.answer_user_correct)
                                        )))))
                            )).ToString();

                // The using block disposes the context after SaveChanges has written the row.
                using (MyDBContext _context = new MyDBContext())
                {
                    // SingleOrDefault throws if more than one row has this session_exam_id.
                    SessionExam Session = _context.SessionExam.Where(p => p.session_exam_id == GlobalVar.session_detail.session_exam_id).SingleOrDefault();
                    // The score saved is the one already in session_detail, not the perc computed
                    // in ShowResults, and the cast to int drops any fraction.
                    Session.session_obtained_score = (int)GlobalVar.session_detail.session_obtained_score.Value;
                    // The end time is stored as a string of DateTime.Now.Ticks, a count of
                    // 100-nanosecond intervals.
                    Session.session_exam_end_time = DateTime.Now.Ticks.ToString();
                    Session.session_ended = 1;
                    // Ending the session clears its save point, and session_ended is set to 1 to
                    // mark it ended.
                    Session.session_save = null;
                    Session.session_save_time = null;
                    Session.session_index = (int)GlobalVar.session_detail.session_index;
                    // The elapsed time is only overwritten when one is known, so a null value
                    // leaves the stored column unchanged.
                    if (GlobalVar.session_detail.session_timer_elapsed_min != null)
                    {
                        Session.session_timer_elapsed_min = Convert.ToInt32(GlobalVar.session_detail.session_timer_elapsed_min);
                    }
                    Session.session_sectiions_json = jsonTopics;
                    Session.session_json = jsonQuestions;
                    _context.SaveChanges();
                }

                // Resets the review mode to 0 before returning to the main window.
                GlobalVar.start_detail.review_type_global = (int)ReviewType.Full;
                hideAllWindows();
                new MainWindow().Show();
            }
            else
            {
                Close();
            }


        }

        /// <summary>
        /// Returns the percentage rounded with Math.Round's default banker's rounding and cast to
        /// long: 5 correct of 8 gives 62.5, which rounds to 62.
        /// </summary>
        private long percentCorrect(double allQ, double allCorrect)
        {
            return (long)Math.Round(100 * allCorrect / allQ);
        }
        /// <summary>
        /// Walks the application's windows from the last index down to 0 and hides each one; hidden
        /// windows are not closed, so they remain alive.
        /// </summary>
        private void hideAllWindows()
        {
            for (int w = Application.Current.Windows.Count - 1; w >= 0; w--)
            {
                Application.Current.Windows[w].Hide();
            }
        }

        /// <summary>
        /// Each review button hides all windows, sets from_window_global to 1 and a
        /// review_type_global code, then opens a new ExamWindow. The codes are 0 all, 1 incomplete,
        /// 2 marked, 3 noted and 4 incorrect; this one uses 3, for noted questions.
        /// </summary>
        private void reviewNoted_Click(object sender, RoutedEventArgs e)
        {

            hideAllWindows();
            GlobalVar.start_detail.from_window_global = (int)Scratch.Review;
            GlobalVar.start_detail.review_type_global = (int)ReviewType.Reviewed;
            new ExamWindow().Show();
            Hide();
        }

        /// <summary>
        /// Mode 2, for marked questions.
        /// </summary>
        private void reviewMarked_Click(object sender, RoutedEventArgs e)
        {
            hideAllWindows();
            GlobalVar.start_detail.from_window_global = (int)Scratch.Review;
            GlobalVar.start_detail.review_type_global = (int)ReviewType.Marked;
            new ExamWindow().Show();
            Hide();
        }

        /// <summary>
        /// Mode 1, for questions not answered.
        /// </summary>
        private void reviewMIncomplete_Click(object sender, RoutedEventArgs e)
        {
            hideAllWindows();
            GlobalVar.start_detail.from_window_global = (int)Scratch.Review;
            GlobalVar.start_detail.review_type_global = (int)ReviewType.Incomplete;
            new ExamWindow().Show();
            Hide();
        }

        /// <summary>
        /// Mode 0, for all questions; this is the same code that exit resets to.
        /// </summary>
        private void reviewAll_Click(object sender, RoutedEventArgs e)
        {
            hideAllWindows();
            GlobalVar.start_detail.from_window_global = (int)Scratch.Review;
            GlobalVar.start_detail.review_type_global = (int)ReviewType.Full;
            new ExamWindow().Show();
            Hide();
        }

        /// <summary>
        /// Mode 4, for questions answered incorrectly.
        /// </summary>
        private void reviewIncorrect_Click(object sender, RoutedEventArgs e)
        {
            hideAllWindows();
            GlobalVar.start_detail.from_window_global = (int)Scratch.Review;
            GlobalVar.start_detail.review_type_global = (int)ReviewType.Incorrect;
            new ExamWindow().Show();
            Hide();
        }
    }

}
