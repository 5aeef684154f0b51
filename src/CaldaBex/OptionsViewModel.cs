/*
 * Holds one user-options record as plain properties: button and shuffle choices, a default name,
 * text size, proxy settings and account details.
 */
namespace CaldaBex
{
    public class OptionsViewModel
    {
        public long option_id { get; set; }
        public long option_review_btn { get; set; }
        public long option_prev_btn { get; set; }
        public long option_show_answer_btn { get; set; }
        public long option_pause_btn { get; set; }
        public long option_shuffle_question { get; set; }
        public long option_shuffle_options { get; set; }
        public string option_default_name { get; set; }
        public long option_text_size { get; set; }
        /// <summary>
        /// On/off choices are long numbers, so this type does not reject values other than 0 and 1.
        /// </summary>
        public long option_use_proxy { get; set; }
        public string option_proxy_address { get; set; }
        public string option_proxy_port { get; set; }
        /// <summary>
        /// Unlike the other numeric options, this one can be null instead of defaulting to 0.
        /// </summary>
        public long? option_proxy_protocol { get; set; }
        public string option_username { get; set; }
        public string option_password { get; set; }
    }
}
