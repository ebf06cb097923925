/*
 * Holds the options for one document review profile, checks a workflow document against them, and
 * keeps the profile's script document in step through Scripting. ValidateDoc uses only the rules
 * in DocReviewFields whose NameLastPart matches one of the document's type names, and writes the
 * outcome onto the document itself. SaveToXml and LoadFromXml persist the same settings by element
 * name, with enums stored as integers. StoreItems captures the script text into StoredScript so
 * that UpdateFromStored can recreate, overwrite or remove the script document later.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using CEScripting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;

namespace CEActDocReview.Settings
{
    [Serializable]
    public class DocReviewSettings : SettingsProfile, IScriptObject
    {
        public const string FolderName = "DocReview";
        public const string DefaultName = "SampleDocReview";
        public DocReviewSettings() : base()
        {
            // Starts as an empty list so that LoadFromXml's Clear and ValidateDoc's filtering can
            // run on a new profile without a null check.
            DocReviewFields = [];
        }

        InvalidDocReviewActions invalidValidationAction;
        ///<summary>Instructs what logic should be applied if validation failed</summary>
        public InvalidDocReviewActions InvalidDocReviewAction
        {
            get { return invalidValidationAction; }
            set { invalidValidationAction = value; }
        }

        public List<DocReviewField> DocReviewFields { get; set; }
        public bool AllowUnclassifiedDocuments { get; set; }
        public bool IsTrainingOnlyMode { get; set; }
        public string ProfileTag { get; set; }
        public string ProfileTagExtra { get; set; }
        public CloseBatchDialogLogic CloseBatchDialogLogic { get; set; }
        public string DocumentCaption1 { get; set; }
        public string DocumentCaption2 { get; set; }
        public string DocumentCaption3 { get; set; }
        /// <summary>
        /// Write-only: the name is taken only when Scripting accepts it as a class name that does
        /// not exist yet; any other value is dropped silently, with no exception.
        /// </summary>
        public string NameNoScriptUpdate
        {
            set
            {
                if (Scripting.IsValidClassName(value) && !Scripting.ClassNameExists(value))
                    Name = value;
            }
        }

        /// <summary>
        /// Resets the document's review state, then applies the checks. The result is recorded in
        /// IsDocReviewValid and DocReviewErrDesc, while the return value is the document's
        /// IsExternalProcessValid flag.
        /// </summary>
        public bool ValidateDoc(WorkflowDocument doc)
        {
            doc.IsDocReviewValid = true;
            doc.DocReviewErrDesc = null;
            if (!AllowUnclassifiedDocuments
                && doc.DocumentTypes.Any(q => q.Name.Equals("Unclassified", StringComparison.OrdinalIgnoreCase)))
            {
                doc.DocReviewErrDesc = new ErrorNotification(MessageStrings.DocReviewInvalidUnclassified.ToString());
            }
            else
            {
                // Every matching rule runs, and each failing check replaces DocReviewErrDesc, so
                // the last failure wins. For example, with MinConfidence 80, a confidence of 70
                // and IsConfirm set on an unconfirmed document, the confirm message replaces the
                // confidence message.
                foreach (DocReviewField field in DocReviewFields.Where(p => doc.DocumentTypes.Any(d => d.Name.Equals(p.NameLastPart, StringComparison.OrdinalIgnoreCase))))
                {
                    if (doc.ClassificationConf < field.MinConfidence && doc.IsDocReviewConfirmed != true)
                    {
                        doc.DocReviewErrDesc = new ErrorNotification(MessageStrings.DocReviewInvalidConfidence.ToString(), field.MinConfidence.ToString());
                    }
                    // A null confirmation becomes false the first time a rule needs confirmation,
                    // so the next check reports it, and the document carries an explicit false
                    // from then on.
                    if (!doc.IsDocReviewConfirmed.HasValue && field.IsConfirm)
                    {
                        doc.IsDocReviewConfirmed = false;
                    }
                    if (doc.IsDocReviewConfirmed == false && field.IsConfirm)
                    {
                        doc.DocReviewErrDesc = new ErrorNotification(MessageStrings.DocReviewInvalidConfirm.ToString());
                    }
                    // A MaxPages of 0 turns the page check off. With MinPages 2 and MaxPages 5, a
                    // document of 6 validation pages fails. The check reads Media[0], so the
                    // document must have at least one media entry.
                    if (field.MaxPages != 0
                        && (doc.Media[0].ValidationPages.Count < field.MinPages || doc.Media[0].ValidationPages.Count > field.MaxPages)
                        )
                    {
                        doc.DocReviewErrDesc = new($"#Page count must be between {field.MinPages} and {field.MaxPages} pages");
                    }
                }
            }

            // Any error set above marks the document invalid. The external-process message below
            // is used only when the review checks passed, so a review error is never replaced by
            // it.
            if (doc.DocReviewErrDesc is not null)
                doc.IsDocReviewValid = false;
            if (doc.IsDocReviewValid && !doc.IsExternalProcessValid)
            {
                doc.DocReviewErrDesc = new(MessageStrings.ErrorExternalAppFailed.ToString());
            }
            return doc.IsExternalProcessValid;
        }

        public override XmlElement SaveToXml(XmlDocument xml)
        {
            // Uses the runtime type's full name as the element name, so a subclass saves under its
            // own name.
            XmlElement element = xml.CreateElement(GetType().FullName);
            element = base.SaveBaseToXml(xml, element);
            {
                XmlElement setting = xml.CreateElement("InvalidDocReviewAction");
                setting.InnerText = ((int)InvalidDocReviewAction).ToString();
                element.AppendChild(setting);
            }

            {
                XmlElement setting = xml.CreateElement("ProfileTag");
                setting.InnerText = ProfileTag;
                element.AppendChild(setting);
            }
            {
                XmlElement setting = xml.CreateElement("ProfileTagExtra");
                setting.InnerText = ProfileTagExtra;
                element.AppendChild(setting);
            }

            {
                XmlElement setting = xml.CreateElement("AllowUnclassifiedDocuments");
                setting.InnerText = AllowUnclassifiedDocuments.ToString();
                element.AppendChild(setting);
            }
            {
                XmlElement setting = xml.CreateElement("IsTrainingOnlyMode");
                setting.InnerText = IsTrainingOnlyMode.ToString();
                element.AppendChild(setting);
            }
            {
                XmlElement setting = xml.CreateElement("CloseBatchDialogLogic");
                setting.InnerText = ((int)CloseBatchDialogLogic).ToString();
                element.AppendChild(setting);
            }
            {
                XmlElement setting = xml.CreateElement("DocumentCaption1");
                setting.InnerText = DocumentCaption1;
                element.AppendChild(setting);
            }
            {
                XmlElement setting = xml.CreateElement("DocumentCaption2");
                setting.InnerText = DocumentCaption2;
                element.AppendChild(setting);
            }
            {
                XmlElement setting = xml.CreateElement("DocumentCaption3");
                setting.InnerText = DocumentCaption3;
                element.AppendChild(setting);
            }
            var fields = xml.CreateElement("Fields");
            element.AppendChild(fields);
            // Fields still flagged IsDefaultSettings are left out, so only customised field rules
            // are written.
            foreach (var field in DocReviewFields.Where(p => !p.IsDefaultSettings))
            {
                fields.AppendChild(field.SaveToXml(xml));
            }

            return element;
        }

        /// <summary>
        /// Reads each value by element name, so the order here does not have to match SaveToXml.
        /// The optional flag is passed unchanged to every loader.
        /// </summary>
        public override ISettingsObject LoadFromXml(XmlNode xnMain, bool optional)
        {
            base.LoadBaseToXml(xnMain);
            ProfileTag = SettingsLoader.LoadString(xnMain, "ProfileTag", optional);
            ProfileTagExtra = SettingsLoader.LoadString(xnMain, "ProfileTagExtra", optional);
            AllowUnclassifiedDocuments = SettingsLoader.LoadBoolean(xnMain, "AllowUnclassifiedDocuments", optional);
            IsTrainingOnlyMode = SettingsLoader.LoadBoolean(xnMain, "IsTrainingOnlyMode", optional);
            CloseBatchDialogLogic = (CloseBatchDialogLogic)SettingsLoader.LoadInteger(xnMain, "CloseBatchDialogLogic", optional);
            DocumentCaption1 = SettingsLoader.LoadString(xnMain, "DocumentCaption1", optional);
            DocumentCaption2 = SettingsLoader.LoadString(xnMain, "DocumentCaption2", optional);
            DocumentCaption3 = SettingsLoader.LoadString(xnMain, "DocumentCaption3", optional);

            var fields = xnMain.SelectNodes("Fields/Field");
            // Clearing first makes a load replace the field list instead of adding to what is
            // already there.
            DocReviewFields.Clear();
            foreach (XmlNode node in fields)
            {
                var field = new DocReviewField();
                DocReviewFields.Add(field.LoadFromXml(node, optional));
            }
            // The stored integer is cast straight to the enum, so a number with no named member is
            // kept as that raw value.
            InvalidDocReviewAction = (InvalidDocReviewActions)SettingsLoader.LoadInteger(xnMain, "InvalidDocReviewAction", optional);
            return this;
        }

        public override List<ValidateResult> Validate()
        {
            var ret = new List<ValidateResult>();
            return ret;
        }

        public override void Migrate(ConfigMigration migration)
        {
        }

        public void RemoveDocumentField(string name)
        {
            // Matching is an ordinal, case-sensitive comparison on Name, and First throws
            // InvalidOperationException when no field has that name.
            var fld = DocReviewFields.First(p => p.Name.Equals(name));
            DocReviewFields.Remove(fld);
        }

        public string StoredScript { get; set; }
        /// <summary>
        /// A StoredScript that is empty or whitespace means no script was captured, so the
        /// profile's script document is removed instead. Any paste logic not listed leaves
        /// scripting untouched.
        /// </summary>
        public override void UpdateFromStored(RulePasteLogic logic)
        {
            if (!string.IsNullOrWhiteSpace(StoredScript))
            {
                switch (logic)
                {
                    case RulePasteLogic.AddWithNewName:
                        Scripting.AddDocument(FolderName, Name, StoredScript);
                        break;
                    case RulePasteLogic.AddWithSameName:
                        Scripting.AddDocument(FolderName, Name, StoredScript, true);
                        break;
                    case RulePasteLogic.Overwrite:
                        Scripting.OverwriteDocument(FolderName, Name, StoredScript);
                        break;
                    default:
                        break;
                }
            }
            else
                Scripting.DocumentRemove(Name);
        }

        /// <summary>
        /// Captures the current script text under FolderName so that UpdateFromStored can re-create
        /// it, for example when the profile is pasted.
        /// </summary>
        public override void StoreItems()
        {
            StoredScript = Scripting.DocumentLoadAndGetText(Name, FolderName);
        }

        /// <summary>
        /// Drops the captured script text, so a later UpdateFromStored would remove the script
        /// document.
        /// </summary>
        public override void UnStoreItems()
        {
            StoredScript = null;
        }
    }
    /// <summary>
    /// Saved to XML as its integer value (FocusNo 0, FocusYes 1, NoDialog 2), so reordering or
    /// inserting members changes how existing settings load.
    /// </summary>
    public enum CloseBatchDialogLogic
    {
        FocusNo,
        FocusYes,
        NoDialog
    }

    /// <summary>
    /// Persisted as an integer in the same way, so member order is part of the saved format.
    /// </summary>
    public enum InvalidDocReviewActions
    {
        [Description("Send batch to document review module")]
        SendToDocReviewModule,
        [Description("Send batch to error flow")]
        SendToError
    }
}
