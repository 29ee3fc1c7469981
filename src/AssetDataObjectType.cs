/// <summary>
/// Categories of asset data objects, with a trailing Count of seven.
/// </summary>
public enum  AssetDataObjectType
{
	DebugDrawing = 0,
	Player,
	Sound,
	Camera,
	Levels,
	Scripting,
	Entities,
	Count
}
