/*
 * Builds and starts a practice session for one question file. The constructor reads the saved
 * options and the file's details, sets the limits of the question-count and range controls, and
 * fills the section and question-type lists from the file's section JSON. The change handlers keep
 * the start button's label and enabled state in step with the chosen mode through
 * SessionCount_UpdateSessionCount. SessionStart_Click reads the controls again, saves a
 * SessionExam row, copies the same values into GlobalVar.session_detail, hides every open window
 * and shows a new ExamWindow. The counters questuion_count, start_range and end_value are shared
 * between the constructor and the handlers, and they guard against validation running during
 * startup.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using static CaldaBex.MyEnums;

namespace CaldaBex
{
    /// <summary>
    /// Interaction logic for SessionStartWindow.xaml
    /// </summary>
    public partial class SessionStartWindow : Window
    {
        /// <summary>
        /// Data access object for this window. The constructor uses it to load the saved options
        /// and the detail of the selected file.
        /// </summary>
        MainModel main_model = new MainModel();
        /// <summary>
        /// Replaced in the constructor by the stored options. SessionStart_Click later reads the
        /// default candidate name, the two shuffle flags and the show-answer flag from it.
        /// </summary>
        OptionsViewModel option_detail = new OptionsViewModel();

        List<SectionsListViewModel> sec_list = new List<SectionsListViewModel>();
        List<SectionsListViewModel> typ_list = new List<SectionsListViewModel>();

        /// <summary>
        /// Static, so the file id set by the constructor is shared by every instance of this
        /// window. SessionStart_Click reads it when it writes both the database row and the global
        /// session detail.
        /// </summary>
        public static int selected_file_id_temp = 0;
        /// <summary>
        /// Receives the key the database generates for the session just saved. Because it is public
        /// and static, it keeps that value after this window is hidden.
        /// </summary>
        public static Int64 session_exam_session_id_temp = 0;


        /// <summary>
        /// Total number of questions in the file. It stays 0 until the constructor reads the file,
        /// and the count and range handlers test it so that they skip validation until then. For a
        /// file with no questions they skip it for good.
        /// </summary>
        int questuion_count = 0;
        /// <summary>
        /// The range handlers run only when this and end_value are both non-zero. Both start at 0,
        /// so the handlers skip while the constructor is still setting values.
        /// </summary>
        int start_range = 0;
        /// <summary>
        /// After construction this holds the file's total question count. The range handlers use it
        /// as the largest allowed value and as the value they reset the range end to.
        /// </summary>
        int end_value = 0;
        /// <summary>
        /// Fills the controls for the file whose id is passed in. Both section and type radio
        /// buttons stay disabled, as the XAML declares them, unless the file's section JSON lists
        /// sections or non-zero type counts.
        /// </summary>
        public SessionStartWindow(int selected_file_id)
        {
            ShowInTaskbar = false;
            InitializeComponent();
            // The options must be loaded before the next line, because the name box is pre-filled
            // with the stored default name.
            option_detail = main_model.GetAllOptions();
            cadidate_name_TextBox.Text = option_detail.option_default_name;

            selected_file_id_temp = selected_file_id;
            ExamFileViewModel my_exam_file = main_model.GetSingleFileDetail(selected_file_id_temp);
            // Setting Value raises ValueChanged on the count box while questuion_count is still 0,
            // so that handler does nothing. The value is not checked against the file's total at
            // this point.
            take_questions_count_text_box.Value = (int)my_exam_file.file_quesions;

            // The up-down control now limits the count to 1 up to the file's total. For a file of
            // 40 questions the allowed values are 1 to 40.
            take_questions_count_text_box.Maximum = (int)my_exam_file.file_quesions;
            take_questions_count_text_box.Minimum=1;

            take_questions_range_start_count_text_box.Maximum = (int)my_exam_file.file_quesions;
            take_questions_range_end_count_text_box.Maximum = (int)my_exam_file.file_quesions;
            // This raises the range end handler, which skips while start_range is still 0.
            take_questions_range_end_count_text_box.Value = (int)my_exam_file.file_quesions;


            take_questions_count_text_box.Text = my_exam_file.file_quesions.ToString();
            // questuion_count is assigned only after the control values are set, so the
            // ValueChanged handlers skip their checks and message boxes during construction.
            questuion_count = (int)my_exam_file.file_quesions;

            // This block sets the final startup state: enabled and labelled with the total, or
            // disabled with 0 when the file has no questions.
            if(questuion_count > 0)
            {
                SessionStartBtn.IsEnabled = true;
                SessionStartBtn.Content = "Take Questions (" + questuion_count.ToString() + ")";
            }
            else
            {
                SessionStartBtn.IsEnabled = false;
                SessionStartBtn.Content = "Take Questions (0)";
            }
            start_range = 1;

            take_questions_range_end_count_text_box.Text = my_exam_file.file_quesions.ToString();
            // end_value now equals the total, so a range start above the file's question count
            // fails the start box's check.
            end_value = (int)my_exam_file.file_quesions;

            // Vendor and code are joined with a single space to form the heading.
            labelVendorCode.Text = my_exam_file.file_vendor + " " + my_exam_file.file_code;
            labelDesc.Text = my_exam_file.file_desc;

            //get all sections
            if (my_exam_file.file_section_json != null)
            {
                // JObject.Parse throws on malformed JSON. Nothing in the constructor catches it,
                // so the exception passes to the code creating this window.
                JObject my_file_json_obj = JObject.Parse(my_exam_file.file_section_json);
                // Only a "sections" key enables section mode. Its absence leaves the list empty
                // and the radio button disabled.
                if (my_file_json_obj["sections"] != null)
                {
                    radioButtonTakeQeustionsFromSectionsOnly.IsEnabled = true;
                    List<SectionsListViewModel> items = new List<SectionsListViewModel>();

                    // Every child of "sections" must carry sec_u_id, sec_name and sec_total_q. A
                    // missing key makes the indexer return null, and the ToString call on it then
                    // throws. The count stays a string and is converted only when sections are
                    // summed.
                    foreach (var sect in my_file_json_obj["sections"].Children())
                    {
                        string section_id = sect["sec_u_id"].ToString();
                        string section_title = sect["sec_name"].ToString();
                        string section_question_count = sect["sec_total_q"].ToString();

                        SectionsListViewModel ds = new SectionsListViewModel();
                        ds.sec_questions = section_question_count;
                        ds.sec_title = section_title;
                        ds.sec_unique_id = section_id;

                        items.Add(ds);
                    }

                    // The list is bound only when the key exists. The GridView columns display
                    // sec_title and sec_questions.
                    fastObjectListViewSections.ItemsSource = items;


                }
                else
                {
                    radioButtonTakeQeustionsFromSectionsOnly.IsEnabled = false;
                }


                // Each counter stays 0 when its key is absent from the JSON. A type whose count
                // stays 0 gets no row in the type list.
                var single_count = 0;
                var multiple_count = 0;
                var drag_count = 0;
                var hotspot_count = 0;
                var fill_count = 0;
                var sim_count = 0;

                List<SectionsListViewModel> type_items = new List<SectionsListViewModel>();

                // The JSON value is converted through its string form, so Convert.ToInt32 throws
                // FormatException for a value that is not a whole number.
                if (my_file_json_obj["total_single_q"] != null)
                {
                    single_count = Convert.ToInt32(my_file_json_obj["total_single_q"].ToString());
                }

                if (my_file_json_obj["total_multiple_q"] != null)
                {
                    multiple_count = Convert.ToInt32(my_file_json_obj["total_multiple_q"].ToString());
                }

                if (my_file_json_obj["total_dragdrop_q"] != null)
                {
                    drag_count = Convert.ToInt32(my_file_json_obj["total_dragdrop_q"].ToString());
                }

                if (my_file_json_obj["total_hotspot_q"] != null)
                {
                    hotspot_count = Convert.ToInt32(my_file_json_obj["total_hotspot_q"].ToString());
                }

                if (my_file_json_obj["total_fillblanks_q"] != null)
                {
                    fill_count = Convert.ToInt32(my_file_json_obj["total_fillblanks_q"].ToString());
                }


                if (my_file_json_obj["total_simulation_q"] != null)
                {
                    sim_count = Convert.ToInt32(my_file_json_obj["total_simulation_q"].ToString());
                }


                // Each question type gets a fixed id from "1" (single choice) to "6" (simulation),
                // stored in sec_unique_id. That is how a selected type is identified once it is
                // copied into the session's selected-sections list.
                if (single_count > 0)
                {
                    string section_id = "1";
                    string section_title = "Single Choice Questions";
                    string section_question_count = single_count.ToString();

                    SectionsListViewModel ds = new SectionsListViewModel();
                    ds.sec_unique_id = section_id;
                    ds.sec_title = section_title;
                    ds.sec_questions = section_question_count;

                    type_items.Add(ds);

                }


                if (multiple_count > 0)
                {
                    string section_id = "2";
                    string section_title = "Multiple Choices Questions";
                    string section_question_count = multiple_count.ToString();

                    SectionsListViewModel ds = new SectionsListViewModel();
                    ds.sec_unique_id = section_id;
                    ds.sec_title = section_title;
                    ds.sec_questions = section_question_count;

                    type_items.Add(ds);

                }

                if (drag_count > 0)
                {
                    string section_id = "3";
                    string section_title = "Drag Drop Questions";
                    string section_question_count = drag_count.ToString();

                    SectionsListViewModel ds = new SectionsListViewModel();
                    ds.sec_unique_id = section_id;
                    ds.sec_title = section_title;
                    ds.sec_questions = section_question_count;

                    type_items.Add(ds);

                }

                if (hotspot_count > 0)
                {
                    string section_id = "4";
                    string section_title = "Hot Spot Questions";
                    string section_question_count = hotspot_count.ToString();

                    SectionsListViewModel ds = new SectionsListViewModel();
                    ds.sec_unique_id = section_id;
                    ds.sec_title = section_title;
                    ds.sec_questions = section_question_count;

                    type_items.Add(ds);
                }

                if (fill_count > 0)
                {
                    string section_id = "5";
                    string section_title = "Fill Blank Questions";
                    string section_question_count = fill_count.ToString();

                    SectionsListViewModel ds = new SectionsListViewModel();
                    ds.sec_unique_id = section_id;
                    ds.sec_title = section_title;
                    ds.sec_questions = section_question_count;

                    type_items.Add(ds);
                }

                if (sim_count > 0)
                {
                    string section_id = "6";
                    string section_title = "Simulation Questions";
                    string section_question_count = sim_count.ToString();

                    SectionsListViewModel ds = new SectionsListViewModel();
                    ds.sec_unique_id = section_id;
                    ds.sec_title = section_title;
                    ds.sec_questions = section_question_count;

                    type_items.Add(ds);
                }

                // When every type count is 0, the type radio button stays disabled and the type
                // list is never bound. Otherwise the list holds only the non-zero types, in the
                // fixed order 1 to 6.
                if (single_count == 0 && multiple_count == 0 && drag_count == 0 && hotspot_count == 0 && fill_count == 0 && sim_count == 0)
                {
                    radioButtonTakeQeustionsFromTypesOnly.IsEnabled = false;
                }
                else
                {
                    fastObjectListViewTypes.ItemsSource = type_items;
                    radioButtonTakeQeustionsFromTypesOnly.IsEnabled = true;
                }


            }
        }

        /// <summary>
        /// A click on empty window space makes the window itself the focused element of its focus
        /// scope. This takes focus away from the name box or an up-down control.
        /// </summary>
        private void SessionStartWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            FocusManager.SetFocusedElement(this, this);
        }

        /// <summary>
        /// Each mode branch reads the controls again instead of relying on the button label, then
        /// saves the session and opens the exam. In section and type mode, an empty selection shows
        /// a message and nothing is saved. Any exception from conversion or saving lands in the
        /// catch block at the end.
        /// </summary>
        private void SessionStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The start time is stored as DateTime.Now.Ticks in text form. This is a count of
                // 100-nanosecond intervals since midnight of 1 January of year 1, in local time,
                // so one second later the number is larger by 10,000,000.
                var start_time = (DateTime.Now.Ticks).ToString();
                int session_type = 0;
                int session_shuffle_question = 0;
                int session_shuffle_options = 0;
                int session_timer_on = 0;
                int session_timer_min = 0;
                int session_take_questions = 0;


                int session_enable_show_answer_btn = 0;
                string session_candidate_name = null;

                // The RadioButton's IsChecked is a nullable bool. The cast assumes it is never
                // null, which holds for radio buttons that are not three-state.
                if ((bool)radioButtonTakeAllQuestions.IsChecked)
                {
                    // An empty name box falls back to the stored default name. Any other text is
                    // trimmed before it is stored.
                    if (cadidate_name_TextBox.Text == null || cadidate_name_TextBox.Text == "")
                    {
                        session_candidate_name = option_detail.option_default_name;
                    }
                    else
                    {
                        session_candidate_name = cadidate_name_TextBox.Text.Trim();
                    }


                    // Mode codes: training 1, test 2, rapid 3. Only one radio button in the
                    // session_mode group can be checked, and the XAML checks test mode by default.
                    if ((bool)training_mode_radiobtn.IsChecked)
                    {
                        session_type = 1;
                    }
                    else if ((bool)test_mode_radiobtn.IsChecked)
                    {
                        session_type = 2;
                    }
                    else if ((bool)rapid_mode_radiobtn.IsChecked)
                    {
                        session_type = 3;
                    }



                    // The shuffle and show-answer settings come from the stored options, not from
                    // this window. A flag is copied only when the stored value is exactly 1, and
                    // any other value leaves the session flag at 0.
                    if (option_detail.option_shuffle_question == 1)
                    {
                        session_shuffle_question = 1;
                    }

                    if (option_detail.option_shuffle_options == 1)
                    {
                        session_shuffle_options = 1;
                    }


                    // The minutes are read only when the timer is ticked, so an unticked timer
                    // saves 0. Convert.ToInt32 throws on empty or non-numeric text, and the catch
                    // block below reports that.
                    if ((bool)timer_on_check_box.IsChecked)
                    {
                        session_timer_on = 1;
                        session_timer_min = Convert.ToInt32(minutes_textbox.Text);
                    }


                    if (option_detail.option_show_answer_btn == 1)
                    {
                        session_enable_show_answer_btn = 1;
                    }

                    // The count comes from the box's text. The XAML limits it to 1 up to the
                    // file's total.
                    session_take_questions = Convert.ToInt32(take_questions_count_text_box.Text);

                    // A new context is opened and disposed for this single insert.
                    using (var context = new MyDBContext())
                    {

                        var student_session = new SessionExam
                        {
                            file_id = selected_file_id_temp,
                            session_exam_start_time = start_time,
                            session_candidate_name = session_candidate_name,
                            session_passing_score = 800,
                            session_shuffle_options = session_shuffle_options,
                            session_shuffle_questions = session_shuffle_question,
                            session_timer_on = session_timer_on,
                            session_timer_min = session_timer_min,
                            session_type = session_type,
                            session_take_questions = session_take_questions,
                            session_enable_show_answer_btn = session_enable_show_answer_btn,
                            session_index = 0,
                        };

                        context.SessionExam.Add(student_session);
                        // EF Core writes the generated key back into student_session during
                        // SaveChanges, so session_exam_id is only valid after this call.
                        context.SaveChanges();

                        session_exam_session_id_temp = student_session.session_exam_id;
                        GlobalVar.session_detail.session_exam_id = student_session.session_exam_id;


                    }

                    // The global session detail is filled with the same values as the saved row.
                    // The exam window is created only after all of these assignments.
                    GlobalVar.session_detail.file_id = selected_file_id_temp;
                    GlobalVar.session_detail.session_exam_start_time = start_time;
                    GlobalVar.session_detail.session_candidate_name = session_candidate_name;
                    GlobalVar.session_detail.session_passing_score = 800;
                    GlobalVar.session_detail.session_shuffle_options = session_shuffle_options;
                    GlobalVar.session_detail.session_shuffle_questions = session_shuffle_question;
                    GlobalVar.session_detail.session_timer_on = session_timer_on;
                    GlobalVar.session_detail.session_timer_min = session_timer_min;
                    GlobalVar.session_detail.session_type = session_type;
                    GlobalVar.session_detail.session_take_questions = session_take_questions;
                    GlobalVar.session_detail.session_enable_show_answer_btn = session_enable_show_answer_btn;
                    // Null tells the session that no sections, types or range were chosen, which
                    // separates this mode from the range, section and type modes.
                    GlobalVar.session_detail.session_selected_sections = null;
                    GlobalVar.session_detail.session_range = null;
                    GlobalVar.session_detail.session_index = 0;

                    // Every application window is hidden, this one included, before the exam
                    // window is created and shown.
                    HideAllWindows();
                    GlobalVar.start_detail.from_window_global = (int)Scratch.Yes;
                    GlobalVar.start_detail.review_type_global = (int)ReviewType.Full;
                    // from_window_global and review_type_global are set to 0 just before the
                    // window is constructed.
                    ExamWindow exam_window = new ExamWindow();
                    exam_window.Show();
                }
                else if ((bool)radioButtonTakeQuestionsRange.IsChecked)
                {
                    if (cadidate_name_TextBox.Text == null || cadidate_name_TextBox.Text == "")
                    {
                        session_candidate_name = option_detail.option_default_name;
                    }
                    else
                    {
                        session_candidate_name = cadidate_name_TextBox.Text.Trim();
                    }


                    if ((bool)training_mode_radiobtn.IsChecked)
                    {
                        session_type = 1;
                    }
                    else if ((bool)test_mode_radiobtn.IsChecked)
                    {
                        session_type = 2;
                    }
                    else if ((bool)rapid_mode_radiobtn.IsChecked)
                    {
                        session_type = 3;
                    }



                    if (option_detail.option_shuffle_question == 1)
                    {
                        session_shuffle_question = 1;
                    }

                    if (option_detail.option_shuffle_options == 1)
                    {
                        session_shuffle_options = 1;
                    }


                    if ((bool)timer_on_check_box.IsChecked)
                    {
                        session_timer_on = 1;
                        session_timer_min = Convert.ToInt32(minutes_textbox.Text);
                    }


                    if (option_detail.option_show_answer_btn == 1)
                    {
                        session_enable_show_answer_btn = 1;
                    }

                    // Example: a range of 5 to 20 gives 20 - 5 + 1 = 16 questions. The start and
                    // end texts are converted without checking their order here. Ordering is
                    // checked only in the change handlers that manage the start button.
                    var range_start = Convert.ToInt32(take_questions_range_start_count_text_box.Text);
                    var range_end = Convert.ToInt32(take_questions_range_end_count_text_box.Text);
                    session_take_questions = range_end - range_start + 1;

                    // The range is kept as text in the form "start|end", for example "5|20". It
                    // goes into the global detail but not into the saved SessionExam row.
                    string session_range = range_start.ToString() + "|" + range_end.ToString();

                    using (var context = new MyDBContext())
                    {

                        var student_session = new SessionExam
                        {
                            file_id = selected_file_id_temp,
                            session_exam_start_time = start_time,
                            session_candidate_name = session_candidate_name,
                            session_passing_score = 800,
                            session_shuffle_options = session_shuffle_options,
                            session_shuffle_questions = session_shuffle_question,
                            session_timer_on = session_timer_on,
                            session_timer_min = session_timer_min,
                            session_type = session_type,
                            session_take_questions = session_take_questions,
                            session_enable_show_answer_btn = session_enable_show_answer_btn,
                            session_index = 0,
                        };

                        context.SessionExam.Add(student_session);
                        context.SaveChanges();

                        session_exam_session_id_temp = student_session.session_exam_id;
                        GlobalVar.session_detail.session_exam_id = student_session.session_exam_id;


                    }

                    GlobalVar.session_detail.file_id = selected_file_id_temp;
                    GlobalVar.session_detail.session_exam_start_time = start_time;
                    GlobalVar.session_detail.session_candidate_name = session_candidate_name;
                    GlobalVar.session_detail.session_passing_score = 800;
                    GlobalVar.session_detail.session_shuffle_options = session_shuffle_options;
                    GlobalVar.session_detail.session_shuffle_questions = session_shuffle_question;
                    GlobalVar.session_detail.session_timer_on = session_timer_on;
                    GlobalVar.session_detail.session_timer_min = session_timer_min;
                    GlobalVar.session_detail.session_type = session_type;
                    GlobalVar.session_detail.session_take_questions = session_take_questions;
                    GlobalVar.session_detail.session_enable_show_answer_btn = session_enable_show_answer_btn;
                    GlobalVar.session_detail.session_selected_sections = null;
                    GlobalVar.session_detail.session_index = 0;
                    GlobalVar.session_detail.session_range = session_range;

                    HideAllWindows();
                    GlobalVar.start_detail.from_window_global = (int)Scratch.Yes;
                    GlobalVar.start_detail.review_type_global = (int)ReviewType.Full;
                    ExamWindow exam_window = new ExamWindow();
                    exam_window.Show();

                }
                else if ((bool)radioButtonTakeQeustionsFromSectionsOnly.IsChecked)
                {
                    // SelectedItems holds the SectionsListViewModel objects bound to the list.
                    // Multiple selection is enabled in the XAML.
                    System.Collections.IList items = fastObjectListViewSections.SelectedItems;
                    if (items.Count == 0)
                    {
                        var message = "Please select at least one section";
                        var title = "Sections";
                        Xceed.Wpf.Toolkit.MessageBox.Show(message, title);
                    }
                    else
                    {
                        List<SessionSectionsListViewModel> sec_ids_list = new List<SessionSectionsListViewModel>();
                        foreach (var item in items)
                        {
                            var model_item = item as SectionsListViewModel;
                            SessionSectionsListViewModel sec_item = new SessionSectionsListViewModel();

                            sec_item.sec_questions = model_item.sec_questions;
                            sec_item.sec_title = model_item.sec_title;
                            sec_item.sec_unique_id = model_item.sec_unique_id;

                            session_take_questions = session_take_questions + Convert.ToInt32(model_item.sec_questions);

                            sec_ids_list.Add(sec_item);
                        }


                        // The copied selection reaches the global detail before the database row
                        // is saved, so it is already set if the save then throws.
                        GlobalVar.session_detail.session_selected_sections = sec_ids_list;

                        if (cadidate_name_TextBox.Text == null || cadidate_name_TextBox.Text == "")
                        {
                            session_candidate_name = option_detail.option_default_name;
                        }
                        else
                        {
                            session_candidate_name = cadidate_name_TextBox.Text.Trim();
                        }


                        if ((bool)training_mode_radiobtn.IsChecked)
                        {
                            session_type = 1;
                        }
                        else if ((bool)test_mode_radiobtn.IsChecked)
                        {
                            session_type = 2;
                        }
                        else if ((bool)rapid_mode_radiobtn.IsChecked)
                        {
                            session_type = 3;
                        }



                        if (option_detail.option_shuffle_question == 1)
                        {
                            session_shuffle_question = 1;
                        }

                        if (option_detail.option_shuffle_options == 1)
                        {
                            session_shuffle_options = 1;
                        }


                        if ((bool)timer_on_check_box.IsChecked)
                        {
                            session_timer_on = 1;
                            session_timer_min = Convert.ToInt32(minutes_textbox.Text);
                        }


                        if (option_detail.option_show_answer_btn == 1)
                        {
                            session_enable_show_answer_btn = 1;
                        }

                        using (var context = new MyDBContext())
                        {

                            var student_session = new SessionExam
                            {
                                file_id = selected_file_id_temp,
                                session_exam_start_time = start_time,
                                session_candidate_name = session_candidate_name,
                                session_passing_score = 800,
                                session_shuffle_options = session_shuffle_options,
                                session_shuffle_questions = session_shuffle_question,
                                session_timer_on = session_timer_on,
                                session_timer_min = session_timer_min,
                                session_type = session_type,
                                session_take_questions = session_take_questions,
                                session_enable_show_answer_btn = session_enable_show_answer_btn,
                                session_index = 0,
                            };

                            context.SessionExam.Add(student_session);
                            context.SaveChanges();

                            session_exam_session_id_temp = student_session.session_exam_id;
                            GlobalVar.session_detail.session_exam_id = student_session.session_exam_id;


                        }

                        GlobalVar.session_detail.file_id = selected_file_id_temp;
                        GlobalVar.session_detail.session_exam_start_time = start_time;
                        GlobalVar.session_detail.session_candidate_name = session_candidate_name;
                        GlobalVar.session_detail.session_passing_score = 800;
                        GlobalVar.session_detail.session_shuffle_options = session_shuffle_options;
                        GlobalVar.session_detail.session_shuffle_questions = session_shuffle_question;
                        GlobalVar.session_detail.session_timer_on = session_timer_on;
                        GlobalVar.session_detail.session_timer_min = session_timer_min;
                        GlobalVar.session_detail.session_type = session_type;
                        GlobalVar.session_detail.session_take_questions = session_take_questions;
                        GlobalVar.session_detail.session_enable_show_answer_btn = session_enable_show_answer_btn;
                        GlobalVar.session_detail.session_index = 0;

                        HideAllWindows();
                        GlobalVar.start_detail.from_window_global = (int)Scratch.Yes;
                        GlobalVar.start_detail.review_type_global = (int)ReviewType.Full;
                        ExamWindow exam_window = new ExamWindow();
                        exam_window.Show();
                    }


                }
                else if ((bool)radioButtonTakeQeustionsFromTypesOnly.IsChecked)
                {
                    // The type list holds the same view-model type, with sec_unique_id set to a
                    // type id from 1 to 6. That lets this branch copy selections exactly as the
                    // section branch does.
                    System.Collections.IList items = fastObjectListViewTypes.SelectedItems;
                    if (items.Count == 0)
                    {
                        var message = "Please select at least one type";
                        var title = "Question Types";
                        Xceed.Wpf.Toolkit.MessageBox.Show(message, title);
                    }
                    else
                    {
                        List<SessionSectionsListViewModel> sec_ids_list = new List<SessionSectionsListViewModel>();
                        foreach (var item in items)
                        {
                            var model_item = item as SectionsListViewModel;
                            SessionSectionsListViewModel sec_item = new SessionSectionsListViewModel();

                            sec_item.sec_questions = model_item.sec_questions;
                            sec_item.sec_title = model_item.sec_title;
                            sec_item.sec_unique_id = model_item.sec_unique_id;

                            session_take_questions = session_take_questions + Convert.ToInt32(model_item.sec_questions);

                            sec_ids_list.Add(sec_item);
                        }


                        GlobalVar.session_detail.session_selected_sections = sec_ids_list;

                        if (cadidate_name_TextBox.Text == null || cadidate_name_TextBox.Text == "")
                        {
                            session_candidate_name = option_detail.option_default_name;
                        }
                        else
                        {
                            session_candidate_name = cadidate_name_TextBox.Text.Trim();
                        }


                        if ((bool)training_mode_radiobtn.IsChecked)
                        {
                            session_type = 1;
                        }
                        else if ((bool)test_mode_radiobtn.IsChecked)
                        {
                            session_type = 2;
                        }
                        else if ((bool)rapid_mode_radiobtn.IsChecked)
                        {
                            session_type = 3;
                        }



                        if (option_detail.option_shuffle_question == 1)
                        {
                            session_shuffle_question = 1;
                        }

                        if (option_detail.option_shuffle_options == 1)
                        {
                            session_shuffle_options = 1;
                        }


                        if ((bool)timer_on_check_box.IsChecked)
                        {
                            session_timer_on = 1;
                            session_timer_min = Convert.ToInt32(minutes_textbox.Text);
                        }


                        if (option_detail.option_show_answer_btn == 1)
                        {
                            session_enable_show_answer_btn = 1;
                        }

                        using (var context = new MyDBContext())
                        {

                            var student_session = new SessionExam
                            {
                                file_id = selected_file_id_temp,
                                session_exam_start_time = start_time,
                                session_candidate_name = session_candidate_name,
                                session_passing_score = 800,
                                session_shuffle_options = session_shuffle_options,
                                session_shuffle_questions = session_shuffle_question,
                                session_timer_on = session_timer_on,
                                session_timer_min = session_timer_min,
                                session_type = session_type,
                                session_take_questions = session_take_questions,
                                session_enable_show_answer_btn = session_enable_show_answer_btn,
                                session_index = 0,
                            };

                            context.SessionExam.Add(student_session);
                            context.SaveChanges();

                            session_exam_session_id_temp = student_session.session_exam_id;
                            GlobalVar.session_detail.session_exam_id = student_session.session_exam_id;


                        }

                        GlobalVar.session_detail.file_id = selected_file_id_temp;
                        GlobalVar.session_detail.session_exam_start_time = start_time;
                        GlobalVar.session_detail.session_candidate_name = session_candidate_name;
                        GlobalVar.session_detail.session_passing_score = 800;
                        GlobalVar.session_detail.session_shuffle_options = session_shuffle_options;
                        GlobalVar.session_detail.session_shuffle_questions = session_shuffle_question;
                        GlobalVar.session_detail.session_timer_on = session_timer_on;
                        GlobalVar.session_detail.session_timer_min = session_timer_min;
                        GlobalVar.session_detail.session_type = session_type;
                        GlobalVar.session_detail.session_take_questions = session_take_questions;
                        GlobalVar.session_detail.session_enable_show_answer_btn = session_enable_show_answer_btn;
                        GlobalVar.session_detail.session_index = 0;

                        HideAllWindows();
                        GlobalVar.start_detail.from_window_global = (int)Scratch.Yes;
                        GlobalVar.start_detail.review_type_global = (int)ReviewType.Full;
                        ExamWindow exam_window = new ExamWindow();
                        exam_window.Show();
                    }


                }
            }
            catch (Exception ex)
            {
                // Any failure from conversion, saving or window creation ends here. The exception
                // message is shown in an Xceed message box.
                Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, "session start error");
            }

            
            
        }

        /// <summary>
        /// The loop walks Application.Current.Windows from the last index to the first and hides
        /// each window. Hiding does not close them, so they stay alive.
        /// </summary>
        private void HideAllWindows()
        {
            for (var i = Application.Current.Windows.Count - 1; i >= 0; i--)
                Application.Current.Windows[i].Hide();
        }

        /// <summary>
        /// The regex matches any run of non-digit characters. Setting Handled to true for such
        /// input blocks it, so only digits reach the control this handler is attached to.
        /// </summary>
        private void cadidate_name_TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// An empty value, or one outside 1 to 999, shows a message and resets the text to "120".
        /// Non-numeric text makes Convert.ToInt32 throw inside this handler.
        /// </summary>
        private void minutes_textbox_ValueChanged(object sender, EventArgs e)
        {
            var val = minutes_textbox.Text;

            if (val != "")
            {
                int tempVal = Convert.ToInt32(val);

                var val_message = "Time limit must be in range of 1 to 999 minutes";
                var val_title = "Timer Limit (minutes)";

                if (tempVal < 1 || tempVal > 999)
                {
                    Xceed.Wpf.Toolkit.MessageBox.Show(val_message, val_title, MessageBoxButton.OK);

                    minutes_textbox.Text = "120";
                }
            }
            else
            {
                var val_message = "Time limit must be in range of 1 to 999 minutes";
                var val_title = "Timer Limit (minutes)";
                Xceed.Wpf.Toolkit.MessageBox.Show(val_message, val_title, MessageBoxButton.OK);
                minutes_textbox.Text = "120";
            }
        }

        /// <summary>
        /// The whole body is skipped while questuion_count is 0, which covers construction and
        /// files without questions. A valid value updates the button through
        /// SessionCount_UpdateSessionCount.
        /// </summary>
        private void take_questions_count_text_box_ValueChanged(object sender, EventArgs e)
        {
            if (questuion_count != 0)
            {
                var val = take_questions_count_text_box.Text;

                if (val != "")
                {
                    int tempVal = Convert.ToInt32(val);

                    var val_message = "The value must be in the range of 1 to " + questuion_count.ToString();
                    var val_title = "Take Questions";

                    if (tempVal < 1 || tempVal > questuion_count)
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show(val_message, val_title, MessageBoxButton.OK);

                        // An out-of-range value is replaced with the file's total. Example: typing
                        // 60 in a 40-question file restores 40.
                        take_questions_count_text_box.Text = questuion_count.ToString();
                    }
                    else
                    {
                        //trigger even o change session button
                        SessionCount_UpdateSessionCount();
                    }
                }
                else
                {
                    var val_message = "The value must be in the range of 1 to " + questuion_count.ToString();
                    var val_title = "Take Questions";
                    Xceed.Wpf.Toolkit.MessageBox.Show(val_message, val_title, MessageBoxButton.OK);
                    // An empty box stays empty and the start button is disabled with a count of 0.
                    // SessionCount_UpdateSessionCount is not called on this path.
                    take_questions_count_text_box.Text = "";

                    SessionStartBtn.IsEnabled = false;
                    SessionStartBtn.Content = "Take Questions (0)";
                }


            }

        }

        /// <summary>
        /// Checks the range start against 1 up to end_value, which is the file's total and not the
        /// current range end. Empty or invalid input is reset to "1" after a message.
        /// </summary>
        private void take_questions_range_start_count_text_box_ValueChanged(object sender, EventArgs e)
        {
            if (start_range != 0 && end_value != 0)
            {
                var val = take_questions_range_start_count_text_box.Text;

                if (val != "")
                {
                    int tempVal = Convert.ToInt32(val);

                    var val_message = "The value must be in the range of 1 to " + end_value.ToString();
                    var val_title = "Take Questions Range";

                    // A start above the current end passes this check. Example: with a total of 50
                    // and an end of 20, a start of 30 is accepted here. The update then computes
                    // 20 - 30 + 1 = -9 and disables the button.
                    if (tempVal < 1 || tempVal > end_value)
                    {
                        Xceed.Wpf.Toolkit.MessageBox.Show(val_message, val_title, MessageBoxButton.OK);

                        take_questions_range_start_count_text_box.Text = "1";
                    }
                    else
                    {
                        //trigger even o change session button
                        SessionCount_UpdateSessionCount();
                    }
                }
                else
                {
                    var val_message = "The value must be in the range of 1 to " + end_value.ToString();
                    var val_title = "Take Questions Range";
                    Xceed.Wpf.Toolkit.MessageBox.Show(val_message, val_title, MessageBoxButton.OK);

                    take_questions_range_start_count_text_box.Text = "1";
                }


            }
        }
        /// <summary>
        /// Unlike the start handler, this one shows no message and changes no text. It only
        /// disables the button for an invalid range, or recomputes the count when the range is
        /// valid.
        /// </summary>
        private void take_questions_range_end_count_text_box_ValueChanged(object sender, EventArgs e)
        {
            if (start_range != 0 && end_value != 0)
            {
                var val1 = take_questions_range_start_count_text_box.Text;
                var val2 = take_questions_range_end_count_text_box.Text;
                // The single & evaluates both text comparisons. The && makes questuion_count 0
                // disable the button, which is the path taken while the constructor is still
                // running.
                if (val1 != "" & val2 != "" && questuion_count != 0)
                {
                    int start_val = Convert.ToInt32(val1);
                    int end_val = Convert.ToInt32(val2);
                    // The checks run in order: an end above the total, then a start above the end,
                    // then a start outside 1 to the total. Example: start 10 and end 8 fails the
                    // second check.
                    if (end_val > questuion_count)
                    {
                        SessionStartBtn.IsEnabled = false;
                        SessionStartBtn.Content = "Take Questions (0)";
                    }

                    else if (start_val > end_val)
                    {
                        SessionStartBtn.IsEnabled = false;
                        SessionStartBtn.Content = "Take Questions (0)";
                    }

                    else if (start_val < 1 || start_val > questuion_count)
                    {
                        SessionStartBtn.IsEnabled = false;
                        SessionStartBtn.Content = "Take Questions (0)";
                    }
                    else
                    {
                        //trigger even o change session button
                        SessionCount_UpdateSessionCount();
                    }

                }
                else
                {
                    SessionStartBtn.IsEnabled = false;
                    SessionStartBtn.Content = "Take Questions (0)";
                }
            }
        }

        /// <summary>
        /// Runs the same checks as the range end ValueChanged handler, but each failure shows a
        /// message and resets the range end to end_value, the file's total.
        /// </summary>
        private void take_questions_range_end_count_text_box_LostFocus(object sender, RoutedEventArgs e)
        {
            if (start_range != 0 && end_value != 0)
            {
                var val1 = take_questions_range_start_count_text_box.Text;
                var val2 = take_questions_range_end_count_text_box.Text;
                if (val1 != "" & val2 != "" && questuion_count != 0)
                {
                    int start_val = Convert.ToInt32(val1);
                    int end_val = Convert.ToInt32(val2);
                    if (end_val > questuion_count)
                    {
                        // The message names end_value, the file's total since construction, as the
                        // maximum.
                        var val_message = "The max allowed value is " + end_value.ToString();
                        var val_title = "Take Questions Range";
                        Xceed.Wpf.Toolkit.MessageBox.Show(val_message, val_title, MessageBoxButton.OK);

                        take_questions_range_end_count_text_box.Text = end_value.ToString();
                    }

                    else if (start_val > end_val)
                    {
                        var val_message = "The value must be greater than starting range";
                        var val_title = "Take Questions Range";
                        Xceed.Wpf.Toolkit.MessageBox.Show(val_message, val_title, MessageBoxButton.OK);

                        take_questions_range_end_count_text_box.Text = end_value.ToString();
                    }


                    else if (start_val < 1 || start_val > end_value)
                    {
                        var val_message = "The value must be in the range of 1 to " + end_value.ToString();
                        var val_title = "Take Questions Range";
                        Xceed.Wpf.Toolkit.MessageBox.Show(val_message, val_title, MessageBoxButton.OK);

                        take_questions_range_end_count_text_box.Text = end_value.ToString();
                    }
                    else
                    {
                        //trigger even o change session button
                        SessionCount_UpdateSessionCount();
                    }

                }
                else
                {
                    var val_message = "The value must be in the range of 1 to " + end_value.ToString();
                    var val_title = "Take Questions Range";
                    Xceed.Wpf.Toolkit.MessageBox.Show(val_message, val_title, MessageBoxButton.OK);

                    take_questions_range_end_count_text_box.Text = end_value.ToString();
                }
            }
        }

        /// <summary>
        /// Any change to the selection updates the button. The count only includes these items
        /// while section mode is checked.
        /// </summary>
        private void fastObjectListViewSections_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SessionCount_UpdateSessionCount();
        }

        private void fastObjectListViewTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SessionCount_UpdateSessionCount();
        }


        //update session count
        private void TakeAllQ_Checked(object sender, RoutedEventArgs e)
        {
            // The XAML checks this radio button by default, so Checked is raised during
            // InitializeComponent while questuion_count is still 0. The guard skips the update
            // then.
            if (questuion_count > 0)
            {
                SessionCount_UpdateSessionCount();
            }

        }

        private void TakeAnyQ_Checked(object sender, RoutedEventArgs e)
        {
            SessionCount_UpdateSessionCount();
        }

        private void TakeSectionsQ_Checked(object sender, RoutedEventArgs e)
        {
            SessionCount_UpdateSessionCount();
        }

        private void TakeQTypesQ_Checked(object sender, RoutedEventArgs e)
        {
            SessionCount_UpdateSessionCount();
        }

        /// <summary>
        /// Computes how many questions the checked mode would take, then enables the start button
        /// with that number or disables it with 0. Convert.ToInt64 throws on empty text, so the
        /// range boxes must hold numbers when their mode is checked; an empty count box counts 0.
        /// </summary>
        private void SessionCount_UpdateSessionCount()
        {
            long session_count = 0;
            if ((bool)radioButtonTakeAllQuestions.IsChecked)
            {
                session_count = 0;
                // In the first mode the count box's text is the count itself; a cleared box counts
                // 0, as its own handler shows it.
                if (take_questions_count_text_box.Text != "")
                    session_count = Convert.ToInt64(take_questions_count_text_box.Text);
            }

            else if ((bool)radioButtonTakeQuestionsRange.IsChecked)
            {
                session_count = 0;
                long range_start = Convert.ToInt64(take_questions_range_start_count_text_box.Text);
                long range_end = Convert.ToInt64(take_questions_range_end_count_text_box.Text);
                // Example: a range of 3 to 12 gives 12 - 3 + 1 = 10. A reversed range gives zero
                // or less, and the check at the end disables the button.
                session_count = range_end - range_start + 1;
            }

            else if ((bool)radioButtonTakeQeustionsFromSectionsOnly.IsChecked)
            {
                session_count = 0;
                System.Collections.IList items = fastObjectListViewSections.SelectedItems;
                if (items.Count > 0)
                {
                    List<SessionSectionsListViewModel> sec_ids_list = new List<SessionSectionsListViewModel>();
                    foreach (var item in items)
                    {
                        var model_item = item as SectionsListViewModel;
                        SessionSectionsListViewModel sec_item = new SessionSectionsListViewModel();

                        sec_item.sec_questions = model_item.sec_questions;
                        sec_item.sec_title = model_item.sec_title;
                        sec_item.sec_unique_id = model_item.sec_unique_id;

                        // Each selected item adds its question count, which is stored as text.
                        // Example: sections of 12 and 30 give a label of "Take Questions (42)".
                        session_count = session_count + Convert.ToInt64(model_item.sec_questions);

                        sec_ids_list.Add(sec_item);
                    }
                }
            }
            else if ((bool)radioButtonTakeQeustionsFromTypesOnly.IsChecked)
            {
                session_count = 0;
                var items = fastObjectListViewTypes.SelectedItems;
                if (items.Count > 0)
                {
                    List<SessionSectionsListViewModel> sec_ids_list = new List<SessionSectionsListViewModel>();
                    foreach (var item in items)
                    {
                        var model_item = item as SectionsListViewModel;
                        SessionSectionsListViewModel sec_item = new SessionSectionsListViewModel();

                        sec_item.sec_questions = model_item.sec_questions;
                        sec_item.sec_title = model_item.sec_title;
                        sec_item.sec_unique_id = model_item.sec_unique_id;

                        session_count = session_count + Convert.ToInt64(model_item.sec_questions);

                        sec_ids_list.Add(sec_item);
                    }
                }
            }


            // Only a positive total enables the button. Zero, a negative range result or an empty
            // selection all leave it disabled with a count of 0.
            if (session_count > 0)
            {
                SessionStartBtn.IsEnabled = true;
                SessionStartBtn.Content = "Take Questions (" + session_count.ToString() + ")";
            }
            else
            {
                SessionStartBtn.IsEnabled = false;
                SessionStartBtn.Content = "Take Questions (0)";
            }
        }
    }
}
