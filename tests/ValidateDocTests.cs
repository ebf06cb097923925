/*
 * Tests how DocReviewSettings.ValidateDoc judges a document against its matching review field:
 * unclassified types, classification confidence, required confirmation, page range and the
 * external process. The review result goes into IsDocReviewValid and DocReviewErrDesc. The return
 * value follows the external process alone.
 */
using CEActDocReview.Settings;
using CECommon;
using CECommon.Structures;
using System.Linq;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CEActDocReview.Tests;

/// <summary>The document rules of DocReviewSettings.ValidateDoc.</summary>
public class ValidateDocTests
{
    /// <summary>
    /// The confidence errors below quote this field's 80, so a document typed invoice is matched to
    /// the field named Documents &gt; Invoice.
    /// </summary>
    static DocReviewSettings Profile(bool isConfirm = false, int maxPages = 3) => new()
    {
        DocReviewFields = [new DocReviewField { Name = "Documents > Invoice", MinConfidence = 80, MinPages = 1, MaxPages = maxPages, IsConfirm = isConfirm }]
    };

    /// <summary>
    /// The defaults pass every rule of Profile(): confidence 90 is at least 80, and 2 pages fall
    /// within 1 to 3. Pages is the number of ValidationPages in a single medium.
    /// </summary>
    static WorkflowDocument Doc(string type = "invoice", int conf = 90, bool? confirmed = null, int pages = 2, bool external = true) => new()
    {
        DocumentTypes = [new DocumentType { Name = type }],
        ClassificationConf = conf,
        IsDocReviewConfirmed = confirmed,
        IsExternalProcessValid = external,
        Media = [new Medium { ValidationPages = Enumerable.Range(0, pages).Select(_ => new ValidationPage()).ToList() }]
    };

    [Theory]
    [InlineData(false, "DocReviewInvalidUnclassified")]
    [InlineData(true, null)]
    public void UnclassifiedDocumentFailsUnlessAllowed(bool allow, string error)
    {
        var profile = Profile();
        profile.AllowUnclassifiedDocuments = allow;
        // Confidence 10 would fail the confidence rule, yet with allow set the document is valid,
        // so the unclassified rule decides on its own.
        var doc = Doc("UNCLASSIFIED", conf: 10);

        Assert.True(profile.ValidateDoc(doc));
        Assert.Equal(error == null, doc.IsDocReviewValid);
        // Message holds the resource key alone, without the threshold.
        Assert.Equal(error, doc.DocReviewErrDesc?.Message);
    }

    [Theory]
    [InlineData(null, "DocReviewInvalidConfidence (80)")]
    [InlineData(false, "DocReviewInvalidConfidence (80)")]
    [InlineData(true, null)]
    public void LowConfidenceFailsUnlessConfirmed(bool? confirmed, string error)
    {
        var doc = Doc(conf: 75, confirmed: confirmed);

        Profile().ValidateDoc(doc);

        // ToString adds the threshold in brackets, for example (80) for this profile; both null
        // and false count as not confirmed.
        Assert.Equal(error, doc.DocReviewErrDesc?.ToString());
        Assert.Equal(error == null, doc.IsDocReviewValid);
    }

    [Fact]
    public void RequiredConfirmationStoresFalseAndFails()
    {
        var doc = Doc();

        // The field requires confirmation and the document has none, so ValidateDoc stores false
        // and fails.
        Profile(isConfirm: true).ValidateDoc(doc);

        Assert.False(doc.IsDocReviewConfirmed);
        Assert.False(doc.IsDocReviewValid);
        Assert.Equal("DocReviewInvalidConfirm", doc.DocReviewErrDesc.Message);
    }

    [Fact]
    public void PageRangeKeepsTheLastErrorAndMaxPagesZeroTurnsItOff()
    {
        // Both confidence (75) and page count (4) fail; the page error is checked later and
        // replaces the confidence error.
        var doc = Doc(conf: 75, pages: 4);
        Profile().ValidateDoc(doc);
        Assert.False(doc.IsDocReviewValid);
        Assert.Equal("Page count must be between 1 and 3 pages", doc.DocReviewErrDesc.ToString());

        doc = Doc(pages: 4);
        // MaxPages 0 turns off the page range, so 4 pages pass.
        Profile(maxPages: 0).ValidateDoc(doc);
        Assert.True(doc.IsDocReviewValid);
        Assert.Null(doc.DocReviewErrDesc);
    }

    [Fact]
    public void ReturnFollowsTheExternalProcessAndAReviewErrorIsNotReplaced()
    {
        var external = Doc(external: false);
        Assert.False(Profile().ValidateDoc(external));
        // A failed external process makes the call return false and sets its own error, but leaves
        // IsDocReviewValid true.
        Assert.True(external.IsDocReviewValid);
        Assert.Equal("ErrorExternalAppFailed", external.DocReviewErrDesc.Message);

        var both = Doc(conf: 10, external: false);
        Assert.False(Profile().ValidateDoc(both));
        // When both fail, the review error is kept rather than replaced by the external one.
        Assert.Equal("DocReviewInvalidConfidence", both.DocReviewErrDesc.Message);

        var review = Doc(conf: 10);
        // A failed review alone still returns true.
        Assert.True(Profile().ValidateDoc(review));
        Assert.False(review.IsDocReviewValid);
    }
}
