/*
 * Holds one section of an exam with its text, its overview and how many questions of each type it
 * contains.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace CaldaBex
{
    public class XMLSectionViewModel
    {
        public string section_id { get; set; }
        public string section_text { get; set; }
        public string section_overview { get; set; }
        public string section_unique_id { get; set; }
        /// <summary>
        /// All counts are nullable, so a missing count stays null, and nothing here keeps the
        /// per-type counts summing to section_total_q.
        /// </summary>
        public int? section_total_q { get; set; }
        public int? section_total_single_q { get; set; }
        public int? section_total_multiple_q { get; set; }
        public int? section_total_dragdrop_q { get; set; }
        public int? section_total_hotspot_q { get; set; }
        public int? section_total_fillblanks_q { get; set; }
        public int? section_total_simulation_q { get; set; }
    }
}
