using System.IO;
using NorneRio.Class;
using NorneRio.Views;
using Xunit;

namespace NorneRio.Tests
{
    public class PdfWorkerTests
    {
        [Fact]
        public void SplitWritesOnePdfPerSplitNumberPagesOfTheRange()
        {
            using WorkDir dir = new WorkDir();
            TestFiles.Pdf(dir.Input("report.pdf"), TestFiles.PageTexts(12));
            PdfSplit view = new PdfSplit();

            new PdfSplitUser(view, dir.File("report.pdf", 2, 12), dir.OutputDir, 5);

            Assert.True(view.WaitEnd());
            string[] parts = dir.Outputs();
            Assert.Equal(3, parts.Length);
            Assert.Equal(new[] { "Page 2", "Page 3", "Page 4", "Page 5", "Page 6" }, TestFiles.Texts(parts[0]));
            Assert.Single(TestFiles.Texts(parts[2]));
        }
    }
}
