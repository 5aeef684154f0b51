/*
 * Supplies the exam window's question navigation and end-of-exam handling, all reading the shared
 * GlobalVar.Questions_List. Five paging methods each filter that list by one test: not
 * answered, marked, noted, answered incorrectly or answered correctly. Each
 * returns a one-question page, or null when nothing matches. GoToPreviousQuestion uses review_mode
 * to pick among the same five tests, then selects the found question's row in the list view. Mark
 * and note changes write a glyph into QuestionList and redraw the list, while answer changes are
 * queued on the dispatcher.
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

	public partial class ExamWindow : Window
	{
		/// <summary>
		/// Returns the page of unanswered questions (!question_answered) at pageNumber, one question
		/// per page by default, or null when every question has an answer.
		/// </summary>
		public IPagedList<XMLQuestionsListViewModel> getQuestionsListIncomplete(int pageNumber = 1, int pageSize = 1)
		{
			//get all incomplete questions
			int result = (from x in GlobalVar.Questions_List where !x.question_answered select x).Count();
			if (result > 0)
			{
					var incompleteQuestionsIDList = new List<int>();
					if (pageNumber == 1) {
						// Page 1 is returned directly, without any question id lookup.
						return (from x in GlobalVar.Questions_List where !x.question_answered select x).ToPagedList<XMLQuestionsListViewModel>(pageNumber, pageSize);
					} else {
						// For any other value, pageNumber is read as a question_id and turned into
						// its 1-based position among the unanswered ids sorted ascending; for
						// example unanswered ids 3, 7 and 12 with pageNumber 7 give index 1 and
						// page 2.
						var incompleteQuestions = (from x in GlobalVar.Questions_List where !x.question_answered select x).OrderBy(x => x.question_id);
						foreach (var i in incompleteQuestions)
						{
							incompleteQuestionsIDList.Add((int) i.question_id);
						}
						// The id is always found: KeepRowInFilter disables the row of a question
						// that leaves the filter, so no such row can be selected.
						var current_index = incompleteQuestionsIDList.FindIndex(item => item == pageNumber);
						pageNumber = current_index + 1;
						return (from x in GlobalVar.Questions_List where !x.question_answered select x).ToPagedList<XMLQuestionsListViewModel>(pageNumber, pageSize);
					}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Same lookup as the unanswered case but filtering on question_marked; returns null when no
		/// question is flagged.
		/// </summary>
		public IPagedList<XMLQuestionsListViewModel> getQuestionsListMarked(int pageNumber = 1, int pageSize = 1)
		{
			
			int result = (from x in GlobalVar.Questions_List where x.question_marked == true select x).Count();

			if (result > 0)
			{
				var markedQuestionsIDList = new List<int>();
				if (pageNumber == 1) {
					return (from x in GlobalVar.Questions_List where x.question_marked == true select x).ToPagedList<XMLQuestionsListViewModel>(pageNumber, pageSize);
				} else {
					var markedQuestions = (from x in GlobalVar.Questions_List where x.question_marked == true select x).OrderBy(x => x.question_id);
					foreach (var i in markedQuestions)
					{
						markedQuestionsIDList.Add((int) i.question_id);
					}
					// pageNumber is a question_id here, so marked ids 2, 5 and 9 with pageNumber 9
					// give page 3.
					var current_index = markedQuestionsIDList.FindIndex(item => item == pageNumber);
					pageNumber = current_index + 1;
          
					return (from x in GlobalVar.Questions_List where x.question_marked == true select x).ToPagedList<XMLQuestionsListViewModel>(pageNumber, pageSize);
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Same lookup filtering on question_noted == true; returns null when nothing has been noted.
		/// </summary>
		public IPagedList<XMLQuestionsListViewModel> getQuestionsListReviewed(int pageNumber = 1, int pageSize = 1)
		{
			
			int result = (from x in GlobalVar.Questions_List where x.question_noted == true select x).Count();

			if (result > 0)
			{
				var reviewedQuestionsIDList = new List<int>();
				if (pageNumber == 1) {
					return (from x in GlobalVar.Questions_List where x.question_noted == true select x).ToPagedList<XMLQuestionsListViewModel>(pageNumber, pageSize);
				} else {
					var reviewedQuestions = (from x in GlobalVar.Questions_List where x.question_noted == true select x).OrderBy(x => x.question_id);
					foreach (var i in reviewedQuestions)
					{
						reviewedQuestionsIDList.Add((int) i.question_id);
					}
					var current_index = reviewedQuestionsIDList.FindIndex(item => item == pageNumber);
					pageNumber = current_index + 1;
          
					return (from x in GlobalVar.Questions_List where x.question_noted == true select x).ToPagedList<XMLQuestionsListViewModel>(pageNumber, pageSize);
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Same lookup filtering on question_user_answer_correct false; returns null when no
		/// question has that state.
		/// </summary>
		public IPagedList<XMLQuestionsListViewModel> getQuestionsListIncorrect(int pageNumber = 1, int pageSize = 1)
		{
			
			int result = (from x in GlobalVar.Questions_List where !x.question_user_answer_correct select x).Count();

			if (result > 0)
			{
				var incorrectQuestionsIDList = new List<int>();
				if (pageNumber == 1) {
					return (from x in GlobalVar.Questions_List where !x.question_user_answer_correct select x).ToPagedList<XMLQuestionsListViewModel>(pageNumber, pageSize);
				} else {
					var incorrectQuestions = (from x in GlobalVar.Questions_List where !x.question_user_answer_correct select x).OrderBy(x => x.question_id);
					foreach (var i in incorrectQuestions)
					{
						incorrectQuestionsIDList.Add((int) i.question_id);
					}
					var current_index = incorrectQuestionsIDList.FindIndex(item => item == pageNumber);
					pageNumber = current_index + 1;
          
					return (from x in GlobalVar.Questions_List where !x.question_user_answer_correct select x).ToPagedList<XMLQuestionsListViewModel>(pageNumber, pageSize);
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Same lookup filtering on question_user_answer_correct true; returns null when no
		/// question has that state.
		/// </summary>
		public IPagedList<XMLQuestionsListViewModel> getQuestionsListCorrect(int pageNumber = 1, int pageSize = 1)
		{
			
			int result = (from x in GlobalVar.Questions_List where x.question_user_answer_correct select x).Count();

			if (result > 0)
			{
				var correctQuestionsIDList = new List<int>();
				if (pageNumber == 1) {
					return (from x in GlobalVar.Questions_List where x.question_user_answer_correct select x).ToPagedList<XMLQuestionsListViewModel>(pageNumber, pageSize);
				} else {
					var correctQuestions = (from x in GlobalVar.Questions_List where x.question_user_answer_correct select x).OrderBy(x => x.question_id);
					foreach (var i in correctQuestions)
					{
						correctQuestionsIDList.Add((int) i.question_id);
					}
					var current_index = correctQuestionsIDList.FindIndex(item => item == pageNumber);
					pageNumber = current_index + 1;
          
					return (from x in GlobalVar.Questions_List where x.question_user_answer_correct select x).ToPagedList<XMLQuestionsListViewModel>(pageNumber, pageSize);
				}
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Asks for confirmation before calling FinishExam; only a Yes answer ends the exam, and No
		/// leaves it running.
		/// </summary>
		private void EndExamClick(object sender, RoutedEventArgs e)
		{
			// For any session_type other than 3, unanswered questions are counted first so the
			// prompt can warn that they will be scored wrong; session type 3 always gets the plain
			// prompt.
			if (GlobalVar.session_detail.session_type != 3)
			{
				int int_incomplete = (from x in GlobalVar.Questions_List where !x.question_answered select x).Count();
 
				if (int_incomplete > 0) {
 
					string sMessageBoxText = "Your respose to " + int_incomplete + " questions is incomplete. Incomplete questions will be marked as incorrect." + Environment.NewLine + Environment.NewLine + "Are you sure you want to end this exam?";
					string sCaption = "End Exam";
					if (Xceed.Wpf.Toolkit.MessageBox.Show(sMessageBoxText, sCaption, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
					{
						FinishExam();
					}
				}
				else {
					// With every question answered, the plain prompt is shown instead of the
					// warning.
					string sMessageBoxText = "Are you sure you want to end this exam?";
					string sCaption = "End Exam";
					if (Xceed.Wpf.Toolkit.MessageBox.Show(sMessageBoxText, sCaption, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
					{
						FinishExam();
					}
				}
			}
			else {
				string sMessageBoxText = "Are you sure you want to end this exam?";
				string sCaption = "End Exam";
				if (Xceed.Wpf.Toolkit.MessageBox.Show(sMessageBoxText, sCaption, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
				{
					FinishExam();
				}
			}
		}

		/// <summary>
		/// Stops the clock, puts the score (percent answered correctly, as ResultWindow shows it),
		/// the elapsed seconds and the current row into session_detail, frees both browsers, stops
		/// page answers reaching this hidden window and opens the result window, whose Exit writes
		/// the session row.
		/// </summary>
		private void FinishExam()
		{
			timer_session.Stop();
			GlobalVar.session_detail.session_obtained_score = (long)Math.Round(100.0 * GlobalVar.Questions_List.Count(x => x.question_user_answer_correct) / GlobalVar.Questions_List.Count);
			if (GlobalVar.session_detail.session_timer_on == 1)
			{
				GlobalVar.session_detail.session_timer_elapsed_min = GlobalVar.session_detail.session_timer_min * 60 - total_session_seconds;
			}
			GlobalVar.session_detail.session_index = questionsfastObjectListView1.SelectedIndex;
			QuestionBrowser.Dispose();
			CaseStudyBrowser.Dispose();
			_ExamForm = null;
			new ResultWindow(0).Show();
			Hide();
		}

		/// <summary>
		/// Sets StaysOpen before IsOpen so the review context menu is reopened and stays open until
		/// closed explicitly.
		/// </summary>
		private void KeepReviewMenuOpen(object sender, EventArgs e)
		{
			review_context_menu.StaysOpen = true;
			review_context_menu.IsOpen = true;
		}

		/// <summary>
		/// Queues the answer change on the window's dispatcher instead of applying it at once.
		/// AnswerChangeContext carries the window, row index and answer text, and ApplyAnswer runs
		/// later on the UI thread, so the change has not yet happened when this method returns.
		/// </summary>
		public void Change_obl_val(int selected_index, string q_answer)
		{
			AnswerChangeContext context = new AnswerChangeContext();
			context.window = this;
			context.itemIndex = selected_index;
			context.answerText = q_answer;
			Dispatcher.BeginInvoke(new Action(context.ApplyAnswer));
		}

		/// <summary>
		/// Puts a check mark in the marked column of row selected_index when marked is true and
		/// clears it otherwise; selected_index must be a valid index into QuestionList.
		/// </summary>
		public void Mark_q_obl_val(int selected_index, bool marked)
		{
			string m = "";
			if (marked == true)
			{
				m = "✔";
			}

			QuestionList[selected_index].marked = m;
			KeepRowInFilter(selected_index);
			var refreshItem = questionsfastObjectListView1.Items[selected_index];
			// Refresh redraws the whole list view so the changed column text appears.
			questionsfastObjectListView1.Items.Refresh();
		}

		/// <summary>
		/// Works like Mark_q_obl_val, writing a pencil glyph or an empty string into the noted
		/// column.
		/// </summary>
		public void Note_q_obl_val(int selected_index, bool noted)
		{
			string n = "";
			if (noted == true)
			{
				n = "✐";
			}
      
			QuestionList[selected_index].noted = n;
			KeepRowInFilter(selected_index);
			var refreshItem = questionsfastObjectListView1.Items[selected_index];
			questionsfastObjectListView1.Items.Refresh();
		}

		/// <summary>
		/// Enables row selected_index only while its question passes the current review filter, as
		/// the filter's start set every row, so a question that leaves the filter through an answer,
		/// mark or note can no longer be selected into a look-up that doesn't hold it.
		/// </summary>
		private void KeepRowInFilter(int selected_index)
		{
			XMLQuestionsListViewModel x = GlobalVar.Questions_List.Single(q => q.question_id == QuestionList[selected_index].question);
			QuestionList[selected_index].IsEnabled = review_mode == (long)ReviewMode.Full || (review_mode == (long)ReviewMode.Incomplete && !x.question_answered) || (review_mode == (long)ReviewMode.Marked && x.question_marked == true)
				|| (review_mode == (long)ReviewMode.Reviewed && x.question_noted == true) || (review_mode == (long)ReviewMode.Incorrect && !x.question_user_answer_correct) || (review_mode == (long)ReviewMode.Correct && x.question_user_answer_correct);
		}

		private void PreviousQuestionClick(object sender, EventArgs e)
		{
			GoToPreviousQuestion();
		}

		/// <summary>
		/// Moves the selection to the previous question under the current review_mode; it does
		/// nothing when PagedQuestions has no previous page or no row is selected.
		/// </summary>
		private void GoToPreviousQuestion()
		{
			if (PagedQuestions.HasPreviousPage)
			{
				int sel_index = questionsfastObjectListView1.SelectedIndex;

				if (sel_index != -1)
				{
					// The selected row's question number is the starting point for the search.
					object it = questionsfastObjectListView1.Items[sel_index];
					int q = (it as Questions).question;
					int qid = q;
					// Mode 0 steps through every question, so the previous one is simply the
					// number before.
					if (review_mode == (long)ReviewMode.Full)
					{
						targetQuestionId = qid - 1;
					}
					else if (review_mode == (long)ReviewMode.Incomplete)
					{
						// Takes the nearest lower question_id not yet answered; for
						// unanswered ids 2, 6 and 9 with current question 9, this picks 6.
						var previousMatch = GlobalVar.Questions_List.Where(x => !x.question_answered && x.question_id < qid).OrderByDescending(x => x.question_id).Take(1).SingleOrDefault();

						targetQuestionId = previousMatch.question_id.Value;
					}
					else if (review_mode == (long)ReviewMode.Marked)
					{
						// Same search among marked questions.
						var previousMatch = GlobalVar.Questions_List.Where(x => x.question_marked == true && x.question_id < qid).OrderByDescending(x => x.question_id).Take(1).SingleOrDefault();

						targetQuestionId = previousMatch.question_id.Value;
					}
					else if (review_mode == (long)ReviewMode.Reviewed)
					{
						// Same search among noted questions.
						var previousMatch = GlobalVar.Questions_List.Where(x => x.question_noted == true && x.question_id < qid).OrderByDescending(x => x.question_id).Take(1).SingleOrDefault();

						targetQuestionId = previousMatch.question_id.Value;
					}
					else if (review_mode == (long)ReviewMode.Incorrect)
					{
						// Same search among questions answered incorrectly.
						var previousMatch = GlobalVar.Questions_List.Where(x => !x.question_user_answer_correct && x.question_id < qid).OrderByDescending(x => x.question_id).Take(1).SingleOrDefault();

						targetQuestionId = previousMatch.question_id.Value;
					}
					else if (review_mode == (long)ReviewMode.Correct)
					{
						// Same search among questions answered correctly.
						var previousMatch = GlobalVar.Questions_List.Where(x => x.question_user_answer_correct && x.question_id < qid).OrderByDescending(x => x.question_id).Take(1).SingleOrDefault();

						targetQuestionId = previousMatch.question_id.Value;
					}
					this.buttonPrev.Focus();

					// The row index is the question number minus 1, so question 6 selects row 5;
					// ScrollIntoView then brings that row on screen.
					questionsfastObjectListView1.SelectedIndex = targetQuestionId - 1;
					questionsfastObjectListView1.ScrollIntoView(questionsfastObjectListView1.SelectedItem);
      
					// Leaving a question resets the answer toggle's label back to Show Answer.
					if (ButtonShowAnswerText.Text == "Hide Answer")
					{
							ButtonShowAnswerText.Text = "Show Answer";
					}
				}
			}
		}

		/// <summary>
		/// Hands off to GoToNextQuestion, just as PreviousQuestionClick hands off to
		/// GoToPreviousQuestion.
		/// </summary>
		private void NextQuestionClick(object sender, EventArgs e)
		{
			GoToNextQuestion();
		}
	}
}
