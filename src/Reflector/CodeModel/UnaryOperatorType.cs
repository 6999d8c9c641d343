/*
 * Unary operators; values follow declaration order, so Not is 0 and Negate 1.
 */
namespace Reflector.CodeModel
{
	public enum UnaryOperatorType
	{
		Not,
		Negate
	}
}
