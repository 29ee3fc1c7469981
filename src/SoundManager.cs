/*
 * Plays sound through Unity audio sources in answer to PlaySoundEvent: OnPlaySound sends the fire
 * plant and void blob events to handlers that play a begin clip and then switch to a looping clip,
 * sends Stop_BGM to the music source, and plays every other sound once with a random clip from
 * AssetDataSound. Area music is swapped in after the current music clip ends, or at once when none
 * is set. The music source must be registered with RegisterSoundRoot before DisableMusic,
 * GetSoundObject, FitSoundToArea or Stop_BGM are used. Coroutines run on GameCore, and the
 * begin-to-loop handover depends on the object's tag plus a per-source counter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SoundManager : IManager
{
    // Wwise
    [SerializeField]
    private static readonly Dictionary<SoundEvents, string> s_SoundNamesWwise = new Dictionary<SoundEvents, string>()
	{
        { SoundEvents.FX_Jump,                      "Play_Jump" },
        { SoundEvents.FX_Dash,                      "Play_Dash" },
        { SoundEvents.FX_DashReset,                 "Play_DashReset" },
        { SoundEvents.FX_Death,                     "Play_Death" },
        { SoundEvents.FX_SmallBlop,                 "Play_Blob" },
        { SoundEvents.FX_BigBlob,                   "Play_BigBlob" },
        { SoundEvents.FX_Event_FirePlant,           "Play_FirePlant" },
        { SoundEvents.FX_Event_StopFirePlant,       "Stop_FirePlant" },
        { SoundEvents.FX_Footstep,                  "Play_Footstep" },
        { SoundEvents.FX_Event_EnterVoidBlob,       "Play_VoidBlob" },
        { SoundEvents.FX_Event_ExitVoidBlob_OnReset,"Stop_VoidBlob" },
        { SoundEvents.FX_Event_ExitVoidBlob,        "Stop_VoidBlobOnExit" },
        { SoundEvents.FX_GhostDeath,                "Play_GhostDeath" },
        { SoundEvents.BGM_Main,                     "Play_Music" },
        { SoundEvents.Stop_BGM,                     "Stop_Music" },
        { SoundEvents.BGM_Main_StateGroup,          "bgMusicState" },
        { SoundEvents.BGM_Main_StateLight,          "light" },
        { SoundEvents.BGM_Main_StateDark,           "dark" },
        { SoundEvents.BGM_Main_StatePsych,          "psych" }
	};

    [SerializeField]
    private Dictionary<SoundEvents, AudioClip> s_SoundClips = new Dictionary<SoundEvents, AudioClip>();
    
    [SerializeField]
    private AudioSource m_SoundRoot; 

    // The latest begin-to-loop switch started on each source.
    private Dictionary<AudioSource, int> m_QueuedSwitchIDs = new Dictionary<AudioSource, int>();

    public static SoundManager Get() //For Levels & Lua
    {
        return (SoundManager)GameCore.Get().GetManager(ManagerType.Sound);
    }

    [ExposeToLua]
    public static void DisableMusic() 
    {
        // Goes through the event manager instead of stopping directly, so it reaches OnPlaySound
        // like any other Stop_BGM event.
        JALVONEX.Misc.Singleton<JALVONEX.Events.EventManager>.Get().FireEvent(new PlaySoundEvent(SoundEvents.Stop_BGM, Get().GetSoundObject()));
    }

    public override void Initialize()
    {
        SceneContext.MetaContext().Unset();
        // Subscribes two handlers; Uninitialize removes the same two, and the two sets must stay
        // matched. OnSetSoundStateEvent is not subscribed here.
        JALVONEX.Misc.Singleton<JALVONEX.Events.EventManager>.Get().AddListener<PlaySoundEvent>(OnPlaySound);
        JALVONEX.Misc.Singleton<JALVONEX.Events.EventManager>.Get().AddListener<SoundSwitchEvent>(OnSoundSwitchEvent);
    }

    public void RegisterSoundRoot(AudioSource audioSource)
    {
        m_SoundRoot = audioSource;
    }

    public GameObject GetSoundObject()
    {
        // Throws if no sound root has been registered yet.
        return m_SoundRoot.gameObject;
    }

    public override void Uninitialize()
    {
        JALVONEX.Misc.Singleton<JALVONEX.Events.EventManager>.Get().RemoveListener<PlaySoundEvent>(OnPlaySound);
        JALVONEX.Misc.Singleton<JALVONEX.Events.EventManager>.Get().RemoveListener<SoundSwitchEvent>(OnSoundSwitchEvent);
    }

    public void FitSoundToArea(AreaID area)
    {
        Debug.Log($"Changing Sound to Area {area.ToString()}");
        // Each area starts a separate coroutine; a later call does not cancel an earlier one, so
        // each coroutine assigns its clip when its own wait ends.
        switch (area)
        {
            case AreaID.Light:
                GameCore.Get().StartCoroutine(C_SwitchClipOnCurrentClipFinish(m_SoundRoot, SoundEvents.BGM_Clip_Light));
                break;
            case AreaID.Dark:
                GameCore.Get().StartCoroutine(C_SwitchClipOnCurrentClipFinish(m_SoundRoot, SoundEvents.BGM_Clip_Dark));
                break;
            case AreaID.Psychadelic:
                GameCore.Get().StartCoroutine(C_SwitchClipOnCurrentClipFinish(m_SoundRoot, SoundEvents.BGM_Clip_Psych));
                break;
            default:
                Debug.LogError($"Could not FitSoundToArea for area {area.ToString()}");    
                break;
        }
    }
    
    private IEnumerator C_SwitchClipOnCurrentClipFinish(AudioSource audioSource, SoundEvents newSound)
    {
        //Get The Soundentry
        var assetData = AssetManager.GetAssetData<AssetDataSound>();


        // A missing entry ends the coroutine before any waiting and leaves the current music
        // unchanged.
        if (!assetData.SoundDictionary.TryGetValue(newSound, out var audioEntry))
        {
            Debug.LogError("There is no audioClip for sound " + newSound.ToString() + " - could not play sound");
            yield break;
        }

        // Waits for the rest of the current clip: a 30 s clip at 12 s waits 18 s. With no clip
        // set, the new one starts at once.
        if (audioSource.clip != null)
        {
            yield return new WaitForSeconds(audioSource.clip.length - audioSource.time);
        }

        // Random.Range with ints excludes the upper bound, so the index runs from 0 to Count-1;
        // the entry needs at least one clip.
        audioSource.clip = audioEntry.Clips[Random.Range(0, audioEntry.Clips.Count)];
        audioSource.loop = true;
        audioSource.Play();
    }

    public void OnPlaySound(PlaySoundEvent e)
    {
        // Special events return after their own handler so they never fall through to the one-shot
        // path; the exit-on-reset variant stops the void blob sound without playing the end clip.
        switch (e.Sound)
        {
            case SoundEvents.FX_Event_FirePlant:
                StartSpecialSoundFirePlantUnity(e.Object);
                return;
            case SoundEvents.FX_Event_StopFirePlant:
                EndSpecialSoundFirePlantUnity(e.Object);
                return;
            case SoundEvents.FX_Event_EnterVoidBlob:
                StartSpecialSoundVoidBlobUnity(e.Object);
                return;
            case SoundEvents.FX_Event_ExitVoidBlob:
                EndSpecialSoundVoidBlobUnity(e.Object);
                return;
            case SoundEvents.FX_Event_ExitVoidBlob_OnReset:
                EndSpecialSoundVoidBlobUnity(e.Object, false);
                return;
            case SoundEvents.Stop_BGM:
                m_SoundRoot.Stop();
                return;
            default:
                PlaySoundOneshotUnity(e.Sound, e.Object);
                return;
        }
    }

    public void OnSoundSwitchEvent(SoundSwitchEvent e)
    {
    }

    public void OnSetSoundStateEvent(SoundStateEvent e)
    {
    }

    private void PlaySoundOneshotUnity(SoundEvents sound, GameObject gameObject)
    {
        var soundData = AssetManager.GetAssetData<AssetDataSound>();

        if (!soundData.SoundDictionary.TryGetValue(sound, out var entry)) {
            Debug.LogError("There is no audioClip for sound " + sound.ToString() + " - could not play sound");
            return;
        }

        var clip = entry.Clips[Random.Range(0, entry.Clips.Count)];
        // Unlike the start handlers, this needs an existing AudioSource on the object and does not
        // add one.
        gameObject.GetComponent<AudioSource>().PlayOneShot(clip);
    }

    private void StartSpecialSoundFirePlantUnity(GameObject gameObject)
    {
        var audioSource = gameObject.GetComponent<AudioSource>();
        // A missing AudioSource is added so the begin and loop clips have a source to play on.
        if (audioSource == null) {
            Debug.LogWarning("GameObject " + gameObject.name + " has no AudioSource. I will fix that.");
            audioSource = gameObject.AddComponent<AudioSource>();
        }

        var soundData = AssetManager.GetAssetData<AssetDataSound>();
        if (!soundData.SoundDictionary.TryGetValue(SoundEvents.FX_Clip_FirePlant_Begin, out var beginClip)) {
            Debug.LogError("There is no audioClip for fire plant start sound - could not play sound");
            return;
        }

        // Both the begin and the loop entries must exist; if either is missing, nothing plays and
        // the current sound keeps running.
        if (!soundData.SoundDictionary.TryGetValue(SoundEvents.FX_Clip_FirePlant_Loop, out var loopClip)) {
            Debug.LogError("There is no audioClip for fire plant loop sound - could not play sound");
            return;
        }

        var playBeginClip = beginClip.Clips[Random.Range(0, beginClip.Clips.Count)];
        var loopClipSelected  = loopClip.Clips[  Random.Range(0,  loopClip.Clips.Count)];

        GameCore.Get().StartCoroutine(C_PlayOnceSwitchSoundAndPlayLooped(audioSource, playBeginClip, loopClipSelected));
    }

    private IEnumerator C_PlayOnceSwitchSoundAndPlayLooped(AudioSource audioSource, AudioClip beginClip, AudioClip loopClip) {
        audioSource.Stop();
        audioSource.clip = beginClip;
        audioSource.loop = false;
        // Queued is set on the GameObject and replaces its previous tag; Unity requires Queued and
        // NotQueued to be defined tags.
        audioSource.tag = "Queued";
        // Each start on the same source takes the next number, 0 the first time and then 1, 2 and
        // so on, and the latest number is stored for the check after the wait.
        int queuedID = m_QueuedSwitchIDs.TryGetValue(audioSource, out int lastQueuedID) ? lastQueuedID + 1 : 0;
        m_QueuedSwitchIDs[audioSource] = queuedID;
        audioSource.Play();
            
        // Handle looping sounds
        yield return new WaitForSeconds(beginClip.length);

        // If the tag was reset during the start clip, or the sound was started again meanwhile,
        // the loop clip is not started.
        if (!audioSource.CompareTag("Queued") || m_QueuedSwitchIDs[audioSource] != queuedID) {
            yield break; //Queue was resetted
        }

        // Example: a start at 0 s takes ID 0 and a second start at 0.3 s takes ID 1; when the
        // first wait ends the stored ID is 1, so only the second coroutine switches to the loop.
        audioSource.clip = loopClip;
        audioSource.loop = true;
        audioSource.Play();
    }

    private void EndSpecialSoundFirePlantUnity(GameObject gameObject)
    {
        var audioSource = gameObject.GetComponent<AudioSource>();
        // Stopping and tagging NotQueued makes any begin coroutine still waiting on this source
        // skip its loop clip. No AudioSource is added here, so the object must already have one.
        audioSource.Stop();
        audioSource.loop = false;
        audioSource.gameObject.tag = "NotQueued";
    }

    private void StartSpecialSoundVoidBlobUnity(GameObject gameObject)
    {
        var audioSource = gameObject.GetComponent<AudioSource>();
        if (audioSource == null) {
            Debug.LogWarning("GameObject " + gameObject.name + " has no AudioSource. I will fix that.");
            audioSource = gameObject.AddComponent<AudioSource>();
        }

        var soundData = AssetManager.GetAssetData<AssetDataSound>();
        if (!soundData.SoundDictionary.TryGetValue(SoundEvents.FX_Clip_VoidBlob_Begin, out var beginClip)) {
            Debug.LogError("There is no audioClip for void blob start sound - could not play sound");
            return;
        }

        if (!soundData.SoundDictionary.TryGetValue(SoundEvents.FX_Clip_VoidBlob_Loop, out var loopClip)) {
            Debug.LogError("There is no audioClip for void blob loop sound - could not play sound");
            return;
        }

        var playBeginClip = beginClip.Clips[Random.Range(0, beginClip.Clips.Count)];
        var loopClipSelected  = loopClip.Clips[  Random.Range(0,  loopClip.Clips.Count)];

        GameCore.Get().StartCoroutine(C_PlayOnceSwitchSoundAndPlayLooped(audioSource, playBeginClip, loopClipSelected));
    }

    private void EndSpecialSoundVoidBlobUnity(GameObject gameObject, bool playEndSound = true)
    {
        var audioSource = gameObject.GetComponent<AudioSource>();
        if (audioSource == null) {
            Debug.LogWarning("GameObject " + gameObject.name + " has no AudioSource. I will fix that.");
            audioSource = gameObject.AddComponent<AudioSource>();
        }

        // Stops and retags before the end clip, so a pending begin coroutine does not start the
        // loop afterwards.
        audioSource.Stop();
        audioSource.loop = false;
        audioSource.gameObject.tag = "NotQueued";

        // The OnReset path passes false and ends here in silence.
        if (!playEndSound) return;

        var soundData = AssetManager.GetAssetData<AssetDataSound>();
        if (!soundData.SoundDictionary.TryGetValue(SoundEvents.FX_Clip_VoidBlob_End, out var endClip)) {
            Debug.LogError("There is no audioClip for void blob start sound - could not play sound");
            return;
        }

        var clip = endClip.Clips[Random.Range(0, endClip.Clips.Count)];
        // PlayOneShot plays independently of the stopped clip, so the end sound is heard after the
        // stop.
        audioSource.PlayOneShot(clip);
    }

}
