// Stand-in for the maker's common library (CECommon): the base of every activity profile.
using CECommon.Interfaces;
using System;
using System.Collections.Generic;
using System.Xml;

namespace CECommon.Settings
{
    [Serializable]
    public abstract class SettingsProfile : ISettingsObject
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid ProjectId { get; set; }

        /// <summary>Appends Id, Name and ProjectId to the element and returns it.</summary>
        protected XmlElement SaveBaseToXml(XmlDocument xml, XmlElement element)
        {
            foreach (var (name, value) in new[] { ("Id", Id.ToString()), ("Name", Name), ("ProjectId", ProjectId.ToString()) })
            {
                XmlElement setting = xml.CreateElement(name);
                setting.InnerText = value;
                element.AppendChild(setting);
            }
            return element;
        }

        protected void LoadBaseToXml(XmlNode node)
        {
            Id = SettingsLoader.LoadGuid(node, "Id", false);
            Name = SettingsLoader.LoadString(node, "Name", false);
            ProjectId = SettingsLoader.LoadGuid(node, "ProjectId", false);
        }

        public abstract XmlElement SaveToXml(XmlDocument xml);
        public abstract ISettingsObject LoadFromXml(XmlNode xnMain, bool optional);
        public abstract List<ValidateResult> Validate();
        public abstract void Migrate(ConfigMigration migration);
        public abstract void UpdateFromStored(RulePasteLogic logic);
        public abstract void StoreItems();
        public abstract void UnStoreItems();
    }

    public class ConfigMigration
    {
    }

    public enum RulePasteLogic { AddWithNewName, AddWithSameName, Overwrite, Skip }
}
