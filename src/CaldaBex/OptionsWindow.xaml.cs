/*
 * Loads the stored options through MainModel.GetAllOptions into the checkboxes, the text-size list
 * and the proxy fields, and on Save maps the controls back to numbers and strings on the
 * MainOption row with id 1. Both buttons only hide the window, so one instance and its fields last
 * across showings. The proxy password goes through Decrypted on load and Encrypted on save, so
 * this window writes only the encrypted form.
 */
using System.Linq;
using System.Windows;

namespace CaldaBex
{
	public partial class OptionsWindow : Window
	{
		private MainModel mainModel = new MainModel();

		private DatalayerClass datalayer = new DatalayerClass();

		/// <summary>
		/// Keeps its value between saves because the window is hidden, not closed; if the list
		/// index is outside 0 to 6, the last value (11 at first) is written.
		/// </summary>
		private long textSize = 11L;

		/// <summary>
		/// 1 means HTTP and 2 means SOCKS5, which follows the order of the items in the protocol
		/// list.
		/// </summary>
		private long proxyProtocol = 1L;

		public OptionsWindow()
		{
			base.ShowInTaskbar = false;
			InitializeComponent();
			// These defaults (100% and HTTP) come first, so a stored size or protocol that matches
			// no branch below leaves them selected.
			comboBoxTextSize.SelectedIndex = 3;
			comboBoxProxyProtocol.SelectedIndex = 0;
			OptionsViewModel allOptions = mainModel.GetAllOptions();
			if (allOptions.option_shuffle_question == 1)
			{
				checkBoxShuffleQuestions.IsChecked = true;
			}
			if (allOptions.option_shuffle_options == 1)
			{
				checkBoxShuffleChoices.IsChecked = true;
			}
			if (allOptions.option_review_btn == 1)
			{
				checkBoxReviewBtn.IsChecked = true;
			}
			if (allOptions.option_show_answer_btn == 1)
			{
				checkBoxShowAnwerBtn.IsChecked = true;
			}
			if (allOptions.option_pause_btn == 1)
			{
				checkBoxPauseBtn.IsChecked = true;
			}
			if (allOptions.option_prev_btn == 1)
			{
				checkBoxPreviousBtn.IsChecked = true;
			}
			// The stored size may be a percentage or one of 9, 11, 13 and 15, which map to 90%,
			// 100%, 110% and 125%; for example, a stored 13 selects index 4.
			if (allOptions.option_text_size == 67)
			{
				comboBoxTextSize.SelectedIndex = 0;
			}
			else if (allOptions.option_text_size == 75)
			{
				comboBoxTextSize.SelectedIndex = 1;
			}
			else if (allOptions.option_text_size == 9 || allOptions.option_text_size == 90)
			{
				comboBoxTextSize.SelectedIndex = 2;
			}
			else if (allOptions.option_text_size == 11 || allOptions.option_text_size == 100)
			{
				comboBoxTextSize.SelectedIndex = 3;
			}
			else if (allOptions.option_text_size == 13 || allOptions.option_text_size == 110)
			{
				comboBoxTextSize.SelectedIndex = 4;
			}
			else if (allOptions.option_text_size == 15 || allOptions.option_text_size == 125)
			{
				comboBoxTextSize.SelectedIndex = 5;
			}
			else if (allOptions.option_text_size == 150)
			{
				comboBoxTextSize.SelectedIndex = 6;
			}
			if (allOptions.option_default_name != null)
			{
				textBoxCandidateName.Text = allOptions.option_default_name;
			}
			// The proxy fields are filled only when the proxy is on; otherwise they stay empty,
			// and the next save writes null for them.
			if (allOptions.option_use_proxy == 1)
			{
				checkBoxUseProxy.IsChecked = true;
				textBoxProxyAddress.IsEnabled = true;
				textBoxProxyPort.IsEnabled = true;
				comboBoxProxyProtocol.IsEnabled = true;
				textBoxProxyAddress.Text = allOptions.option_proxy_address;
				textBoxProxyPort.Text = allOptions.option_proxy_port;
				// The protocol is nullable: null matches neither branch and leaves HTTP selected.
				if (allOptions.option_proxy_protocol == 1)
				{
					comboBoxProxyProtocol.SelectedIndex = 0;
				}
				else if (allOptions.option_proxy_protocol == 2)
				{
					comboBoxProxyProtocol.SelectedIndex = 1;
				}
				// Authentication is shown as on only when a username is stored; no separate flag
				// is read.
				if (allOptions.option_username != null)
				{
					checkBoxProxyAuthentication.IsChecked = true;
					textBoxProxyUsername.IsEnabled = true;
					textBoxProxyPassword.IsEnabled = true;
					textBoxProxyUsername.Text = allOptions.option_username;
					string option_password = allOptions.option_password;
					if (option_password != null)
					{
						textBoxProxyPassword.Text = datalayer.Decrypted(option_password);
					}
					else
					{
						textBoxProxyPassword.Text = null;
					}
				}
			}
		}

