/*
 * Names for the start codes the exam window reads from GlobalVar.start_detail and for its
 * review_mode: from_window_global (0 a new session, 1 a review from the result window,
 * 2 a saved session resumed) and the review filters 0-5.
 */
namespace CaldaBex
{
    public static class MyEnums
    {
        public enum Scratch { Yes = 0, Review = 1, Revise = 2 }

        public enum ReviewType { Full = 0, Incomplete = 1, Marked = 2, Reviewed = 3, Incorrect = 4, Correct = 5 }

        public enum ReviewMode { Full = 0, Incomplete = 1, Marked = 2, Reviewed = 3, Incorrect = 4, Correct = 5 }
    }
}
