/*
 * Holds two ints recording the window the user came from and the active review mode.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

namespace CaldaBex
{
    public class WindowsViewModel
    {
        public int from_window_global  { get; set; }
        public int review_type_global  { get; set; }
    }
}
