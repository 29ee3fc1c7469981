/*
 * Plays the end-of-game sequence once StartFinalSequence starts its coroutine. The coroutine
 * blocks player input, shakes the camera and fades the screen to white, fires GameplayEndedEvent
 * and fills the death and time texts for each area from StatisticManager. Behind the white screen
 * it pauses physics, hides the player and moves it and the camera to the final point. It then
 * fades back in, triggers the animator, pans the camera up while fading to black, scrolls the
 * credits and quits the application. All fades share one effect renderer material and change only
 * its colour.
 */
using System.Collections;
using System.Collections.Generic;
using JALVONEX.Misc;
using TMPro;
using UnityEngine;

// Dependencies:
// - PlayerManager
// - CameraManager
public class FinalCutSceneHandler : MonoBehaviour
{
    /// <summary>
    /// Offset from this object's position, used both as the player's final spot and as the camera's
    /// focus, and drawn as a gizmo.
    /// </summary>
    public Vector3 m_FinalRelativePloPosition;

    public Animator m_CutSceneAnimator;

    public GameObject m_CreditRoll;

    /// <summary>
    /// Local Y range the credit roll moves through over m_CreditRollTime seconds.
    /// </summary>
    public int m_CameraRollStartPositionY = -1750;
    public int m_CameraRollEndPositionY = 1750;
    public float m_CreditRollTime = 10f;

    public TMP_Text m_DeathsText;
    public TMP_Text m_TimeText;

