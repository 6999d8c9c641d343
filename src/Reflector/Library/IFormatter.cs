/*
 * Text sink that ILanguage methods write into: plain, bold and reference text, indentation, line
 * breaks, and name-value properties beside an AllowProperties flag.
 */
namespace Reflector.Library
{
	public interface IFormatter
	{
		void Write(string text);
		void WriteBold(string text);
		void WriteIndent();
		void WriteOutdent();
		void WriteLine();

		void WriteReference(string text, string toolTip, object reference);

		void WriteProperty(string name, string value);
		bool AllowProperties { get; set; }
	}
}
