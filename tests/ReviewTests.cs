/*
 * Drives DocReviewer.Execute end to end. Each test builds a profile and a batch whose
 * validation-page files sit in a fresh temporary folder, writes a validation script into a scripts
 * folder beneath it, then checks the activity state, process tags, recorded progress messages and
 * any exported JSON. Run points Scripting's static folder and project id at the test, which drops
 * any cached build, and compiles the script unless loadScripts is false; that is how the cases for
 * unloaded scripts are reached. Global is static, so Dispose restores the host flags that tests
 * change.
 */
using CEActDocReview.Settings;
using CECommon;
using CECommon.Structures;
using CECommon.Structures.Reporting;
using CEScripting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;

namespace CEActDocReview.Tests;

/// <summary>DocReviewer.Execute with the project's validation scripts.</summary>
public sealed class ReviewTests : IDisposable
{
    /// <summary>
    /// The class is named after Profile's Name, which is how the review finds it. Every hook logs,
    /// so the call order shows in the progress, and a document named hold is reported invalid.
    /// </summary>
    const string HookScript = """
        using CEScriptObjects;
        public class Review : ValidationScriptBase
        {
            public override void Batch_Loaded(SCProcess batch) => LogInfo("loaded " + batch.Process.CurrentExportDocuments.Count);
            public override void Document_Loaded(SCDocument document) => LogMsg("document " + document.Document.StoredFullName);
            public override bool Document_Validated(SCDocument document) => document.Document.StoredFullName == "hold";
            public override void Batch_Closed(SCProcess batch, CECommon.Structures.ActivityStates state) => LogInfo("closed " + state);
        }
        """;

    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    readonly Recorder progress = new();

    public void Dispose()
    {
        Global.ExecutingAssembly = ExecutingAssembly.Workflow;
        Global.IsDesignerModeAdvanced = false;
        Directory.Delete(folder, true);
    }

    class Recorder : List<ProgressMessage>, IProgress<ProgressMessage>
    {
        public void Report(ProgressMessage value) => Add(value);
    }

    /// <summary>
    /// {Customer} matches the batch field that Batch fills with ACME, while {Missing} matches none.
    /// The Invoice threshold of 80 is passed by Doc's confidence of 90.
    /// </summary>
    static DocReviewSettings Profile(InvalidDocReviewActions action = InvalidDocReviewActions.SendToDocReviewModule) => new()
    {
        Id = Guid.NewGuid(), Name = "Review", ProjectId = Guid.NewGuid(), InvalidDocReviewAction = action,
        ProfileTag = "Batch {Customer}", ProfileTagExtra = "{Missing}",
        DocReviewFields = [new DocReviewField { Name = "Invoice", MinConfidence = 80 }]
    };

    /// <summary>
    /// ErrDescription reads "&lt;name&gt; is wrong", the text that the SendToError message lists.
    /// </summary>
    static ExtractionResult Field(string name, bool valid) => new() { ExtractionField = new() { Name = name }, Value = "ACME", IsValidationValid = valid, ErrDescription = name + " is wrong" };

    /// <summary>
    /// external sets both IsExternalProcessValid and the Total field's validity, so false makes a
    /// document invalid. Each document has one medium of one page with an existing validation-page
    /// file.
    /// </summary>
    WorkflowDocument Doc(string name, bool external = true, params WorkflowDocument[] children)
    {
        Directory.CreateDirectory(Path.Combine(folder, "msg"));
        var page = Path.Combine(folder, "msg", name + ".png");
        File.WriteAllText(page, "");
        return new()
        {
            StoredFullName = name, DocumentTypes = [new DocumentType { Name = "Invoice" }], ClassificationConf = 90,
            IsExternalProcessValid = external, Documents = children.ToList(),
            ExtractionResults = new() { Results = [Field("Total", external)] },
            Media = [new Medium { FileName = name + ".pdf", PageCount = 1, ValidationPages = [new() { FileName = page, Thumbnail = "thumb" }], OcrResults = [new() { Text = "ocr of " + name }] }]
        };
    }

    DocumentProcess Batch(params WorkflowDocument[] docs) => new()
    {
        ProcessId = 7, ValidationWorkingFolder = folder, MsgWorkingFolder = Path.Combine(folder, "msg"),
        CurrentExportDocuments = docs.ToList(), ExtractionResults = new() { Results = [Field("Customer", true)] }
    };

    /// <summary>Runs the review as the host does: the project's scripts are built and loaded first.</summary>
    bool Run(DocumentProcess batch, DocReviewSettings profile, string script = HookScript, bool loadScripts = true)
    {
        Scripting.ScriptFolder = Path.Combine(folder, "scripts");
        Scripting.ProjectId = profile.ProjectId;
        // OverwriteDocument also drops the cached build, so the compile below sees this script.
        Scripting.OverwriteDocument(DocReviewSettings.FolderName, "Review", script);
        if (loadScripts)
            Scripting.GetCompilationAssembly().Wait();
        using var reviewer = new DocReviewer(progress, batch.ProcessId, CancellationToken.None);
        return reviewer.Execute(batch, profile, new FieldPopulator());
    }

