// Stand-in for the maker's common library (CECommon): the global state, copier, loaders, messages
// and export serialisation that the document-review activity calls. No encryption: no key exists.
using CECommon.Interfaces;
using CECommon.Structures;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Xml;

namespace CECommon
{
    public enum ExecutingAssembly { Workflow, Designer }

    public static class Global
    {
        public static ExecutingAssembly ExecutingAssembly { get; set; } = ExecutingAssembly.Workflow;
        public static bool IsDesignerModeAdvanced { get; set; }
        public static Guid LoadedConfigId { get; set; }
    }

    public static class ObjectCopier
    {
        /// <summary>A deep copy of all fields, through DataContractSerializer.</summary>
        public static T Clone<T>(T source)
        {
            if (source == null)
                return default;
            var serializer = new DataContractSerializer(typeof(T));
            using var stream = new MemoryStream();
            serializer.WriteObject(stream, source);
            stream.Position = 0;
            return (T)serializer.ReadObject(stream);
        }
    }

    public static class Crypto
    {
        static readonly JsonSerializerOptions options = new() { WriteIndented = true };

        public static void SerializeDocProcess(string file, IDocumentProcess process)
        {
            File.WriteAllText(file, JsonSerializer.Serialize(process, process.GetType(), options));
        }

        public static void SerializeOcrResults(string file, List<OcrResult> results, int processId)
        {
            File.WriteAllText(file, JsonSerializer.Serialize(new { ProcessId = processId, OcrResults = results }, options));
        }
    }

    public static class SettingsLoader
    {
        /// <summary>The child element's text; null when it is missing and optional.</summary>
        static string Load(XmlNode node, string name, bool optional)
        {
            var child = node.SelectSingleNode(name);
            if (child == null && !optional)
                throw new XmlException($"Setting '{name}' is missing");
            return child?.InnerText;
        }

        public static string LoadString(XmlNode node, string name, bool optional) => Load(node, name, optional);

        public static bool LoadBoolean(XmlNode node, string name, bool optional) => Load(node, name, optional) is string text && bool.Parse(text);

        public static int LoadInteger(XmlNode node, string name, bool optional) => Load(node, name, optional) is string text ? int.Parse(text, CultureInfo.InvariantCulture) : 0;

        public static Guid LoadGuid(XmlNode node, string name, bool optional) => Load(node, name, optional) is string text ? Guid.Parse(text) : Guid.Empty;
    }

    public enum MessageStrings
    {
        DocReviewInvalidUnclassified,
        DocReviewInvalidConfidence,
        DocReviewInvalidConfirm,
        ErrorExternalAppFailed
    }

    /// <summary>A message key with its parameters, or a literal text starting with '#'.</summary>
    public class ErrorNotification
    {
        public ErrorNotification(string message, params string[] parameters)
        {
            Message = message;
            Parameters = parameters;
        }

        public string Message { get; set; }
        public string[] Parameters { get; set; }

        public override string ToString()
        {
            if (Message.StartsWith('#'))
                return Message[1..];
            return Parameters.Length == 0 ? Message : $"{Message} ({string.Join(", ", Parameters)})";
        }
    }

    public class FieldPopulator : IFieldPopulator
    {
        /// <summary>Replaces each {Name} by the value of the batch field of that name.</summary>
        public string ConvertText(string text, IDocumentProcess process)
        {
            return Regex.Replace(text, @"\{([^{}]+)\}", m =>
                process.ExtractionResults.Results.FirstOrDefault(r => r.ExtractionField.Name == m.Groups[1].Value)?.Value ?? m.Value);
        }
    }
}
