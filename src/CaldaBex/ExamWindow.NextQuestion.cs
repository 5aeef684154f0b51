/*
 * Handles the Next action by reading the selected row of questionsfastObjectListView1 together
 * with GlobalVar state, then either toggling answer feedback inside the embedded DotNetBrowser
 * page or moving the list selection. The path depends on session_type, the caption of
 * ButtonShowAnswerText, Options.option_prev_btn and the static review_mode. Every navigating
 * branch works the same way: it stores a 1-based question number in targetQuestionId, and a shared tail
 * selects row targetQuestionId - 1, scrolls to it and resets the caption. The caption also acts as
 * state, so in a study session one click reveals feedback and the next click advances.
 */
using DotNetBrowser.Browser;
using DotNetBrowser.Js;
using FontAwesome5;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using X.PagedList;
using static CaldaBex.MyEnums;

namespace CaldaBex
{
    public partial class ExamWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
private void GoToNextQuestion(bool reveal = false) {
			// Nothing happens on the last page of PagedQuestions, so this guard also prevents
			// stepping past the final question. A reveal (ShowExplanation) is done on any page.
			if (reveal || ExamWindow.PagedQuestions.HasNextPage) {
				int selectedIndex = this.questionsfastObjectListView1.SelectedIndex;
				// SelectedIndex is -1 when no row is selected, and then the method does nothing.
				// Every branch below reads Items[selectedIndex], so a valid index is needed before going on.
				if (selectedIndex != -1) {
					string caption = this.ButtonShowAnswerText.Text;
					// On Next the reveal step runs only when session_type is 1 and the caption still reads
					// "Show Answer". With session_type 1 and the caption "Hide Answer", control
					// drops to the else branch, fails the session_type 2 test and reaches the
					// plain navigation at the bottom, which moves on and resets the caption.
					if (reveal || GlobalVar.session_detail.session_type == 1L && caption == "Show Answer") {
						// The current row's question number is stored in targetQuestionId before the
						// lookup. SingleOrDefault throws InvalidOperationException if more than
						// one entry in Questions_List matches IsSelectedQuestion.
						this.targetQuestionId = (this.questionsfastObjectListView1.Items[selectedIndex] as Questions).question;
						XMLQuestionsListViewModel selectedQuestion = GlobalVar.Questions_List.Where(this.IsSelectedQuestion).SingleOrDefault<XMLQuestionsListViewModel>();
						if (caption == "Show Answer") {
							this.ButtonShowAnswerText.Text = "Hide Answer";
						} else {
							this.ButtonShowAnswerText.Text = "Show Answer";
						}
						// This is a lifted nullable comparison that needs both a value and
						// equality. A null question_type fails every test in this chain, so no
						// script runs, yet the caption has already been switched above.
						if (selectedQuestion.question_type == 1) {
							// The page decides the direction, not the caption. If #explaination
							// has class "hide", the script gives the label of each radio valued
							// 'correct' the class correct, and gives each checked radio with an
							// empty value the class incorrect. It then disables the radios, shows
							// the explanation and scrolls to it over 500 ms. Otherwise it removes
							// those classes, re-enables the radios, hides the explanation and
							// scrolls back to #q_id.
							string scriptCode = "var exp_class=$(\"#explaination\").attr(\"class\");if(exp_class==\"hide\"){$('input[name=\"radio[]\"]').each(function(){var input_value=$(this).val();var input_id=$(this).attr('id');if(input_value=='correct'){$('#lbl-'+input_id).addClass('correct')}else if(input_value==\"\"&&$('#'+input_id).is(\":checked\")){$('#lbl-'+input_id).addClass('incorrect')}});$(\"input[name='radio[]']\").prop(\"disabled\",!0);$('#explaination').removeClass('hide').addClass('show');$('html, body').animate({scrollTop:$(\"#explaination\").offset().top},500)}else{$('input[name=\"radio[]\"]').each(function(){var input_value=$(this).val();var input_id=$(this).attr('id');if(input_value=='correct'){$('#lbl-'+input_id).removeClass('correct')}else if(input_value==\"\"&&$('#'+input_id).is(\":checked\")){$('#lbl-'+input_id).removeClass('incorrect')}});$(\"input[name='radio[]']\").prop(\"disabled\",!1);$('#explaination').removeClass('show').addClass('hide');$('html, body').animate({scrollTop:$(\"#q_id\").offset().top},500)}";
							// Reading .Result blocks the UI thread until the frame has finished
							// running the script.
							_ = this.QuestionBrowser.MainFrame.ExecuteJavaScript<IJsObject>(scriptCode, false).Result;
						} else {
							if (selectedQuestion.question_type == 2) {
								// Same reveal-or-hide toggle as type 1, but applied to inputs
								// named checkbox[], so several correct labels can be marked at
								// once.
								string scriptCode2 = "var exp_class = $(\"#explaination\").attr(\"class\");if (exp_class == \"hide\"){$('input[name=\"checkbox[]\"]').each(function() {var input_value = $(this).val(); var input_id = $(this).attr('id'); if (input_value == 'correct') { $('#lbl-' + input_id).addClass('correct'); }else if (input_value == \"\" && $('#' + input_id).is (\":checked\")) {$('#lbl-' + input_id).addClass('incorrect');}});$(\"input[name='checkbox[]']\").prop(\"disabled\", true);$('#explaination').removeClass('hide').addClass('show');$('html, body').animate({scrollTop:$(\"#explaination\").offset().top},500)}else{$('input[name=\"checkbox[]\"]').each(function() {var input_value = $(this).val(); var input_id = $(this).attr('id'); if (input_value == 'correct') { $('#lbl-' + input_id).removeClass('correct'); }else if (input_value == \"\" && $('#' + input_id).is (\":checked\")) { $('#lbl-' + input_id).removeClass('incorrect');}});$(\"input[name='checkbox[]']\").prop(\"disabled\", false);$('#explaination').removeClass('show').addClass('hide');$('html, body').animate({scrollTop:$(\"#q_id\").offset().top},500)}";
								_ = this.QuestionBrowser.MainFrame.ExecuteJavaScript<IJsObject>(scriptCode2, false).Result;
							} else {
								if (selectedQuestion.question_type == 3) {
									// Types 3, 4 and 5 run identical scripts. These only show or
									// hide #explaination and scroll, with no marking of inputs and
									// no disabling of inputs.
									string scriptCode3 = "var exp_class =$(\"#explaination\").attr(\"class\");if(exp_class==\"hide\"){$('#explaination').removeClass('hide').addClass('show');$('html, body').animate({scrollTop:$(\"#explaination\").offset().top},500)}else{$('#explaination').removeClass('show').addClass('hide');$('html, body').animate({scrollTop:$(\"#q_id\").offset().top},500)}";
									_ = this.QuestionBrowser.MainFrame.ExecuteJavaScript<IJsObject>(scriptCode3, false).Result;
								} else {
									if (selectedQuestion.question_type == 4) {
										string scriptCode4 = "var exp_class=$(\"#explaination\").attr(\"class\");if(exp_class==\"hide\"){$('#explaination').removeClass('hide').addClass('show');$('html, body').animate({scrollTop:$(\"#explaination\").offset().top},500)}else{$('#explaination').removeClass('show').addClass('hide');$('html, body').animate({scrollTop:$(\"#q_id\").offset().top},500)}";
										_ = this.QuestionBrowser.MainFrame.ExecuteJavaScript<IJsObject>(scriptCode4, false).Result;
									} else {
										if (selectedQuestion.question_type == 5) {
											string scriptCode5 = "var exp_class=$(\"#explaination\").attr(\"class\");if(exp_class==\"hide\"){$('#explaination').removeClass('hide').addClass('show');$('html, body').animate({scrollTop:$(\"#explaination\").offset().top},500)}else{$('#explaination').removeClass('show').addClass('hide');$('html, body').animate({scrollTop:$(\"#q_id\").offset().top},500)}";
											_ = this.QuestionBrowser.MainFrame.ExecuteJavaScript<IJsObject>(scriptCode5, false).Result;
										}
									}
								}
							}
						}
					} else {
						// Exam sessions (session_type 2) with option_prev_btn equal to 0 get the
						// answered check and warning below. Every other combination uses the plain
						// navigation branch further down.
						if (GlobalVar.session_detail.session_type == 2L && this.Options.option_prev_btn == 0L) {
							// Take(1) before SingleOrDefault means several matches yield the first
							// one instead of throwing. targetQuestionId is set to the current question first.
							this.targetQuestionId = (this.questionsfastObjectListView1.Items[selectedIndex] as Questions).question;
							if (!GlobalVar.Questions_List.Where(this.IsSelectedQuestionCopy).Take(1).SingleOrDefault<XMLQuestionsListViewModel>().question_answered) {
								string sMessageBoxText = "Your response to this question is incomplete. Incomplete questions will be marked as incorrect." + Environment.NewLine + "You will not be able return to this question any more." + Environment.NewLine + Environment.NewLine + "Are you sure you want to go to next question?";
								string sCaption = "Incomplete Question";
								// Choosing No skips all navigation and falls through to the
								// return, leaving the selection and caption unchanged.
								if (Xceed.Wpf.Toolkit.MessageBox.Show(sMessageBoxText, sCaption, MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
									IncompleteQuestionState incompleteState = new IncompleteQuestionState();
									incompleteState.boundary = (this.questionsfastObjectListView1.Items[selectedIndex] as Questions).question;
									if (ExamWindow.review_mode == (long)ReviewMode.Full) {
										// Review mode 0 steps straight to the next number. For
										// example, current question 7 gives targetQuestionId 8, which
										// the tail turns into SelectedIndex 7.
										this.targetQuestionId = incompleteState.boundary + 1;
									} else {
										if (ExamWindow.review_mode == (long)ReviewMode.Incomplete) {
											// Each filtered mode keeps the entries that pass the
											// predicate on incompleteState, whose boundary is the
											// current question number. It orders them by the
											// PredicateCache key and takes the first.
											// question_id.Value throws InvalidOperationException
											// if that id is null.
											XMLQuestionsListViewModel item = GlobalVar.Questions_List.Where(incompleteState.IsUnansweredAfter).OrderBy(PredicateCache.Instance.GetQuestionIdCopy16).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
											this.targetQuestionId = item.question_id.Value;
										} else {
											if (ExamWindow.review_mode == (long)ReviewMode.Marked) {
												// Same pattern as mode 1, with the IsMarkedAfter
												// predicate and its own ordering key. Only the
												// predicate differs between modes 1 to 5.
												XMLQuestionsListViewModel item2 = GlobalVar.Questions_List.Where(incompleteState.IsMarkedAfter).OrderBy(PredicateCache.Instance.GetQuestionIdCopy17).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
												this.targetQuestionId = item2.question_id.Value;
											} else {
												if (ExamWindow.review_mode == (long)ReviewMode.Reviewed) {
													XMLQuestionsListViewModel item3 = GlobalVar.Questions_List.Where(incompleteState.IsNotedAfter).OrderBy(PredicateCache.Instance.GetQuestionIdCopy18).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
													this.targetQuestionId = item3.question_id.Value;
												} else {
													if (ExamWindow.review_mode == (long)ReviewMode.Incorrect) {
														XMLQuestionsListViewModel item4 = GlobalVar.Questions_List.Where(incompleteState.IsIncorrectAfter).OrderBy(PredicateCache.Instance.GetQuestionIdCopy19).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
														this.targetQuestionId = item4.question_id.Value;
													} else {
														// A review_mode outside 0 to 5 assigns nothing, so
														// targetQuestionId keeps whatever value it held before
														// this call.
														if (ExamWindow.review_mode == (long)ReviewMode.Correct) {
															XMLQuestionsListViewModel item5 = GlobalVar.Questions_List.Where(incompleteState.IsCorrectAfter).OrderBy(PredicateCache.Instance.GetQuestionIdCopy20).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
															this.targetQuestionId = item5.question_id.Value;
														}
													}
												}
											}
										}
									}
									// Focus moves to buttonNext before the selection changes.
									this.buttonNext.Focus();
									// targetQuestionId holds a 1-based question number while
									// SelectedIndex is zero-based, so this line relies on row i of
									// the list holding question i + 1.
									this.questionsfastObjectListView1.SelectedIndex = this.targetQuestionId - 1;
									this.questionsfastObjectListView1.ScrollIntoView(this.questionsfastObjectListView1.SelectedItem);
									// The caption is reset so the newly selected question starts
									// from the reveal step in a study session.
									if (caption == "Hide Answer") {
										this.ButtonShowAnswerText.Text = "Show Answer";
									}
								}
								// Returning here stops the Yes path and the No path from reaching
								// the answered-question branch below.
								return;
							} else {
								// An answered question in an exam session moves on without a
								// prompt. The review-mode selection is the same, but it uses the
								// predicates of AnsweredQuestionState with the current number as
								// boundary.
								AnsweredQuestionState answeredState = new AnsweredQuestionState();
								answeredState.boundary = (this.questionsfastObjectListView1.Items[selectedIndex] as Questions).question;
								if (ExamWindow.review_mode == (long)ReviewMode.Full) {
									// As in the incomplete path, mode 0 ignores answer status and
									// takes boundary + 1.
									this.targetQuestionId = answeredState.boundary + 1;
								} else {
									if (ExamWindow.review_mode == (long)ReviewMode.Incomplete) {
										XMLQuestionsListViewModel item6 = GlobalVar.Questions_List.Where(answeredState.IsUnansweredFollowing).OrderBy(PredicateCache.Instance.GetQuestionIdCopy21).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
										this.targetQuestionId = item6.question_id.Value;
									} else {
										if (ExamWindow.review_mode == (long)ReviewMode.Marked) {
											XMLQuestionsListViewModel item7 = GlobalVar.Questions_List.Where(answeredState.IsMarkedFollowing).OrderBy(PredicateCache.Instance.GetQuestionIdCopy22).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
											this.targetQuestionId = item7.question_id.Value;
										} else {
											if (ExamWindow.review_mode == (long)ReviewMode.Reviewed) {
												XMLQuestionsListViewModel item8 = GlobalVar.Questions_List.Where(answeredState.IsNotedFollowing).OrderBy(PredicateCache.Instance.GetQuestionIdCopy23).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
												this.targetQuestionId = item8.question_id.Value;
											} else {
												if (ExamWindow.review_mode == (long)ReviewMode.Incorrect) {
													XMLQuestionsListViewModel item9 = GlobalVar.Questions_List.Where(answeredState.IsIncorrectFollowing).OrderBy(PredicateCache.Instance.GetQuestionIdCopy24).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
													this.targetQuestionId = item9.question_id.Value;
												} else {
													if (ExamWindow.review_mode == (long)ReviewMode.Correct) {
														XMLQuestionsListViewModel item10 = GlobalVar.Questions_List.Where(answeredState.IsCorrectFollowing).OrderBy(PredicateCache.Instance.GetQuestionIdCopy25).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
														this.targetQuestionId = item10.question_id.Value;
													}
												}
											}
										}
									}
								}
								// This tail matches the one after the confirmation prompt. It must
								// run after targetQuestionId is set, or the previous value would be
								// selected.
								this.buttonNext.Focus();
								this.questionsfastObjectListView1.SelectedIndex = this.targetQuestionId - 1;
								this.questionsfastObjectListView1.ScrollIntoView(this.questionsfastObjectListView1.SelectedItem);
								if (caption == "Hide Answer") {
									this.ButtonShowAnswerText.Text = "Show Answer";
								}
							}
						} else {
							// Plain navigation covers any session_type other than 1 or 2, exam
							// sessions whose option_prev_btn is not 0, and study sessions whose
							// caption already reads "Hide Answer".
							PlainQuestionState plainState = new PlainQuestionState();
							plainState.boundary = (this.questionsfastObjectListView1.Items[selectedIndex] as Questions).question;
							if (ExamWindow.review_mode == (long)ReviewMode.Full) {
								// With review mode 0, question 12 yields targetQuestionId 13 and selects
								// row 12, whatever that question's state.
								this.targetQuestionId = plainState.boundary + 1;
							} else {
								if (ExamWindow.review_mode == (long)ReviewMode.Incomplete) {
									// Filtered modes pick the lowest entry by the PredicateCache
									// ordering key among those passing the plainState predicate. A
									// null item or a null question_id throws here, so no selection
									// change happens.
									XMLQuestionsListViewModel item11 = GlobalVar.Questions_List.Where(plainState.IsUnansweredRemaining).OrderBy(PredicateCache.Instance.GetQuestionIdCopy26).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
									this.targetQuestionId = item11.question_id.Value;
								} else {
									if (ExamWindow.review_mode == (long)ReviewMode.Marked) {
										XMLQuestionsListViewModel item12 = GlobalVar.Questions_List.Where(plainState.IsMarkedRemaining).OrderBy(PredicateCache.Instance.GetQuestionIdCopy27).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
										this.targetQuestionId = item12.question_id.Value;
									} else {
										if (ExamWindow.review_mode == (long)ReviewMode.Reviewed) {
											XMLQuestionsListViewModel item13 = GlobalVar.Questions_List.Where(plainState.IsNotedRemaining).OrderBy(PredicateCache.Instance.GetQuestionIdCopy28).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
											this.targetQuestionId = item13.question_id.Value;
										} else {
											if (ExamWindow.review_mode == (long)ReviewMode.Incorrect) {
												XMLQuestionsListViewModel item14 = GlobalVar.Questions_List.Where(plainState.IsIncorrectRemaining).OrderBy(PredicateCache.Instance.GetQuestionIdCopy29).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
												this.targetQuestionId = item14.question_id.Value;
											} else {
												if (ExamWindow.review_mode == (long)ReviewMode.Correct) {
													XMLQuestionsListViewModel item15 = GlobalVar.Questions_List.Where(plainState.IsCorrectRemaining).OrderBy(PredicateCache.Instance.GetQuestionIdCopy30).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
													this.targetQuestionId = item15.question_id.Value;
												}
											}
										}
									}
								}
							}
							this.buttonNext.Focus();
							// Setting SelectedIndex changes the selected row of the list, and
							// ScrollIntoView then makes sure that row is visible.
							this.questionsfastObjectListView1.SelectedIndex = this.targetQuestionId - 1;
							this.questionsfastObjectListView1.ScrollIntoView(this.questionsfastObjectListView1.SelectedItem);
							// Only a "Hide Answer" caption is reset. A "Show Answer" caption is
							// already in the state the next question needs.
							if (caption == "Hide Answer") {
								this.ButtonShowAnswerText.Text = "Show Answer";
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The reveal that Next performs in a study session: flips the Show/Hide Answer caption and
		/// runs the script for the question's type that shows or hides the explanation.
		/// </summary>
		private void ShowExplanation() {
			GoToNextQuestion(true);
		}
	}
}
