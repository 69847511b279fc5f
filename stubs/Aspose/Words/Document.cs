// Stand-in for Aspose.Words (a paid library that is not served): only the members NorneRio calls. A docx is read
// through DocumentFormat.OpenXml as paragraphs of text on the pages that the file's own page breaks mark; saved as PDF.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Aspose.Words
{
    // Licenses nothing and never throws: without a key the library works as unlicensed.
    public class License
    {
        public void SetLicense(Stream stream)
        {
        }
    }

    public enum ImportFormatMode
    {
        KeepSourceFormatting
    }

    public enum SaveFormat
    {
        Pdf
    }

    public class Document
    {
        // 各页的段落文本
        private readonly List<List<string>> pages = new List<List<string>>();
        // 读文件时: 当前页自上次分页以来还没有文字
        private bool blank;
        private readonly Exception unreadable;

        // 新文档: 一页, 一个空段落
        public Document()
        {
            pages.Add(new List<string> { "" });
        }

        // 分页依据文件中 Word 自己的分页标记: 分页符 w:br w:type="page" (总是另起一页),
        // 段前分页 w:pageBreakBefore, 分节符 (continuous/nextColumn 除外) 和 Word 上次排版记下的
        // w:lastRenderedPageBreak (这三种仅在本页已有文字时另起一页, 以免与分页符重复).
        public Document(string fileName)
        {
            try
            {
                Read(fileName);
            }
            catch (Exception ex)
            {
                // 读不了的文件 (如旧版二进制 .doc) 计为一页, 取页时报错, 转换失败
                unreadable = new NotSupportedException("无法读取文档: " + fileName, ex);
                pages.Clear();
                pages.Add(new List<string>());
            }
        }

        private void Read(string fileName)
        {
            using (WordprocessingDocument word = WordprocessingDocument.Open(fileName, false))
            {
                W.Body body = word.MainDocumentPart.Document.Body;
                List<W.SectionProperties> sections = body.Descendants<W.SectionProperties>().ToList();
                int section = 0;
                bool sectionEnded = false;
                pages.Add(new List<string>());
                blank = true;
                // 文本框的段落在 AlternateContent 中有两份, 只取 Choice 那一份
                foreach (W.Paragraph paragraph in body.Descendants<W.Paragraph>().Where(p => !p.Ancestors<AlternateContentFallback>().Any()))
                {
                    W.ParagraphProperties properties = paragraph.ParagraphProperties;
                    bool breakBefore = properties != null && properties.PageBreakBefore != null
                        && (properties.PageBreakBefore.Val == null || properties.PageBreakBefore.Val.Value);
                    if ((sectionEnded || breakBefore) && !blank)
                        NewPage();
                    sectionEnded = false;

                    StringBuilder text = new StringBuilder();
                    // 段落自己的内容 (文本框里的段落另算)
                    foreach (OpenXmlElement element in paragraph.Descendants().Where(e => e.Ancestors<W.Paragraph>().First() == paragraph))
                    {
                        W.Break br = element as W.Break;
                        if (element is W.Text)
                            text.Append(element.InnerText);
                        else if (element is W.TabChar)
                            text.Append('\t');
                        else if ((br != null && br.Type != null && br.Type.Value == W.BreakValues.Page)
                            || (element is W.LastRenderedPageBreak && !blank))
                        {
                            if (text.Length > 0)
                                pages[pages.Count - 1].Add(text.ToString());
                            text.Clear();
                            NewPage();
                        }
                        if (text.Length > 0)
                            blank = false;
                    }
                    pages[pages.Count - 1].Add(text.ToString());

                    if (properties != null && properties.SectionProperties != null)
                    {
                        section++;
                        W.SectionType type = section < sections.Count ? sections[section].GetFirstChild<W.SectionType>() : null;
                        sectionEnded = type == null || type.Val == null
                            || (type.Val.Value != W.SectionMarkValues.Continuous && type.Val.Value != W.SectionMarkValues.NextColumn);
                    }
                }
            }
        }

        private Document(List<List<string>> pages)
        {
            this.pages = pages;
        }

        private void NewPage()
        {
            pages.Add(new List<string>());
            blank = true;
        }

        /// <summary>
        /// Counts only the pages that the file's break marks make; Aspose.Words counts the pages of
        /// its own layout, so text that overflows a page without a mark is one page here and more
        /// there.
        /// </summary>
        public int PageCount
        {
            get { return pages.Count; }
        }

        // 页码从0开始
        public Document ExtractPages(int index, int count)
        {
            if (unreadable != null)
                throw unreadable;
            return new Document(pages.GetRange(index, count));
        }

        public void RemoveAllChildren()
        {
            pages.Clear();
        }

        // 追加的文档从新的一页开始
        public void AppendDocument(Document srcDoc, ImportFormatMode importFormatMode)
        {
            pages.AddRange(srcDoc.pages);
        }

        /// <summary>
        /// The save format is ignored and only paragraph text is written, one PDF page per entry of
        /// pages; Aspose.Words renders the formatted document, images and tables included.
        /// </summary>
        public void Save(string fileName, SaveFormat saveFormat)
        {
            TextPages.Save(pages, fileName);
        }
    }
}
