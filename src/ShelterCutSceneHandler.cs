/*
 * Plays a one-time shelter cutscene when an object tagged Player enters this object's
 * BoxCollider2D, which Start forces to be a trigger. The sequence runs only while PlayerManager's
 * RegainDashOnGroundContact is true and only once per Start. C_ShelterSequence turns off input,
 * zooms the camera, moves Oth under remote control and starts the shelter animator. It then hides
 * the player controller, moves it to the exit offset and waits for ShelterAnimationFinish before
 * restoring visibility, zoom, input and follow mode. ShelterAnimationLoseDash flickers Oth's
 * sprite colours and then turns RegainDashOnGroundContact off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D))]
public class ShelterCutSceneHandler : MonoBehaviour
{
    [SerializeField]
    private BoxCollider2D m_StartTrigger;
    [SerializeField]
    private Vector3 m_PloRelativePositionPostShelterScene;
    [SerializeField]
    private Vector3 m_OthStartRelativePositionShelterScene;
    [SerializeField]
    private Animator m_ShelterAnimator;
    /// <summary>
    /// Set to true when the shelter animator is triggered, and cleared only by
    /// ShelterAnimationFinish. The sequence waits on this flag.
    /// </summary>
    [SerializeField]
    private bool m_ShelterAnimationPlaying;
    [SerializeField]
    private bool m_ShelterAnimationAlreadyPlayed;
    [SerializeField]
    private SpriteRenderer m_OthAnimationSpriteRenderer;

    // Start is called before the first frame update
    void Start()
    {
        // The required BoxCollider2D is made a trigger so that OnTriggerEnter2D fires instead of a
        // collision response.
        m_StartTrigger = GetComponent<BoxCollider2D>();
        m_StartTrigger.isTrigger = true;
        m_ShelterAnimationAlreadyPlayed = false;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Only the player starts the check; BeginShelterSequence filters the rest.
        if (!collision.gameObject.CompareTag("Player"))
        {
            return;
        }

        BeginShelterSequence();
    }

    private void BeginShelterSequence()
    {
        // Checked before the played flag, so an entry while the dash setting is off does not use
        // up the single play.
        if (!PlayerManager.Get().RegainDashOnGroundContact)
        {
            return;
        }

        if(m_ShelterAnimationAlreadyPlayed)
        {
            return;
        }

        // Set as the sequence starts, so entering again while it runs starts no second one.
        m_ShelterAnimationAlreadyPlayed = true;
        StartCoroutine(C_ShelterSequence());
    }

    public void ShelterAnimationLoseDash()
    {
        StartCoroutine(C_OthLoseDash());
    }

    /// <summary>
    /// Three 0.2 s phases, about 0.6 s in total: charged to disabled, back to charged, then
    /// disabled again. Using .material gives this renderer its own material instance, so setting
    /// _MidColor does not change the shared asset.
    /// </summary>
    private System.Collections.IEnumerator C_OthLoseDash()
    {
        var playerController = PlayerManager.Get().GetPlayerController();
        float timeFlickerOff = 0.2f;
        float timeFlickerOngain = 0.2f;
        float timeFlickerOffFinal = 0.2f;
        float time = 0;

        var colorsCharged = playerController.GetOthColorInformation(PlayerController.OthColorState.Charged);
        var colorsDisabled = playerController.GetOthColorInformation(PlayerController.OthColorState.Disabled);

        //Disable
        time = 0;
        while (time < timeFlickerOff)
        {
            time += Time.deltaTime;
            var t = time / timeFlickerOff;
            m_OthAnimationSpriteRenderer.color = Color.Lerp(colorsCharged.RimColor, colorsDisabled.RimColor, t);
            m_OthAnimationSpriteRenderer.material.SetColor("_MidColor", Color.Lerp(colorsCharged.MidColor, colorsDisabled.MidColor, t));
            yield return new WaitForEndOfFrame();
        }

        //Active
        time = 0;
        while (time < timeFlickerOngain)
        {
            time += Time.deltaTime;
            // The fraction is inverted, so this phase runs from the disabled colours back to the
            // charged ones.
            var t = 1 - (time / timeFlickerOngain);
            m_OthAnimationSpriteRenderer.color = Color.Lerp(colorsCharged.RimColor, colorsDisabled.RimColor, t);
            m_OthAnimationSpriteRenderer.material.SetColor("_MidColor", Color.Lerp(colorsCharged.MidColor, colorsDisabled.MidColor, t));
            yield return new WaitForEndOfFrame();
        }

        //Disable again
        time = 0;
        while (time < timeFlickerOffFinal)
        {
            time += Time.deltaTime;
            var t = time / timeFlickerOffFinal;
            m_OthAnimationSpriteRenderer.color = Color.Lerp(colorsCharged.RimColor, colorsDisabled.RimColor, t);
            m_OthAnimationSpriteRenderer.material.SetColor("_MidColor", Color.Lerp(colorsCharged.MidColor, colorsDisabled.MidColor, t));
            yield return new WaitForEndOfFrame();
        }

        // The setting is turned off only after the last flicker ends. From then on,
        // BeginShelterSequence returns early.
        PlayerManager.SetRegainDashOnGroundContact(false);
    }

    public void ShelterAnimationFinish()
    {
        m_ShelterAnimationPlaying = false;
    }

    /// <summary>
    /// ZoomTo returns the zoom that was active before, which is kept to restore the camera at exit.
    /// Every wait uses real time except the 0.1 s pause, which follows the time scale.
    /// </summary>
    private System.Collections.IEnumerator C_ShelterSequence()
    {
        var playerManager = PlayerManager.Get();
        var playerController = playerManager.GetPlayerController();
        var cameraManager = CameraManager.Get();
        // Input stays off until the final step of the sequence.
        playerManager.AcceptPlayerInput = false;
        float zoomTime = 2f;
        float zoomed = 2f;
        float othLerpTime = 1f;
        var previousZoom = cameraManager.ZoomTo(zoomed, zoomTime);

        #region EnterShelter

        yield return new WaitForSecondsRealtime(zoomTime);

        // Oth is switched to remote control before LerpOthTowards moves it, and switched back to
        // FollowPlo at the end.
        playerController.SetOthMovementState(PlayerController.OthMovementState.RemoteControlled);
        playerController.LerpOthTowards(transform.position + m_OthStartRelativePositionShelterScene, othLerpTime);

        yield return new WaitForSecondsRealtime(othLerpTime);

        m_ShelterAnimationPlaying = true;
        m_ShelterAnimator.SetTrigger("startAnimation");
        playerController.SetVisible(false);

        #endregion EnterShelter

        #region HideInShelter
        yield return new WaitForSeconds(0.1f);

        // While the controller is hidden, it is moved to the exit offset and Oth is pulled to its
        // desired position within 0.1 s.
        playerController.transform.position = transform.position + m_PloRelativePositionPostShelterScene;
        playerController.LerpOthTowards(playerController.GetOthDesiredPosition(), 0.1f);

        // Blocks until ShelterAnimationFinish is called. Without that call the sequence never
        // resumes, and input stays off.
        yield return new WaitUntil(() => { return !m_ShelterAnimationPlaying; });

        #endregion HideInShelter

        #region ExitShelter

        playerController.SetVisible(true);
        playerController.LerpOthTowards(playerController.GetOthDesiredPosition(), othLerpTime);

        cameraManager.ZoomTo(previousZoom, zoomTime);

        // Waits max(1, 2) = 2 s, so both the Oth move and the zoom back have finished before input
        // returns.
        yield return new WaitForSecondsRealtime(Mathf.Max(othLerpTime, zoomTime));

        PlayerManager.Get().AcceptPlayerInput = true;
        playerController.SetOthMovementState(PlayerController.OthMovementState.FollowPlo);


        #endregion ExitShelter
    }

    /// <summary>
    /// The black sphere marks the exit offset for the player controller, and the white sphere marks
    /// Oth's start point, both relative to this object.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.black;
        Gizmos.DrawWireSphere(transform.position + m_PloRelativePositionPostShelterScene, 0.1f);
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position + m_OthStartRelativePositionShelterScene, 0.1f);
    }
}
