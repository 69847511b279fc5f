/*
 * A plain record for one file: a sequence number, name, path, size text, total page count, and a
 * start and end page. Every field is settable, and the constructor fills all of them at once.
 */
using System;

namespace NorneRio.DataModel
{
    public class UserFileInfo
    {
        public int seq { get; set; }
        public String fileName { get; set; }
        public String filePath { get; set; }
        /// <summary>
        /// Holds text rather than a number, so sizes must be parsed before they can be summed or
        /// compared.
        /// </summary>
        public String filesize { get; set; }
        public int pageCount { get; set; }
        public int startPage { get; set; }
        public int endPage { get; set; }

        public UserFileInfo(int seq, String fileName, String filePath, String filesize, int pageCount, int startPage, int endPage)
        {
            this.seq = seq;
            this.fileName = fileName;
            this.filePath = filePath;
            this.filesize = filesize;
            this.pageCount = pageCount;
            this.startPage = startPage;
            this.endPage = endPage;
        }
    }
}
