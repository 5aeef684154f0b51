/*
 * Holds one imported exam file with its content counts, exam details, purchase and activation
 * data, and section data kept as JSON text.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace CaldaBex
{
    public class ExamFileViewModel
    {
        public long file_id { get; set; }
        public string file_name { get; set; }
        public string file_folder_name { get; set; }
        public string file_added_date { get; set; }
        public long file_quesions { get; set; }
        public long file_sections { get; set; }
        public string file_version { get; set; }
        public string file_code { get; set; }
        public string file_vendor { get; set; }
        public string file_desc { get; set; }
        public long file_type { get; set; }
        /// <summary>
        /// file_type_s and file_activated_s are string fields beside the numeric file_type and
        /// file_activated, and nothing in this class keeps each pair in step.
        /// </summary>
        public string file_type_s { get; set; }
        public long file_activated { get; set; }
        public string file_activated_s { get; set; }
        public string file_purchase_key { get; set; }
        public string file_account_email { get; set; }
        public string file_activation_key { get; set; }
        public string file_activation_key_r { get; set; }
        public string file_buy_link { get; set; }
        /// <summary>
        /// Dates are held as strings, and file_expiry_date_temp is a separate nullable DateTime
        /// that this class never fills from file_expiry_date.
        /// </summary>
        public string file_expiry_date { get; set; }
        public string file_activated_date { get; set; }
        public long file_exam_id { get; set; }
        public string file_section_json { get; set; }
        public DateTime? file_expiry_date_temp { get; set; }
    }
}
