/*
 * Fills read-only labels from MainModel.GetSingleFileDetail for one file id and shows stored Unix
 * timestamps as "MMM dd, yyyy" dates through DatalayerClass. A type of 1 shows as Premium and any
 * other type as Demo, but the buy button appears only for type 2. The activation panels are shown
 * only for an activated file, whose status comes from comparing the decrypted expiry with the
 * current time. The constructor stores the buy link, and the click handler opens it later.
 */
using System;
using System.Windows;

namespace CaldaBex
{
	public partial class PropertiesWindow : Window
	{
		/// <summary>
		/// Set only for type 2 files; for other files the button is hidden, so its handler is not
		/// reached.
		/// </summary>
		public string link_premium;

		private MainModel mainModel = new MainModel();

		private DatalayerClass datalayer = new DatalayerClass();

		public PropertiesWindow(int selected_file_id)
		{
			base.ShowInTaskbar = false;
			InitializeComponent();
			ExamFileViewModel singleFileDetail = mainModel.GetSingleFileDetail(selected_file_id);
			textBoxFileName.Text = singleFileDetail.file_name;
			labelExamCode.Text = singleFileDetail.file_code;
			labelFileType.Text = ((singleFileDetail.file_type == 1) ? "Premium" : "Demo");
			labelFileTitle.Text = singleFileDetail.file_vendor + " " + singleFileDetail.file_code + " (" + singleFileDetail.file_desc + ")";
			if (singleFileDetail.file_added_date != null)
			{
				labelDateAdded.Text = datalayer.UnixTimeStampToDateTime(Convert.ToInt64(singleFileDetail.file_added_date)).ToString("MMM dd, yyyy");
			}
			labelFileVersion.Text = singleFileDetail.file_version;
			label1QuestionsCount.Text = singleFileDetail.file_quesions.ToString();
			labelSectionsCount.Text = singleFileDetail.file_sections.ToString();
			if (singleFileDetail.file_type == 2)
			{
				linkLabelBuy.Visibility = System.Windows.Visibility.Visible;
				link_premium = singleFileDetail.file_buy_link;
			}
			else
			{
				// Hidden keeps the button's space in the row, where Collapsed would remove it.
				linkLabelBuy.Visibility = System.Windows.Visibility.Hidden;
			}
			if (singleFileDetail.file_activated == 1)
			{
				if (singleFileDetail.file_expiry_date != null)
				{
					string file_expiry_date = singleFileDetail.file_expiry_date;
					// The expiry date is stored encrypted, and once decrypted it should be a Unix
					// timestamp as text.
					string text = datalayer.DecryptString(file_expiry_date);
					// DecryptString reports failure as the text "error"; in that case the expiry
					// panel keeps its default visibility, and both the status and expiry labels
					// stay empty.
					if (text != "error")
					{
						expiry_date_panel.Visibility = System.Windows.Visibility.Visible;
						DateTime dateTime = datalayer.UnixTimeStampToDateTime(Convert.ToInt64(text));
						labelActivationExpiryDate.Text = dateTime.ToString("MMM dd, yyyy");
						// Before the expiry moment the status reads Activated; at or after it, it
						// reads Expired.
						if (DateTime.Now < dateTime)
						{
							labelActivatedStatus.Text = "Activated";
							labelActivatedStatus.Foreground = System.Windows.Media.Brushes.DarkGreen;
						}
						else
						{
							labelActivatedStatus.Text = "Expired";
							labelActivatedStatus.Foreground = System.Windows.Media.Brushes.DarkRed;
						}
					}
				}
				else
				{
					expiry_date_panel.Visibility = System.Windows.Visibility.Hidden;
				}
				if (singleFileDetail.file_activated_date != null)
				{
					activation_date_panel.Visibility = System.Windows.Visibility.Visible;
					if (singleFileDetail.file_activated_date != null)
					{
						DateTime dateTime2 = datalayer.UnixTimeStampToDateTime(Convert.ToInt64(singleFileDetail.file_activated_date));
						labelActivationDate.Text = dateTime2.ToString("MMM dd, yyyy");
					}
				}
				else
				{
					activation_date_panel.Visibility = System.Windows.Visibility.Hidden;
				}
				if (singleFileDetail.file_activation_key != null)
				{
					activation_code_panel.Visibility = System.Windows.Visibility.Visible;
					// Both keys are joined with a pipe, so a purchase key P and activation key A
					// show as "P|A".
					textBoxActivationCode.Text = singleFileDetail.file_purchase_key + "|" + singleFileDetail.file_activation_key;
				}
				else
				{
					activation_code_panel.Visibility = System.Windows.Visibility.Hidden;
				}
				if (singleFileDetail.file_account_email != null)
				{
					activation_email_panel.Visibility = System.Windows.Visibility.Visible;
					textBoxActivationEmail.Text = singleFileDetail.file_account_email;
				}
				else
				{
					activation_email_panel.Visibility = System.Windows.Visibility.Hidden;
				}
			}
			else
			{
				// A file that is not activated hides all four activation panels, whatever values
				// are stored for them.
				labelActivatedStatus.Text = "Inactive";
				labelActivatedStatus.Foreground = System.Windows.Media.Brushes.Red;
				activation_code_panel.Visibility = System.Windows.Visibility.Hidden;
				activation_email_panel.Visibility = System.Windows.Visibility.Hidden;
				expiry_date_panel.Visibility = System.Windows.Visibility.Hidden;
				activation_date_panel.Visibility = System.Windows.Visibility.Hidden;
			}
		}

		private void linkLabelBuy_Click(object sender, RoutedEventArgs e)
		{
			// UseShellExecute must be true so that the link opens through the shell rather than
			// being run as a program file.
			System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
			{
				FileName = link_premium.Replace(".com", ".co"),
				UseShellExecute = true
			});
		}
	}
}
