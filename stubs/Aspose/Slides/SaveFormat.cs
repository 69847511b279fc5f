// Stand-in for Aspose.Slides.Export.SaveFormat (see Slides/Presentation.cs).
namespace Aspose.Slides.Export
{
    public enum SaveFormat
    {
        /// <summary>
        /// Only Pdf here; Aspose's SaveFormat has many more formats.
        /// </summary>
        Pdf
    }
}
