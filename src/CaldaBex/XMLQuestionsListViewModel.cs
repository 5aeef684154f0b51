/*
 * Holds one question with its answers, the user's state and notes, with each answer kept as an
 * XMLAnswerViewModel in the XMLAnswer list.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;

namespace CaldaBex
{
    public class XMLQuestionsListViewModel
    {
        public int? question_id { get; set; }
        public string question_html { get; set; }
        public string question_html_temp { get; set; }
        public string question_topic_unique_id { get; set; }
        public string question_unique_id { get; set; }
        public string question_answer { get; set; }
        public int? question_type { get; set; }
        public string question_explaination { get; set; }
        public string question_map { get; set; }
        public string question_map_user { get; set; }
        public string question_status { get; set; }
        /// <summary>
        /// The nullable flags can hold true, false or null, while question_answered and
        /// question_user_answer_correct are plain bools that start as false.
        /// </summary>
        public bool? question_simulation { get; set; }
        public bool? question_marked { get; set; }
        public bool question_answered { get; set; }
        public bool question_user_answer_correct { get; set; }
        public string question_comment { get; set; }
        public bool? question_noted { get; set; }
        /// <summary>
        /// May be null, so code must check it before iterating the answers.
        /// </summary>
        public List<XMLAnswerViewModel>? XMLAnswer { get; set; }
    }
}
