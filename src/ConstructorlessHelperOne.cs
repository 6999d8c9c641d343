/// <summary>
/// Sealed, with only a private constructor, so no outside code creates one.
/// </summary>
internal sealed class ConstructorlessHelperOne
{
	private ConstructorlessHelperOne()
	{
	}
}
