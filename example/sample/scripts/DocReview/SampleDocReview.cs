// A customer validation script: the class is named after the profile it belongs to.
using CEScriptObjects;

public class SampleDocReview : ValidationScriptBase
{
    public override void Batch_Loaded(SCProcess batch) => LogInfo($"Script: batch {batch.Process.ProcessId} loaded");

    // Holds back every document whose name says so.
    public override bool Document_Validated(SCDocument document)
    {
        if (!document.Document.StoredFullName.Contains("hold"))
            return false;
        LogInfo($"Script: {document.Document.StoredFullName} is on hold");
        return true;
    }
}
