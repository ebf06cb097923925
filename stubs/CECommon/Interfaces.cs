// Stand-in for the maker's common library (CECommon): the interfaces between the workflow host and
// its activities.
using CECommon.Settings;
using CECommon.Structures;
using System;
using System.Collections.Generic;
using System.Xml;

namespace CECommon.Interfaces
{
    public interface IActivity
    {
        bool Execute(IDocumentProcess docProcess, SettingsProfile baseSettings, IFieldPopulator pop);
    }

    public interface IFieldPopulator
    {
        string ConvertText(string text, IDocumentProcess process);
    }

    public interface ILocator
    {
        Guid Id { get; }
    }

    public interface IDatabaseLocator : ILocator
    {
        List<string> Results { get; }
    }

    public interface ISettingsObject
    {
        XmlElement SaveToXml(XmlDocument xml);
        ISettingsObject LoadFromXml(XmlNode xnMain, bool optional);
    }

    public class ValidateResult
    {
    }

    /// <summary>The batch as an activity sees it.</summary>
    public interface IDocumentProcess
    {
        int ProcessId { get; }
        List<WorkflowDocument> CurrentExportDocuments { get; }
        List<WorkflowDocument> AllDocumentsAllLevels { get; }
        void FlattenDocumentStructure();
        List<WorkflowDocument> Attachments { get; }
        string ProcessTag1 { get; set; }
        string ProcessTag2 { get; set; }
        List<DocumentType> AssignableDocumentTypes { get; }
        WorkflowProcess Process { get; }
        ExtractionResults ExtractionResults { get; }
        string ValidationWorkingFolder { get; }
        string MsgWorkingFolder { get; }
        List<Guid> StoredLocators { get; }
        List<Guid> StoredDatabases { get; }
        List<Guid> StoredValidationRules { get; }
        List<Guid> StoredFormatters { get; }
        void StoreProcessId();
        Guid ConfigId { get; set; }
        Guid ExternalActivitySettingsId { get; set; }
    }
}
