// Stand-in for the maker's scripting library (CEScripting): the project's scripting solution, one
// <ScriptFolder>/<folder>/<name>.cs file per script document, built with Roslyn into an assembly
// named after the project id.
using CEScriptObjects;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Emit;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace CEScripting
{
    /// <summary>Marks a settings object that owns a script document.</summary>
    public interface IScriptObject
    {
    }

    public class CompilationResult
    {
        /// <summary>Null when the scripts have compile errors.</summary>
        public byte[] InMemoryAssembly { get; init; }
        public byte[] InMemorySymbolStore { get; init; }
    }

    public static class Scripting
    {
        static string scriptFolder;
        static Guid projectId;
        static Task<Assembly> compilationAssembly;

        public static string ScriptFolder
        {
            get => scriptFolder;
            set { scriptFolder = value; compilationAssembly = null; }
        }

        public static Guid ProjectId
        {
            get => projectId;
            set { projectId = value; compilationAssembly = null; }
        }

        static IEnumerable<string> Documents => Directory.Exists(ScriptFolder)
            ? Directory.EnumerateFiles(ScriptFolder, "*.cs", SearchOption.AllDirectories)
            : [];

        static string FindDocument(string name) => Documents.FirstOrDefault(p => Path.GetFileNameWithoutExtension(p).Equals(name, StringComparison.OrdinalIgnoreCase));

        public static bool IsValidClassName(string name) => SyntaxFacts.IsValidIdentifier(name);

        public static bool ClassNameExists(string name) => FindDocument(name) != null;

        /// <summary>Without keepName the first class in the text is renamed to name.</summary>
        public static void AddDocument(string folder, string name, string text, bool keepName = false)
        {
            if (!keepName)
            {
                var root = CSharpSyntaxTree.ParseText(text).GetRoot();
                var cls = root.DescendantNodes().OfType<ClassDeclarationSyntax>().FirstOrDefault();
                if (cls != null)
                    text = root.ReplaceToken(cls.Identifier, SyntaxFactory.Identifier(name).WithTriviaFrom(cls.Identifier)).ToFullString();
            }
            OverwriteDocument(folder, name, text);
        }

        public static void OverwriteDocument(string folder, string name, string text)
        {
            Directory.CreateDirectory(Path.Combine(ScriptFolder, folder));
            File.WriteAllText(Path.Combine(ScriptFolder, folder, name + ".cs"), text);
            compilationAssembly = null;
        }

        public static void DocumentRemove(string name)
        {
            var file = FindDocument(name);
            if (file == null)
                return;
            File.Delete(file);
            compilationAssembly = null;
        }

        /// <summary>The document's text, or null when there is none.</summary>
        public static string DocumentLoadAndGetText(string name, string folder)
        {
            var file = Path.Combine(ScriptFolder, folder, name + ".cs");
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        public static Task<CompilationResult> BuildInMemoryAsync() => Task.Run(() =>
        {
            var trees = Documents.Select(p => CSharpSyntaxTree.ParseText(File.ReadAllText(p), path: p, encoding: Encoding.UTF8));
            var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")).Split(Path.PathSeparator)
                .Append(typeof(ValidationScriptBase).Assembly.Location)
                .Append(typeof(CECommon.Global).Assembly.Location)
                .Distinct()
                .Select(p => MetadataReference.CreateFromFile(p));
            var compilation = CSharpCompilation.Create(ProjectId.ToString(), trees, references,
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            using var assembly = new MemoryStream();
            using var symbols = new MemoryStream();
            var result = compilation.Emit(assembly, symbols, options: new EmitOptions(debugInformationFormat: DebugInformationFormat.PortablePdb));
            return result.Success
                ? new CompilationResult { InMemoryAssembly = assembly.ToArray(), InMemorySymbolStore = symbols.ToArray() }
                : new CompilationResult();
        });

        /// <summary>The scripts' build, loaded once and reused until a document changes; null on errors.</summary>
        public static Task<Assembly> GetCompilationAssembly() => compilationAssembly ??= LoadCompilationAssembly();

        static async Task<Assembly> LoadCompilationAssembly()
        {
            var result = await BuildInMemoryAsync();
            return result.InMemoryAssembly == null ? null : Assembly.Load(result.InMemoryAssembly, result.InMemorySymbolStore);
        }
    }
}
