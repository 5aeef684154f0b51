/*
 * Drives the exam window's question view. When a row is selected in the question list, the handler
 * fetches that question as a one-item page, using the getter that matches review_mode. It then
 * renders the question text, answers and explanation into the question browser. For case-study
 * sections it also renders the section overview into a second browser. The filter buttons set
 * review_mode, fetch page 1 again, update which rows are enabled and select the first matching
 * question, leaving the rendering to the selection handler. review_mode, PagedQuestions and
 * QuestionId are the shared state, and a row's position is always taken as its question_id minus
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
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
        /// Handles a change of selection in the question list. With a row selected, it loads and
        /// renders that question. With no row selected, it picks the first question that
        /// review_mode allows by setting SelectedIndex, which selects a row again.
        /// </summary>
        private void OnQuestionSelectionChanged(object? sender, EventArgs e)
        {
            // SelectedIndex is -1 when no row is selected; the else branch further down handles
            // that case.
            int SelectedQuestionIndex = questionsfastObjectListView1.SelectedIndex;
            if (SelectedQuestionIndex != -1)
            {

                XMLQuestionsListViewModel XMLQuestions;

                var questioni = questionsfastObjectListView1.SelectedItem as Questions;

                // The row's question value becomes QuestionId, which is then used as the page
                // number to fetch.
                QuestionId = (questioni.question);
                // Switching questions always returns from the comment panel to the tab view, so
                // the new question is not left behind the panel.
                if (panel_comment.Visibility == Visibility.Visible)
                {
                    panel_comment.Visibility = Visibility.Hidden;
                    tabControl.Visibility = Visibility.Visible;
                }

                // One branch per review_mode: 0 all, 1 incomplete, 2 marked, 3 reviewed, 4
                // incorrect and 5 correct, going by the getter each calls. A null PagedQuestions
                // means no page is loaded yet, so page 1 is fetched; otherwise page QuestionId is
                // fetched with one item per page, e.g. question 12 asks for page 12. A review_mode
                // outside 0 to 5 keeps the previous page.
                if (review_mode == (long)ReviewMode.Full)
                {
                    if (PagedQuestions == null)
                    {
                        PagedQuestions = getQuestionsList(1, 1);
                    }
                    else
                    {
                        PagedQuestions = getQuestionsList(QuestionId, 1);
                    }

                }
                else if (review_mode == (long)ReviewMode.Incomplete)
                {
                    if (PagedQuestions == null)
                    {
                        PagedQuestions = getQuestionsListIncomplete(1, 1);
                    }
                    else
                    {
                        PagedQuestions = getQuestionsListIncomplete(QuestionId, 1);
                    }

                }
                else if (review_mode == (long)ReviewMode.Marked)
                {
                    if (PagedQuestions == null)
                    {
                        PagedQuestions = getQuestionsListMarked(1, 1);
                    }
                    else
                    {
                        PagedQuestions = getQuestionsListMarked(QuestionId, 1);
                    }
                }
                else if (review_mode == (long)ReviewMode.Reviewed)
                {
                    if (PagedQuestions == null)
                    {
                        PagedQuestions = getQuestionsListReviewed(1, 1);
                    }
                    else
                    {
                        PagedQuestions = getQuestionsListReviewed(QuestionId, 1);
                    }

                }
                else if (review_mode == (long)ReviewMode.Incorrect)
                {
                    if (PagedQuestions == null)
                    {
                        PagedQuestions = getQuestionsListIncorrect(1, 1);
                    }
                    else
                    {
                        PagedQuestions = getQuestionsListIncorrect(QuestionId, 1);
                    }
                }
                else if (review_mode == (long)ReviewMode.Correct)
                {
                    if (PagedQuestions == null)
                    {
                        PagedQuestions = getQuestionsListCorrect(1, 1);
                    }
                    else
                    {
                        PagedQuestions = getQuestionsListCorrect(QuestionId, 1);
                    }
                }
                // These flags come from the X.PagedList page, so Prev is off on the first page and
                // Next is off on the last page.
                buttonPrev.IsEnabled = PagedQuestions.HasPreviousPage;
                buttonNext.IsEnabled = PagedQuestions.HasNextPage;

                // SingleOrDefault matches the page size of one; an empty page gives null.
                XMLQuestions = PagedQuestions.SingleOrDefault();

                // A null or empty comment both clear the comment box.
                if (XMLQuestions.question_comment == null || XMLQuestions.question_comment == "")
                {
                    this.textBox_comment.Text = "";
                }
                else
                {
                    this.textBox_comment.Text = XMLQuestions.question_comment;
                }

                // Copies each answer into an AnswersList that carries the question's unique id,
                // the correct flag and the user's choice, which is the shape the HTML builders
                // below take.
                List<AnswersList> allAnswerS = new List<AnswersList>();
                AnswersList answers;
                foreach (var item in XMLQuestions.XMLAnswer)
                {
                    answers = new AnswersList();
                    answers.nQuestionId = XMLQuestions.question_unique_id;
                    answers.qAnswerContent = item.answer_html;
                    answers.aAnswerId = item.answer_unique_id;
                    answers.qCorrect = item.answer_correct;
                    answers.selectedCorrect = item.answer_user_correct;
                    answers.AnswerId = item.answer_id;
                    allAnswerS.Add(answers);
                }

                // The case-study tab is shown only when topics are loaded and the question's
                // section text starts with "Case Study"; every other path hides both tabs.
                if (GlobalVar.Topics_List.Count > 0)
                {
                    // Take(1) before SingleOrDefault returns the first match, so a repeated
                    // section_unique_id does not throw.
                    var section_ = GlobalVar.Topics_List.Where(s => s.section_unique_id == XMLQuestions.question_topic_unique_id).Take(1).SingleOrDefault();
                    if (section_.section_text.StartsWith("Case Study"))
                    {
                        QuestionTabControl.Visibility = Visibility.Visible;
                        CaseStudyTabControl.Visibility = Visibility.Visible;
                        // The overview is wrapped in a full HTML page with the shared style and
                        // script tags and an 11pt body, the same wrapper the question page uses.
                        var caseStudyHead = "<!DOCTYPE html><html><head><meta charset=\"utf-8\">" + PageAssets.GetStyleTag() + PageAssets.GetScriptTag() + "</head><body style=\"font-size:11pt; \">";
                        var caseStudyFoot = @"</body></html>";

                        string caseStudyPage = caseStudyHead + section_.section_overview + caseStudyFoot;
                        // A failed load is caught so the question page below still renders; the
                        // message is discarded.
                        try
                        {
                            if (CaseStudyBrowser != null)
                            {
                                CaseStudyBrowser.MainFrame?.LoadHtml(caseStudyPage);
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




                // The question page holds the question text, the answer block and the explanation
                // block in that order. PageRenderer builds each block from the same question
                // fields, the selected row index and GlobalVar.session_detail.
                var pageHead = "<!DOCTYPE html><html><head><meta charset=\"utf-8\">" + PageAssets.GetStyleTag() + PageAssets.GetScriptTag() + "</head><body style=\"font-size:11pt; \">";
                var pageFoot = @"</body></html>";
                var questionPage = pageHead + PageRenderer.BuildQuestionHtml(XMLQuestions.question_html, XMLQuestions.question_type, XMLQuestions.question_unique_id, XMLQuestions.question_map, SelectedQuestionIndex, GlobalVar.session_detail) + PageRenderer.BuildAnswerHtml(XMLQuestions.question_type, XMLQuestions.question_unique_id, allAnswerS, XMLQuestions.question_map, XMLQuestions.question_map_user, GlobalVar.session_detail) + PageRenderer.BuildExplanationHtml(XMLQuestions.question_explaination, XMLQuestions.question_type, XMLQuestions.question_unique_id, allAnswerS, GlobalVar.session_detail) + pageFoot;
                try
                {
                    if (QuestionBrowser != null)
                    {
                        QuestionBrowser.MainFrame?.LoadHtml(questionPage);
                    }
                }
                catch (Exception)
                {
                }

                // The counter divides question_id by the size of the whole question list, not the
                // filtered set, so in a filter view it reads e.g. "Question 7 of 40".
                questionsNumbers.Text = String.Format("Question {0} of {1}", XMLQuestions.question_id, GlobalVar.Questions_List.Count);
                // A marked question shows a solid star and "Marked"; any other shows a half star
                // and "Mark".
                if (XMLQuestions.question_marked == true)
                {
                    mmarkQuestionBtnText.Text = "Marked";
                    mmarkQuestionBtnIcon.Icon = FontAwesome5.EFontAwesomeIcon.Solid_Star;
                }
                else
                {
                    mmarkQuestionBtnText.Text = "Mark";
                    mmarkQuestionBtnIcon.Icon = FontAwesome5.EFontAwesomeIcon.Regular_StarHalf;
                }

                // When the show-answer button's caption is "Hide Answer", it is set back to
                // "Show Answer" for the new question.
                if (ButtonShowAnswerText.Text == "Hide Answer")
                {
                    ButtonShowAnswerText.Text = "Show Answer";
                }
            }
            else
            {
                // No row is selected but rows exist, so select the first question the current
                // filter allows.
                if (questionsfastObjectListView1.Items.Count > 0)
                {
                    if (review_mode == (long)ReviewMode.Full)
                    {
                        // In mode 0 the first row is taken directly.
                        questionsfastObjectListView1.SelectedIndex = 0;
                        questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    }
                    else if (review_mode == (long)ReviewMode.Incomplete)
                    {
                        // The filtered modes look up the lowest question_id that matches the
                        // filter and select row question_id - 1, e.g. question_id 7 selects index
                        // 6. Mode 1 takes the unanswered, mode 4 the incorrectly answered.
                        var firstMatch = GlobalVar.Questions_List.Where(q => !q.question_answered).OrderBy(q => q.question_id).Take(1).SingleOrDefault();
                        QuestionId = firstMatch.question_id.Value;
                        questionsfastObjectListView1.SelectedIndex = (QuestionId - 1);
                        questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    }
                    else if (review_mode == (long)ReviewMode.Marked)
                    {
                        var firstMatch = GlobalVar.Questions_List.Where(q => q.question_marked == true).OrderBy(q => q.question_id).Take(1).SingleOrDefault();
                        QuestionId = firstMatch.question_id.Value;
                        questionsfastObjectListView1.SelectedIndex = (QuestionId - 1);
                        questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    }
                    else if (review_mode == (long)ReviewMode.Reviewed)
                    {
                        var firstMatch = GlobalVar.Questions_List.Where(q => q.question_noted == true).OrderBy(q => q.question_id).Take(1).SingleOrDefault();
                        QuestionId = firstMatch.question_id.Value;
                        questionsfastObjectListView1.SelectedIndex = (QuestionId - 1);
                        questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    }
                    else if (review_mode == (long)ReviewMode.Incorrect)
                    {
                        var firstMatch = GlobalVar.Questions_List.Where(q => !q.question_user_answer_correct).OrderBy(q => q.question_id).Take(1).SingleOrDefault();
                        QuestionId = firstMatch.question_id.Value;
                        questionsfastObjectListView1.SelectedIndex = (QuestionId - 1);
                        questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    }
                    else if (review_mode == (long)ReviewMode.Correct)
                    {
                        var firstMatch = GlobalVar.Questions_List.Where(q => q.question_user_answer_correct).OrderBy(q => q.question_id).Take(1).SingleOrDefault();
                        QuestionId = firstMatch.question_id.Value;
                        questionsfastObjectListView1.SelectedIndex = (QuestionId - 1);
                        questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                    }
                }
            }

            // After any selection change the question tab is brought to the front, so a case-study
            // tab left open does not hide the new question.
            if (CaseStudyTabControl.IsSelected)
            {
                QuestionTabControl.IsSelected = true;
                CaseStudyTabControl.IsSelected = false;
            }


        }
        /// <summary>
        /// Show all resets the paging to page 1, enables every row and selects the lowest
        /// question_id.
        /// </summary>
        private void OnShowAllClicked(object sender, EventArgs e)
        {

            review_mode = (long)ReviewMode.Full;
            PagedQuestions = null;
            PagedQuestions = getQuestionsList(1, 1);
            buttonPrev.IsEnabled = PagedQuestions.HasPreviousPage;
            buttonNext.IsEnabled = PagedQuestions.HasNextPage;


            // Every row is enabled again, because earlier filters may have disabled some.
            foreach (var qs in questionsfastObjectListView1.Items)
            {
                Questions q = qs as Questions;
                q.IsEnabled = true;
            }
            QuestionId = GlobalVar.Questions_List.OrderBy(q => q.question_id).Take(1).SingleOrDefault().question_id.Value;
            questionsfastObjectListView1.SelectedIndex = (QuestionId - 1);
            questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
            // Items.Refresh redraws the rows so the changed IsEnabled values show.
            questionsfastObjectListView1.Items.Refresh();
        }
        /// <summary>
        /// Incomplete mode is entered only when at least one question has
        /// question_answered false; otherwise the click changes nothing. This guard
        /// ensures the FirstOrDefault lookup below finds a question.
        /// </summary>
        private void OnShowIncompleteClicked(object sender, EventArgs e)
        {

            if (GlobalVar.Questions_List.Count(s => !s.question_answered) > 0)
            {
                review_mode = (long)ReviewMode.Incomplete;
                PagedQuestions = null;
                PagedQuestions = getQuestionsListIncomplete(1, 1);
                buttonPrev.IsEnabled = PagedQuestions.HasPreviousPage;
                buttonNext.IsEnabled = PagedQuestions.HasNextPage;

                // questionsById is the full question list in question_id order; it is used both for enabling
                // rows and for finding the first incomplete question.
                var questionsById = GlobalVar.Questions_List.OrderBy(q => q.question_id).ToList();


                if (questionsById.Count > 0)
                {
                    foreach (var qs in questionsfastObjectListView1.Items)
                    {
                        Questions q = qs as Questions;
                        // A row stays enabled when its question is in questionsById and incomplete and is
                        // disabled otherwise.
                        var cnt = questionsById.Count(w => w.question_id == q.question && !w.question_answered);
                        if (cnt == 0)
                        {
                            q.IsEnabled = false;
                        }
                        else
                        {
                            q.IsEnabled = true;
                        }
                    }
                }

                // The lowest-numbered incomplete question is selected by position, e.g.
                // question_id 3 becomes index 2.
                QuestionId = questionsById.FirstOrDefault(s => !s.question_answered).question_id.Value;
                questionsfastObjectListView1.SelectedIndex = (QuestionId - 1);
                questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
                questionsfastObjectListView1.Items.Refresh();
            }
        }
        /// <summary>
        /// Marked mode follows the same steps as incomplete mode. It is guarded by at least one
        /// marked question, so the lookup of the first marked one always finds a match.
        /// </summary>
        private void OnShowMarkedClicked(object sender, EventArgs e)
        {
            if (GlobalVar.Questions_List.Count(s => s.question_marked == true) > 0)
            {
                review_mode = (long)ReviewMode.Marked;
                PagedQuestions = null;
                PagedQuestions = getQuestionsListMarked(1, 1);
                buttonPrev.IsEnabled = PagedQuestions.HasPreviousPage;
                buttonNext.IsEnabled = PagedQuestions.HasNextPage;

                var questionsById = GlobalVar.Questions_List.OrderBy(q => q.question_id).ToList();


                if (questionsById.Count > 0)
                {
                    foreach (var qs in questionsfastObjectListView1.Items)
                    {
                        Questions q = qs as Questions;
                        var cnt = questionsById.Count(w => w.question_id == q.question && w.question_marked == true);
                        if (cnt == 0)
                        {
                            q.IsEnabled = false;
                        }
                        else
                        {
                            q.IsEnabled = true;
                        }
                    }
                }

                // For example, if questions 4 and 9 are marked, QuestionId is 4 and index 3 is
                // selected.
                QuestionId = questionsById.FirstOrDefault(q => q.question_marked == true).question_id.Value;
                questionsfastObjectListView1.SelectedIndex = (QuestionId - 1);
                questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);

                questionsfastObjectListView1.Items.Refresh();
            }
        }
        /// <summary>
        /// Reviewed mode follows the same steps, guarded by at least one question with
        /// question_noted true.
        /// </summary>
        private void OnShowReviewedClicked(object sender, EventArgs e)
        {
            if (GlobalVar.Questions_List.Count(s => s.question_noted == true) > 0)
            {
                review_mode = (long)ReviewMode.Reviewed;
                PagedQuestions = null;
                PagedQuestions = getQuestionsListReviewed(1, 1);
                buttonPrev.IsEnabled = PagedQuestions.HasPreviousPage;
                buttonNext.IsEnabled = PagedQuestions.HasNextPage;

                var questionsById = GlobalVar.Questions_List.OrderBy(q => q.question_id).ToList();


                if (questionsById.Count > 0)
                {
                    foreach (var qs in questionsfastObjectListView1.Items)
                    {
                        Questions q = qs as Questions;
                        var cnt = questionsById.Count(w => w.question_id == q.question && w.question_noted == true);
                        if (cnt == 0)
                        {
                            q.IsEnabled = false;
                        }
                        else
                        {
                            q.IsEnabled = true;
                        }
                    }
                }

                QuestionId = questionsById.FirstOrDefault(s => s.question_noted == true).question_id.Value;
                questionsfastObjectListView1.SelectedIndex = (QuestionId - 1);
                questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);

                questionsfastObjectListView1.Items.Refresh();
            }
        }
        /// <summary>
        /// A width of 200 is the shown state: it collapses the column to 0 and relabels the button.
        /// Any other width, 0 included, restores 200, so the two widths alternate.
        /// </summary>
        private void OnToggleListClicked(object sender, EventArgs e)
        {

            if (questions_list_col.Width.Value == 200)
            {
                this.ButtonShowListText.Text = "Show List";

                questions_list_col.Width = new GridLength(0);
            }
            else
            {
                this.ButtonShowListText.Text = "Hide List";
                questions_list_col.Width = new GridLength(200);
            }


        }
        /// <summary>
        /// Any routed event wired to this handler shows the explanation; the sender and event data
        /// are not read.
        /// </summary>
        private void OnRoutedEventRaised(object sender, RoutedEventArgs e)
        {
            ShowExplanation();
        }
    }
}