    private void Awake()
    {
        // Kept hidden until the camera pan has faded to black.
        m_CreditRoll.SetActive(false);
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position + m_FinalRelativePloPosition, 0.1f);
    }

    public void StartFinalSequence()
    {
        StartCoroutine(C_FinalSequence());
    }

    private IEnumerator C_FinalSequence()
    {
        var playerManager = PlayerManager.Get();
        var cameraManager = CameraManager.Get();
        var physicsManager = PhysicsManager.Get();
        var playerAssets = AssetManager.GetAssetData<AssetDataPlayer>();

        // Input is not restored later, because the sequence ends in Application.Quit.
        playerManager.AcceptPlayerInput = false;

        // blend
        var effectRenderer = CameraManager.Get().GetEffectRenderer();
        effectRenderer.material = playerAssets.ScreenColorTextureMaterial;
        effectRenderer.enabled = true;
        var shaderColorProperty = "_Color";
        // Caching the property ID avoids a string lookup on every SetColor call in the loops
        // below.
        int shaderColorPropertyID = Shader.PropertyToID(shaderColorProperty);

        var totalTime = 2f;
        var totalShakeTime = 2f;
        var time = 0f;
        // Alpha is time / totalTime, so at 60 fps it rises by about 0.008 per frame over roughly
        // 120 frames. The loop can stop with time just past 2, which is why the colour is set to
        // exactly white afterwards.
        while (time < totalTime)
        {
            time += Time.deltaTime;

            // Shake time equals fade time, so trauma is added on every frame of the fade.
            if (time < totalShakeTime)
            {
                cameraManager.AddTrauma(0.035f);
            }

            var c = Color.white.WithAlpha(time / totalTime);
            effectRenderer.material.SetColor(shaderColorPropertyID, c);

            yield return new WaitForEndOfFrame();
        }
        effectRenderer.material.SetColor(shaderColorPropertyID, Color.white);

        // stop gameplay events (stats)
        Singleton<JALVONEX.Events.EventManager>.Get().FireEvent<GameplayEndedEvent>(new GameplayEndedEvent());

        var deathText = "<b>Deaths</b>\nTotal: " + StatisticManager.Get().GetPlayerDeathCounterTotal() + " \n"; 
        // Area indices start at 0 but are shown from 1, so area 0 appears as "Deaths Chapter 1".
        for (int i = 0; i < (int)AreaID.Count; i++)
        {
            var area = (AreaID)i;
            deathText = deathText + "Deaths Chapter " + (i + 1) + " : " + StatisticManager.Get().GetPlayerDeathCounterByArea(area) + "\n";
        }

        m_DeathsText.text = deathText;

        System.TimeSpan t = System.TimeSpan.FromSeconds(StatisticManager.Get().GetTimeTotal());
        // Hours are the total hours, so 90000 seconds (25 h) displays as 25:00:00.
        var timeText = "<b>Time</b>\nTotal: " + StatisticManager.ToHoursMinutesSeconds(t) + " \n";
        for (int i = 0; i < (int)AreaID.Count; i++)
        {
            var area = (AreaID)i;
            System.TimeSpan te = System.TimeSpan.FromSeconds(StatisticManager.Get().GetTimeForArea(area));
            timeText = timeText + "Time Chapter " + (i + 1) + " : " + StatisticManager.ToHoursMinutesSeconds(te) + "\n";
        }

        m_TimeText.text = timeText;

        // Real-time wait, so it is not affected by Time.timeScale.
        yield return new WaitForSecondsRealtime(1.5f);

        // hide plo
        // move cam
        physicsManager.SetPhysicsSimulationPaused(true);

        // The player is hidden and moved while the screen is fully white, so the jump is not seen.
        playerManager.GetPlayerController().SetVisible(false);
        playerManager.GetPlayerController().transform.position = transform.position + m_FinalRelativePloPosition;

        cameraManager.SetCameraZoom(2f);
        cameraManager.FocusCameraOn(transform.position + m_FinalRelativePloPosition);

        // revert blend
        totalTime = 1f;
        time = 0f;
        while (time < totalTime)
        {
            time += Time.deltaTime;

            // Alpha falls from 1 toward 0. The line after the loop sets exactly 0.
            var c = Color.white.WithAlpha(1f - time / totalTime);
            effectRenderer.material.SetColor(shaderColorPropertyID, c);

            yield return new WaitForEndOfFrame();
        }
        effectRenderer.material.SetColor(shaderColorPropertyID, Color.white.WithAlpha(0f));

        m_CutSceneAnimator.SetTrigger("startAnimation");
        yield return new WaitForSecondsRealtime(3f);


        // camera roll, fade in
        Vector2 startPosition;
        Vector2 endPosition;

        // tween cam
        startPosition = transform.position + m_FinalRelativePloPosition;
        // The camera pans 5 units straight up from the final point.
        endPosition = startPosition + Vector2.up * 5f;

        totalTime = 5f;
        // The blend time is shorter than the pan, so black reaches alpha 1 at 4 s, one second
        // before the pan ends.
        var totalBlendTime = 4f;
        time = 0f;
        while (time < totalTime)
        {
            time += Time.deltaTime;

            cameraManager.FocusCameraOn(Vector2.Lerp(startPosition, endPosition, time / totalTime));

            // fade in
            var c = Color.black.WithAlpha(time / totalBlendTime);
            effectRenderer.material.SetColor(shaderColorPropertyID, c);


            yield return new WaitForEndOfFrame();
        }

        m_CreditRoll.SetActive(true);
        // The overlay is cleared on the same frame the credits appear.
        effectRenderer.material.SetColor(shaderColorPropertyID, Color.black.WithAlpha(0f));

        totalTime = m_CreditRollTime;
        time = 0f;
        while (time < totalTime)
        {
            time += Time.deltaTime;
            Debug.Log(time);
            // Mathf.Lerp clamps its t value. With the defaults and a 10 s roll, y is 0 at 5 s and
            // stays at 1750 if time overshoots.
            m_CreditRoll.transform.localPosition = new Vector3(m_CreditRoll.transform.localPosition.x, Mathf.Lerp(m_CameraRollStartPositionY, m_CameraRollEndPositionY, time / totalTime));

            yield return new WaitForEndOfFrame();
        }

        Application.Quit();
    }
}
