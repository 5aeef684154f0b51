/*
 * Plain data records with get/set properties and no logic. One flat record joins an exam file's
 * fields to a saved session's options, score, timer and position, and holds its chosen sections as
 * a list of small section records. A separate record holds a drag-and-drop item's identifiers, a
 * type number and an image string.
 */
using System.Collections.Generic;

namespace CaldaBex
{
    public class SessionExamViewModel
    {
        public long file_id { get; set; }
        public string file_code { get; set; }
        public string file_vendor { get; set; }
        public string file_desc { get; set; }
        public long file_type { get; set; }
        public string file_version { get; set; }
        public long session_exam_id { get; set; }
        /// <summary>
        /// Start, end and save times are plain strings, so this type enforces no date format.
        /// </summary>
        public string session_exam_start_time { get; set; }
        public string session_exam_end_time { get; set; }
        public string session_candidate_name { get; set; }
        /// <summary>
        /// These nullable numbers can hold null, unlike the plain long fields, which default to 0
        /// when unset.
        /// </summary>
        public long? session_passing_score { get; set; }
        public long? session_obtained_score { get; set; }
        public long session_shuffle_options { get; set; }
        public long session_shuffle_questions { get; set; }
        public long? session_timer_on { get; set; }
        public long? session_timer_min { get; set; }
        public long? session_timer_elapsed_min { get; set; }
        public long? session_save { get; set; }
        public long session_take_questions { get; set; }
        public long session_type { get; set; }
        public long session_enable_show_answer_btn { get; set; }
        /// <summary>
        /// The sections exist both as this JSON string and as the typed list below, and nothing in
        /// this type keeps the two in agreement.
        /// </summary>
        public string session_sectiions_json { get; set; }
        public string session_json { get; set; }
        public string session_range { get; set; }
        public long session_index { get; set; }
        public string session_save_time { get; set; }

        /// <summary>
        /// Has no initializer, so it is null until assigned.
        /// </summary>
        public List<SessionSectionsListViewModel> session_selected_sections
        {
            get; set;
        }
    }

    public class SessionSectionsListViewModel
    {
        public string sec_title { get; set; }

        public string sec_questions { get; set; }

        public string sec_unique_id { get; set; }
    }

    public class dragdropmodel
    {
        public string div { get; set; }
        public string div_id { get; set; }
        public int div_type { get; set; }
        public string cropped_base64 { get; set; }
    }
}
