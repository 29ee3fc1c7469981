using UnityEngine;

/// <summary>
/// Where a platform dash started and ended; PlayerManager.AddPlatform places a platform between the two.
/// </summary>
public class PlatformData
{
    public Vector2 Start;
    public Vector2 End;

    public PlatformData(Vector2 start, Vector2 end)
    {
        Start = start;
        End = end;
    }
}
