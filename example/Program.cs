// The workflow host's part, for trying the document-review activity from the command line:
//   review <profile.xml> <batch.json> <scripts folder>
//   cut <pdf> <page> | paste <pdf> <page> <page file> | split <pdf> <page> | merge <pdf> <pdf to merge>
// Pages are zero-based, as DocReviewer takes them.
using CEActDocReview;
using CEActDocReview.Settings;
using CECommon;
using CECommon.Structures;
using CECommon.Structures.Reporting;
using CEScripting;
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using System.Xml;

// Top-level statements: the process exits with 0 on success, 2 on a usage error and 1 when
// anything throws, printing only the exception's message.
try
{
    using var reviewer = new DocReviewer(new ConsoleProgress(), 0, CancellationToken.None);
    // The page methods repoint medium.FileName to a working file (a .pdf.tmp copy in PdfTests), so
    // the output below prints medium.FileName rather than args[1].
    var medium = args.Length > 1 ? new Medium { FileName = args[1] } : null;
    switch (args.Length > 0 ? args[0] : "")
    {
        // A wrong argument count falls through to the usage text and exit code 2.
        case "review" when args.Length == 4:
            Review(args[1], args[2], args[3]);
            break;
        case "cut" when args.Length == 3:
            // An empty page file means cut: per PdfTests the page goes to a file named tmpPage
            // beside the PDF, its path is returned, and the source PDF stays whole.
            var pageFile = reviewer.UpdateDocumentPdf(medium, int.Parse(args[2]), "");
            Console.WriteLine($"Document: {medium.FileName}\nCut page: {pageFile}");
            break;
        case "paste" when args.Length == 4:
            reviewer.UpdateDocumentPdf(medium, int.Parse(args[2]), args[3]);
            Console.WriteLine($"Document: {medium.FileName}");
            break;
        case "split" when args.Length == 3:
            var split = new Medium();
            // Pages from the index on move to a new file named into split.FileName: with five
            // pages and index 2, two stay and three move.
            reviewer.SplitDocumentPdf(medium, split, int.Parse(args[2]));
            Console.WriteLine($"Document: {medium.FileName}\nSplit off: {split.FileName}");
            break;
        case "merge" when args.Length == 3:
            // In PdfTests the result is named <name>_m.pdf.tmp, and a .pdf.tmp source is deleted
            // while a .pdf source is kept.
            reviewer.MergeDocumentPdf(medium, new Medium { FileName = args[2] });
            Console.WriteLine($"Document: {medium.FileName}");
            break;
        default:
            Console.Error.WriteLine("usage: review <profile.xml> <batch.json> <scripts folder> | cut <pdf> <page> | paste <pdf> <page> <page file> | split <pdf> <page> | merge <pdf> <pdf to merge>");
            return 2;
    }
    return 0;
}
catch (Exception ex)
{
    Console.Error.WriteLine(ex.Message);
    return 1;
}

static void Review(string profileFile, string batchFile, string scriptFolder)
{
    var xml = new XmlDocument();
    xml.Load(profileFile);
    var profile = (DocReviewSettings)new DocReviewSettings().LoadFromXml(xml.DocumentElement, true);
    var batch = JsonSerializer.Deserialize<DocumentProcess>(File.ReadAllText(batchFile));
    // ReviewTests expects the export of an invalid batch to be written here as <ProcessId>.json.
    if (!string.IsNullOrEmpty(batch.ValidationWorkingFolder))
        Directory.CreateDirectory(batch.ValidationWorkingFolder);
    // As the workflow host does: the project's scripts are built and loaded before the activity runs.
    Scripting.ScriptFolder = scriptFolder;
    Scripting.ProjectId = profile.ProjectId;
    // Both setters above drop the cached build, so this call has to follow them; ReviewTests
    // expects a workflow run without it to throw "Scripting assembly was not loaded".
    Scripting.GetCompilationAssembly().Wait();

    using var reviewer = new DocReviewer(new ConsoleProgress(), batch.ProcessId, CancellationToken.None);
    // The outcome is read from the batch; with the SendToError action, ReviewTests expects an
    // invalid batch to throw a message listing its invalid fields.
    reviewer.Execute(batch, profile, new FieldPopulator());
    Console.WriteLine($"Activity state: {batch.Process.ActivityState}");
    Console.WriteLine($"Process tags: {batch.ProcessTag1} | {batch.ProcessTag2}");
    foreach (var doc in batch.CurrentExportDocuments)
        Console.WriteLine($"Document {doc.StoredFullName}: {(doc.IsDocReviewValid ? "valid" : "invalid")} {doc.DocReviewErrDesc}");
    // Set when an invalid batch was exported; ReviewTests expects null for a valid batch.
    if (!string.IsNullOrEmpty(batch.Process.ExternalProcessObjectPath))
        Console.WriteLine($"Export file: {batch.Process.ExternalProcessObjectPath}");
}

/// <summary>Prints each progress message as it comes.</summary>
class ConsoleProgress : IProgress<ProgressMessage>
{
    /// <summary>
    /// Verbose messages, such as a script's LogMsg lines in ReviewTests, are indented by two
    /// spaces.
    /// </summary>
    public void Report(ProgressMessage value) => Console.WriteLine(value.Type == ProgressTypes.Verbose ? "  " + value.Text : value.Text);
}
