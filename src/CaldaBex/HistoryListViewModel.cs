/*
 * Display row for one past attempt, with every field, including the scores, grade and session id,
 * held as a string, so any numeric comparison or formatting has to happen outside this class.
 */
namespace CaldaBex
{
    public class HistoryListViewModel
    {
        public string history_date { get; set; }
        public string history_time { get; set; }
        public string history_candidate { get; set; }
        public string history_code { get; set; }
        public string history_code_desc { get; set; }
        public string history_score { get; set; }
        public string history_passing_score { get; set; }
        public string history_grade { get; set; }
        public string history_session_id { get; set; }
        public string history_questions { get; set; }


    }
}
