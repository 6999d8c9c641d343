/*
 * Parameter passing modes with explicit values; default(FieldDirection) is In, value 0.
 */
namespace Reflector.CodeModel
{
	public enum FieldDirection
	{
		In = 0,
		Out = 1,
		Ref = 2
	}
}