		private void save_btn_Click(object sender, RoutedEventArgs e)
		{
			// Each checkbox becomes 0 or 1 here, and the string fields start as null so that
			// anything not collected is saved as null.
			long shuffleQuestions = 0L;
			long shuffleOptions = 0L;
			long reviewBtn = 0L;
			long showAnswerBtn = 0L;
			long pauseBtn = 0L;
			long prevBtn = 0L;
			string defaultName = null;
			long useProxy = 0L;
			string proxyAddress = null;
			string proxyPort = null;
			string proxyUsername = null;
			string proxyPassword = null;
			if (checkBoxShuffleQuestions.IsChecked == true)
			{
				shuffleQuestions = 1L;
			}
			if (checkBoxShuffleChoices.IsChecked == true)
			{
				shuffleOptions = 1L;
			}
			if (checkBoxReviewBtn.IsChecked == true)
			{
				reviewBtn = 1L;
			}
			if (checkBoxShowAnwerBtn.IsChecked == true)
			{
				showAnswerBtn = 1L;
			}
			if (checkBoxPauseBtn.IsChecked == true)
			{
				pauseBtn = 1L;
			}
			if (checkBoxPreviousBtn.IsChecked == true)
			{
				prevBtn = 1L;
			}
			// The fallback name is used only when Text is null; a blank field is trimmed and saved
			// as an empty string.
			if (textBoxCandidateName.Text != null)
			{
				defaultName = textBoxCandidateName.Text.Trim();
			}
			else
			{
				defaultName = "Candidate Name";
			}
			// Address, port, username and password stay null unless their checkboxes are ticked,
			// so unticking clears them in the database.
			if (checkBoxUseProxy.IsChecked == true)
			{
				useProxy = 1L;
				proxyAddress = textBoxProxyAddress.Text.Trim();
				proxyPort = textBoxProxyPort.Text.Trim();
				if (checkBoxProxyAuthentication.IsChecked == true)
				{
					proxyUsername = textBoxProxyUsername.Text.Trim();
					if (textBoxProxyPassword.Text != null)
					{
						// The password is trimmed before it is encrypted, so surrounding spaces
						// are never stored.
						proxyPassword = datalayer.Encrypted(textBoxProxyPassword.Text.Trim());
					}
				}
			}
			// The protocol is taken from the list even when the proxy is off, so a value is always
			// saved.
			if (comboBoxProxyProtocol.SelectedIndex == 1)
			{
				proxyProtocol = 2L;
			}
			else
			{
				proxyProtocol = 1L;
			}
			// This reverses the constructor's mapping but always writes the percentage form; for
			// example, index 2 writes 90.
			int selectedIndex = comboBoxTextSize.SelectedIndex;
			if (selectedIndex == 0)
			{
				textSize = 67L;
			}
			else if (selectedIndex == 1)
			{
				textSize = 75L;
			}
			else if (selectedIndex == 2)
			{
				textSize = 90L;
			}
			else if (selectedIndex == 3)
			{
				textSize = 100L;
			}
			else if (selectedIndex == 4)
			{
				textSize = 110L;
			}
			else if (selectedIndex == 5)
			{
				textSize = 125L;
			}
			else if (selectedIndex == 6)
			{
				textSize = 150L;
			}
			using (MyDBContext myDBContext = new MyDBContext())
			{
				// The row with option_id 1 must already exist; SingleOrDefault gives null
				// otherwise, and the assignments below would throw.
				MainOption mainOption = myDBContext.MainOption.Where((MainOption p) => p.option_id == 1).SingleOrDefault();
				mainOption.option_id = 1;
				mainOption.option_default_name = defaultName;
				// The casts to int keep every value, because each one is 0, 1 or 2, or a size of
				// at most 150.
				mainOption.option_review_btn = (int)reviewBtn;
				mainOption.option_prev_btn = (int)prevBtn;
				mainOption.option_show_answer_btn = (int)showAnswerBtn;
				mainOption.option_pause_btn = (int)pauseBtn;
				mainOption.option_shuffle_question = (int)shuffleQuestions;
				mainOption.option_shuffle_options = (int)shuffleOptions;
				mainOption.option_text_size = (int)textSize;
				mainOption.option_use_proxy = (int)useProxy;
				mainOption.option_proxy_address = proxyAddress;
				mainOption.option_proxy_port = proxyPort;
				mainOption.option_proxy_protocol = (int)proxyProtocol;
				mainOption.option_username = proxyUsername;
				mainOption.option_password = proxyPassword;
				myDBContext.SaveChanges();
			}
			// The window is hidden, not closed, so it can be shown again with its fields kept.
			Hide();
		}

		private void cancel_btn_Click(object sender, RoutedEventArgs e)
		{
			Hide();
		}
	}
}
