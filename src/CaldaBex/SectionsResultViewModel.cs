/*
 * Display row with a section's title, questions and sec_prec, all stored as strings.
 */
namespace CaldaBex
{
    public class SectionsResultViewModel
    {
        public string sec_title { get; set; }
        public string sec_questions { get; set; }
        public string sec_prec { get; set; }


    }
}
