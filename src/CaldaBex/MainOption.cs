/*
 * Stores one row of user preferences keyed by option_id: button and shuffle switches, a default
 * candidate name, text size and proxy connection settings.
 */
using System.ComponentModel.DataAnnotations;

namespace CaldaBex
{
    public class MainOption
    {
        [Key]
        public int option_id { get; set; }


        public int option_review_btn { get; set; }
        public int option_prev_btn { get; set; }
        public int option_show_answer_btn { get; set; }
        public int option_pause_btn { get; set; }
        public int option_shuffle_question { get; set; }
        public int option_shuffle_options { get; set; }
        public string option_default_name { get; set; }
        public int option_text_size { get; set; }

        public int option_use_proxy { get; set; }
        public string option_proxy_address { get; set; }
        public string option_proxy_port { get; set; }
        /// <summary>
        /// Among the proxy settings only the protocol may be null, while the port is kept as text
        /// rather than a number.
        /// </summary>
        public int? option_proxy_protocol { get; set; }
        public string option_username { get; set; }
        public string option_password { get; set; }


    }
}
