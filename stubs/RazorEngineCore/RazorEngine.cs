// Stand-in for the RazorEngineCore package (not served here): Compile<T> turns Razor template text into C# with
// Microsoft.AspNetCore.Razor.Language, compiles it in memory with Roslyn into a class deriving from T, and Run
// creates it, lets the caller set it up, executes it and returns what it wrote. Written from the callers only.
using System.Reflection;
using Microsoft.AspNetCore.Razor.Language;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace RazorEngineCore
{
    /// <summary>
    /// This builder declares only AddAssemblyReference(Type). RazorEngineCore's builder also offers
    /// AddUsing, Inherits, and references by name or by Assembly, and none of these can be called
    /// against this stub.
    /// </summary>
    public interface IRazorEngineCompilationOptionsBuilder
    {
        void AddAssemblyReference(Type type);
    }

    public interface IRazorEngineCompiledTemplate<T> where T : IRazorEngineTemplate
    {
        string Run(Action<T> initializer);
    }

    public class RazorEngine
    {
        public IRazorEngineCompiledTemplate<T> Compile<T>(string content, Action<IRazorEngineCompilationOptionsBuilder> builderAction = null)
            where T : IRazorEngineTemplate
        {
            var options = new RazorEngineCompilationOptionsBuilder();
            options.AddAssemblyReference(typeof(T));
            builderAction?.Invoke(options);

            var projectEngine = RazorProjectEngine.Create(RazorConfiguration.Default, RazorProjectFileSystem.Create("."), builder =>
            {
                builder.SetNamespace("RazorEngineCore.Templates");
                builder.SetBaseType("global::" + typeof(T).FullName.Replace('+', '.'));
                builder.ConfigureClass((_, node) => node.ClassName = "Template");
            });
            var document = projectEngine.Process(RazorSourceDocument.Create(content, "Template.cshtml"), FileKinds.Legacy,
                Array.Empty<RazorSourceDocument>(), Array.Empty<TagHelperDescriptor>());

            var compilation = CSharpCompilation.Create("RazorEngineCore.Templates." + Guid.NewGuid().ToString("N"),
                new[] { CSharpSyntaxTree.ParseText(document.GetCSharpDocument().GeneratedCode) },
                options.Assemblies.Where(a => a.Location != "").Select(a => MetadataReference.CreateFromFile(a.Location)),
                new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            using var assembly = new MemoryStream();
            var emitted = compilation.Emit(assembly);
            // When compilation fails, this stub throws InvalidOperationException whose message
            // lists the error diagnostics. RazorEngineCore throws RazorEngineCompilationException
            // instead.
            if (!emitted.Success)
                throw new InvalidOperationException(string.Join(Environment.NewLine, emitted.Diagnostics.Where(d => d.Severity == DiagnosticSeverity.Error)));

            return new RazorEngineCompiledTemplate<T>(Assembly.Load(assembly.ToArray()).GetType("RazorEngineCore.Templates.Template"));
        }
    }

    class RazorEngineCompilationOptionsBuilder : IRazorEngineCompilationOptionsBuilder
    {
        public HashSet<Assembly> Assemblies { get; } = new HashSet<Assembly>
        {
            typeof(object).Assembly,
            Assembly.Load(new AssemblyName("netstandard")),
            Assembly.Load(new AssemblyName("System.Runtime")),
            typeof(Microsoft.CSharp.RuntimeBinder.Binder).Assembly,
            typeof(System.Runtime.CompilerServices.CallSite).Assembly,
        };

        public void AddAssemblyReference(Type type)
        {
            Assemblies.Add(type.Assembly);
            foreach (var name in type.Assembly.GetReferencedAssemblies())
                Assemblies.Add(Assembly.Load(name));
        }
    }

    class RazorEngineCompiledTemplate<T>(Type type) : IRazorEngineCompiledTemplate<T> where T : IRazorEngineTemplate
    {
        public string Run(Action<T> initializer)
        {
            var template = (T)Activator.CreateInstance(type);
            initializer(template);
            template.ExecuteAsync().GetAwaiter().GetResult();
            return template.Result();
        }
    }
}
