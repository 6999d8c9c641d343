/*
 * Exception handler kinds with explicit values 0 to 3; the default is Fault.
 */
namespace Reflector.Disassembler
{
	public enum ExceptionHandlerType
	{
		Fault = 0,
		Catch = 1,
		Finally = 2,
		Filter = 3,
	}
}
