/*
 * Shared helpers the windows, the model and the exam parser call: the .calmevel file and the two
 * string ciphers, date conversions, small text rules (answer letters, zoom levels, section
 * percentages), the program's version and browser licence key, and the vendor service (update
 * check, activation and the launch validity check).
 *
 * A .calmevel file holds the exam XML passed through EncryptString. Both cipher pairs are AES-GCM
 * with a key derived in code, written as Base64 of nonce, tag and ciphertext. DecryptString
 * answers the literal "error" on any failure; decrpt_xml_file answers text starting "Error:".
 *
 * Settings come from the environment: CALMEVEL_SERVER is the vendor service's base address
 * (default https://vendor.example/), CALMEVEL_BROWSER_KEY the browser library's licence key.
 * The vendor calls return null when the service cannot be reached or answers anything unusable.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CaldaBex
{
    public class DatalayerClass
    {
        private static readonly byte[] FileKey = SHA256.HashData(Encoding.UTF8.GetBytes("CaldaBex exam file key"));

        private static readonly byte[] SettingKey = SHA256.HashData(Encoding.UTF8.GetBytes("CaldaBex settings key"));

        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };

        #region Exam file and ciphers

        /// <summary>
        /// Reads a .calmevel file and returns its exam XML, or text starting "Error:" when the
        /// file cannot be read or decrypted.
        /// </summary>
        public async Task<string> decrpt_xml_file(string path)
        {
            try
            {
                return xml_from_file_text(await File.ReadAllTextAsync(path));
            }
            catch (Exception ex)
            {
                return "Error: " + ex.Message;
            }
        }

        public string decrpt_xml_file_sync(string path)
        {
            try
            {
                return xml_from_file_text(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                return "Error: " + ex.Message;
            }
        }

        private string xml_from_file_text(string text)
        {
            string xml = DecryptString(text);
            return xml == "error" ? "Error: the exam file is damaged or not an exam file" : xml;
        }

        public string EncryptString(string text)
        {
            return Seal(FileKey, text);
        }

        /// <summary>Returns the literal "error" when the text cannot be decrypted, null included.</summary>
        public string DecryptString(string text)
        {
            return Open(FileKey, text) ?? "error";
        }

        /// <summary>The second cipher: the proxy password and the older expiry form.</summary>
        public string Encrypted(string text)
        {
            return Seal(SettingKey, text);
        }

        /// <summary>Returns an empty string when the text cannot be decrypted, null included.</summary>
        public string Decrypted(string text)
        {
            return Open(SettingKey, text) ?? "";
        }

        private static string Seal(byte[] key, string text)
        {
            try
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] sealedBytes = new byte[12 + 16 + plain.Length];
                Span<byte> nonce = sealedBytes.AsSpan(0, 12);
                RandomNumberGenerator.Fill(nonce);
                using (AesGcm aes = new AesGcm(key, 16))
                {
                    aes.Encrypt(nonce, plain, sealedBytes.AsSpan(28), sealedBytes.AsSpan(12, 16));
                }
                return Convert.ToBase64String(sealedBytes);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static string Open(byte[] key, string text)
        {
            try
            {
                byte[] sealedBytes = Convert.FromBase64String(text);
                byte[] plain = new byte[sealedBytes.Length - 28];
                using (AesGcm aes = new AesGcm(key, 16))
                {
                    aes.Decrypt(sealedBytes.AsSpan(0, 12), sealedBytes.AsSpan(28), sealedBytes.AsSpan(12, 16), plain);
                }
                return Encoding.UTF8.GetString(plain);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion

        #region Dates

        /// <summary>
        /// Every stored date is DateTime.Now.Ticks written as text, so the value is taken as ticks.
        /// </summary>
        public DateTime UnixTimeStampToDateTime(long unixTimeStamp)
        {
            return new DateTime(unixTimeStamp);
        }

        /// <summary>
        /// Reads the older date text (a date written as text, before dates were stored as ticks).
        /// Item1 is the date, DateTime.MinValue when the text is null or not a date; Item2 says
        /// whether it was read.
        /// </summary>
        public Tuple<DateTime, bool> fix_time(string date_text)
        {
            DateTime date;
            bool ok = DateTime.TryParse(date_text, out date);
            return Tuple.Create(ok ? date : DateTime.MinValue, ok);
        }

        #endregion

        #region Program

        /// <summary>A new stem for a stored copy's file name.</summary>
        public string get_unique_string()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>The program's version as three numbers, "1.0.0", the form the update check compares.</summary>
        public string Get_Current_Version()
        {
            return typeof(DatalayerClass).Assembly.GetName().Version.ToString(3);
        }

        /// <summary>The browser library's licence key, empty when CALMEVEL_BROWSER_KEY is unset.</summary>
        public string dnb_lic()
        {
            return Environment.GetEnvironmentVariable("CALMEVEL_BROWSER_KEY") ?? "";
        }

        #endregion

        #region Text rules

        /// <summary>The letter of an answer by its 0-based position: 0 gives "A".</summary>
        public string getAlphabet(int index)
        {
            return ((char)('A' + index)).ToString();
        }

        /// <summary>
        /// The browser zoom for the Options window's text size: a percentage, or one of the older
        /// sizes 9, 11, 13 and 15 (90%, 100%, 110% and 125%); anything else is 100%.
        /// </summary>
        public DotNetBrowser.Zoom.Level GetLevel(int text_size)
        {
            switch (text_size)
            {
                case 67: return DotNetBrowser.Zoom.Level.P67;
                case 75: return DotNetBrowser.Zoom.Level.P75;
                case 9:
                case 90: return DotNetBrowser.Zoom.Level.P90;
                case 11:
                case 100: return DotNetBrowser.Zoom.Level.P100;
                case 13:
                case 110: return DotNetBrowser.Zoom.Level.P110;
                case 15:
                case 125: return DotNetBrowser.Zoom.Level.P125;
                case 150: return DotNetBrowser.Zoom.Level.P150;
                default: return DotNetBrowser.Zoom.Level.P100;
            }
        }

        /// <summary>
        /// A section's percent correct, rounded as the result window rounds it (2 of 3 gives 67);
        /// a section with no questions gives 0.
        /// </summary>
        public long calculate_topic_prec(int total, int correct)
        {
            if (total == 0)
            {
                return 0;
            }
            return (long)Math.Round(100.0 * correct / total);
        }

        #endregion

        #region Vendor service

        private static Uri ServerUri(string path)
        {
            string server = Environment.GetEnvironmentVariable("CALMEVEL_SERVER");
            return new Uri(new Uri(string.IsNullOrEmpty(server) ? "https://vendor.example/" : server), path);
        }

        /// <summary>Sends a request and returns the reply text, or null on any failure.</summary>
        private static string Send(HttpMethod method, string path, string json)
        {
            try
            {
                using (HttpRequestMessage request = new HttpRequestMessage(method, ServerUri(path)))
                {
                    if (json != null)
                    {
                        request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                    }
                    using (HttpResponseMessage response = Client.SendAsync(request).GetAwaiter().GetResult())
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            return null;
                        }
                        return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The latest version the vendor service offers, or null.</summary>
        public string checkUpdate()
        {
            try
            {
                string reply = Send(HttpMethod.Get, "version", null);
                return reply == null ? null : (string)JObject.Parse(reply)["version"];
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Online activation of a premium file; null when the service cannot be reached.</summary>
        public ActivationReturnViewModel PostRemoteServer(string purchase_key, string activation_key, string machine_id, string ip_address, string exam_id)
        {
            try
            {
                string json = new JObject(
                    new JProperty("purchase_key", purchase_key),
                    new JProperty("activation_key", activation_key),
                    new JProperty("machine_id", machine_id),
                    new JProperty("ip_address", ip_address),
                    new JProperty("exam_id", exam_id)).ToString();
                string reply = Send(HttpMethod.Post, "activate", json);
                return reply == null ? null : JsonConvert.DeserializeObject<ActivationReturnViewModel>(reply);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Sends {"files":[{file_id, file_purchase_key, te_status}]} and returns the service's
        /// verdict for each file, or null.
        /// </summary>
        public List<FileValidViewModel> CheckActivationValidity(string json)
        {
            try
            {
                string reply = Send(HttpMethod.Post, "validate", json);
                return reply == null ? null : JsonConvert.DeserializeObject<List<FileValidViewModel>>(reply);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>This machine's IPv4 address, or null when there is no network.</summary>
        public async Task<string> getLocalIPAddressNew()
        {
            try
            {
                if (!NetworkInterface.GetIsNetworkAvailable())
                {
                    return null;
                }
                IPAddress[] addresses = await Dns.GetHostAddressesAsync(Dns.GetHostName());
                return addresses.FirstOrDefault(p => p.AddressFamily == AddressFamily.InterNetwork)?.ToString();
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
