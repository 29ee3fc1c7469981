/*
 * Defines the payload classes passed through the JALVONEX event manager; each constructor copies
 * its arguments into public fields, and the classes without fields carry no data, so their type
 * alone is the message.
 */
using UnityEngine;

public class LevelLoadedEvent : JALVONEX.Events.IGameEvent
{
    public LevelID Level;

    public bool StartGameFromLevel;

    public bool LoadedDueToSerialize;

    /// <summary>
    /// Null when no spawn point is passed to the constructor.
    /// </summary>
    public PlayerManager.PlayerSpawnPointData? SpawnPlayerAt;

    public LevelLoadedEvent(LevelID level, bool startGameFromLevel = false, bool loadedDueToSerialize = false, PlayerManager.PlayerSpawnPointData? spawnPlayerAt = null)
    {
        Level = level;
        StartGameFromLevel = startGameFromLevel;
        LoadedDueToSerialize = loadedDueToSerialize;
        SpawnPlayerAt = spawnPlayerAt;
    }
}

public class LevelUnLoadedEvent : JALVONEX.Events.IGameEvent
{
    public LevelID Level;
    
    public LevelUnLoadedEvent(LevelID level)
    {
        Level = level;
    }
}

public class PlayerResetEvent : JALVONEX.Events.IGameEvent {}

public class PlayerDeathEvent : JALVONEX.Events.IGameEvent
{

}

public class PlaySoundEvent : JALVONEX.Events.IGameEvent
{
    public SoundEvents Sound;
    /// <summary>
    /// The sound manager plays on this object's AudioSource; its special start handlers add one if
    /// it is missing, but the plain one-shot path does not.
    /// </summary>
    public GameObject Object;

    public PlaySoundEvent(SoundEvents sound, GameObject gameObject)
    {
        Sound = sound;
        Object = gameObject;
    }
}

public class SpawnPointReachedEvent : JALVONEX.Events.IGameEvent
{
    public PlayerSpawnPoint SpawnPoint;

    public SpawnPointReachedEvent(PlayerSpawnPoint spawnPoint)
    {
        SpawnPoint = spawnPoint;
    }
}

public class SoundSwitchEvent : JALVONEX.Events.IGameEvent
{
    /// <summary>
    /// Group and target value both come from SoundEvents, so one enum names sounds, groups and
    /// states alike.
    /// </summary>
    public SoundEvents SwitchGroup;
    public SoundEvents SwitchTo;
    public GameObject Object;
    
    public SoundSwitchEvent(SoundEvents switchGroup, SoundEvents switchTo, GameObject gameObject)
    {
        SwitchGroup = switchGroup;
        SwitchTo = switchTo;
        Object = gameObject;
    }
}

public class SoundStateEvent : JALVONEX.Events.IGameEvent
{
    public SoundEvents StateGroup;
    public SoundEvents State;

    public SoundStateEvent(SoundEvents stateGroup, SoundEvents state)
    {
        StateGroup = stateGroup;
        State = state;
    }
}

public class GameplayStartedEvent : JALVONEX.Events.IGameEvent
{

}

public class GameplayEndedEvent : JALVONEX.Events.IGameEvent
{
    
}
