// Stand-in for SynoRio.DRS.Business.Web.report.DocumentPageSplitter (another code base of the maker's, not at hand):
// one page of a Word document as a document of its own, over Aspose.Words' public members.
using Aspose.Words;
using Aspose.Words.Layout;

namespace SynoRio.DRS.Business.Web.report
{
    public class DocumentPageSplitter
    {
        private readonly LayoutCollector collector;

        public DocumentPageSplitter(LayoutCollector collector)
        {
            this.collector = collector;
        }

        // 页码从1开始
        public Document GetDocumentOfPage(int pageIndex)
        {
            return collector.Document.ExtractPages(pageIndex - 1, 1);
        }
    }
}
