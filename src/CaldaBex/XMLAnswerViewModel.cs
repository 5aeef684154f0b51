/*
 * Holds one answer option and the user's response to it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace CaldaBex
{
    public class XMLAnswerViewModel
    {
        public int? answer_id { get; set; }
        public string answer_html { get; set; }
        public string answer_unique_id { get; set; }
        /// <summary>
        /// Correctness is a nullable int here, but the user's mark is a nullable bool, and either
        /// may be null.
        /// </summary>
        public int? answer_correct { get; set; }
        public bool? answer_user_correct { get; set; }
        public string answer_user_map { get; set; }
    }
}
