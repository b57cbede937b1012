// Stand-in for the RazorEngineCore package (not served here): the base of compiled templates. The class that
// RazorEngine.Compile generates from the Razor text calls these Write methods; Result() gives what it wrote.
// Written from the callers only.
using System.Text;

namespace RazorEngineCore
{
    public interface IRazorEngineTemplate
    {
        Task ExecuteAsync();
        string Result();
    }

    public abstract class RazorEngineTemplateBase : IRazorEngineTemplate
    {
        private readonly StringBuilder output = new StringBuilder();
        private string attributeSuffix;

        public dynamic Model { get; set; }

        public virtual void WriteLiteral(string literal) => output.Append(literal);

        public virtual void Write(object obj) => output.Append(obj);

        public virtual void BeginWriteAttribute(string name, string prefix, int prefixOffset, string suffix, int suffixOffset, int attributeValuesCount)
        {
            attributeSuffix = suffix;
            output.Append(prefix);
        }

        public virtual void WriteAttributeValue(string prefix, int prefixOffset, object value, int valueOffset, int valueLength, bool isLiteral)
            => output.Append(prefix).Append(value);

        public virtual void EndWriteAttribute() => output.Append(attributeSuffix);

        public virtual Task ExecuteAsync() => Task.CompletedTask;

        public virtual string Result() => output.ToString();
    }
}
