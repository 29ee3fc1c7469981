/*
 * Drives one blob in a level. On Start it reads its speed from the entity asset data and derives
 * how long one movement cycle takes, and on each level load it records its current position as the
 * start point. TickMovement runs once per fixed step (BlobHive.TickBlobMovement calls it for every
 * blob in its list) and moves the blob between that start point and start plus
 * m_BehaviourTargetOffset; ResetMovement snaps it back. TransitionToState swaps the sprite and
 * leaves the collider and child objects on only in the default state.
 */
using JALVONEX.Events;
using JALVONEX.Misc;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Experimental.Rendering.LWRP;
using UnityEngine.UIElements;

[
    RequireComponent(typeof(Collider2D)),
    RequireComponent(typeof(SpriteRenderer)),
    ExecuteInEditMode
]
public class BlobComponent : MonoBehaviour
{
    /// <summary>
    /// Key into the blob visual dictionary; the sprite array found there is indexed by BlobState in
    /// TransitionToState_GivenAssetDataFile.
    /// </summary>
    [SerializeField]
    private AssetDataEntities.BlobVariation m_BlobVariation = AssetDataEntities.BlobVariation.Mockup_East_0;

    [SerializeField]
    private BlobBehaviour m_BlobBehaviour;

    /// <summary>
    /// Key into the entity speed dictionary read in Start; the value found there becomes m_Speed.
    /// </summary>
    [SerializeField]
    private AssetDataEntities.MovingSpeed m_BlobSpeed = AssetDataEntities.MovingSpeed.Medium;

    /// <summary>
    /// Vector from the start point to the far end of the path; its length together with m_Speed
    /// gives m_LoopTime.
    /// </summary>
    [SerializeField]
    private Vector2 m_BehaviourTargetOffset = Vector2.zero;

    // In case it is a loop we also need to know the time one loop takes.
    [HideInInspector]
    private float m_Time;

    /// <summary>
    /// Length of the offset divided by the speed. For example, offset (3, 4) at speed 2.5 gives 5 /
    /// 2.5 = 2 seconds.
    /// </summary>
    [HideInInspector]
    private float m_LoopTime;

    [HideInInspector]
    private Vector2? m_StartPositionWS = Vector2.zero;

    /// <summary>
    /// BlobHive.Start sets this to the hive whose list holds this blob, and sets ParentBlobInHiveID
    /// to this blob's index in that list.
    /// </summary>
    [HideInInspector]
    public BlobHive ParentBlobHive;

    [HideInInspector]
    public int ParentBlobInHiveID;

    private SpriteRenderer m_SpriteRenderer;
    private Collider2D m_Collider;

    private float m_Speed;

    private void Start()
    {
        m_SpriteRenderer = GetComponent<SpriteRenderer>();
        // Kept so that TransitionToState_GivenAssetDataFile can enable the collider only in the
        // default state.
        m_Collider = GetComponent<Collider2D>();

        // This is a bit hacky - this might have been set from the outside already but to make components able to run standalone this might be necessary.
        EventManager.Get().AddListener<LevelLoadedEvent>(OnLevelLoadedEvent);

        // Load Speed as soon as possible
        {
            // A missing speed entry is logged and replaced by 0.1, so the blob still moves and
            // m_LoopTime is still computed.
            if (!AssetManager.GetAssetData<AssetDataEntities>()._EntitySpeedDictionary.TryGetValue(m_BlobSpeed, out var parameter))
            {
                Debug.LogError("Could not load blob speed value for blob speed " + m_BlobSpeed + ". This will result in unexpected movement speeds for blobs");
                parameter = 0.1f;
            }

            m_Speed = parameter;

            float magnitude = m_BehaviourTargetOffset.magnitude;
            // This must come after m_Speed is assigned, because it divides by the speed.
            m_LoopTime = magnitude / m_Speed;
        }
    }

    private void OnDestroy()
    {
        EventManager.Get().RemoveListener<LevelLoadedEvent>(OnLevelLoadedEvent);
    }

    private void OnLevelLoadedEvent(LevelLoadedEvent e)
    {
        // The position at level load becomes the start of every path and the point ResetMovement
        // returns to.
        m_StartPositionWS = transform.position.xy();
    }

    public void TransitionToState(BlobState state, bool playerTransitionAnimation)
    {
        AssetDataEntities assetDataBlobs = AssetManager.GetAssetData<AssetDataEntities>();
        TransitionToState_GivenAssetDataFile(assetDataBlobs, state, playerTransitionAnimation);
    }

