/*
 * Two-member enum of UT_PolyType subtypes in the Bravibex namespace.
 */
namespace Bravibex
{
	public enum UT_PolyType
	{
		UT_PolyTypeSub1,
		UT_PolyTypeSub2
	}
}
