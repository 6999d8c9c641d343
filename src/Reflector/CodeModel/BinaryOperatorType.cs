/*
 * Binary operators for the code model with fixed values 0 to 19; changing a number changes what
 * stored or compared values mean.
 */
namespace Reflector.CodeModel
{
	public enum BinaryOperatorType
	{
		Add = 0,
		Subtract = 1,
		Multiply = 2,
		Divide = 3,
		Modulus = 4,
		ShiftLeft = 5,
		ShiftRight = 6,
		Assign = 7,
		IdentityInequality = 8,
		IdentityEquality = 9,
		ValueEquality = 10,
		BitwiseOr = 11,
		BitwiseAnd = 12,
		BitwiseExclusiveOr = 13,
		BooleanOr = 14,
		BooleanAnd = 15,
		LessThan = 16,
		LessThanOrEqual = 17,
		GreaterThan = 18,
		GreaterThanOrEqual = 19
	}
}
