/*
 * Keeps one question's answer state in strings; IsEnabled starts true for every new instance.
 */
namespace CaldaBex
{
    class Questions
    {
        public int question { get; set; }
        public string answer { get; set; }
        public string marked { get; set; }
        public string q_id { get; set; }
        public string q_correct{ get; set; }
        public string noted { get; set; }
        public bool IsEnabled { get; set; } = true;
    }
}
