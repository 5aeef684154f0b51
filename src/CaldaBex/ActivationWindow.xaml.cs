/*
 * Activates one stored exam file by one of three routes. The first is an online key sent to a
 * remote server. The second opens a browser page with the key and a Base64 machine token. The
 * third is a pasted master key decoded locally. On success, the online and master-key routes write
 * the activation fields into that file's ExamFile row through MyDBContext. They then show a green
 * banner, set activation_status and close after two seconds. Each failure shows a maroon banner in
 * that route's own panel.
 */
#pragma warning disable
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace CaldaBex
{
	public partial class ActivationWindow : Window
	{
		private DatalayerClass dataLayer;

		private MainModel mainModel;

		public bool activation_status;

		/// <summary>
		/// This field is static, so it is shared by every ActivationWindow. Each constructor
		/// overwrites it, and the database lambdas read its value at query time.
		/// </summary>
		public static long selected_file_id_temp;

		public string machine_id;

		/// <summary>
		/// This is filled on a background task started by the constructor, so it stays null until
		/// EncodeMachineId has run.
		/// </summary>
		public string enc_full_machine_id;

		public string exam_pub_id;

		public ActivationWindow(int selected_file_id)
		{
			dataLayer = new DatalayerClass();
			mainModel = new MainModel();
			machine_id = "no_machine_id";
			base.ShowInTaskbar = false;
			selected_file_id_temp = selected_file_id;
			InitializeComponent();
			// The file's vendor, code, version and description fill the header labels, and its
			// exam id is kept as text for the server call.
			ExamFileViewModel examDetail = mainModel.GetSingleFileDetail(selected_file_id_temp);
			vendor_code_label.Text = examDetail.file_vendor + " " + examDetail.file_code + " (v" + examDetail.file_version + ")";
			exam_desc_label.Text = examDetail.file_desc;
			exam_pub_id = examDetail.file_exam_id.ToString();
			Task.Run(delegate
			{
				EncodeMachineId(examDetail.file_exam_id.ToString());
			});
		}

		/// <summary>
		/// This joins the machine id and exam id with '|' and Base64-encodes the UTF-8 bytes. For
		/// example, "no_machine_id|42" becomes one Base64 string for the alternate activation URL.
		/// If machine_id is null, the field stays unchanged.
		/// </summary>
		private void EncodeMachineId(string exam_pub_id)
		{
			if (machine_id != null)
			{
				string s = null;
				enc_full_machine_id = null;
				s = machine_id + "|" + exam_pub_id;
				enc_full_machine_id = Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
			}
		}

		/// <summary>
		/// The online route. The key must contain '|'. Text before the first '|' is the purchase
		/// key and text between the first and second is the activation key; any further parts are
		/// ignored. For example, "AB12|CD34" gives "AB12" and "CD34". The network work runs on
		/// Task.Run, so the UI thread stays responsive.
		/// </summary>
		private async void activateBtn_Click(object sender, RoutedEventArgs e)
		{
			panelError.Visibility = Visibility.Hidden;
			if (activationKeyTextBox.Text == null || !(activationKeyTextBox.Text != ""))
			{
				connectServerPanel.Visibility = Visibility.Hidden;
				panelError.Visibility = Visibility.Visible;
				panelError.Background = Brushes.Maroon;
				errorLabel.Text = "Please Enter Activation Key";
				return;
			}
			connectServerPanel.Visibility = Visibility.Visible;
			string purchaseKey = null;
			string activationKey = null;
			string exam_file_key = null;
			string[] keyParts = null;
			exam_file_key = activationKeyTextBox.Text.Trim();
			if (exam_file_key.Contains("|"))
			{
				keyParts = exam_file_key.Split('|');
				purchaseKey = keyParts[0];
				activationKey = keyParts[1];
				string ipAddress = await Task.Run(GetLocalIpAddress);
				// A null local IP address is treated as having no connection, and no request is
				// sent.
				if (ipAddress != null)
				{
					// A machine id beginning with "Error:" is shown to the user in a message box
					// instead of being sent.
					if (!machine_id.StartsWith("Error:"))
					{
						string encodedMachineId = Convert.ToBase64String(Encoding.UTF8.GetBytes(machine_id));
						ActivationReturnViewModel item = await Task.Run(() => dataLayer.PostRemoteServer(purchaseKey, activationKey, encodedMachineId, ipAddress, exam_pub_id));
						// A null reply means the server could not be reached. A reply with
						// te_status false carries the server's own message for the banner.
						if (item != null)
						{
							if (item.te_status)
							{
								using (MyDBContext myDBContext = new MyDBContext())
								{
									ExamFile examFile = myDBContext.ExamFile.FirstOrDefault((ExamFile p) => p.file_id == selected_file_id_temp);
									examFile.file_activated = 1;
									examFile.file_purchase_key = purchaseKey;
									examFile.file_activation_key = activationKey;
									examFile.file_activation_key_r = item.te_dec_key;
									examFile.file_account_email = item.te_email;
									// The activation time is stored as the local DateTime.Now tick
									// count, written as a decimal string.
									examFile.file_activated_date = DateTime.Now.Ticks.ToString();
									examFile.file_expiry_date = item.te_expiry;
									myDBContext.SaveChanges();
								}
								connectServerPanel.Visibility = Visibility.Hidden;
								activation_status = item.te_status;
								panelError.Visibility = Visibility.Visible;
								panelError.Background = Brushes.Green;
								errorLabel.Text = item.te_message;
								// The delay keeps the success banner visible before the window
								// closes.
								await Task.Delay(2000);
								Close();
							}
							else
							{
								connectServerPanel.Visibility = Visibility.Hidden;
								panelError.Visibility = Visibility.Visible;
								panelError.Background = Brushes.Maroon;
								errorLabel.Text = item.te_message;
							}
						}
						else
						{
							connectServerPanel.Visibility = Visibility.Hidden;
							panelError.Visibility = Visibility.Visible;
							panelError.Background = Brushes.Maroon;
							errorLabel.Text = "Error 4001 - Unable to connect to activation server, please try again later or contact support.";
						}
					}
					else
					{
						connectServerPanel.Visibility = Visibility.Hidden;
						Xceed.Wpf.Toolkit.MessageBox.Show(machine_id, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
					}
				}
				else
				{
					connectServerPanel.Visibility = Visibility.Hidden;
					panelError.Visibility = Visibility.Visible;
					panelError.Background = Brushes.Maroon;
					errorLabel.Text = "Error 4000 - Unable to connect to activation server, Please check your internet connection";
				}
			}
			else
			{
				connectServerPanel.Visibility = Visibility.Hidden;
				panelError.Visibility = Visibility.Visible;
				panelError.Background = Brushes.Maroon;
				errorLabel.Text = "Invalid Activation Key";
			}
		}

		/// <summary>
		/// This checks only that the key contains '|'. It then opens the vendor page with the whole
		/// key Base64-encoded and the machine token from EncodeMachineId. It writes nothing to the
		/// database.
		/// </summary>
		private void btn_alternate_activate_Click(object sender, RoutedEventArgs e)
		{
			panelError3.Visibility = Visibility.Hidden;
			if (activationKeyTextBox2.Text != null && activationKeyTextBox2.Text != "")
			{
				string activationKey = null;
				string b64_key = null;
				activationKey = activationKeyTextBox2.Text.Trim();
				if (activationKey.Contains('|'))
				{
					b64_key = Convert.ToBase64String(Encoding.UTF8.GetBytes(activationKey));
					Process.Start(new ProcessStartInfo
					{
						FileName = "https://vendor.example/activate_file?k=" + b64_key + "&m=" + enc_full_machine_id,
						UseShellExecute = true
					});
				}
				else
				{
					panelError3.Visibility = Visibility.Visible;
					panelError3.Background = Brushes.Maroon;
					errorLabel3.Text = "Invalid Activation Key";
				}
			}
			else
			{
				panelError3.Visibility = Visibility.Visible;
				panelError3.Background = Brushes.Maroon;
				errorLabel3.Text = "Please Enter Activation Key";
			}
		}

		/// <summary>
		/// The offline master-key route. The text must be Base64 of UTF-8 JSON with the fields ky,
		/// en, ex and em, where ky holds "purchase|activation". Bad Base64 or JSON, a missing
		/// field, a ky without '|', or no matching file row all throw inside the try. Each of these
		/// shows the invalid master key message, and nothing is saved.
		/// </summary>
		private async void activate2Btn_Click(object sender, RoutedEventArgs e)
		{
			panelError2.Visibility = Visibility.Hidden;
			if (textBox_master_key.Text != null && textBox_master_key.Text != "")
			{
				try
				{
					byte[] bytes = Convert.FromBase64String(textBox_master_key.Text.Trim());
					JObject jObject = JObject.Parse(Encoding.UTF8.GetString(bytes).ToString());
					string text = null;
					string[] array = null;
					string text2 = null;
					string text3 = null;
					string email = null;
					text = jObject["ky"].ToString();
					text2 = jObject["en"].ToString();
					text3 = jObject["ex"].ToString();
					email = jObject["em"].ToString();
					array = text.Split('|');
					using (MyDBContext myDBContext = new MyDBContext())
					{
						ExamFile examFile = myDBContext.ExamFile.Where((ExamFile p) => p.file_id == selected_file_id_temp).SingleOrDefault();
						examFile.file_activated = 1;
						examFile.file_purchase_key = array[0];
						examFile.file_activation_key = array[1];
						examFile.file_activation_key_r = text2;
						examFile.file_account_email = email;
						examFile.file_activated_date = DateTime.Now.Ticks.ToString();
						examFile.file_expiry_date = text3;
						myDBContext.SaveChanges();
					}
					panelError2.Visibility = Visibility.Visible;
					panelError2.Background = Brushes.Green;
					errorLabel2.Text = "Activation Successful";
					activation_status = true;
					await Task.Delay(2000);
					Close();
				}
				catch (Exception)
				{
					panelError2.Visibility = Visibility.Visible;
					panelError2.Background = Brushes.Maroon;
					errorLabel2.Text = "Invalid Master key (Make sure your copied the full Master Key)";
				}
			}
			else
			{
				panelError2.Visibility = Visibility.Visible;
				panelError2.Background = Brushes.Maroon;
				errorLabel2.Text = "Please Enter Master Key";
			}
		}

		/// <summary>
		/// This wraps the data layer's lookup so it can be passed to Task.Run as a method group.
		/// </summary>
		private Task<string> GetLocalIpAddress()
		{
			return dataLayer.getLocalIPAddressNew();
		}
	}
}
