/*
 * Display row holding a section's title, questions and unique id, each as a string.
 */
namespace CaldaBex
{
    public class SectionsListViewModel
    {
        public string sec_title { get; set; }
        public string sec_questions { get; set; }
        public string sec_unique_id { get; set; }
 

    }
}
