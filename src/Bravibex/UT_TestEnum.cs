/*
 * Internal two-value test enum whose trailing Count equals two.
 */
namespace Bravibex
{
	enum UT_TestEnum
	{
		TestEnumValueA,
		TestEnumValueB,

		Count
	}
}
