// Stand-in for Aspose.Slides (a paid library that is not served): only the members NorneRio calls. A pptx is read
// through DocumentFormat.OpenXml as the text of each slide in slide order; saved as PDF, a page per slide.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace Aspose.Slides
{
    // Licenses nothing and never throws: without a key the library works as unlicensed.
    public class License
    {
        public void SetLicense(Stream stream)
        {
        }
    }

    public class Presentation : IDisposable
    {
        public SlideCollection Slides { get; private set; }

        // 新演示文稿: 一张空白幻灯片
        public Presentation()
        {
            Slides = new SlideCollection();
            Slides.slides.Add(new Slide(new List<string>()));
        }

        /// <summary>
        /// Aspose.Slides also opens binary .ppt files; here anything that OpenXml cannot open as a
        /// pptx falls into the catch below.
        /// </summary>
        public Presentation(string file)
        {
            Slides = new SlideCollection();
            try
            {
                Read(file);
            }
            catch (Exception ex)
            {
                // 读不了的文件 (如旧版二进制 .ppt) 计为一张幻灯片, 取幻灯片时报错, 转换失败
                Slides.unreadable = new NotSupportedException("无法读取演示文稿: " + file, ex);
                Slides.slides.Clear();
                Slides.slides.Add(new Slide(new List<string>()));
            }
        }

        private void Read(string file)
        {
            using (PresentationDocument pptx = PresentationDocument.Open(file, false))
            {
                PresentationPart part = pptx.PresentationPart;
                foreach (P.SlideId id in part.Presentation.SlideIdList.Elements<P.SlideId>())
                {
                    SlidePart slidePart = (SlidePart)part.GetPartById(id.RelationshipId);
                    // 幻灯片上每个段落一行
                    List<string> lines = slidePart.Slide.Descendants<A.Paragraph>()
                        .Select(paragraph => string.Concat(paragraph.Descendants<A.Text>().Select(text => text.Text))).ToList();
                    Slides.slides.Add(new Slide(lines));
                }
            }
        }

        /// <summary>
        /// The format argument is ignored, and only each slide's text is written, one PDF page per
        /// slide; Aspose.Slides saves in the SaveFormat given, with the slides' shapes and layout.
        /// </summary>
        public void Save(string fname, Export.SaveFormat format)
        {
            TextPages.Save(Slides.slides.Select(slide => slide.lines).ToList(), fname);
        }

        public void Dispose()
        {
        }
    }

    public class SlideCollection
    {
        internal readonly List<Slide> slides = new List<Slide>();
        internal Exception unreadable;

        internal SlideCollection()
        {
        }

        public int Count
        {
            get { return slides.Count; }
        }

        // 从0开始
        public Slide this[int index]
        {
            get
            {
                if (unreadable != null)
                    throw unreadable;
                return slides[index];
            }
        }

        public void RemoveAt(int index)
        {
            slides.RemoveAt(index);
        }

        public Slide AddClone(Slide sourceSlide)
        {
            Slide slide = new Slide(new List<string>(sourceSlide.lines));
            slides.Add(slide);
            return slide;
        }
    }

    public class Slide
    {
        internal readonly List<string> lines;

        internal Slide(List<string> lines)
        {
            this.lines = lines;
        }
    }
}
