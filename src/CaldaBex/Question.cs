/*
 * Plain records for a loaded exam's topics, questions and answers, linked only by matching string
 * ids: questions carry an nTopicId and answers carry an nQuestionId.
 */
namespace CaldaBex
{
    public class TopicsList
    {
        public string nTopicId { get; set; }
        public string sDescription { get; set; }
        public string nTopicNum { get; set; }
        public string nTopicContent { get; set; }
        public string nTopiUniqueId { get; set; }
        public int? nTopicTotalQ { get; set; }
    }

    public class QuestionsList
    {
        public string qtype { get; set; }

        public string qstatus { get; set; }

        public string nQuestionId { get; set; }

        public int? nQuestionNum { get; set; }

        public string nTopicId { get; set; }

        public string qContent { get; set; }

        public string qExplanation { get; set; }
    }

    public class AnswersList
    {
        public string qAnswerContent { get; set; }

        /// <summary>
        /// Nullable, so an answer can leave this value unset; the same holds for selectedCorrect.
        /// </summary>
        public int? qCorrect { get; set; }

        /// <summary>
        /// The two id fields have different types, and this type does not tie AnswerId to
        /// aAnswerId.
        /// </summary>
        public int? AnswerId { get; set; }

        public string aAnswerId { get; set; }

        public string nQuestionId { get; set; }

        public bool? selectedCorrect { get; set; }
    }
}
