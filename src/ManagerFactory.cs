/*
 * Maps between ManagerType values and manager classes in both directions: CreateManager builds an
 * instance for a value, and GetManagerID finds the value for a class. The two methods must list
 * the same pairs, or a manager can be created but not looked up by type, or the reverse. Unknown
 * input logs an error in both directions.
 */
using UnityEngine;

public static class ManagerFactory
{
    public static IManager CreateManager(ManagerType managerType)
    {
        // Each call returns a fresh instance; an unlisted value logs an error and returns null, so
        // callers must handle null.
        switch (managerType)
        {
            case ManagerType.Asset:
                return new AssetManager();
            case ManagerType.DynamicScene:
                return new DynamicSceneManager();
            case ManagerType.DebugDrawing:
                return new DebugDrawingManager();
            case ManagerType.Scripting:
                return new ScriptingManager();
            case ManagerType.Sound:
                return new SoundManager();
            case ManagerType.Cheat:
                return new CheatManager();
            case ManagerType.Physics:
                return new PhysicsManager();
            case ManagerType.Player:
                return new PlayerManager();
            case ManagerType.Camera:
                return new CameraManager();
            case ManagerType.Statistic:
                return new StatisticManager();
            case ManagerType.Parallax:
                return new ParallaxManager();
        }
        Debug.LogError("Failed To Create Manager: " + managerType.ToString());
        return null;
    }

    public static ManagerType GetManagerID<T>()
    {
        // Only exact types match, so a subclass of a listed manager falls through to the error.
        if(typeof(T) == typeof(AssetManager)) {
            return ManagerType.Asset;
        }

        if (typeof(T) == typeof(DynamicSceneManager))
        {
            return ManagerType.DynamicScene;
        }

        if (typeof(T) == typeof(DebugDrawingManager)) {
            return ManagerType.DebugDrawing;
        }

        if (typeof(T) == typeof(ScriptingManager)) {
            return ManagerType.Scripting;
        }

        if (typeof(T) == typeof(SoundManager)) {
            return ManagerType.Sound;
        }

        if (typeof(T) == typeof(CheatManager)) {
            return ManagerType.Cheat;
        }

        if (typeof(T) == typeof(PlayerManager)) {
            return ManagerType.Player;
        }

        if (typeof(T) == typeof(PhysicsManager)) {
            return ManagerType.Physics;
        }

        if (typeof(T) == typeof(CameraManager)) {
            return ManagerType.Camera;
        }

        if (typeof(T) == typeof(ParallaxManager)) {
            return ManagerType.Parallax;
        }

        if (typeof(T) == typeof(StatisticManager)) {
            return ManagerType.Statistic;
        }

        Debug.LogError("Failed To Get ManagerType for type " + typeof(T).ToString());
        // Count is the not-found result because it names no manager; GetManagerID<string>() logs
        // and returns Count, and passing Count to CreateManager would log and return null.
        return ManagerType.Count;
    }
}