    [Fact]
    public void ValidBatchSucceedsWithItsTagsAndRunsTheScriptHooks()
    {
        // Batch_Loaded is expected to see three documents (parent, child and the unextracted one),
        // while only parent and child are reviewed.
        var batch = Batch(Doc("parent", true, Doc("child")), new WorkflowDocument { StoredFullName = "not extracted" });

        Assert.True(Run(batch, Profile()));

        Assert.Equal(ActivityStates.Success, batch.Process.ActivityState);
        // Tag1 is ProfileTag with {Customer} replaced, while ProfileTagExtra keeps {Missing} as it
        // stands.
        Assert.Equal(("Batch ACME", "{Missing}"), (batch.ProcessTag1, batch.ProcessTag2));
        Assert.Equal(["loaded 3", "-- Docreviewing document (1 of 2) : parent.pdf", "document parent", "-- Docreviewing document (2 of 2) : child.pdf", "document child", "closed Success"],
            progress.Select(p => p.Text));
        Assert.Equal(ProgressTypes.Verbose, progress[2].Type);
        Assert.Null(batch.Process.ExternalProcessObjectPath);
    }

    [Fact]
    public void InvalidBatchForTheModuleFailsAndIsExportedWithItsOcrResultsApart()
    {
        Global.LoadedConfigId = Guid.NewGuid();
        var profile = Profile();
        // With SendToDocReviewModule an invalid batch is exported, and Execute still returns true.
        var batch = Batch(Doc("ok"), Doc("failed", external: false));
        // A stored locator is expected to be cleared in the export.
        batch.StoredLocators.Add(Guid.NewGuid());

        Assert.True(Run(batch, profile));

        var exportFile = Path.Combine(folder, "7.json");
        Assert.Equal(ActivityStates.Failed, batch.Process.ActivityState);
        Assert.Equal("closed Failed", progress.Last().Text);
        var exported = JsonSerializer.Deserialize<DocumentProcess>(File.ReadAllText(exportFile));
        // The export goes to the working folder as <ProcessId>.json and carries the profile's Id
        // and Global's config id.
        Assert.Equal((exportFile, ProcessStates.ExportMedia, profile.Id, Global.LoadedConfigId, 0),
            (exported.Process.ExternalProcessObjectPath, exported.Process.ProcessState, exported.ExternalActivitySettingsId, exported.ConfigId, exported.StoredLocators.Count));
        // An invalid external process gives the message key ErrorExternalAppFailed.
        Assert.Equal("ErrorExternalAppFailed", exported.CurrentExportDocuments[1].DocReviewErrDesc.Message);
        foreach (var doc in exported.CurrentExportDocuments)
        {
            Assert.Equal(7, doc.ProcessId);
            Assert.Null(doc.Media[0].OcrResults);
            // OCR results leave the JSON for a separate file named by OcrResultsExportFile.
            Assert.Contains("ocr of " + doc.StoredFullName, File.ReadAllText(doc.Media[0].OcrResultsExportFile));
        }
    }

    [Fact]
    public void ExportIsRefusedWhenTheFirstValidationPageIsMissing()
    {
        var batch = Batch(Doc("failed", external: false));
        File.Delete(batch.CurrentExportDocuments[0].Media[0].ValidationPages[0].FileName);

        var error = Assert.Throws<Exception>(() => Run(batch, Profile()));

        Assert.Equal("Document 'failed' does not have a validationpage", error.Message);
        // The page check comes before any export file is written.
        Assert.False(File.Exists(Path.Combine(folder, "7.json")));
    }

    [Fact]
    public void DocumentsNeedOneMediumWithAValidationPageForEachPage()
    {
        var twoMedia = Batch(Doc("two"));
        twoMedia.CurrentExportDocuments[0].Media.Add(new Medium { FileName = "second.pdf" });
        Assert.Equal("Document review requires a single medium for each document in PDF format",
            Assert.Throws<Exception>(() => Run(twoMedia, Profile())).Message);

        var missingPage = Batch(Doc("pages"));
        // The medium has two pages but only one validation page; the message goes on past the
        // asserted start.
        missingPage.CurrentExportDocuments[0].Media[0].PageCount = 2;
        Assert.StartsWith("Document review requires all pages to be processed",
            Assert.Throws<Exception>(() => Run(missingPage, Profile())).Message);
    }

