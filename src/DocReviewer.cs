/*
 * Runs the document-review step of a workflow batch. Each document that has extraction results is
 * checked against a cloned review profile and passed through an optional validation script. The
 * batch then either closes as successful, is marked failed and serialised to a JSON file in the
 * validation working folder, or raises an exception that lists the invalid fields.
 * ScriptEventHelper finds a script class by name in a loaded or compiled assembly, creates it and
 * forwards batch and document events to it; when no class matches, its event calls do nothing.
 * DocReviewer recreates the helper for the batch, for each document and again before closing, so
 * the active script instance is whichever the last InitializeScript call built. The PDF helpers
 * use Aspose.Pdf to cut, reinsert, split or merge pages of a medium's file, writing to .tmp files
 * and repointing the medium at them.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using CECommon.Structures.Reporting;
using CEScriptObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace CEActDocReview
{
    /// <summary>
    /// Keeps the progress sink, process id and token given at construction, plus the script helper.
    /// Execute is the entry point and sets up the helper before any script event is raised.
    /// </summary>
    public class DocReviewer : IActivity, IDisposable
    {
        #region Variables
        IProgress<ProgressMessage> progress;
        CancellationToken ct;
        int processId;
        private WorkflowDocument currentDoc;
        /// <summary>
        /// Replaced on every InitializeScript call, so the previous helper and its script instance
        /// are dropped.
        /// </summary>
        private ScriptEventHelper script;
        #endregion Variables

        #region Events
        /// <summary>
        /// Returns a list of profiles that are available as options for profile matching based upon the document type of the extraction result
        /// </summary>
        public static event Func<List<SettingsProfile>> GetRecognitionSettings;

        #endregion Events

        #region Constructor
        public DocReviewer(IProgress<ProgressMessage> progress, int processId, CancellationToken ct)
        {
            this.progress = progress;
            this.processId = processId;
            this.ct = ct;
        }


        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Builds a fresh helper on each call, so state held in the script object does not carry
        /// over between calls. If no class matches scriptName, the helper keeps no script and its
        /// later event calls do nothing.
        /// </summary>
        public void InitializeScript(string scriptName, IDocumentProcess docProcess, Guid projectId)
        {
            script = new ScriptEventHelper();
            script.Initialize(scriptName, progress, processId, docProcess, projectId);
        }

        public bool Execute(IDocumentProcess docProcess, SettingsProfile baseSettings, IFieldPopulator pop)
        {
            string profileTag = "";
            string profileTagExtra = "";
            // Works on a clone from ObjectCopier rather than on baseSettings. baseSettings is
            // expected to be a DocReviewSettings, because settings is dereferenced on the next
            // line.
            var settings = CECommon.ObjectCopier.Clone(baseSettings as CEActDocReview.Settings.DocReviewSettings);
            // The batch-level script is looked up by the base profile's name.
            InitializeScript(baseSettings.Name, docProcess, settings.ProjectId);
            bool isInvalid = false;
            // Runs before the script's Batch_Loaded event and before CurrentExportDocuments is
            // enumerated below.
            docProcess.FlattenDocumentStructure();
            script.ProcessBatchLoaded(docProcess);
            bool firstDoc = true;
            int dCount = 1;
            // dAll uses the same filter as the loop, so progress reads from (1 of 3) to (3 of 3).
            // Documents without extraction results are neither counted nor reviewed.
            var dAll = docProcess.CurrentExportDocuments.Where(p => p.ExtractionResults != null).Count();
            foreach (var doc in docProcess.CurrentExportDocuments.Where(p => p.ExtractionResults != null))
            {
                progress.Report(new ProgressMessage($"-- Docreviewing document ({dCount} of {dAll}) : {System.IO.Path.GetFileName(doc.Media.FirstOrDefault()?.FileName)}", processId, ProgressTypes.Normal));
                // The type pattern also binds sProfile, which the checks and tag handling below
                // use.
                if (settings is CEActDocReview.Settings.DocReviewSettings sProfile)
                {
                    // Each reviewed document must have exactly one medium; zero or several media
                    // stop the whole run with an exception.
                    if (doc.Media.Count != 1)
                        throw new Exception("Document review requires a single medium for each document in PDF format");
                    // Outside the Designer, every page must have a validation page. For example, a
                    // PageCount of 5 with 4 validation pages throws.
                    if (CECommon.Global.ExecutingAssembly != CECommon.ExecutingAssembly.Designer
                        && doc.Media[0].PageCount != doc.Media[0].ValidationPages.Count)
                        throw new Exception($"Document review requires all pages to be processed by Advanced Recognition with validation page and thumbnail generation. Pagecount: {doc.Media[0].PageCount} - Validation pages: {doc.Media[0].ValidationPages.Count}");
                    // Process tags are set once, during the first reviewed document. ProfileTag
                    // and ProfileTagExtra are expanded through the field populator, and
                    // ProcessTag1 falls back to the profile name when it is still blank.
                    if (firstDoc)
                    {
                        if (!string.IsNullOrWhiteSpace(sProfile.ProfileTag))
                            docProcess.ProcessTag1 = pop.ConvertText(sProfile.ProfileTag, docProcess);
                        if (!string.IsNullOrWhiteSpace(sProfile.ProfileTagExtra))
                            docProcess.ProcessTag2 = pop.ConvertText(sProfile.ProfileTagExtra, docProcess);
                        if (string.IsNullOrWhiteSpace(docProcess.ProcessTag1))
                            docProcess.ProcessTag1 = sProfile.Name;
                        firstDoc = false;
                    }
                    // Recreates the script for this document, using the profile's name and
                    // project.
                    InitializeScript(sProfile.Name, docProcess, sProfile.ProjectId);
                    script.ProcessDocumentLoaded(doc);
                    // Both the profile check and the script can mark the batch invalid, and a true
                    // result from Document_Validated counts as invalid. Neither stops the loop, so
                    // every document is still reviewed and sent its script events.
                    if (!sProfile.ValidateDoc(doc))
                        isInvalid = true;

                    if (script.ProcessDocumentValidated(doc))
                        isInvalid = true;

                }
                else
                    if (!settings.AllowUnclassifiedDocuments)
                    throw new Exception("Document with type '" + string.Join(";", doc.DocumentTypes.Select(p => p.Name)) + "' has no mapped validation template");

                // Counts only documents that passed the filter, which keeps the progress numbering
                // in step with dAll.
                dCount++;

            }
            #region Training Set
            // Training-only mode skips the invalid handling entirely. It walks all export
            // documents, including those without extraction results. Each document whose types
            // lack the fixed id is flagged for the class trainer and marked review-valid. No
            // activity state is set and no batch-closed event is raised on this path.
            if (settings.IsTrainingOnlyMode)
            {
                foreach (var doc in docProcess.CurrentExportDocuments)
                {
                    if (!doc.HasDocumentType(Guid.Parse("11111111-1111-1111-1111-111111111111"), docProcess.AssignableDocumentTypes))
                    {
                        doc.Media[0].IsMarkedforClassTrainer = true;
                        doc.IsDocReviewValid = true;
                    }
                }
            }
            #endregion
            else if (isInvalid)
            {
                // SendToDocReviewModule fails the batch and, outside the Designer, serialises it for
                // export. The other action throws instead, with the invalid fields of the batch
                // first and then those of each reviewed document, each document line starting with a space.
                if (settings.InvalidDocReviewAction == CEActDocReview.Settings.InvalidDocReviewActions.SendToDocReviewModule)
                {
                    // The state is set before ProcessBatchClosed, so the script receives Failed.
                    docProcess.Process.ActivityState = ActivityStates.Failed;
                    InitializeScript(baseSettings.Name, docProcess, settings.ProjectId);
                    script.ProcessBatchClosed(docProcess, docProcess.Process.ActivityState);
                    // In the Designer the batch is only marked failed and no export file is
                    // written.
                    if (CECommon.Global.ExecutingAssembly != CECommon.ExecutingAssembly.Designer)
                        ExportToModule(docProcess, settings, profileTag, profileTagExtra);
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Document review contains invalid documents:");
                    // Fields marked always-valid are left out of the message even when their
                    // validation failed.
                    foreach (var field in docProcess.ExtractionResults.Results.Where(p => !p.IsValidationValid && !p.IsValidationAlwaysValid))
                    {
                        sb.AppendLine($"{field.ExtractionField.Name} : {field.ErrDescription}");
                    }
                    foreach (var doc in docProcess.CurrentExportDocuments.Where(p => p.ExtractionResults != null))
                    {
                        foreach (var field in doc.ExtractionResults.Results.Where(p => !p.IsValidationValid && !p.IsValidationAlwaysValid))
                        {
                            sb.AppendLine($" {field.ExtractionField.Name} : {field.ErrDescription}");
                        }
                    }
                    throw new Exception(sb.ToString());
                }
            }
            else
            {
                // Reached only when no document was invalid and training mode is off; the base
                // profile's script receives Success.
                docProcess.Process.ActivityState = ActivityStates.Success;
                InitializeScript(baseSettings.Name, docProcess, settings.ProjectId);
                script.ProcessBatchClosed(docProcess, docProcess.Process.ActivityState);
            }
            // Returns true on every path that does not throw. The outcome is carried by
            // ActivityState or by the exception instead.
            return true;
        }


        /// <summary>
        /// export the process to the module
        /// </summary>
        /// <param name="docProcess"></param>
        private void ExportToModule(IDocumentProcess docProcess, CEActDocReview.Settings.DocReviewSettings settings, string profileTag, string profileTagExtra)
        {
            // Start Export
            string exportFilename = System.IO.Path.Combine(docProcess.ValidationWorkingFolder, processId.ToString() + ".json");
            var convSettings = new CEActFileConverter.Settings.ConvertSettings();
            convSettings.SelectedFileFormats = Enum.GetValues(typeof(SupportedFileFormats)).Cast<SupportedFileFormats>().ToList();
            convSettings.GeneralSettings.ConversionFormat = CEActFileConverter.Settings.ConversionFormats.Pdf;
            // Archived media of the attachments are cleared before the process is serialised.
            docProcess.Attachments.ForEach(p => p.ClearArchivedMedia());
            foreach (var doc in docProcess.CurrentExportDocuments)
            {
                foreach (var med in doc.Media)
                {
                    // Each medium needs at least one validation page with a thumbnail, and its
                    // first validation page file must exist with a path containing the message
                    // working folder. Otherwise the export stops before anything is cleared.
                    if (!med.ValidationPages.Any(p => !string.IsNullOrWhiteSpace(p.Thumbnail)) || !System.IO.File.Exists(med.ValidationPages[0].FileName) || (!med.ValidationPages[0].FileName.Contains(docProcess.MsgWorkingFolder)))
                        throw new Exception("Document '" + doc.StoredFullName + "' does not have a validationpage");
                    currentDoc = doc;
                }
            }
            // The stored locators, databases, validation rules and formatters are emptied, and
            // loaded databases unloaded, before the process is written out.
            docProcess.StoredLocators.Clear();
            docProcess.StoredDatabases.Clear();
            docProcess.StoredValidationRules.Clear();
            docProcess.StoredFormatters.Clear();

            CEActExtraction.Settings.DatabasesCollection.AllItems.ForEach(p => p.UnloadDatabase());
            // The export path, the ExportMedia state, the loaded configuration id and the settings
            // id are set before serialisation, so the written process carries them.
            docProcess.StoreProcessId();
            docProcess.Process.ExternalProcessObjectPath = exportFilename;
            docProcess.Process.ProcessState = ProcessStates.ExportMedia;
            docProcess.ConfigId = CECommon.Global.LoadedConfigId;
            CEActExtraction.Settings.LocatorsCollection.DatabaseLocators.ForEach(p => (p as IDatabaseLocator).Results?.Clear());
            docProcess.ExternalActivitySettingsId = settings.Id;
            // Walks documents at every level. Each medium's OCR results go to their own file under
            // a new GUID name in the validation working folder, which OcrResultsExportFile
            // records. The results are then cleared and nulled, so the process is serialised
            // without them.
            foreach (var doc in docProcess.AllDocumentsAllLevels)
            {
                foreach (var med in doc.Media.Where(p => p.OcrResults != null))
                {
                    string file = System.IO.Path.Combine(docProcess.ValidationWorkingFolder, Guid.NewGuid().ToString());
                    Crypto.SerializeOcrResults(file, med.OcrResults, docProcess.ProcessId);
                    med.OcrResultsExportFile = file;
                    med.OcrResults.Clear();
                    med.OcrResults = null;
                }
            }
            // Executed locator lists are reset to empty lists before the final write.
            foreach (var doc in docProcess.AllDocumentsAllLevels)
                doc.ExecutedLocators = new List<ILocator>();
            // Last step; it runs only after all the clearing above.
            CECommon.Crypto.SerializeDocProcess(exportFilename, docProcess);

            // Stop Export
        }

        #endregion Public Methods

        #region Private Methods


        #region File Functions

        /// <summary>
        /// Either cuts out or puts back one page of a medium's PDF. iPage is zero-based, since
        /// Aspose page collections start at 1. With pageTmp blank, that page is saved alone as
        /// tmpPage beside the medium and deleted from the medium. With pageTmp set, its first page
        /// is inserted at that position and pageTmp is deleted. Both cases return the tmpPage path.
        /// Example: iPage 0 on a 3-page file saves page 1 to tmpPage and keeps pages 2 and 3.
        /// </summary>
        public string UpdateDocumentPdf(Medium medium, int iPage, string pageTmp)
        {
            try
            {
                string sourceFile = "";
                Aspose.Pdf.Document tempDoc = null;
                // A medium already on a .tmp file is rewritten in place. Otherwise output goes to
                // a new GUID-named .pdf.tmp in the same folder, and the medium is repointed to it
                // while the original file stays as it was.
                if (medium.FileName.EndsWith(".tmp"))
                    sourceFile = medium.FileName;
                else
                {
                    sourceFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(medium.FileName), Guid.NewGuid().ToString() + ".pdf.tmp");
                    if (System.IO.File.Exists(sourceFile))
                        System.IO.File.Delete(sourceFile);
                }
                using (var doc = new Aspose.Pdf.Document(medium.FileName))
                {
                    if (string.IsNullOrWhiteSpace(pageTmp))
                    {
                        tempDoc = new Aspose.Pdf.Document();
                        tempDoc.Pages.Add(doc.Pages[iPage + 1]);
                        if (System.IO.File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(medium.FileName), "tmpPage")))
                            System.IO.File.Delete(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(medium.FileName), "tmpPage"));
                        tempDoc.Save(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(medium.FileName), "tmpPage"));
                        doc.Pages.Delete(iPage + 1);
                    }
                    else
                    {
                        tempDoc = new Aspose.Pdf.Document(pageTmp);
                        doc.Pages.Insert(iPage + 1, tempDoc.Pages[1]);
                    }
                    // The in-place case saves to sourceFile plus ".pdf", deletes the old file and
                    // renames the new one into its place.
                    if (medium.FileName.Equals(sourceFile, StringComparison.InvariantCultureIgnoreCase))
                    {
                        doc.Save(sourceFile + ".pdf");
                        System.IO.File.Delete(sourceFile);
                        System.IO.File.Move(sourceFile + ".pdf", sourceFile);
                    }
                    else
                    {
                        doc.Save(sourceFile);
                        medium.FileName = sourceFile;
                    }
                }
                // tempDoc is created outside the using block, so it is disposed here once the
                // medium's document is closed.
                tempDoc?.Dispose();
                if (!string.IsNullOrWhiteSpace(pageTmp))
                    System.IO.File.Delete(pageTmp);
                return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(medium.FileName), "tmpPage");
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Keeps the first iPageSplit pages in mediumOrg and moves the rest into a new file for
        /// mediumSplit. Example: 5 pages with iPageSplit 2 leaves pages 1 and 2 and puts pages 3 to
        /// 5 into targetFile. Both media end up on .pdf.tmp files, each given a new GUID name
        /// unless the original already was a .tmp file.
        /// </summary>
        public void SplitDocumentPdf(Medium mediumOrg, Medium mediumSplit, int iPageSplit)
        {
            try
            {
                string sourceFile = "";
                string targetFile = "";
                if (mediumOrg.FileName.EndsWith(".tmp"))
                {
                    sourceFile = mediumOrg.FileName;
                    targetFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(mediumOrg.FileName), Guid.NewGuid().ToString() + ".pdf.tmp");
                }
                else
                {
                    sourceFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(mediumOrg.FileName), Guid.NewGuid().ToString() + ".pdf.tmp");
                    if (System.IO.File.Exists(sourceFile))
                        System.IO.File.Delete(sourceFile);
                    targetFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(mediumOrg.FileName), Guid.NewGuid().ToString() + ".pdf.tmp");
                }
                if (System.IO.File.Exists(targetFile))
                    System.IO.File.Delete(targetFile);

                using (var doc = new Aspose.Pdf.Document(mediumOrg.FileName))
                {
                    using (var splitDoc = new Aspose.Pdf.Document())
                    {
                        //split document
                        for (int p = iPageSplit + 1; p <= doc.Pages.Count; p++)
                            splitDoc.Pages.Add(doc.Pages[p]);
                        // Deletes from the last page down, so the page numbers still to be deleted
                        // do not shift during the loop.
                        for (int i = doc.Pages.Count; i >= iPageSplit + 1; i--)
                            doc.Pages.Delete(i);
                        // When the original is a .tmp file, it is replaced by saving to a side
                        // file, deleting the original and renaming the side file to sourceFile,
                        // which is the same path.
                        if (mediumOrg.FileName.EndsWith(".tmp"))
                        {
                            doc.Save(sourceFile + ".pdf");
                            System.IO.File.Delete(mediumOrg.FileName);
                            System.IO.File.Move(sourceFile + ".pdf", sourceFile);
                        }
                        else
                            doc.Save(sourceFile);
                        splitDoc.Save(targetFile);
                    }
                }
                // The file names are reassigned only after both saves succeed.
                mediumOrg.FileName = sourceFile;
                mediumSplit.FileName = targetFile;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Appends every page of mediumToMerge to mediumOrg. A non-.tmp original is written to
        /// "&lt;name&gt;_m.pdf.tmp" beside it and left on disk. A .tmp original is rewritten in
        /// place.
        /// </summary>
        public void MergeDocumentPdf(Medium mediumOrg, Medium mediumToMerge)
        {
            try
            {
                string sourceFile = "";
                if (mediumOrg.FileName.EndsWith(".tmp"))
                    sourceFile = mediumOrg.FileName;
                else
                {
                    sourceFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(mediumOrg.FileName), System.IO.Path.GetFileNameWithoutExtension(mediumOrg.FileName) + "_m.pdf.tmp");
                    if (System.IO.File.Exists(sourceFile))
                        System.IO.File.Delete(sourceFile);
                }

                using (var doc = new Aspose.Pdf.Document(mediumOrg.FileName))
                {
                    using (var mergeDoc = new Aspose.Pdf.Document(mediumToMerge.FileName))
                    {
                        foreach (var p in mergeDoc.Pages)
                            doc.Pages.Add(p);
                        if (mediumOrg.FileName.EndsWith(".tmp"))
                        {
                            doc.Save(sourceFile + ".pdf");
                            System.IO.File.Delete(mediumOrg.FileName);
                            System.IO.File.Move(sourceFile + ".pdf", sourceFile);
                        }
                        else
                            doc.Save(sourceFile);
                    }

                }
                // Only a .tmp merge source is deleted; a non-.tmp source file is kept.
                if (mediumToMerge.FileName.EndsWith(".tmp"))
                    System.IO.File.Delete(mediumToMerge.FileName);
                mediumOrg.FileName = sourceFile;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        #endregion File Functions


        #endregion Private Methods

        #region IDisposable


        #region Dispose
        /// <summary>
        /// Has an empty body, so disposing releases nothing.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion Dispose

        #endregion IDisposable

    }

    /// <summary>
    /// Wraps at most one script instance. script stays null when Initialize finds no matching
    /// class; then every event method does nothing, and ProcessDocumentValidated returns false.
    /// </summary>
    internal class ScriptEventHelper
    {
        ValidationScriptBase script;


        /// <summary>
        /// Chooses the assembly by host. In the Designer it uses either an in-memory build of the
        /// scripting solution, in advanced mode, or the compilation assembly. Elsewhere it takes
        /// the first loaded assembly whose full name contains the project id. Classes are matched
        /// by name, ignoring case. The async calls are awaited by blocking on Result.
        /// </summary>
        public void Initialize(string scriptName, IProgress<ProgressMessage> progress, int processId, IDocumentProcess docProcess, Guid projectId)
        {
            Type type = null;
            if (CECommon.Global.ExecutingAssembly == CECommon.ExecutingAssembly.Designer)
            {
                if (CECommon.Global.IsDesignerModeAdvanced)
                {
                    // A build that yields no in-memory assembly counts as a compilation failure
                    // and throws.
                    var compilationResult = CEScripting.Scripting.BuildInMemoryAsync().Result;
                    if (compilationResult.InMemoryAssembly != null)
                    {
                        type = Assembly.Load(compilationResult.InMemoryAssembly, compilationResult.InMemorySymbolStore).ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase));
                    }
                    else
                        throw new Exception("Script contains compilation errors and cannot be executed");
                }
                else
                {
                    var assembly = CEScripting.Scripting.GetCompilationAssembly().Result;
                    if (assembly == null)
                        throw new Exception("Scripting assembly was not loaded");
                    type = assembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase));
                }
            }
            else
            {
                var assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.FullName.Contains(projectId.ToString()));
                if (assembly == null)
                    throw new Exception("Scripting assembly was not loaded");
                type = assembly.ExportedTypes.FirstOrDefault(p => p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase));
            }
            // A missing class is only reported, not treated as an error, and leaves script null.
            if (type == null)
            {
                progress.Report(new ProgressMessage($"Validation activity script {scriptName} has no corresponding class in scripting solution", processId, ProgressTypes.Normal));
                return;
            }
            // The type needs a public parameterless constructor and must derive from
            // ValidationScriptBase, or creation or the cast throws.
            script = (ValidationScriptBase)Activator.CreateInstance(type);
            script.SourceApplication = SourceApplications.Workflow;
            // Script log calls go to the same progress sink: LogInfo as Normal and LogMsg as
            // Verbose messages.
            script.LogInfo = (string s) =>
            {
                progress.Report(new ProgressMessage(s, processId, ProgressTypes.Normal));
            };
            script.LogMsg = (string s) =>
            {
                progress.Report(new ProgressMessage(s, processId, ProgressTypes.Verbose));
            };
            // script.Batch is set once here; the batch event methods below pass their own newly
            // initialised SCProcess instead.
            script.Batch = new SCProcess();
            script.Batch.Initialize(docProcess);
        }


        internal void ProcessDocumentLoaded(WorkflowDocument doc)
        {
            try
            {
                if (script != null)
                {
                    script.Document_Loaded(new SCDocument(doc));
                }
            }
            catch (Exception ex)
            {
                throw;
            }

        }

        internal bool ProcessDocumentValidated(WorkflowDocument doc)
        {
            try
            {
                // A missing script returns false, which Execute reads as not invalid.
                return script?.Document_Validated(new SCDocument(doc)) ?? false;
            }
            catch (Exception ex)
            {
                throw;
            }

        }

        /// <summary>
        /// Each batch event wraps the batch in a new SCProcess, separate from script.Batch.
        /// </summary>
        internal void ProcessBatchLoaded(IDocumentProcess batch)
        {
            try
            {
                if (script != null)
                {
                    var process = new SCProcess();
                    process.Initialize(batch);
                    script.Batch_Loaded(process);
                }
            }
            catch (Exception ex)
            {
                throw;
            }

        }

        internal void ProcessBatchClosed(IDocumentProcess batch, ActivityStates state)
        {
            try
            {
                if (script != null)
                {
                    var process = new SCProcess();
                    process.Initialize(batch);
                    script.Batch_Closed(process, state);
                }
            }
            catch (Exception ex)
            {
                throw;
            }

        }
    }
}
