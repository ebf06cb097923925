// Replacement for the paid Aspose.Pdf: the Document, PageCollection and Page members that the
// document-review activity calls, handing on to PDFsharp.
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Aspose.Pdf
{
    public class Document : IDisposable
    {
        readonly PdfDocument source;

        public Document()
        {
        }

        public Document(string file)
        {
            source = PdfReader.Open(file, PdfDocumentOpenMode.Import);
            foreach (var page in source.Pages)
                Pages.Add(new Page(page));
        }

        public PageCollection Pages { get; } = new();

        /// <summary>Writes a new PDF holding the pages in their current order.</summary>
        public void Save(string file)
        {
            using var output = new PdfDocument();
            foreach (var page in Pages)
                output.AddPage(page.PdfPage);
            output.Save(file);
        }

        public void Dispose() => source?.Dispose();
    }

    public class Page
    {
        internal Page(PdfPage pdfPage) => PdfPage = pdfPage;

        internal PdfPage PdfPage { get; }
    }

    /// <summary>Pages numbered from one.</summary>
    public class PageCollection : IEnumerable<Page>
    {
        readonly List<Page> pages = [];

        public Page this[int pageNumber] => pages[pageNumber - 1];

        public int Count => pages.Count;

        public void Add(Page page) => pages.Add(page);

        public void Insert(int pageNumber, Page page) => pages.Insert(pageNumber - 1, page);

        public void Delete(int pageNumber) => pages.RemoveAt(pageNumber - 1);

        public IEnumerator<Page> GetEnumerator() => pages.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
