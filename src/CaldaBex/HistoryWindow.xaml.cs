/*
 * Shows the exam attempts returned by MainModel.GetAllHistory as display rows and acts on the
 * selected row. Each action converts the row's session id text back to an int. The score report
 * and the answer review look the session and its exam file up again and store them in GlobalVar
 * before opening the next window. Deletes go straight to the database through MyDBContext and then
 * rebuild the list. Answer review decrypts and parses the exam file on a background task and then
 * hides this window, and leaving always brings up a new MainWindow.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using static CaldaBex.MyEnums;


namespace CaldaBex;
	public partial class HistoryWindow : System.Windows.Window
	{
		/// <summary>
		/// The roaming application data folder, set once in the static constructor; exam files are
		/// looked up under it in the main folder's files subfolder.
		/// </summary>
		private static string appDataFolder;

		/// <summary>
		/// Copied from GlobalVar.MainFolder when this type initialises, so a later change to
		/// GlobalVar.MainFolder does not reach this window.
		/// </summary>
		private static string mainFolderName;

		private ExamImport.ExamXmlParser examXmlParser;

		private DatalayerClass datalayer;

		private MainModel mainModel;

		public HistoryWindow()
		{
			examXmlParser = new ExamImport.ExamXmlParser();
			datalayer = new DatalayerClass();
			mainModel = new MainModel();
			InitializeComponent();
			LoadHistory();
		}

		/// <summary>
		/// Rebuilds the whole list from the model each time, so it also serves as the refresh after
		/// deletes. With no rows it disables every action button except Close and clears the
		/// source.
		/// </summary>
		private void LoadHistory()
		{
			List<SessionExamViewModel> sessions = mainModel.GetAllHistory();
			if (sessions.Count > 0)
			{
				score_report_btn.IsEnabled = true;
				exam_answers_btn.IsEnabled = true;
				del_btn.IsEnabled = true;
				del_all_btn.IsEnabled = true;
				List<HistoryListViewModel> rows = new List<HistoryListViewModel>();
				foreach (SessionExamViewModel item in sessions)
				{
					string sessionDate = null;
					string sessionTime = null;
					// A null start time leaves date and time null, so those cells show empty.
					if (item.session_exam_start_time != null)
					{
						DateTime dateTime = datalayer.UnixTimeStampToDateTime(Convert.ToInt64(item.session_exam_start_time));
						sessionDate = dateTime.ToString("MMM dd, yyyy");
						// hh with tt gives a 12-hour clock, so 14:05 shows as 02:05 PM.
						sessionTime = dateTime.ToString("hh:mm tt");
					}
					// The display text appends a zero to any non-zero score, so a stored 85
					// becomes 850. A null score also passes the != 0 test, and a null long? prints
					// as empty, so it shows as 0, the same as a real zero.
					string scoreText = "0";
					long? session_obtained_score = item.session_obtained_score;
					if (session_obtained_score != 0)
					{
						scoreText = session_obtained_score.ToString() + "0";
					}
					string scoreColor = null;
					// Scores of 80 and above get Green and everything lower gets Red. A null score
					// compares false and so is Red. The colour name is bound directly to the score
					// cell's Foreground.
					if (session_obtained_score >= 80)
					{
						scoreColor = "Green";
					}
					else
					{
						scoreColor = "Red";
					}
					HistoryListViewModel historyListViewModel = new HistoryListViewModel();
					historyListViewModel.history_candidate = item.session_candidate_name;
					historyListViewModel.history_date = sessionDate;
					historyListViewModel.history_time = sessionTime;
					historyListViewModel.history_code = item.file_vendor + " " + item.file_code;
					historyListViewModel.history_code_desc = "(v" + item.file_version + ") " + item.file_desc;
					historyListViewModel.history_score = scoreText;
					historyListViewModel.history_grade = scoreColor;
					// The session id is kept as text only so the handlers can convert it back; no
					// column shows it.
					historyListViewModel.history_session_id = item.session_exam_id.ToString();
					historyListViewModel.history_questions = item.session_take_questions.ToString();
					rows.Add(historyListViewModel);
				}
				objectListViewHistory.ItemsSource = rows;
				// Selecting the first row lets the buttons act at once without the user picking a
				// row.
				objectListViewHistory.SelectedIndex = 0;
				objectListViewHistory.Items.Refresh();
			}
			else
			{
				score_report_btn.IsEnabled = false;
				exam_answers_btn.IsEnabled = false;
				del_btn.IsEnabled = false;
				del_all_btn.IsEnabled = false;
				objectListViewHistory.ItemsSource = null;
			}
		}

		private void ScoreReportButton_Click(object sender, RoutedEventArgs e)
		{
			if (objectListViewHistory.SelectedItem is HistoryListViewModel historyListViewModel)
			{
				int history_session_id = Convert.ToInt32(historyListViewModel.history_session_id);
				ShowScoreReport(history_session_id);
			}
		}

		private void ScoreReportMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (objectListViewHistory.SelectedItem is HistoryListViewModel historyListViewModel)
			{
				int history_session_id = Convert.ToInt32(historyListViewModel.history_session_id);
				ShowScoreReport(history_session_id);
			}
		}

		/// <summary>
		/// Looks both records up again and does nothing if either is gone. If the session exists
		/// but its file record does not, GlobalVar.session_detail has still been replaced and no
		/// window opens.
		/// </summary>
		private void ShowScoreReport(int sessionId)
		{
			SessionExamViewModel singleSessionDetail = mainModel.GetSingleSessionDetail(sessionId);
			if (singleSessionDetail == null)
			{
				return;
			}
			GlobalVar.session_detail = singleSessionDetail;
			ExamFileViewModel singleFileDetail = mainModel.GetSingleFileDetail(singleSessionDetail.file_id);
			if (singleFileDetail != null)
			{
				GlobalVar.exam_file_detail = singleFileDetail;
				// Opened modally with this window as owner, so the history list waits until the
				// report closes.
				new ResultWindow(1)
				{
					Owner = this
				}.ShowDialog();
			}
		}

		private async void ExamAnswersButton_Click(object sender, RoutedEventArgs e)
		{
			if (objectListViewHistory.SelectedItem is HistoryListViewModel historyListViewModel)
			{
				// Review needs MainWindow.engine to be set; without it an error box is shown and
				// nothing is loaded.
				if (MainWindow.engine != null)
				{
					int history_session_id = Convert.ToInt32(historyListViewModel.history_session_id);
					await LoadSessionAnswersAsync(history_session_id);
				}
				else
				{
					Xceed.Wpf.Toolkit.MessageBox.Show("Error 1001 - Engine not found", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
		}

		private async void ExamAnswersMenuItem_Click(object sender, RoutedEventArgs e)
		{
			if (objectListViewHistory.SelectedItem is HistoryListViewModel historyListViewModel)
			{
				if (MainWindow.engine != null)
				{
					int history_session_id = Convert.ToInt32(historyListViewModel.history_session_id);
					await LoadSessionAnswersAsync(history_session_id);
				}
				else
				{
					Xceed.Wpf.Toolkit.MessageBox.Show("Error 1001 - Engine not found", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
				}
			}
		}

		private async Task LoadSessionAnswersAsync(int history_session_id)
		{
			// The overlay and the disabled list cover the time the background task runs. Both are
			// restored before the result is checked, so a failed load returns the user to the list
			// with no message.
			LoadingPanel.Visibility = Visibility.Visible;
			objectListViewHistory.IsEnabled = false;
			// Task.Run given an async lambda unwraps to the inner Task<bool>, so loaded holds
			// load_xml's result.
			bool loaded = await Task.Run(() => load_xml(history_session_id));
			LoadingPanel.Visibility = Visibility.Hidden;
			objectListViewHistory.IsEnabled = true;
			if (loaded)
			{
				// This window is hidden, not closed, before the review window opens on the full list.
				Hide();
				GlobalVar.start_detail.review_type_global = (int)ReviewType.Full;
				new ExamWindowAnswers().Show();
			}
		}

		/// <summary>
		/// Returns true only when the session record, its file record and the file on disk all
		/// exist and decryption returns text not starting with "Error:"; any other case returns
		/// false. GlobalVar fields are set as each step succeeds, so a later failure leaves the
		/// earlier ones changed.
		/// </summary>
		public async Task<bool> load_xml(long session_id_history)
		{
			bool flag = false;
			string xml_path = null;
			SessionExamViewModel session_detail_temp = mainModel.GetSingleSessionDetail(session_id_history);
			if (session_detail_temp != null)
			{
				GlobalVar.session_detail = session_detail_temp;
				ExamFileViewModel singleFileDetail = mainModel.GetSingleFileDetail(session_detail_temp.file_id);
				if (singleFileDetail != null)
				{
					GlobalVar.exam_file_detail = singleFileDetail;
					// The path is the app data folder, then the main folder, then files, then the
					// record's file_folder_name.
					xml_path = Path.Combine(appDataFolder, mainFolderName + "\\files\\" + singleFileDetail.file_folder_name);
					if (File.Exists(xml_path))
					{
						// session_type is set to 3 on the shared session before decryption, so it
						// stays 3 even if decryption then fails.
						GlobalVar.session_detail.session_type = 3L;
						string examXml = await Task.Run(() => datalayer.decrpt_xml_file(xml_path));
						if (!examXml.StartsWith("Error:"))
						{
							// The fourth tuple item is not used.
							var (questions_list, topics_list, exam_detail, _) = await examXmlParser.ParseSessionQuestionsAsync(examXml, session_detail_temp);
							GlobalVar.Questions_List = questions_list;
							GlobalVar.Topics_List = topics_list;
							GlobalVar.exam_detail = exam_detail;
							flag = true;
						}
						else
						{
							flag = false;
						}
					}
					else
					{
						flag = false;
					}
				}
				else
				{
					flag = false;
				}
			}
			else
			{
				flag = false;
			}
			return flag;
		}

		private void DeleteButton_Click(object sender, RoutedEventArgs e)
		{
			string message = "Are you sure you want to delete this history information?";
			string title = "Delete Score History";
			// The confirmation comes first; answering No, or having no selected row, returns
			// without touching the database.
			if (Xceed.Wpf.Toolkit.MessageBox.Show(message, title, MessageBoxButton.YesNo) != MessageBoxResult.Yes || !(objectListViewHistory.SelectedItem is HistoryListViewModel historyListViewModel))
			{
				return;
			}
			int history_session_id = Convert.ToInt32(historyListViewModel.history_session_id);
			using (MyDBContext myDBContext = new MyDBContext())
			{
				// A missing row is skipped without a message, and the list is reloaded either way.
				SessionExam sessionExam = myDBContext.SessionExam.FirstOrDefault((SessionExam p) => p.session_exam_id == history_session_id);
				if (sessionExam != null)
				{
					myDBContext.SessionExam.Remove(sessionExam);
					myDBContext.SaveChanges();
				}
			}
			LoadHistory();
		}

		private void DeleteAllButton_Click(object sender, RoutedEventArgs e)
		{
			string message = "Are you sure you want to permanently delete all score history information from previous exams you have taken?";
			string title = "Delete Score History";
			if (Xceed.Wpf.Toolkit.MessageBox.Show(message, title, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
			{
				DeleteAllHistory();
			}
		}

		private void DeleteAllHistory()
		{
			using (MyDBContext myDBContext = new MyDBContext())
			{
				// Only rows with session_ended equal to 1 are removed; any others stay in the
				// table.
				List<SessionExam> list = myDBContext.SessionExam.Where((SessionExam p) => p.session_ended == 1).ToList();
				if (list.Count > 0)
				{
					myDBContext.SessionExam.RemoveRange(list);
					myDBContext.SaveChanges();
				}
			}
			LoadHistory();
		}

		private void ExitButton_Click(object sender, RoutedEventArgs e)
		{
			new MainWindow().Show();
			Hide();
		}

		/// <summary>
		/// e.Cancel is never set, so after a new MainWindow is shown and this one hidden, the
		/// window still closes.
		/// </summary>
		private void HistoryWindow_Closing(object sender, CancelEventArgs e)
		{
			new MainWindow().Show();
			Hide();
		}

		/// <summary>
		/// Reading GlobalVar.MainFolder here runs GlobalVar's static constructor first, so the
		/// folder name is already set when it is copied.
		/// </summary>
		static HistoryWindow()
		{
			appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			mainFolderName = GlobalVar.MainFolder;
		}
	}
