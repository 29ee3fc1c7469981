/*
 * Two cutscene tests on the test level. The first covers the gain-dash sequence started from
 * script, then the shelter clip that takes the dash back. The second covers the final sequence,
 * which writes the statistics texts, ends gameplay, shows the credits and quits. Each handler is
 * built on objects added at boot, with its private fields set by reflection. The test calls the
 * handler's animation callbacks directly and checks input, dash and camera state around them.
 */
using JALVONEX.Events;
using TMPro;
using UnityEngine;
using Xunit;

public class CutsceneTests
{
    [Fact]
    public void GainDashSequenceGrantsTheDashAndTheShelterClipTakesItBothGivingInputBack()
    {
        ShelterCutSceneHandler shelter = null;
        Animator clip = null;
        // The shelter is a 1 x 2 trigger at (-3, 1), to the left of the player's spawn.
        var pc = EntityTests.Boot(root =>
        {
            var go = TestLevel.Box(root, "Shelter", GameLayer.Trigger, new Vector2(-3, 1), new Vector2(1, 2));
            shelter = go.AddComponent<ShelterCutSceneHandler>();
            clip = go.AddComponent<Animator>();
            EntityTests.F(shelter, "m_ShelterAnimator", clip);
            // This is the player's offset from the shelter after the clip. With the shelter at x
            // -3 it puts the player at x 3, which is checked at the end.
            EntityTests.F(shelter, "m_PloRelativePositionPostShelterScene", new Vector3(6, -0.5f, 0));
            var oth = go.AddComponent<SpriteRenderer>();
            oth.material = new Material();
            EntityTests.F(shelter, "m_OthAnimationSpriteRenderer", oth);
        });
        var pm = PlayerManager.Get();
        var plo = pc.GetComponentInChildren<SpriteRenderer>();
        // Keeps the zoom target from before any cutscene, so the test can check that the shelter
        // clip leaves it unchanged.
        float zoom = (float)EntityTests.F(CameraManager.Get(), "m_ZoomTarget");
        GameBoot.Run(20);
        Assert.False(pc.DashAvailable);

        // Input is taken one frame after the script call and only comes back once the sequence is
        // over.
        ScriptingManager.Get().CallScriptString("StartGainDashSequence()");
        GameBoot.Run(1);
        Assert.False(pm.AcceptPlayerInput);
        GameBoot.RunUntil(() => pm.AcceptPlayerInput);
        Assert.True(pm.RegainDashOnGroundContact);
        Assert.True(pc.DashAvailable);

        // Only the player starts the shelter clip.
        new GameObject("Other", typeof(Rigidbody2D), typeof(CircleCollider2D)).GetComponent<Rigidbody2D>().MovePosition(new Vector2(-3, 1));
        // A body that is not the player reaches the trigger within these frames, and the input
        // must stay with the player.
        GameBoot.Run(3);
        Assert.True(pm.AcceptPlayerInput);

        // Walking into the shelter takes the input away; the clip plays while the player hides.
        var stick = GameCore.Get().GetInput().Player.StickDirection;
        stick.SetValue(Vector2.left);
        GameBoot.RunUntil(() => !pm.AcceptPlayerInput);
        stick.SetValue(Vector2.zero);
        // Leaving and entering again while the clip runs starts no second one.
        var inside = pc.transform.position;
        // Steps out to x -1, clear of the trigger around x -3, then back in; the running clip must
        // not start again.
        pc.transform.position = new Vector3(-1, inside.y);
        GameBoot.Run(2);
        pc.transform.position = inside;
        GameBoot.Run(2);
        GameBoot.RunUntil(() => clip.GetBool("startAnimation"));
        GameBoot.Run(10);
        Assert.False(plo.enabled);
        // Called directly as the clip's events would be: first the dash is lost, and input stays
        // off until the finish call.
        shelter.ShelterAnimationLoseDash();
        GameBoot.Run(40);
        Assert.False(pm.RegainDashOnGroundContact);
        Assert.False(pc.DashAvailable);
        GameBoot.Run(60);
        Assert.False(pm.AcceptPlayerInput);
        shelter.ShelterAnimationFinish();
        GameBoot.RunUntil(() => pm.AcceptPlayerInput);
        Assert.True(plo.enabled);
        Assert.False(pc.DashAvailable);
        // The clip left the player beside the shelter, at its offset from it, and the zoom as it was.
        Assert.Equal(3f, pc.transform.position.x, 2);
        Assert.Equal(zoom, (float)EntityTests.F(CameraManager.Get(), "m_ZoomTarget"));
    }

    [Fact]
    public void FinalSequenceWritesDeathsAndTimesEndsGameplayRollsTheCreditsAndQuits()
    {
        // The object is built inactive and activated only after every field is set, so the handler
        // wakes with them filled.
        FinalCutSceneHandler final = null;
        EntityTests.Boot(root =>
        {
            var go = new GameObject("Final");
            go.SetActive(false);
            go.transform.parent = root.transform;
            final = go.AddComponent<FinalCutSceneHandler>();
            final.m_CutSceneAnimator = go.AddComponent<Animator>();
            final.m_CreditRoll = new GameObject("Credits");
            final.m_CreditRollTime = 1;
            final.m_DeathsText = new GameObject("Deaths").AddComponent<TextMeshPro>();
            final.m_TimeText = new GameObject("Time").AddComponent<TextMeshPro>();
            go.SetActive(true);
        });
        int ended = 0;
        EventManager.Get().AddListener<GameplayEndedEvent>(e => ++ended);
        // One death before the sequence gives chapter 1 a death count of 1 in the text checked
        // below.
        EventManager.Get().FireEvent(new PlayerDeathEvent());
        GameBoot.Run(60);
        Assert.False(final.m_CreditRoll.activeSelf);

        final.StartFinalSequence();
        GameBoot.RunUntil(() => ended > 0);
        var statistics = StatisticManager.Get();
        // The total is formatted as hh:mm:ss to match the text. Chapter 1's time is expected to
        // equal the total, as all play here is in chapter 1.
        string total = System.TimeSpan.FromSeconds(statistics.GetTimeTotal()).ToString(@"hh\:mm\:ss");
        Assert.StartsWith("<b>Deaths</b>\nTotal: 1 \nDeaths Chapter 1 : 1\nDeaths Chapter 2 : 0\n", final.m_DeathsText.text);
        Assert.StartsWith("<b>Time</b>\nTotal: " + total + " \nTime Chapter 1 : " + total + "\n", final.m_TimeText.text);
        Assert.False(PlayerManager.Get().AcceptPlayerInput);
        // The credits are allowed up to 1200 frames to appear.
        GameBoot.RunUntil(() => final.m_CreditRoll.activeSelf, 1200);
        Assert.False(Application.HasQuit);
        // Quitting waits for the statistics upload, a real request (to a dead port here).
        GameBoot.RunUntilAnswered(() => Application.HasQuit);
        // Gameplay ended exactly once over the whole sequence, quit included.
        Assert.Equal(1, ended);
    }
}
