/*
 * Holds the details of one exam, from its code and vendor to its question total and case study
 * counts.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace CaldaBex
{
    public class XMLExamDetailViewModel
    {
        public string exam_code { get; set; }
        public string exam_vendor { get; set; }
        public string exam_desc { get; set; }
        public string exam_version { get; set; }
        public string exam_date { get; set; }
        public int exam_total_questions { get; set; }
        public int exam_type { get; set; }
        /// <summary>
        /// Two exam ids sit side by side, dbExamId as a long and nExamId as a string, and nothing
        /// here links their values.
        /// </summary>
        public long dbExamId { get; set; }
        public string nExamId { get; set; }
        public string nExamLink { get; set; }
        public string source { get; set; }
        public int? case_studies { get; set; }
        public int? case_studies_q { get; set; }
    }
}
