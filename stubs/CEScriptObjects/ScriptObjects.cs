// Stand-in for the maker's script objects (CEScriptObjects): the base class of customer validation
// scripts and the wrappers through which a script sees the batch and its documents.
using CECommon.Interfaces;
using CECommon.Structures;
using System;

namespace CEScriptObjects
{
    public enum SourceApplications { Designer, Workflow }

    public class ValidationScriptBase
    {
        public SourceApplications SourceApplication { get; set; }
        public Action<string> LogInfo { get; set; }
        public Action<string> LogMsg { get; set; }
        public SCProcess Batch { get; set; }

        public virtual void Batch_Loaded(SCProcess batch) { }
        public virtual void Batch_Closed(SCProcess batch, ActivityStates state) { }
        public virtual void Document_Loaded(SCDocument document) { }

        /// <summary>True marks the document, and so the batch, as invalid.</summary>
        public virtual bool Document_Validated(SCDocument document) => false;
    }

    public class SCProcess
    {
        public IDocumentProcess Process { get; private set; }

        public void Initialize(IDocumentProcess process) => Process = process;
    }

    public class SCDocument(WorkflowDocument document)
    {
        public WorkflowDocument Document { get; } = document;
    }
}
