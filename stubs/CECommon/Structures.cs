// Stand-in for the maker's common library (CECommon): the batch, its documents and media, as plain
// settable properties so that a batch reads from and writes to JSON.
using CECommon.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace CECommon.Structures
{
    public class DocumentProcess : IDocumentProcess
    {
        public int ProcessId { get; set; }
        public List<WorkflowDocument> CurrentExportDocuments { get; set; } = [];

        /// <summary>Every document at every level, each parent before its children.</summary>
        [JsonIgnore]
        public List<WorkflowDocument> AllDocumentsAllLevels => CurrentExportDocuments.SelectMany(WithChildren).ToList();

        static IEnumerable<WorkflowDocument> WithChildren(WorkflowDocument doc) => doc.Documents.SelectMany(WithChildren).Prepend(doc);

        public void FlattenDocumentStructure()
        {
            var all = AllDocumentsAllLevels;
            all.ForEach(p => p.Documents = []);
            CurrentExportDocuments = all;
        }

        public List<WorkflowDocument> Attachments { get; set; } = [];
        public string ProcessTag1 { get; set; }
        public string ProcessTag2 { get; set; }
        public List<DocumentType> AssignableDocumentTypes { get; set; } = [];
        public WorkflowProcess Process { get; set; } = new();
        public ExtractionResults ExtractionResults { get; set; } = new();
        public string ValidationWorkingFolder { get; set; }
        public string MsgWorkingFolder { get; set; }
        public List<Guid> StoredLocators { get; set; } = [];
        public List<Guid> StoredDatabases { get; set; } = [];
        public List<Guid> StoredValidationRules { get; set; } = [];
        public List<Guid> StoredFormatters { get; set; } = [];

        public void StoreProcessId() => AllDocumentsAllLevels.ForEach(p => p.ProcessId = ProcessId);

        public Guid ConfigId { get; set; }
        public Guid ExternalActivitySettingsId { get; set; }
    }

    public class WorkflowProcess
    {
        public ActivityStates ActivityState { get; set; }
        public ProcessStates ProcessState { get; set; }
        public string ExternalProcessObjectPath { get; set; }
    }

    public class WorkflowDocument
    {
        public List<Medium> Media { get; set; } = [];
        public List<WorkflowDocument> Documents { get; set; } = [];
        public List<Medium> ArchivedMedia { get; set; } = [];

        public void ClearArchivedMedia() => ArchivedMedia.Clear();

        /// <summary>Null while the document is not extracted.</summary>
        public ExtractionResults ExtractionResults { get; set; }
        public List<DocumentType> DocumentTypes { get; set; } = [];

        public bool HasDocumentType(Guid id, List<DocumentType> assignableTypes) => DocumentTypes.Any(p => p.Id == id);

        public int ClassificationConf { get; set; }
        public bool? IsDocReviewConfirmed { get; set; }
        public bool IsDocReviewValid { get; set; }
        public ErrorNotification DocReviewErrDesc { get; set; }
        public bool IsExternalProcessValid { get; set; } = true;
        public string StoredFullName { get; set; }
        public List<ILocator> ExecutedLocators { get; set; } = [];
        public int ProcessId { get; set; }
    }

    public class Medium
    {
        public string FileName { get; set; }
        public int PageCount { get; set; }
        public List<ValidationPage> ValidationPages { get; set; } = [];
        public bool IsMarkedforClassTrainer { get; set; }
        public List<OcrResult> OcrResults { get; set; }
        public string OcrResultsExportFile { get; set; }
    }

    public class ValidationPage
    {
        public string FileName { get; set; }
        public string Thumbnail { get; set; }
    }

    public class OcrResult
    {
        public string Text { get; set; }
    }

    public class DocumentType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class ExtractionResults
    {
        public List<ExtractionResult> Results { get; set; } = [];
    }

    public class ExtractionResult
    {
        public ExtractionField ExtractionField { get; set; } = new();
        public string Value { get; set; }
        public bool IsValidationValid { get; set; }
        public bool IsValidationAlwaysValid { get; set; }
        public string ErrDescription { get; set; }
    }

    public class ExtractionField
    {
        public string Name { get; set; }
    }

    public enum ActivityStates { None, Success, Failed }

    public enum ProcessStates { None, ExportMedia }

    public enum SupportedFileFormats { Pdf, Tiff, Jpeg, Png }
}

namespace CECommon.Structures.Reporting
{
    public enum ProgressTypes { Normal, Verbose }

    public class ProgressMessage(string text, int processId, ProgressTypes type)
    {
        public string Text { get; } = text;
        public int ProcessId { get; } = processId;
        public ProgressTypes Type { get; } = type;
    }
}
