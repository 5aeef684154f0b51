/*
 * Handles the Next action by reading the selected row of questionsfastObjectListView1 together
 * with GlobalVar state, then either toggling answer feedback inside the embedded DotNetBrowser
 * page or moving the list selection. The path depends on session_type, the caption of
 * ButtonShowAnswerText, Options.option_prev_btn and the static review_mode. Every navigating
 * branch works the same way: it stores a 1-based question number in VLMGyIOner, and a shared tail
 * selects row VLMGyIOner - 1, scrolls to it and resets the caption. The caption also acts as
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

namespace CaldaBex
{
    public partial class ExamWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
private void GoToNextQuestion(bool reveal = false) {
			// Nothing happens on the last page of PagedQuestions, so this guard also prevents
			// stepping past the final question. A reveal (ShowExplanation) is done on any page.
			if (reveal || ExamWindow.PagedQuestions.HasNextPage) {
				int num = Convert.ToInt32(this.questionsfastObjectListView1.SelectedIndex);
				// SelectedIndex is -1 when no row is selected, and then the method does nothing.
				// Every branch below reads Items[num], so a valid index is needed before going on.
				bool flag = num != -1;
				if (flag) {
					string text = this.ButtonShowAnswerText.Text;
					// On Next the reveal step runs only when session_type is 1 and the caption still reads
					// "Show Answer". With session_type 1 and the caption "Hide Answer", control
					// drops to the else branch, fails the session_type 2 test and reaches the
					// plain navigation at the bottom, which moves on and resets the caption.
					bool flag2 = reveal || GlobalVar.session_detail.session_type == 1L && text == "Show Answer";
					if (flag2) {
						int num2 = (this.questionsfastObjectListView1.Items[num] as Questions).question;
						// The current row's question number is stored in VLMGyIOner before the
						// lookup. SingleOrDefault throws InvalidOperationException if more than
						// one entry in Questions_List matches IsSelectedQuestion.
						this.VLMGyIOner = Convert.ToInt32(num2);
						XMLQuestionsListViewModel xmlqueslist = GlobalVar.Questions_List.Where(this.IsSelectedQuestion).SingleOrDefault<XMLQuestionsListViewModel>();
						bool flag3 = text == "Show Answer";
						if (flag3) {
							this.ButtonShowAnswerText.Text = "Hide Answer";
						} else {
							this.ButtonShowAnswerText.Text = "Show Answer";
						}
						long? question_type = xmlqueslist.question_type;
						long num3 = 1L;
						// This is a lifted nullable comparison that needs both a value and
						// equality. A null question_type fails every test in this chain, so no
						// script runs, yet the caption has already been switched above.
						bool flag4 = (question_type.GetValueOrDefault() == num3) & (question_type != null);
						if (flag4) {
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
							IJsObject retrunVal = this.QuestionBrowser.MainFrame.ExecuteJavaScript<IJsObject>(scriptCode, false).Result;
						} else {
							question_type = xmlqueslist.question_type;
							long num4 = 2L;
							bool flag5 = (question_type.GetValueOrDefault() == num4) & (question_type != null);
							if (flag5) {
								// Same reveal-or-hide toggle as type 1, but applied to inputs
								// named checkbox[], so several correct labels can be marked at
								// once.
								string scriptCode2 = "var exp_class = $(\"#explaination\").attr(\"class\");if (exp_class == \"hide\"){$('input[name=\"checkbox[]\"]').each(function() {var input_value = $(this).val(); var input_id = $(this).attr('id'); if (input_value == 'correct') { $('#lbl-' + input_id).addClass('correct'); }else if (input_value == \"\" && $('#' + input_id).is (\":checked\")) {$('#lbl-' + input_id).addClass('incorrect');}});$(\"input[name='checkbox[]']\").prop(\"disabled\", true);$('#explaination').removeClass('hide').addClass('show');$('html, body').animate({scrollTop:$(\"#explaination\").offset().top},500)}else{$('input[name=\"checkbox[]\"]').each(function() {var input_value = $(this).val(); var input_id = $(this).attr('id'); if (input_value == 'correct') { $('#lbl-' + input_id).removeClass('correct'); }else if (input_value == \"\" && $('#' + input_id).is (\":checked\")) { $('#lbl-' + input_id).removeClass('incorrect');}});$(\"input[name='checkbox[]']\").prop(\"disabled\", false);$('#explaination').removeClass('show').addClass('hide');$('html, body').animate({scrollTop:$(\"#q_id\").offset().top},500)}";
								IJsObject retrunVal2 = this.QuestionBrowser.MainFrame.ExecuteJavaScript<IJsObject>(scriptCode2, false).Result;
							} else {
								question_type = xmlqueslist.question_type;
								long num5 = 3L;
								bool flag6 = (question_type.GetValueOrDefault() == num5) & (question_type != null);
								if (flag6) {
									// Types 3, 4 and 5 run identical scripts. These only show or
									// hide #explaination and scroll, with no marking of inputs and
									// no disabling of inputs.
									string scriptCode3 = "var exp_class =$(\"#explaination\").attr(\"class\");if(exp_class==\"hide\"){$('#explaination').removeClass('hide').addClass('show');$('html, body').animate({scrollTop:$(\"#explaination\").offset().top},500)}else{$('#explaination').removeClass('show').addClass('hide');$('html, body').animate({scrollTop:$(\"#q_id\").offset().top},500)}";
									IJsObject retrunVal3 = this.QuestionBrowser.MainFrame.ExecuteJavaScript<IJsObject>(scriptCode3, false).Result;
								} else {
									question_type = xmlqueslist.question_type;
									long num6 = 4L;
									bool flag7 = (question_type.GetValueOrDefault() == num6) & (question_type != null);
									if (flag7) {
										string scriptCode4 = "var exp_class=$(\"#explaination\").attr(\"class\");if(exp_class==\"hide\"){$('#explaination').removeClass('hide').addClass('show');$('html, body').animate({scrollTop:$(\"#explaination\").offset().top},500)}else{$('#explaination').removeClass('show').addClass('hide');$('html, body').animate({scrollTop:$(\"#q_id\").offset().top},500)}";
										IJsObject retrunVal4 = this.QuestionBrowser.MainFrame.ExecuteJavaScript<IJsObject>(scriptCode4, false).Result;
									} else {
										question_type = xmlqueslist.question_type;
										long num7 = 5L;
										bool flag8 = (question_type.GetValueOrDefault() == num7) & (question_type != null);
										if (flag8) {
											string scriptCode5 = "var exp_class=$(\"#explaination\").attr(\"class\");if(exp_class==\"hide\"){$('#explaination').removeClass('hide').addClass('show');$('html, body').animate({scrollTop:$(\"#explaination\").offset().top},500)}else{$('#explaination').removeClass('show').addClass('hide');$('html, body').animate({scrollTop:$(\"#q_id\").offset().top},500)}";
											IJsObject retrunVal5 = this.QuestionBrowser.MainFrame.ExecuteJavaScript<IJsObject>(scriptCode5, false).Result;
										}
									}
								}
							}
						}
					} else {
						// Exam sessions (session_type 2) with option_prev_btn equal to 0 get the
						// answered check and warning below. Every other combination uses the plain
						// navigation branch further down.
						bool flag9 = GlobalVar.session_detail.session_type == 2L && this.Options.option_prev_btn == 0L;
						if (flag9) {
							// Take(1) before SingleOrDefault means several matches yield the first
							// one instead of throwing. VLMGyIOner is set to the current question first.
							this.VLMGyIOner = (this.questionsfastObjectListView1.Items[num] as Questions).question;
							bool flag10 = !GlobalVar.Questions_List.Where(this.IsSelectedQuestionCopy).Take(1).SingleOrDefault<XMLQuestionsListViewModel>().question_answered;
							if (flag10) {
								string sMessageBoxText = "Your response to this question is incomplete. Incomplete questions will be marked as incorrect." + Environment.NewLine + "You will not be able return to this question any more." + Environment.NewLine + Environment.NewLine + "Are you sure you want to go to next question?";
								string sCaption = "Incomplete Question";
								MessageBoxResult messageBoxResult = Xceed.Wpf.Toolkit.MessageBox.Show(sMessageBoxText, sCaption, MessageBoxButton.YesNo);
								bool flag11 = messageBoxResult == MessageBoxResult.Yes;
								// Choosing No skips all navigation and falls through to the
								// return, leaving the selection and caption unchanged.
								if (flag11) {
									IncompleteQuestionState incompleteState = new IncompleteQuestionState();
									int num8 = (this.questionsfastObjectListView1.Items[num] as Questions).question;
									incompleteState.boundary = Convert.ToInt32(num8);
									bool flag12 = ExamWindow.review_mode == 0L;
									if (flag12) {
										// Review mode 0 steps straight to the next number. For
										// example, current question 7 gives VLMGyIOner 8, which
										// the tail turns into SelectedIndex 7.
										this.VLMGyIOner = incompleteState.boundary + 1;
									} else {
										bool flag13 = ExamWindow.review_mode == 1L;
										if (flag13) {
											// Each filtered mode keeps the entries that pass the
											// predicate on incompleteState, whose boundary is the
											// current question number. It orders them by the
											// PredicateCache key and takes the first.
											// question_id.Value throws InvalidOperationException
											// if that id is null.
											XMLQuestionsListViewModel item = GlobalVar.Questions_List.Where(incompleteState.IsUnansweredAfter).OrderBy(PredicateCache.Instance.GetQuestionIdCopy16).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
											int value = item.question_id.Value;
											this.VLMGyIOner = value;
										} else {
											bool flag14 = ExamWindow.review_mode == 2L;
											if (flag14) {
												// Same pattern as mode 1, with the IsMarkedAfter
												// predicate and its own ordering key. Only the
												// predicate differs between modes 1 to 5.
												XMLQuestionsListViewModel item2 = GlobalVar.Questions_List.Where(incompleteState.IsMarkedAfter).OrderBy(PredicateCache.Instance.GetQuestionIdCopy17).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
												int value2 = item2.question_id.Value;
												this.VLMGyIOner = value2;
											} else {
												bool flag15 = ExamWindow.review_mode == 3L;
												if (flag15) {
													XMLQuestionsListViewModel item3 = GlobalVar.Questions_List.Where(incompleteState.IsNotedAfter).OrderBy(PredicateCache.Instance.GetQuestionIdCopy18).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
													int value3 = item3.question_id.Value;
													this.VLMGyIOner = value3;
												} else {
													bool flag16 = ExamWindow.review_mode == 4L;
													if (flag16) {
														XMLQuestionsListViewModel item4 = GlobalVar.Questions_List.Where(incompleteState.IsIncorrectAfter).OrderBy(PredicateCache.Instance.GetQuestionIdCopy19).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
														int value4 = item4.question_id.Value;
														this.VLMGyIOner = value4;
													} else {
														// A review_mode outside 0 to 5 assigns nothing, so
														// VLMGyIOner keeps whatever value it held before
														// this call.
														bool flag17 = ExamWindow.review_mode == 5L;
														if (flag17) {
															XMLQuestionsListViewModel item5 = GlobalVar.Questions_List.Where(incompleteState.IsCorrectAfter).OrderBy(PredicateCache.Instance.GetQuestionIdCopy20).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
															int value5 = item5.question_id.Value;
															this.VLMGyIOner = value5;
														}
													}
												}
											}
										}
									}
									// Focus moves to buttonNext before the selection changes.
									this.buttonNext.Focus();
									// VLMGyIOner holds a 1-based question number while
									// SelectedIndex is zero-based, so this line relies on row i of
									// the list holding question i + 1.
									this.questionsfastObjectListView1.SelectedIndex = this.VLMGyIOner - 1;
									this.questionsfastObjectListView1.ScrollIntoView(this.questionsfastObjectListView1.SelectedItem);
									// The caption is reset so the newly selected question starts
									// from the reveal step in a study session.
									bool flag18 = text == "Hide Answer";
									if (flag18) {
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
								int num10 = (this.questionsfastObjectListView1.Items[num] as Questions).question;
								answeredState.boundary = Convert.ToInt32(num10);
								bool flag19 = ExamWindow.review_mode == 0L;
								if (flag19) {
									// As in the incomplete path, mode 0 ignores answer status and
									// takes boundary + 1.
									this.VLMGyIOner = answeredState.boundary + 1;
								} else {
									bool flag20 = ExamWindow.review_mode == 1L;
									if (flag20) {
										XMLQuestionsListViewModel item6 = GlobalVar.Questions_List.Where(answeredState.Ivom1TRXJZ).OrderBy(PredicateCache.Instance.GetQuestionIdCopy21).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
										int value6 = item6.question_id.Value;
										this.VLMGyIOner = value6;
									} else {
										bool flag21 = ExamWindow.review_mode == 2L;
										if (flag21) {
											XMLQuestionsListViewModel item7 = GlobalVar.Questions_List.Where(answeredState.IsMarkedFollowing).OrderBy(PredicateCache.Instance.GetQuestionIdCopy22).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
											int value7 = item7.question_id.Value;
											this.VLMGyIOner = value7;
										} else {
											bool flag22 = ExamWindow.review_mode == 3L;
											if (flag22) {
												XMLQuestionsListViewModel item8 = GlobalVar.Questions_List.Where(answeredState.IsNotedFollowing).OrderBy(PredicateCache.Instance.GetQuestionIdCopy23).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
												int value8 = item8.question_id.Value;
												this.VLMGyIOner = value8;
											} else {
												bool flag23 = ExamWindow.review_mode == 4L;
												if (flag23) {
													XMLQuestionsListViewModel item9 = GlobalVar.Questions_List.Where(answeredState.IsIncorrectFollowing).OrderBy(PredicateCache.Instance.GetQuestionIdCopy24).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
													int value9 = item9.question_id.Value;
													this.VLMGyIOner = value9;
												} else {
													bool flag24 = ExamWindow.review_mode == 5L;
													if (flag24) {
														XMLQuestionsListViewModel item10 = GlobalVar.Questions_List.Where(answeredState.IsCorrectFollowing).OrderBy(PredicateCache.Instance.GetQuestionIdCopy25).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
														int value10 = item10.question_id.Value;
														this.VLMGyIOner = value10;
													}
												}
											}
										}
									}
								}
								// This tail matches the one after the confirmation prompt. It must
								// run after VLMGyIOner is set, or the previous value would be
								// selected.
								this.buttonNext.Focus();
								this.questionsfastObjectListView1.SelectedIndex = this.VLMGyIOner - 1;
								this.questionsfastObjectListView1.ScrollIntoView(this.questionsfastObjectListView1.SelectedItem);
								bool flag25 = text == "Hide Answer";
								if (flag25) {
									this.ButtonShowAnswerText.Text = "Show Answer";
								}
							}
						} else {
							// Plain navigation covers any session_type other than 1 or 2, exam
							// sessions whose option_prev_btn is not 0, and study sessions whose
							// caption already reads "Hide Answer".
							PlainQuestionState plainState = new PlainQuestionState();
							int num11 = (this.questionsfastObjectListView1.Items[num] as Questions).question;
							plainState.boundary = Convert.ToInt32(num11);
							bool flag26 = ExamWindow.review_mode == 0L;
							if (flag26) {
								// With review mode 0, question 12 yields VLMGyIOner 13 and selects
								// row 12, whatever that question's state.
								this.VLMGyIOner = plainState.boundary + 1;
							} else {
								bool flag27 = ExamWindow.review_mode == 1L;
								if (flag27) {
									// Filtered modes pick the lowest entry by the PredicateCache
									// ordering key among those passing the plainState predicate. A
									// null item or a null question_id throws here, so no selection
									// change happens.
									XMLQuestionsListViewModel item11 = GlobalVar.Questions_List.Where(plainState.IsUnansweredRemaining).OrderBy(PredicateCache.Instance.GetQuestionIdCopy26).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
									int value11 = item11.question_id.Value;
									this.VLMGyIOner = value11;
								} else {
									bool flag28 = ExamWindow.review_mode == 2L;
									if (flag28) {
										XMLQuestionsListViewModel item12 = GlobalVar.Questions_List.Where(plainState.IsMarkedRemaining).OrderBy(PredicateCache.Instance.GetQuestionIdCopy27).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
										int value12 = item12.question_id.Value;
										this.VLMGyIOner = value12;
									} else {
										bool flag29 = ExamWindow.review_mode == 3L;
										if (flag29) {
											XMLQuestionsListViewModel item13 = GlobalVar.Questions_List.Where(plainState.IsNotedRemaining).OrderBy(PredicateCache.Instance.GetQuestionIdCopy28).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
											int value13 = item13.question_id.Value;
											this.VLMGyIOner = value13;
										} else {
											bool flag30 = ExamWindow.review_mode == 4L;
											if (flag30) {
												XMLQuestionsListViewModel item14 = GlobalVar.Questions_List.Where(plainState.IsIncorrectRemaining).OrderBy(PredicateCache.Instance.GetQuestionIdCopy29).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
												int value14 = item14.question_id.Value;
												this.VLMGyIOner = value14;
											} else {
												bool flag31 = ExamWindow.review_mode == 5L;
												if (flag31) {
													XMLQuestionsListViewModel item15 = GlobalVar.Questions_List.Where(plainState.IsCorrectRemaining).OrderBy(PredicateCache.Instance.GetQuestionIdCopy30).Take(1).SingleOrDefault<XMLQuestionsListViewModel>();
													int value15 = item15.question_id.Value;
													this.VLMGyIOner = value15;
												}
											}
										}
									}
								}
							}
							this.buttonNext.Focus();
							// Setting SelectedIndex changes the selected row of the list, and
							// ScrollIntoView then makes sure that row is visible.
							this.questionsfastObjectListView1.SelectedIndex = this.VLMGyIOner - 1;
							this.questionsfastObjectListView1.ScrollIntoView(this.questionsfastObjectListView1.SelectedItem);
							// Only a "Hide Answer" caption is reset. A "Show Answer" caption is
							// already in the state the next question needs.
							bool flag32 = text == "Hide Answer";
							if (flag32) {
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
