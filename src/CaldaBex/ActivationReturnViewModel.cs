/*
 * Holds the reply to an activation request: a status flag, a message, a key, an email and an
 * expiry kept as a string.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace CaldaBex
{
    public class ActivationReturnViewModel
    {
        public bool te_status { get; set; }
        public string te_message { get; set; }
        public string te_dec_key { get; set; }
        public string te_email { get; set; }
        public string te_expiry { get; set; }
    }
}
