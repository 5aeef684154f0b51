/*
 * Pairs a file id and purchase key with a status flag recording whether the file was found valid.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace CaldaBex
{
    public class FileValidViewModel
    {
        public long file_id { get; set; }
        public string file_purchase_key { get; set; }
        public bool te_status { get; set; }
    }
}
