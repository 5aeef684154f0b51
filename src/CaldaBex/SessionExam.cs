/*
 * Describes one stored practice session as an Entity Framework Core entity: a primary key, start,
 * end and save times kept as strings, score and timer columns, JSON text fields, and a foreign key
 * tying the session to one exam file.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace CaldaBex
{
    public class SessionExam
    {
        [Key]
        public int session_exam_id { get; set; }
        public string session_exam_start_time { get; set; }
        public string session_exam_end_time { get; set; }
        public string session_candidate_name { get; set; }
        /// <summary>
        /// The nullable columns here and below may hold no value, so readers must check HasValue
        /// before using them.
        /// </summary>
        public int? session_passing_score { get; set; }
        public int? session_obtained_score { get; set; }
        public int session_take_questions { get; set; }
        public int session_shuffle_options { get; set; }
        public int session_shuffle_questions { get; set; }
        public int? session_timer_on { get; set; }
        public int? session_timer_min { get; set; }
        public int? session_timer_elapsed_min { get; set; }
        public int? session_save { get; set; }
        public string session_save_time { get; set; }
        public int session_type { get; set; }
        public int session_ended { get; set; }
        public int session_enable_show_answer_btn { get; set; }
        public string session_json { get; set; }
        public string session_sectiions_json { get; set; }
        public int session_index { get; set; }

        public int file_id { get; set; }


        /// <summary>
        /// The navigation is resolved through the file_id column; being virtual lets Entity
        /// Framework Core substitute a lazy-loading proxy when proxies are enabled.
        /// </summary>
        [ForeignKey("file_id")]
        public virtual ExamFile ExamFile { get; set; }





    }

}
