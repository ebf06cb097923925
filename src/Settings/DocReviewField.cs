/*
 * Holds the review options of one field: a page range, confidence and sample thresholds, confirm,
 * assign and lock flags, and a linked locator. It reads and writes these as a Field XML element.
 * The locator is stored only as its id and resolved on every read, through the GetLocator event
 * when a handler is attached or else from the extraction locator collection. IsDefaultSettings
 * compares the options with their initial values.
 */
using CECommon.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml;

namespace CEActDocReview.Settings
{
    /// <summary>
    /// Only the locator id is held in the object; the locator itself is looked up whenever Locator
    /// is read.
    /// </summary>
    [Serializable]
    public class DocReviewField
    {
        /// <summary>
        /// When a handler is attached, it takes precedence over the collection lookup in Locator.
        /// </summary>
        public static event Func<Guid, ILocator> GetLocator;
        private Guid locatorId;

        /// <summary>
        /// minimun amount of pages to be compared, skipped if less pages then this count
        /// </summary>
        public int MinPages { get; set; } = 1;

        /// <summary>
        /// maximum amount of pages to be compared, some will be skipped after this value
        /// </summary>
        public int MaxPages { get; set; } = 100;
        /// <summary>
        /// minimum confidence for a precense of the field in a document set
        /// </summary> 
        public int MinConfidence { get; set; } = 80;
        /// <summary>
        /// minimum samples before a field is used in determining a
        /// </summary>
        public int MinSamples { get; set; } = 12;
        public DocReviewField()
        {

        }
        public Guid Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Returns the part after the last " &gt; ", so "Invoice &gt; Header &gt; Date" gives
        /// "Date", and a name without the separator is returned whole. A null Name, or one that
        /// leaves no entries after the split, throws.
        /// </summary>
        public string NameLastPart { get => Name.Split(" > ", StringSplitOptions.RemoveEmptyEntries)[^1]; }

        /// <summary>
        /// recognize the page via OCR, then if not found this determines if it should be strictly rejected. This means that the page will have to be confirmed if the field is not found as expected
        /// </summary>
        public bool IsConfirm { get; set; }
        public bool IsAssignable { get; set; }
        public bool IsConfirmUntrained { get; set; }
        public bool IsLockTraining { get; set; }

        /// <summary>
        /// Setting an empty Guid is ignored, so the id cannot be cleared through this property;
        /// Locator = null clears it.
        /// </summary>
        public Guid LocatorId
        {
            get
            {
                return locatorId;
            }
            set
            {
                if (!value.Equals(default(Guid)))
                    locatorId = value;
            }
        }
        /// <summary>
        /// Does no lookup when the id is empty and returns null instead.
        /// </summary>
        public ILocator Locator
        {
            get
            {
                if (locatorId == default(Guid))
                    return null;
                if (GetLocator != null)
                    return GetLocator(locatorId);
                return CEActExtraction.Settings.LocatorsCollection.GetItem(locatorId);
            }
            set
            {
                if (value == null)
                {
                    locatorId = default(Guid);
                    return;
                }
                locatorId = value.Id;
            }
        }

        public bool IsDefaultSettings
        {
            get
            {
                // True only when all nine options equal their initial values: the four flags
                // false, the thresholds 1, 100, 80 and 12, and no locator. Id and Name are not
                // compared.
                if (!IsAssignable && !IsConfirm && !IsConfirmUntrained && MinPages == 1 && MaxPages == 100 && MinConfidence == 80)
                    if (locatorId == default(Guid) && MinSamples == 12 && !IsLockTraining)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// Writes Id, Name, the four flags, the four thresholds and LocatorId as child elements in
        /// that order, with booleans as "True" or "False". LoadFromXml reads the same element
        /// names.
        /// </summary>
        public virtual XmlElement SaveToXml(XmlDocument xml)
        {
            XmlElement xnMain = xml.CreateElement("Field");
            {
                XmlElement xnSub = xml.CreateElement("Id");
                xnSub.InnerText = Id.ToString();
                xnMain.AppendChild(xnSub);
            }
            {
                XmlElement xnSub = xml.CreateElement("Name");
                xnSub.InnerText = Name;
                xnMain.AppendChild(xnSub);
            }
            {
                XmlElement xnSub = xml.CreateElement("IsConfirm");
                xnSub.InnerText = IsConfirm.ToString();
                xnMain.AppendChild(xnSub);
            }
            {
                XmlElement xnSub = xml.CreateElement("IsConfirmUntrained");
                xnSub.InnerText = IsConfirmUntrained.ToString();
                xnMain.AppendChild(xnSub);
            }
            {
                XmlElement xnSub = xml.CreateElement("IsAssignable");
                xnSub.InnerText = IsAssignable.ToString();
                xnMain.AppendChild(xnSub);
            }
            {
                XmlElement xnSub = xml.CreateElement("IsLockTraining");
                xnSub.InnerText = IsLockTraining.ToString();
                xnMain.AppendChild(xnSub);
            }
            {
                XmlElement xnSub = xml.CreateElement("MinPages");
                xnSub.InnerText = MinPages.ToString();
                xnMain.AppendChild(xnSub);
            }
            {
                XmlElement xnSub = xml.CreateElement("MaxPages");
                xnSub.InnerText = MaxPages.ToString();
                xnMain.AppendChild(xnSub);
            }
            {
                XmlElement xnSub = xml.CreateElement("MinConfidence");
                xnSub.InnerText = MinConfidence.ToString();
                xnMain.AppendChild(xnSub);
            }
            {
                XmlElement xnSub = xml.CreateElement("MinSamples");
                xnSub.InnerText = MinSamples.ToString();
                xnMain.AppendChild(xnSub);
            }
            {
                XmlElement xnSub = xml.CreateElement("LocatorId");
                xnSub.InnerText = LocatorId.ToString();
                xnMain.AppendChild(xnSub);
            }


            return xnMain;
        }

        /// <summary>
        /// The optional flag is passed to every loader. Because LocatorId ignores an empty Guid, a
        /// load that yields one keeps the current locator id. Returns this so the call can be
        /// chained.
        /// </summary>
        public virtual DocReviewField LoadFromXml(XmlNode xnMain, bool optional)
        {
            Id = CECommon.SettingsLoader.LoadGuid(xnMain, "Id", optional);
            Name = CECommon.SettingsLoader.LoadString(xnMain, "Name", optional);
            IsConfirm = CECommon.SettingsLoader.LoadBoolean(xnMain, "IsConfirm", optional);
            IsConfirmUntrained = CECommon.SettingsLoader.LoadBoolean(xnMain, "IsConfirmUntrained", optional);
            IsAssignable = CECommon.SettingsLoader.LoadBoolean(xnMain, "IsAssignable", optional);
            IsLockTraining = CECommon.SettingsLoader.LoadBoolean(xnMain, "IsLockTraining", optional);

            MinPages = CECommon.SettingsLoader.LoadInteger(xnMain, "MinPages", optional);
            MaxPages = CECommon.SettingsLoader.LoadInteger(xnMain, "MaxPages", optional);
            MinConfidence = CECommon.SettingsLoader.LoadInteger(xnMain, "MinConfidence", optional);
            MinSamples = CECommon.SettingsLoader.LoadInteger(xnMain, "MinSamples", optional);
            LocatorId = CECommon.SettingsLoader.LoadGuid(xnMain, "LocatorId", optional);
            return this;
        }

        /// <summary>
        /// Always returns an empty list.
        /// </summary>
        public List<ValidateResult> Validate()
        {
            var result = new List<ValidateResult>();

            return result;
        }
    }
}
