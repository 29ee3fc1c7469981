/// <summary>
/// Two player states, Default and Dashing, and their Count sentinel.
/// </summary>
public enum PlayerState
{
	Default = 0,
	Dashing,
	Count
}
