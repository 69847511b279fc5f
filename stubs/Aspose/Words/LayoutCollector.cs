// Stand-in for Aspose.Words.Layout.LayoutCollector: the document whose pages are asked for (see Words/Document.cs).
namespace Aspose.Words.Layout
{
    /// <summary>
    /// Holds the document only; Aspose's LayoutCollector also answers page queries such as
    /// GetStartPageIndex.
    /// </summary>
    public class LayoutCollector
    {
        public LayoutCollector(Document doc)
        {
            Document = doc;
        }

        public Document Document { get; set; }
    }
}
