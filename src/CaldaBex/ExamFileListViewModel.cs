/*
 * Defines two display rows for exam file lists, each filled once through its constructor, which
 * copies every argument into the matching property. ExamFileListViewModel carries a questions
 * value, while ExamFileDemoListViewModel carries a link and a buy value instead.
 */
namespace CaldaBex
{
  public class ExamFileListViewModel
    {
        /// <summary>
        /// Every argument is a positional string, so swapping fileVersion and fileId at a call site
        /// still compiles but fills the wrong properties.
        /// </summary>
        public ExamFileListViewModel(string fileDetail, string fileQuestions, string fileVersion, string fileId, string fileDesc,string fileVersionDesc)
        {
            this.fileDetail = fileDetail;
            this.fileQuestions = fileQuestions;
            this.fileVersion = fileVersion;
            this.fileId = fileId;
            this.fileDesc = fileDesc;
            this.fileVersionDesc = fileVersionDesc;
        }

        public string fileDetail { get; set; }
        public string fileQuestions { get; set; }
        public string fileVersion { get; set; }
        public string fileId { get; set; }
        public string fileDesc { get; set; }
        public string fileVersionDesc { get; set; }

    }
  public class ExamFileDemoListViewModel
    {
        /// <summary>
        /// The same ordering rule applies here, with fileLink in second place and fileBuy appended
        /// last.
        /// </summary>
        public ExamFileDemoListViewModel(string fileDetail, string fileLink, string fileVersion, string fileId, string fileDesc,string fileVersionDesc, string fileBuy)
        {
            this.fileDetail = fileDetail;
            this.fileLink = fileLink;
            this.fileVersion = fileVersion;
            this.fileId = fileId;
            this.fileDesc = fileDesc;
            this.fileVersionDesc = fileVersionDesc;
            this.fileBuy = fileBuy;
        }

        public string fileDetail { get; set; }
        public string fileLink { get; set; }
        public string fileVersion { get; set; }
        public string fileId { get; set; }
        public string fileDesc { get; set; }
        public string fileVersionDesc { get; set; }
        public string fileBuy { get; set; }



    }
}
