/*
 * Entity Framework Core entity describing one imported exam file: its identity, question and
 * section counts, version, vendor, code and description, plus purchase and activation fields. The
 * sessions screen finds it through the file_id a saved session stores and uses file_folder_name to
 * locate the encrypted exam file on disk.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Task = System.Threading.Tasks.Task;
using System.ComponentModel.Design.Serialization;
using Microsoft.EntityFrameworkCore.Metadata.Conventions;
using DotNetBrowser.Engine;

namespace CaldaBex
{
    public class ExamFile
    {
        /// <summary>
        /// Primary key, and the value a session's file_id is matched against when load_xml calls
        /// GetSingleFileDetail.
        /// </summary>
        [Key]
        public int file_id { get; set; }

        public int file_exam_id { get; set; }
        public string? file_name { get; set; }
        /// <summary>
        /// Appended under the engine's files folder, and the result must exist as a file for a
        /// session to resume.
        /// </summary>
        public string? file_folder_name { get; set; }
        public string? file_added_date { get; set; }
        public int file_quesions { get; set; }
        public int file_sections { get; set; }
        public string? file_version { get; set; }
        public string? file_code { get; set; }
        public string? file_vendor { get; set; }
        public string? file_desc { get; set; }
        public int file_type { get; set; }
        public int file_activated { get; set; }
        public string? file_purchase_key { get; set; }
        public string? file_account_email { get; set; }
        public string? file_activation_key { get; set; }
        public string? file_activation_key_r { get; set; }
        public string? file_activated_date { get; set; }
        public string? file_expiry_date { get; set; }
        public string? file_buy_link { get; set; }
        public string? file_section_json { get; set; }
    }
}
