/*
 * Status bar contract: a progress range and value, a progress-bar toggle, and text.
 */
namespace Reflector
{
	public interface IStatusBar
	{
		int Maximum { get; set; }
		int Minimum { get; set; }
		int Value { get; set; }
		bool ShowProgressBar { get; set; }
		string Text { get; set; }
	}
}
