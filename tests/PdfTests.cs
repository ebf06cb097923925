/*
 * Checks DocReviewer's page operations on real PDFs made in a fresh temporary folder per test,
 * where each blank page's width tells it apart so page order can be read back. Pdf writes such a
 * fixture and Widths lists a file's widths in order. Each test expects the original document file
 * to stay untouched while the medium is pointed at a .pdf.tmp working file, and a second call to
 * reuse that file. xUnit calls Dispose after every test, which deletes the folder.
 */
using CECommon.Structures;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace CEActDocReview.Tests;

/// <summary>Cutting, pasting, splitting and merging a document's PDF pages.</summary>
public sealed class PdfTests : IDisposable
{
    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    /// <summary>
    /// A null progress sink is enough for the page operations these tests call.
    /// </summary>
    readonly DocReviewer reviewer = new(null, 1, CancellationToken.None);

    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>A PDF of blank pages, told apart by their widths.</summary>
    string Pdf(string name, params int[] widths)
    {
        using var doc = new PdfDocument();
        foreach (var width in widths)
            doc.AddPage().Width = PdfSharp.Drawing.XUnit.FromPoint(width);
        var file = Path.Combine(folder, name);
        doc.Save(file);
        return file;
    }

    static int[] Widths(string file)
    {
        using var doc = PdfReader.Open(file, PdfDocumentOpenMode.Import);
        return doc.Pages.Cast<PdfPage>().Select(p => (int)p.Width.Point).ToArray();
    }

    [Fact]
    public void CutPagePastedElsewhereMovesIt()
    {
        var original = Pdf("doc.pdf", 100, 200, 300, 400, 500);
        var medium = new Medium { FileName = original };

        var pageFile = reviewer.UpdateDocumentPdf(medium, 0, "");

        Assert.EndsWith(".pdf.tmp", medium.FileName);
        Assert.Equal(Path.Combine(folder, "tmpPage"), pageFile);
        Assert.Equal([100], Widths(pageFile));
        Assert.Equal([200, 300, 400, 500], Widths(medium.FileName));
        Assert.Equal([100, 200, 300, 400, 500], Widths(original));

        var cut = medium.FileName;
        // Index 2 of [200, 300, 400, 500] puts the pasted 100 third, in the same working file.
        reviewer.UpdateDocumentPdf(medium, 2, pageFile);

        Assert.Equal(cut, medium.FileName);
        Assert.Equal([200, 300, 100, 400, 500], Widths(cut));
        Assert.False(File.Exists(pageFile));
        // Only doc.pdf and the working copy remain, because pasting consumes the page file.
        Assert.Equal(2, Directory.GetFiles(folder).Length);
    }

    [Fact]
    public void SplitKeepsTheFirstPagesAndMovesTheRestToANewFile()
    {
        var original = Pdf("doc.pdf", 100, 200, 300, 400, 500);
        var medium = new Medium { FileName = original };
        var split = new Medium();

        reviewer.SplitDocumentPdf(medium, split, 2);

        Assert.Equal([100, 200], Widths(medium.FileName));
        Assert.Equal([300, 400, 500], Widths(split.FileName));
        Assert.Equal([100, 200, 300, 400, 500], Widths(original));

        var kept = medium.FileName;
        // A second split edits the working file in place.
        reviewer.SplitDocumentPdf(medium, split, 1);

        Assert.Equal(kept, medium.FileName);
        Assert.Equal([100], Widths(kept));
        Assert.Equal([200], Widths(split.FileName));
    }

    [Fact]
    public void MergeAppendsThePagesAndDeletesOnlyAWorkingFile()
    {
        var original = Pdf("a.pdf", 100, 200);
        var medium = new Medium { FileName = original };
        var working = new Medium { FileName = Pdf("b.pdf.tmp", 300) };

        reviewer.MergeDocumentPdf(medium, working);

        // The merge result is named after a.pdf with _m and .pdf.tmp added.
        Assert.Equal(Path.Combine(folder, "a_m.pdf.tmp"), medium.FileName);
        Assert.Equal([100, 200, 300], Widths(medium.FileName));
        Assert.Equal([100, 200], Widths(original));
        Assert.False(File.Exists(working.FileName));

        var kept = new Medium { FileName = Pdf("c.pdf", 400) };
        // Merging into the working file keeps its name, and a plain .pdf source is not deleted.
        reviewer.MergeDocumentPdf(medium, kept);

        Assert.Equal(Path.Combine(folder, "a_m.pdf.tmp"), medium.FileName);
        Assert.Equal([100, 200, 300, 400], Widths(medium.FileName));
        Assert.True(File.Exists(kept.FileName));
    }
}
