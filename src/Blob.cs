/// <summary>
/// Blob states with a Count sentinel, plus three blob movement behaviours.
/// </summary>
public enum BlobState
{
	Default = 0,
	Destroyed,
	Count
}
public enum BlobBehaviour
{
	Static = 0,
	BackAndForth,
	Loop
}
