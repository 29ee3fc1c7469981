/*
 * Holds debug and cheat toggles that any code can read but only the static setters can change;
 * each setter is exposed to Lua and finds the registered instance through Get, so it works only
 * after GameCore has created the Cheat manager, and every flag starts false.
 */
using System.Runtime.CompilerServices;

public class CheatManager : IManager
{
    /// <summary>
    /// Looks up the manager registered under ManagerType.Cheat and casts it; the explicit cast
    /// throws if a different manager type is registered under that key.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static CheatManager Get() //For Levels & Lua
    {
        return (CheatManager)GameCore.Get().GetManager(ManagerType.Cheat);
    }

    public bool DrawPlayerGroundCheck { get; private set; }
    public bool DrawPlayerCollisionCheck { get; private set; }
    public bool DrawPlayerMovementTrail { get; private set; }
    public bool DrawPlayerJumpNumbers { get; private set; }
    public bool DrawPlayerInput { get; private set; }
    public bool DrawPlayerWallJumpCheck { get; private set; }
    public bool FreezePlayer { get; private set; }
    public bool DebugSound { get; private set; }

    [ExposeToLua]
    public static void SetDrawPlayerGroundCheck(bool value) {
        Get().DrawPlayerGroundCheck = value;
    }

    [ExposeToLua]
    public static void SetDrawPlayerJumpNumbers(bool value)
    {
        Get().DrawPlayerJumpNumbers = value;
    }

    [ExposeToLua]
    public static void SetDrawPlayerCollisionCheck(bool value) {
        Get().DrawPlayerCollisionCheck = value;
    }

    [ExposeToLua]
    public static void SetDrawPlayerMovemenTrail(bool value) {
        Get().DrawPlayerMovementTrail = value;
    }

    [ExposeToLua]
    public static void SetDrawPlayerInput(bool value)
    {
        Get().DrawPlayerInput = value;
    }

    [ExposeToLua]
    public static void SetDrawWallJumpCheck(bool value) {
        Get().DrawPlayerWallJumpCheck = value;
    }

    [ExposeToLua]
    public static void SetFreezePlayer(bool value) {
        Get().FreezePlayer = value;
    }

    [ExposeToLua]
    public static void SetDebugSound(bool value)
    {
        Get().DebugSound = value;
    }

}