    [Fact]
    public void InvalidBatchForTheErrorFlowThrowsWithTheInvalidFieldsOfTheBatchThenOfEachDocument()
    {
        var batch = Batch(Doc("ok"), Doc("failed", external: false), new WorkflowDocument { StoredFullName = "not extracted" });
        batch.ExtractionResults.Results.Add(Field("Period", false));
        // Always is not validation-valid but is always valid, so it stays out of the message, as
        // does the valid Customer field.
        batch.ExtractionResults.Results.Add(new ExtractionResult { ExtractionField = new() { Name = "Always" }, IsValidationAlwaysValid = true });

        var error = Assert.Throws<Exception>(() => Run(batch, Profile(InvalidDocReviewActions.SendToError)));

        // Batch fields come first without indent, then each invalid document's fields indented by
        // one space, each line ended by a newline. The ok document and the unextracted one add
        // nothing.
        Assert.Equal(string.Join(Environment.NewLine, "Document review contains invalid documents:", "Period : Period is wrong", " Total : Total is wrong", ""), error.Message);
        Assert.Equal(ActivityStates.None, batch.Process.ActivityState);
    }

    [Fact]
    public void TrainingOnlyModeMarksDocumentsForTheClassTrainerAndNeitherFailsNorCloses()
    {
        // excluded gets this type and is also invalid; the test expects it to stay unmarked.
        var trainerType = new DocumentType { Id = Guid.Parse("11111111-1111-1111-1111-111111111111"), Name = "Invoice" };
        var excluded = Doc("excluded", external: false);
        excluded.DocumentTypes = [trainerType];
        var marked = Doc("marked");
        // Confidence 10 is under the Invoice threshold of 80, so marked is expected to go to the
        // class trainer yet stay valid.
        marked.ClassificationConf = 10;
        var batch = Batch(marked, excluded);
        var profile = Profile(InvalidDocReviewActions.SendToError);
        // In training-only mode the SendToError action is not expected to throw.
        profile.IsTrainingOnlyMode = true;

        Assert.True(Run(batch, profile));

        Assert.True(marked.Media[0].IsMarkedforClassTrainer && marked.IsDocReviewValid);
        Assert.False(excluded.Media[0].IsMarkedforClassTrainer);
        Assert.Equal(ActivityStates.None, batch.Process.ActivityState);
        Assert.DoesNotContain(progress, p => p.Text.StartsWith("closed"));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DesignerFindsTheScriptInItsOwnBuildAndDoesNotExport(bool advanced)
    {
        // Without a prebuilt assembly the designer is expected to build the script itself, whether
        // advanced or not.
        Global.ExecutingAssembly = ExecutingAssembly.Designer;
        Global.IsDesignerModeAdvanced = advanced;
        var batch = Batch(Doc("hold"));
        // Three pages with one validation page would throw in the workflow, as PageCount 2 does
        // above, but not here.
        batch.CurrentExportDocuments[0].Media[0].PageCount = 3;

        Assert.True(Run(batch, Profile(), loadScripts: false));

        Assert.Equal(ActivityStates.Failed, batch.Process.ActivityState);
        Assert.Equal("closed Failed", progress.Last().Text);
        // The hold document fails the batch, yet the designer writes no export.
        Assert.False(File.Exists(Path.Combine(folder, "7.json")));
    }

    [Fact]
    public void MissingScriptClassIsReportedAndTheReviewGoesOn()
    {
        var profile = Profile();
        // No class is named Unscripted, so no script runs and the hold document passes.
        profile.Name = "Unscripted";

        var batch = Batch(Doc("hold"));

        Assert.True(Run(batch, profile));

        Assert.Equal(ActivityStates.Success, batch.Process.ActivityState);
        Assert.Contains(progress, p => p.Text == "Validation activity script Unscripted has no corresponding class in scripting solution");
    }

    /// <summary>
    /// The first case leaves Review's brace open, which is a compile error. Of these cases only the
    /// advanced designer reports it as such, and without a prebuilt assembly the workflow refuses
    /// even a valid script.
    /// </summary>
    [Theory]
    [InlineData(ExecutingAssembly.Designer, true, "class Review {", "Script contains compilation errors and cannot be executed")]
    [InlineData(ExecutingAssembly.Designer, false, "class Review {", "Scripting assembly was not loaded")]
    [InlineData(ExecutingAssembly.Workflow, false, HookScript, "Scripting assembly was not loaded")]
    public void ScriptsThatCannotBeLoadedStopTheReview(ExecutingAssembly host, bool advanced, string script, string message)
    {
        Global.ExecutingAssembly = host;
        Global.IsDesignerModeAdvanced = advanced;

        var error = Assert.Throws<Exception>(() => Run(Batch(Doc("ok")), Profile(), script, loadScripts: false));

        Assert.Equal(message, error.Message);
    }
}
