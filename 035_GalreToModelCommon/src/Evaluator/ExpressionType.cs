/*
 * Lists expression node kinds: logical, comparison, StartsWith, bitwise and arithmetic operators,
 * plus values and identifiers.
 */
namespace GalreTo.Model.Common.Evaluator
{
	internal enum ExpressionType
	{
		And, 
		Or, 
		Not, 
		Equals, 
		NotEquals, 
		IsGreaterThan, 
		IsGreaterThanOrEqualTo, 
		IsLesserThan, 
		IsLesserThanOrEqualTo, 
		StartsWith, 
		BitwiseAnd, 
		BitwiseOr, 
		Add, 
		Substract, 
		Multiply, 
		Divide, 
		Negate, 
		Value, 
		Identifier, 
	}
}
