using UnityEngine;

/// <summary>
/// Purpose: This is for testing only. Disables objects in the scene so you can still see them, but you can't click things underneath accidentally.
/// </summary>
public class DisableDuringPlayMode : MonoBehaviour
{
    /// <summary>
    /// Awake runs only in play mode, so the object stays visible while editing.
    /// </summary>
    private void Awake()
    {
        gameObject.SetActive(false);
    }
}
