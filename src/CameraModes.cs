/// <summary>
/// Four camera modes, numbered from zero in declaration order.
/// </summary>
public enum CameraModes
{
	FocusPlayer = 0,
	TransitionToAnchorZone,
	TransitionToFocusPlayer,
	LockOnPlayer,
}
