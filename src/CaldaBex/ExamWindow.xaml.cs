/*
 * Turns the window from its waiting state into a running exam session when the begin button is
 * pressed. The handler reads the shared session record, start details and options held in
 * GlobalVar and Options, shows the exam controls, then narrows what stays enabled by session type.
 * When the timer is on, it computes the remaining seconds and starts a one-second tick. It then
 * builds one side-list row per question from the stored answer JSON and the mark and note flags,
 * and updates the marked and noted review menu counts. Last, a review filter picks the first
 * single-question page, decides which rows stay clickable and selects a row, with getQuestionsList
 * giving the unfiltered sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using X.PagedList;
using static CaldaBex.MyEnums;


namespace CaldaBex
{
    /// <summary>
    /// Interaction logic for ExamWindow.xaml
    /// </summary>
    public partial class ExamWindow : Window
    {




        /// <summary>
        /// Order matters here: the session-type rules may clear stored answers in
        /// GlobalVar.Questions_List before the side list is built from it, and the review filter at
        /// the end walks rows that only exist once the list has been bound.
        /// </summary>
        private void BeginExam_Click(object sender, RoutedEventArgs e)
        {
            // Set before any control changes and for every session type; nothing in this handler
            // resets it.
            exam_began = true;
            BeginBtn.Visibility = Visibility.Hidden;
            mmarkQuestionBtn.Visibility = Visibility.Visible;
            buttonPrev.Visibility = Visibility.Visible;
            buttonNext.Visibility = Visibility.Visible;
            PictureBox_font_plus.Visibility = Visibility.Visible;
            PictureBox_font_normal.Visibility = Visibility.Visible;
            PictureBox_font_minus.Visibility = Visibility.Visible;
            comment_btn.Visibility = Visibility.Visible;
            ButtonShowAnswer.Visibility = Visibility.Visible;
            ButtonReview.Visibility = Visibility.Visible;
            ButtonShowList.Visibility = Visibility.Visible;
            save_session_btn.Visibility = Visibility.Visible;
            end_exam_btn.Visibility = Visibility.Visible;
            QuestionTabControl.Visibility = Visibility.Visible;
            CaseStudyTabControl.Visibility = Visibility.Visible;
            // Both side columns start at 200 pixels; the session-type blocks below may collapse
            // the question list column but never change the timer column.
            questions_list_col.Width = new GridLength(200);
            timer_control_col.Width = new GridLength(200);
            questionsNumbers.Visibility = Visibility.Visible;
            loading_panel.Visibility = Visibility.Hidden;
            // All types share the visibility set above and differ only in which buttons stay
            // enabled and whether the question list column stays open; a type other than 1, 2 or 3
            // leaves everything as the visibility block set it.
            if (GlobalVar.session_detail.session_type == 1)
            {
                questions_list_col.Width = new GridLength(200);
            }
            else if (GlobalVar.session_detail.session_type == 2)
            {
                // For type 2, an option value of 1 enables the matching button and any other value
                // disables it.
                if (Options.option_show_answer_btn == 1)
                {
                    ButtonShowAnswer.IsEnabled = true;
                }
                else
                {
                    ButtonShowAnswer.IsEnabled = false;
                }

                if (Options.option_review_btn == 1)
                {
                    ButtonReview.IsEnabled = true;
                }
                else
                {
                    ButtonReview.IsEnabled = false;
                }

                // When the previous-button option is 1, every navigation aid is enabled, including
                // the previous button, the list, comments and marking; otherwise the user can only
                // move forward.
                if (Options.option_prev_btn == 1)
                {
                    ButtonReview.IsEnabled = true;
                    ButtonShowAnswer.IsEnabled = true;
                    buttonPrev.IsEnabled = true;
                    ButtonShowList.IsEnabled = true;
                    comment_btn.IsEnabled = true;
                    questions_list_col.Width = new GridLength(200);
                    mmarkQuestionBtn.IsEnabled = true;
                }
                else
                {
                    // Forward-only sessions that resume mid-way discard answers at and beyond the
                    // resume point for question types 1 and 2, so the side list built below shows
                    // them unanswered. Example: session_index 3 clears question_map_user on ids 4
                    // and above and keeps ids 1 to 3; index 0 clears nothing.
                    if (GlobalVar.session_detail.session_index != 0)
                    {
                        foreach (var question_item in GlobalVar.Questions_List)
                        {
                            if (question_item.question_type == 1 || question_item.question_type == 2)
                            {
                                if (question_item.question_id >= (GlobalVar.session_detail.session_index + 1))
                                {
                                    question_item.question_map_user = null;
                                }
                            }
                        }
                    }
                    ButtonReview.IsEnabled = false;
                    ButtonShowAnswer.IsEnabled = false;
                    buttonPrev.IsEnabled = false;
                    comment_btn.IsEnabled = false;
                    ButtonShowList.IsEnabled = false;
                    // A zero width collapses the question list column, so no other question can be
                    // picked directly.
                    questions_list_col.Width = new GridLength(0);
                    mmarkQuestionBtn.IsEnabled = false;
                }
            }
            else if (GlobalVar.session_detail.session_type == 3)
            {
                // Type 3 keeps the list open but disables review, show-answer, marking and saving;
                // the previous and comment buttons keep whatever enabled state they already had.
                questions_list_col.Width = new GridLength(200);
                ButtonReview.IsEnabled = false;
                ButtonShowAnswer.IsEnabled = false;
                mmarkQuestionBtn.IsEnabled = false;
                ButtonReview.IsEnabled = false;
                save_session_btn.IsEnabled = false;
            }

            //timer
            if (GlobalVar.session_detail.session_timer_on == 1)
            {
                // The pause button follows the pause option only for type 2; every other timed
                // session always shows it.
                if (GlobalVar.session_detail.session_type == 2)
                {
                    if (Options.option_pause_btn == 1)
                    {
                        ButtonPauseExam.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ButtonPauseExam.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    ButtonPauseExam.Visibility = Visibility.Visible;
                }

                // session_timer_min holds whole minutes and is converted to seconds below.
                long timerMinutes = (long)GlobalVar.session_detail.session_timer_min;
                // A session started from scratch gets the full allowance; otherwise the stored
                // session_timer_elapsed_min value is subtracted directly from the seconds total.
                // Example: 90 minutes fresh gives 5400 seconds; with a stored value of 600 it
                // gives 4800.
                if (GlobalVar.start_detail.from_window_global == (long)Scratch.Yes)
                {
                    total_session_seconds = timerMinutes * 60;
                }
                else
                {
                    total_session_seconds = (timerMinutes * 60) - (long)GlobalVar.session_detail.session_timer_elapsed_min;
                }
                // ten_prec_time is ten percent of the allowance, rounded to whole seconds.
                // Example: 5400 seconds gives 540; 125 seconds gives 12.5, which Math.Round's
                // default to-even rounding turns into 12.
                ten_prec_time = (long)Math.Round(((total_session_seconds / 100.0) * 10));
                timer_label.Visibility = Visibility.Visible;
                timer_session.IsEnabled = true;
                // The handler is attached with +=, so each pass through this branch adds one more
                // subscription; ticks then arrive every second.
                timer_session.Tick += OnSessionTick;
                timer_session.Interval = TimeSpan.FromSeconds(1);
                timer_session.Start();
            }
            else
            {
                // Untimed sessions hide the clock label and both pause controls and leave the
                // timer disabled.
                timer_session.IsEnabled = false;
                timer_label.Visibility = Visibility.Hidden;
                ButtonPauseExam.Visibility = Visibility.Hidden;
                ButtonPauseExamClock.Visibility = Visibility.Hidden;
                
            }
            
            // QuestionCount is given the total question count, not a position.
            QuestionCount = GlobalVar.Questions_List.Count;


         

            // Rows are added in GlobalVar.Questions_List order, which is also their display order;
            // selecting by SelectedIndex later assumes row n-1 holds question id n.
            foreach (var q_item in GlobalVar.Questions_List)
            {

                var commentAdded = false;
                var answer_string = "";
                var question_marked_string = "";
                var question_note_string = "";
                // Only an explicit true counts as noted.
                if (q_item.question_noted == true)
                {
                    commentAdded = true;
                }
                if (q_item.question_marked != null && q_item.question_marked != false)
                {
                    question_marked_string = "✔";
                }
                question_marked_string = "";
                question_note_string = "";
                // Only a marked flag of exactly true shows the tick; false or null leaves the
                // column empty.
                if (q_item.question_marked == true)
                {
                    question_marked_string = "✔";
                }
                if (commentAdded == true)
                {
                    question_note_string = "✐";
                }

                // A null answer map leaves the answer column empty for every question type.
                if (q_item.question_map_user != null)
                {
                    if (q_item.question_type == 1 || q_item.question_type == 2)
                    {
                        // Types 1 and 2 store the user's choices as JSON with an answers array;
                        // each entry's answer_by_user is read as text and passed to
                        // Convert.ToBoolean, which accepts True or False in any case and throws on
                        // any other text.
                        var parsedObject = JObject.Parse(q_item.question_map_user);
                        var alpha_index = 0;
                        // alpha_index counts every answer, chosen or not, so each letter reflects
                        // the option's position. Example: choosing the second and fourth of four
                        // options appends the letters DataLayer.getAlphabet returns for positions
                        // 1 and 3, in that order.
                        foreach (var item in parsedObject["answers"].Children())
                        {
                            if (Convert.ToBoolean(item["answer_by_user"].ToString()))
                            {
                                answer_string += DataLayer.getAlphabet(alpha_index);
                            }
                            alpha_index++;
                        }
                    }
                    else
                    {
                        // The other types show a fixed tag instead of letters; a type with no
                        // matching branch leaves the column empty.
                        if (q_item.question_type == 3)//drag drop
                        {
                            answer_string = "[DRAG DROP]";
                        }
                        else if (q_item.question_type == 4)//hotpsot
                        {
                            answer_string = "[HOT SPOT]";

                        }
                        else if (q_item.question_type == 5)//fill blanks
                        {
                            answer_string = "[FILL BLANK]";
                        }
                        else if (q_item.question_type == 6)//simulation
                        {
                            answer_string = "[SIMULATION]";
                        }

                    }

                }
                
                // q_correct starts empty and every row starts enabled; the review filter below may
                // disable rows.
                var question_item = new Questions();

                question_item.question = (int)q_item.question_id;
                question_item.answer = answer_string;
                question_item.marked = question_marked_string;
                question_item.noted = question_note_string;
                question_item.q_id = q_item.question_unique_id;
                question_item.q_correct = "";
                question_item.IsEnabled = true;
                QuestionList.Add(question_item);
            }
            // The bound QuestionList is what the filters below reach through the view's Items.
            this.questionsfastObjectListView1.ItemsSource = QuestionList;

            // A zero count disables the menu item and drops the number from its header. Example: 3
            // marked questions give "Review Marked ✔ (3)".
            var markedCount = GlobalVar.Questions_List.Count(thing => thing.question_marked == true);
            if (markedCount > 0)
            {
                reviewMarkedToolStripMenuItem.IsEnabled = true;
                reviewMarkedToolStripMenuItem.Header = "Review Marked ✔ (" + markedCount.ToString() + ")";
            }
            else
            {
                reviewMarkedToolStripMenuItem.IsEnabled = false;
                reviewMarkedToolStripMenuItem.Header = "Review Marked ✔";
            }

            // Counts the same noted flag that the Reviewed filter below uses to pick rows.
            var notedCount = GlobalVar.Questions_List.Count(thing => thing.question_noted == true);
            if (notedCount > 0)
            {
                reviewCommentedToolStripMenuItem.IsEnabled = true;
                reviewCommentedToolStripMenuItem.Header = "Review Noted ✐ (" + notedCount.ToString() + ")";
            }
            else
            {
                reviewCommentedToolStripMenuItem.IsEnabled = false;
                reviewCommentedToolStripMenuItem.Header = "Review Noted ✐";
            }

            // Every filter uses single-question pages, so page 1 holds the first question of the
            // filtered sequence, Previous starts disabled, and Next is enabled only when the
            // sequence has a second item.
            if (GlobalVar.start_detail.review_type_global == (long)ReviewType.Full)
            {
                review_mode = (long)ReviewMode.Full;
                PagedQuestions = null;
                PagedQuestions = getQuestionsList(pageNumber: 1, pageSize: 1);
                buttonPrev.IsEnabled = PagedQuestions.HasPreviousPage;
                buttonNext.IsEnabled = PagedQuestions.HasNextPage;
                // Full review keeps every row clickable.
                foreach (Questions q_item in questionsfastObjectListView1.Items)
                {
                    q_item.IsEnabled = true;
                }
                // Takes the lowest question_id; this needs at least one question, since an empty
                // list yields null before .question_id is read.
                selectedQuestionId = (int)GlobalVar.Questions_List.OrderBy(obj => obj.question_id).Take(1).SingleOrDefault().question_id;
                // A revise start restores the saved position by using session_index as a
                // zero-based row index, so 4 selects the fifth row. Otherwise the row for the
                // lowest id is selected, with id 1 mapping to row 0.
                if (GlobalVar.start_detail.from_window_global == (long)Scratch.Revise)
                {
                    questionsfastObjectListView1.SelectedIndex = (int)GlobalVar.session_detail.session_index;
                    questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    // Refresh redraws the rows so the selection and the enabled flags changed
                    // above are shown.
                    questionsfastObjectListView1.Items.Refresh();

                }
                else
                {
                    questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                    questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    questionsfastObjectListView1.Items.Refresh();
                }
            }
            else if (GlobalVar.start_detail.review_type_global == (long)ReviewType.Incomplete)
            {
                // Incomplete means not answered. With no such question the branch does nothing,
                // leaving review_mode, paging and selection as they were.
                var matchCount = GlobalVar.Questions_List.Count(thing => !thing.question_answered);
                if (matchCount > 0)
                {
                    review_mode = (long)ReviewMode.Incomplete;
                    PagedQuestions = null;
                    PagedQuestions = getQuestionsListIncomplete(pageNumber: 1, pageSize: 1);
                    buttonPrev.IsEnabled = PagedQuestions.HasPreviousPage;
                    buttonNext.IsEnabled = PagedQuestions.HasNextPage;
                    // Sorted by id so that FirstOrDefault below finds the lowest matching id.
                    List<XMLQuestionsListViewModel> questions_by_id = GlobalVar.Questions_List.OrderBy(item => item.question_id).ToList();
                    if (questions_by_id.Count > 0)
                    {
                        // A row stays enabled only when the question with its id matches the
                        // filter. Example: if only ids 2 and 5 are incomplete, those two rows stay
                        // enabled and all others are disabled.
                        foreach (Questions q_item in questionsfastObjectListView1.Items)
                        {
                            var q_id = q_item.question;
                            if (questions_by_id.Count(thing => !thing.question_answered && thing.question_id == q_id) == 0)
                            {
                                q_item.IsEnabled = false;
                            }
                            else
                            {
                                q_item.IsEnabled = true;
                            }
                        }
                    }
                    // Selects the row for the first matching id, again treating id n as row n-1.
                    selectedQuestionId = (int)questions_by_id.FirstOrDefault(obj => !obj.question_answered).question_id;
                    questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                    questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    questionsfastObjectListView1.Items.Refresh();
                }
            }
            else if (GlobalVar.start_detail.review_type_global == (long)ReviewType.Marked)
            {
                // Uses the same steps as the incomplete filter but matches question_marked ==
                // true; with nothing marked, nothing changes.
                var matchCount = GlobalVar.Questions_List.Count(thing => thing.question_marked == true);
                if (matchCount > 0)
                {
                    review_mode = (long)ReviewMode.Marked;
                    PagedQuestions = null;
                    PagedQuestions = getQuestionsListMarked(pageNumber: 1, pageSize: 1);
                    buttonPrev.IsEnabled = PagedQuestions.HasPreviousPage;
                    buttonNext.IsEnabled = PagedQuestions.HasNextPage;
                    List<XMLQuestionsListViewModel> questions_by_id = GlobalVar.Questions_List.OrderBy(item => item.question_id).ToList();
                    if (questions_by_id.Count > 0)
                    {
                        foreach (Questions q_item in questionsfastObjectListView1.Items)
                        {
                            var q_id = q_item.question;
                            if (questions_by_id.Count(thing => thing.question_marked == true && thing.question_id == q_id) == 0)
                            {
                                q_item.IsEnabled = false;
                            }
                            else
                            {
                                q_item.IsEnabled = true;
                            }
                        }
                    }
                    selectedQuestionId = (int)questions_by_id.FirstOrDefault(obj => obj.question_marked == true).question_id;
                    questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                    questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    questionsfastObjectListView1.Items.Refresh();
                }
            }
            else if (GlobalVar.start_detail.review_type_global == (long)ReviewType.Reviewed)
            {
                // Reviewed mode filters on the noted flag, the same set counted for the noted menu
                // item; with no noted questions the branch is skipped.
                var matchCount = GlobalVar.Questions_List.Count(thing => thing.question_noted == true);
                if (matchCount > 0)
                {
                    review_mode = (long)ReviewMode.Reviewed;
                    PagedQuestions = null;
                    PagedQuestions = getQuestionsListReviewed(pageNumber: 1, pageSize: 1);
                    buttonPrev.IsEnabled = PagedQuestions.HasPreviousPage;
                    buttonNext.IsEnabled = PagedQuestions.HasNextPage;
                    List<XMLQuestionsListViewModel> questions_by_id = GlobalVar.Questions_List.OrderBy(item => item.question_id).ToList();
                    if (questions_by_id.Count > 0)
                    {
                        foreach (Questions q_item in questionsfastObjectListView1.Items)
                        {
                            var q_id = q_item.question;
                            if (questions_by_id.Count(thing => thing.question_noted == true && thing.question_id == q_id) == 0)
                            {
                                q_item.IsEnabled = false;
                            }
                            else
                            {
                                q_item.IsEnabled = true;
                            }
                        }
                    }
                    selectedQuestionId = (int)questions_by_id.FirstOrDefault(obj => obj.question_noted == true).question_id;
                    questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                    questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    questionsfastObjectListView1.Items.Refresh();
                }
            }
            else if (GlobalVar.start_detail.review_type_global == (long)ReviewType.Incorrect)
            {
                // Incorrect mode matches question_user_answer_correct false and follows the same
                // paging, row-enabling and selection steps; with no match nothing changes.
                var matchCount = GlobalVar.Questions_List.Count(thing => !thing.question_user_answer_correct);
                if (matchCount > 0)
                {
                    review_mode = (long)ReviewMode.Incorrect;
                    PagedQuestions = null;
                    PagedQuestions = getQuestionsListIncorrect(pageNumber: 1, pageSize: 1);
                    buttonPrev.IsEnabled = PagedQuestions.HasPreviousPage;
                    buttonNext.IsEnabled = PagedQuestions.HasNextPage;
                    List<XMLQuestionsListViewModel> questions_by_id = GlobalVar.Questions_List.OrderBy(item => item.question_id).ToList();
                    if (questions_by_id.Count > 0)
                    {
                        foreach (Questions q_item in questionsfastObjectListView1.Items)
                        {
                            var q_id = q_item.question;
                            if (questions_by_id.Count(thing => !thing.question_user_answer_correct && thing.question_id == q_id) == 0)
                            {
                                q_item.IsEnabled = false;
                            }
                            else
                            {
                                q_item.IsEnabled = true;
                            }
                        }
                    }
                    selectedQuestionId = (int)questions_by_id.FirstOrDefault(obj => !obj.question_user_answer_correct).question_id;
                    questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                    questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    questionsfastObjectListView1.Items.Refresh();
                }
            }
            else if (GlobalVar.start_detail.review_type_global == (long)ReviewType.Correct)
            {
                // Correct mode matches question_user_answer_correct true with the same steps; with
                // no match nothing changes.
                var matchCount = GlobalVar.Questions_List.Count(thing => thing.question_user_answer_correct);
                if (matchCount > 0)
                {
                    review_mode = (long)ReviewMode.Correct;
                    PagedQuestions = null;
                    PagedQuestions = getQuestionsListCorrect(pageNumber: 1, pageSize: 1);
                    buttonPrev.IsEnabled = PagedQuestions.HasPreviousPage;
                    buttonNext.IsEnabled = PagedQuestions.HasNextPage;
                    List<XMLQuestionsListViewModel> questions_by_id = GlobalVar.Questions_List.OrderBy(item => item.question_id).ToList();
                    if (questions_by_id.Count > 0)
                    {
                        foreach (Questions q_item in questionsfastObjectListView1.Items)
                        {
                            var q_id = q_item.question;
                            if (questions_by_id.Count(thing => thing.question_user_answer_correct && thing.question_id == q_id) == 0)
                            {
                                q_item.IsEnabled = false;
                            }
                            else
                            {
                                q_item.IsEnabled = true;
                            }
                        }
                    }
                    selectedQuestionId = (int)questions_by_id.FirstOrDefault(obj => obj.question_user_answer_correct).question_id;
                    questionsfastObjectListView1.SelectedIndex = selectedQuestionId - 1;
                    questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    questionsfastObjectListView1.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// Pages the whole question list in its stored order, without sorting by id. X.PagedList
        /// page numbers start at 1; with pageSize 1 and 10 questions, page 1 holds the first
        /// element, HasPreviousPage is false and HasNextPage is true. The full review filter above
        /// uses it for its first page.
        /// </summary>
        public IPagedList<XMLQuestionsListViewModel> getQuestionsList(int pageNumber = 1, int pageSize = 1)
        {
            return GlobalVar.Questions_List.ToPagedList(pageNumber, pageSize);
        }

        /// <summary>
        /// Toggles the mark of the selected question and shows it in the list row, on the button
        /// and in the review menu count.
        /// </summary>
        private void OnMarkQuestionClick(object sender, RoutedEventArgs e)
        {
            var row = questionsfastObjectListView1.SelectedItem as Questions;
            if (row != null)
            {
                var question = GlobalVar.Questions_List.Single(x => x.question_id == row.question);
                question.question_marked = question.question_marked != true;
                Mark_q_obl_val(questionsfastObjectListView1.SelectedIndex, question.question_marked == true);
                mmarkQuestionBtnText.Text = question.question_marked == true ? "Marked" : "Mark";
                mmarkQuestionBtnIcon.Icon = question.question_marked == true ? FontAwesome5.EFontAwesomeIcon.Solid_Star : FontAwesome5.EFontAwesomeIcon.Regular_StarHalf;
                var markedCount = GlobalVar.Questions_List.Count(thing => thing.question_marked == true);
                reviewMarkedToolStripMenuItem.IsEnabled = markedCount > 0;
                reviewMarkedToolStripMenuItem.Header = markedCount > 0 ? "Review Marked ✔ (" + markedCount.ToString() + ")" : "Review Marked ✔";
            }
        }

        /// <summary>
        /// The comment panel and the tab control share the same grid cell, so showing one hides the
        /// other.
        /// </summary>
        private void OnCommentClick(object sender, RoutedEventArgs e)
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
        /// Keeps the comment text on the selected question; a non-empty text makes it noted, shown
        /// in the list row and in the review menu count.
        /// </summary>
        private void OnCommentTextChanged(object sender, TextChangedEventArgs e)
        {
            var row = questionsfastObjectListView1.SelectedItem as Questions;
            if (row != null)
            {
                var question = GlobalVar.Questions_List.Single(x => x.question_id == row.question);
                bool noted = textBox_comment.Text != "";
                question.question_comment = textBox_comment.Text;
                if ((question.question_noted == true) != noted)
                {
                    question.question_noted = noted;
                    Note_q_obl_val(questionsfastObjectListView1.SelectedIndex, noted);
                    var notedCount = GlobalVar.Questions_List.Count(thing => thing.question_noted == true);
                    reviewCommentedToolStripMenuItem.IsEnabled = notedCount > 0;
                    reviewCommentedToolStripMenuItem.Header = notedCount > 0 ? "Review Noted ✐ (" + notedCount.ToString() + ")" : "Review Noted ✐";
                }
            }
        }

        /// <summary>
        /// Zoom steps go to both browsers together; the middle button returns both to 100 percent.
        /// </summary>
        private void OnZoomInClick(object sender, RoutedEventArgs e)
        {
            QuestionBrowser.Zoom.In();
            CaseStudyBrowser.Zoom.In();
        }

        private void OnZoomNormalClick(object sender, RoutedEventArgs e)
        {
            QuestionBrowser.Zoom.Level = DotNetBrowser.Zoom.Level.P100;
            CaseStudyBrowser.Zoom.Level = DotNetBrowser.Zoom.Level.P100;
        }

        private void OnZoomOutClick(object sender, RoutedEventArgs e)
        {
            QuestionBrowser.Zoom.Out();
            CaseStudyBrowser.Zoom.Out();
        }

        /// <summary>
        /// Writes the session row the way ResultWindow does at the end, but as a saved session that
        /// the Sessions window resumes: session_save 1, the save time in ticks, the selected row as
        /// session_index and, when timed, the elapsed seconds. session_ended stays 0. Notes go into
        /// the JSON as Base64 of their UTF-8 text, as the session parser reads them. Then the window
        /// closes, which returns to the main window.
        /// </summary>
        private void OnSaveSessionClick(object sender, RoutedEventArgs e)
        {
            string jsonTopics = null;
            if (GlobalVar.Topics_List.Count() > 0)
            {
                jsonTopics = new JObject(new JProperty("sections", new JArray(GlobalVar.Topics_List.Select(BuildSectionSummary)))).ToString();
            }
            var jsonQuestions = new JObject(new JProperty("question", new JArray(GlobalVar.Questions_List.Select(q =>
            {
                var json = PredicateCache.Instance.BuildQuestionJson(q);
                if (q.question_comment != "" && q.question_comment != null)
                {
                    json["q_usr_note"] = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(q.question_comment));
                }
                return json;
            })))).ToString();

            using (MyDBContext _context = new MyDBContext())
            {
                SessionExam Session = _context.SessionExam.Where(p => p.session_exam_id == SessionExamId).SingleOrDefault();
                Session.session_save = 1;
                Session.session_save_time = DateTime.Now.Ticks.ToString();
                Session.session_index = questionsfastObjectListView1.SelectedIndex;
                if (GlobalVar.session_detail.session_timer_on == 1)
                {
                    Session.session_timer_elapsed_min = (int)(GlobalVar.session_detail.session_timer_min * 60 - total_session_seconds);
                }
                Session.session_sectiions_json = jsonTopics;
                Session.session_json = jsonQuestions;
                _context.SaveChanges();
            }

            Xceed.Wpf.Toolkit.MessageBox.Show("Your session has been saved.", "Save Session", MessageBoxButton.OK);
            Close();
        }

        /// <summary>
        /// Stops the session timer, disposes both browsers and returns to a new main window; the
        /// close is not cancelled. Disposal errors are caught so the main window opens regardless.
        /// </summary>
        private void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            timer_session.Stop();
            try
            {
                if (QuestionBrowser != null)
                {
                    QuestionBrowser.Dispose();
                }
                if (CaseStudyBrowser != null)
                {
                    CaseStudyBrowser.Dispose();
                }
            }
            catch (Exception)
            {
            }
            _ExamForm = null;

            MainWindow frm = new MainWindow();
            frm.Show();
            this.Hide();
        }
    }
}