    private void TransitionToState_GivenAssetDataFile(AssetDataEntities assetDataBlobs, BlobState state, bool playerTransitionAnimation)
    {
        if (!assetDataBlobs._BlobVisualDictionary.TryGetValue(m_BlobVariation, out var blobVariationData))
        {
            Debug.LogError("Could not load blobVariationData for blob variation " + m_BlobVariation + ". This will result in no visible transition to state " + state);
            return;
        }

        // The renderer is assigned in Start, so until Start has run this call changes nothing.
        if(m_SpriteRenderer == null)
        {
            return;
        }

        // The state's integer value picks the sprite, so the variation's sprite array must be
        // ordered like BlobState.
        m_SpriteRenderer.sprite = blobVariationData.Sprites[(int)state];

        bool bIsDefault = state == BlobState.Default;
        // The collider is on only in the default state, so a blob in any other state is not hit.
        m_Collider.enabled = bIsDefault;

        for (int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).gameObject.SetActive(bIsDefault);
        }
    }

    private void OnValidate()
    {
    }

    private IEnumerator SetSpriteAfterValidateThenUnloadAssetData(AssetDataEntities assetDataBlobs)
    {
        yield return null;

        TransitionToState_GivenAssetDataFile(assetDataBlobs, BlobState.Default, false);

        Resources.UnloadAsset(assetDataBlobs);
    }

    public void ResetMovement()
    {
        // Reading .Value needs the start position to have been recorded first.
        transform.position = m_StartPositionWS.Value;
        // Clearing the timer restarts the path at its start: cos(0) gives factor 0 for
        // BackAndForth, and the modulo gives 0 for Loop.
        m_Time = 0f;
    }

    public void TickMovement()
    {
        switch (m_BlobBehaviour)
        {
            case BlobBehaviour.Static:
                {
                    break;
                }
            case BlobBehaviour.BackAndForth:
                {
                    ExecuteBackAndForthBehaviour();
                    break;
                }
            case BlobBehaviour.Loop:
                {
                    ExecuteLoopingBehaviour();
                    break;
                }
        }
    }

    private void ExecuteBackAndForthBehaviour()
    {
        // The end point is computed again on each tick from the recorded start, so changing the
        // offset takes effect on the next tick.
        Vector2 start = m_StartPositionWS.Value;
        Vector2 end = m_StartPositionWS.Value + m_BehaviourTargetOffset;

        m_Time += Time.fixedDeltaTime;
        // The factor eases from 0 to 1 and back over one m_LoopTime. With a loop time of 2 s, at t
        // = 0.5 it is 0.5 - cos(π/2) * 0.5 = 0.5 (halfway), and at t = 1 it is 1 (the far end).
        float factorX = 0.5f - Mathf.Cos(m_Time *  Mathf.PI * 2f / m_LoopTime) * 0.5f;
        float x = Mathf.Lerp(start.x, end.x, factorX);
        float y = Mathf.Lerp(start.y, end.y, factorX);

        // z is always written as 0, whatever the blob's z was before.
        transform.position = new Vector3(x, y, 0f);
    }

    private void ExecuteLoopingBehaviour()
    {
        Vector2 start = m_StartPositionWS.Value;
        Vector2 end = m_StartPositionWS.Value + m_BehaviourTargetOffset;
        m_Time += Time.fixedDeltaTime;

        float loopTimeHalf = m_LoopTime / 2f;
        // The position runs from start to end in half a loop time and then jumps back. With a loop
        // time of 2 s and m_Time = 1.25, this gives (1.25 % 1) / 1 = 0.25 of the way.
        float time = (m_Time % loopTimeHalf) / loopTimeHalf;

        float x = Mathf.Lerp(start.x, end.x, time);
        float y = Mathf.Lerp(start.y, end.y, time);

        transform.position = new Vector3(x, y, 0f);
    }


    private void OnDrawGizmos()
    {
        if(!m_StartPositionWS.HasValue)
        { 
            // Gizmos may draw in the editor before any level load has recorded a start, so the
            // current position is used then.
            m_StartPositionWS = transform.position;
        }
        
        switch (m_BlobBehaviour)
        {
            case BlobBehaviour.Static:
                {
                    Gizmos.color = Color.gray.WithAlpha(0.5f);
                    break;
                }
            case BlobBehaviour.BackAndForth:
                {
                    Gizmos.color = Color.yellow.WithAlpha(0.5f);
                    break;
                }
            case BlobBehaviour.Loop:
                {
                    Gizmos.color = Color.blue.WithAlpha(0.5f);
                    break;
                }
        }

        // Both circles take the collider's horizontal half-size as their radius, so they match the
        // blob's outline.
        Gizmos.DrawWireSphere(m_StartPositionWS.Value, GetComponent<Collider2D>().bounds.extents.x);

        if(m_BlobBehaviour == BlobBehaviour.Static)
        {
            return;
        }

        // The far end and the path line are drawn fainter than the start circle, in the colour of
        // the behaviour.
        Gizmos.color = Gizmos.color.WithAlpha(0.2f);
        Gizmos.DrawWireSphere(m_StartPositionWS.Value + m_BehaviourTargetOffset, GetComponent<Collider2D>().bounds.extents.x);
        Gizmos.DrawLine(m_StartPositionWS.Value, m_StartPositionWS.Value + m_BehaviourTargetOffset);
    }

    public void UpdateLight()
    {
        // An existing Light2D is reused, and one is added only when none is present, so repeated
        // calls never stack lights.
        Light2D light = gameObject.GetComponent<Light2D>();
        if (light == null)
        {
            light = gameObject.AddComponent<Light2D>();
        }

        light.lightType = Light2D.LightType.Point;
        light.intensity = 0.6f;
        light.pointLightOuterRadius = 2.7f;
        light.pointLightInnerRadius = 0.2f;
    }
}
