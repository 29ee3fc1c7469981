/*
 * Checks how SoundManager handles PlaySoundEvents and area changes on real AudioSources, with the
 * expected clips taken from the AssetDataSound entries. The tests cover stopping music from Lua,
 * switching the music to a new area's clip once the current clip runs out, a begin clip that hands
 * over to a loop unless a stop event arrives, and random picking between two clips.
 */
using System.Collections.Generic;
using JALVONEX.Events;
using UnityEngine;
using Xunit;

public class SoundTests
{
    static AudioClip Clip(SoundEvents sound)
    {
        // Returns the first clip of the event's entry, the one the assertions compare against.
        return AssetManager.GetAssetData<AssetDataSound>().SoundDictionary[sound].Clips[0];
    }

    [Fact]
    public void MusicStopsOnceAndSwitchesToTheAreaClipAfterTheCurrentEnds()
    {
        GameCore core = GameBoot.Boot();
        var music = core.GetComponent<AudioSource>();
        int stops = 0;
        // Counts only Stop_BGM events, so the test can show that one stop was fired and not
        // several.
        EventManager.Get().AddListener<PlaySoundEvent>(e => stops += e.Sound == SoundEvents.Stop_BGM ? 1 : 0);

        music.clip = Clip(SoundEvents.BGM_Clip_Light);
        music.Play();
        LuaInterface.RunScriptString("DisableMusic()");
        Assert.False(music.isPlaying);
        Assert.Equal(1, stops);

        music.Play();
        // Half a second before the end, the area change must wait: the first 20 frames keep the
        // light clip, and after 40 the dark clip plays and loops.
        music.time = music.clip.length - 0.5f;
        SoundManager.Get().FitSoundToArea(AreaID.Dark);
        GameBoot.Run(20);
        Assert.Equal(Clip(SoundEvents.BGM_Clip_Light), music.clip);
        GameBoot.Run(20);
        Assert.Equal(Clip(SoundEvents.BGM_Clip_Dark), music.clip);
        Assert.True(music.isPlaying && music.loop);
    }

    [Fact]
    public void FirePlantPlaysItsBeginClipThenLoopsAndItsStopCancelsTheLoop()
    {
        GameBoot.Boot();
        var looping = new GameObject("FirePlant").AddComponent<AudioSource>();
        var stopped = new GameObject("StoppedFirePlant").AddComponent<AudioSource>();
        EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_Event_FirePlant, looping.gameObject));
        EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_Event_FirePlant, stopped.gameObject));
        GameBoot.Run(1);
        Assert.Equal(Clip(SoundEvents.FX_Clip_FirePlant_Begin), looping.clip);
        Assert.True(looping.isPlaying && !looping.loop);

        EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_Event_StopFirePlant, stopped.gameObject));
        // Only the second source got the stop, so after 90 frames the first has moved on to its
        // looping clip while the second is still on its begin clip and silent.
        GameBoot.Run(90);
        Assert.Equal(Clip(SoundEvents.FX_Clip_FirePlant_Loop), looping.clip);
        Assert.True(looping.isPlaying && looping.loop);
        Assert.Equal(Clip(SoundEvents.FX_Clip_FirePlant_Begin), stopped.clip);
        Assert.False(stopped.isPlaying);
    }

    [Fact]
    public void WithTwoClipsBothGetPicked()
    {
        GameCore core = GameBoot.Boot();
        var clips = new List<AudioClip> { Clip(SoundEvents.FX_Jump), Clip(SoundEvents.FX_Dash) };
        AssetManager.GetAssetData<AssetDataSound>().SoundDictionary[SoundEvents.FX_Jump] = new AssetDataSound.AudioEntry { Clips = clips };
        var source = core.GetComponent<AudioSource>();
        // Forty plays make it very unlikely, with a fair pick, that either clip is never chosen.
        for (int i = 0; i < 40; ++i)
        {
            EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_Jump, core.gameObject));
        }
        Assert.Contains(clips[0], source.PlayedOneShots);
        Assert.Contains(clips[1], source.PlayedOneShots);
    }
}
