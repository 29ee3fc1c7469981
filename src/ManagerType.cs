/// <summary>
/// Manager kinds: CountCoreManagers (2) covers Asset and DynamicScene, and DebugDrawing shares 2,
/// so Count is 11.
/// </summary>
public enum ManagerType
{
	Asset = 0,
	DynamicScene,
	CountCoreManagers,
	DebugDrawing = CountCoreManagers,
	Scripting,
	Sound,
	Cheat,
	Physics,
	Player,
	Camera,
	Parallax,
	Statistic,
	Count
}
