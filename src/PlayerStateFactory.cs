/*
 * Builds the state object for a PlayerState value and binds it to the player. Default and Dashing
 * are handled; any other value logs an error and returns null.
 */
using UnityEngine;

public static class PlayerStateFactory
{
    public static BasePlayerState Create(PlayerController player, PlayerState playerState)
    {
        switch (playerState)
        {
            case PlayerState.Default:
                {
                    var playerStateObject = new PlayerStateDefault();
                    playerStateObject.Initialize(player);
                    return playerStateObject;
                }
            case PlayerState.Dashing:
                {
                    var playerStateObject = new PlayerStateDashing();
                    playerStateObject.Initialize(player);
                    return playerStateObject;
                }
        }
        // Reached only for values without a case, so callers must handle a null result.
        Debug.LogError("Could not construct playerStateObject for state " + playerState.ToString());
        return null;
    }
}
