/*
 * Parameterless, void-returning delegate type declared in the Bravibex namespace.
 */
namespace Bravibex
{
	public delegate void ScopedHelperFunction();
}
