using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the meta scene's main camera after the player: a dead zone, a lead in the movement
/// direction, anchor zones, zoom, focus points, trauma shake and a full-screen effect renderer.
/// </summary>
public class CameraManager : IManager
{
    /// <summary>
    /// Below this distance (world units) the camera counts as arrived and snaps onto its target.
    /// </summary>
    private const float ARRIVED_DISTANCE = 0.001f;

    private AssetDataCamera m_Data;
    private Camera m_Camera;
    private SpriteRenderer m_EffectRenderer;
    private CameraModes m_CameraMode = CameraModes.FocusPlayer;

    /// <summary>
    /// The camera position without shake.
    /// </summary>
    private Vector2 m_Position;
    private bool m_HasPosition;

    /// <summary>
    /// Moves only as far as needed to keep the player inside the threshold box around it.
    /// </summary>
    private Vector2 m_FollowPoint;
    private Vector2 m_LeadDirection;
    private Vector2? m_FocusPoint;

    /// <summary>
    /// Entered anchor zones; the last one rules.
    /// </summary>
    private readonly List<CameraAnchorZone> m_AnchorZones = new List<CameraAnchorZone>();
    private float m_ZoomBeforeAnchorZone = 1f;

    private float m_Zoom = 1f;
    private float m_ZoomFrom = 1f;
    private float m_ZoomTarget = 1f;
    private float m_ZoomStartTime;
    private float m_ZoomDuration;

    private float m_Trauma;
    private float m_ShakeTime;
    private Vector2 m_ShakeOffset;

    public static CameraManager Get()
    {
        return (CameraManager)GameCore.Get().GetManager(ManagerType.Camera);
    }

    /// <summary>
    /// True while debug drawing is switched on (End key).
    /// </summary>
    public bool DoDebugRenderering => GameCore.Exists() && GameCore.Get().EnableDebugDrawing;

    /// <summary>
    /// The view's size in world units at zoom 1: SizeY high, as wide as the camera's aspect.
    /// </summary>
    public static Vector2 GetCameraColliderSize_StaticValue()
    {
        AssetDataCamera data = GameCore.Exists() && GameCore.Get().GetManager(ManagerType.Asset) != null ? AssetManager.GetAssetData<AssetDataCamera>() : null;
        float sizeY = data != null ? data.SizeY : 12f;
        Camera camera = Camera.main;
        return new Vector2(sizeY * (camera != null ? camera.aspect : 16f / 9f), sizeY);
    }

    public override void Initialize()
    {
        m_Data = AssetManager.GetAssetData<AssetDataCamera>();
        m_Camera = Camera.main;
        if (m_Camera == null)
        {
            Debug.LogError("CameraManager: no main camera");
        }
        else
        {
            var effectObject = new GameObject("CameraEffectRenderer");
            effectObject.transform.SetParent(m_Camera.transform, false);
            effectObject.transform.localPosition = new Vector3(0f, 0f, 1f);
            m_EffectRenderer = effectObject.AddComponent<SpriteRenderer>();
            // A white sprite of one world unit, scaled to the view in ApplyZoom.
            m_EffectRenderer.sprite = Sprite.Create(Texture2D.whiteTexture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f), 4f);
            m_EffectRenderer.sortingOrder = short.MaxValue;
            m_EffectRenderer.enabled = false;
            m_Position = m_Camera.transform.position;
        }
        SetCameraZoom(1f);
        base.Initialize();
    }

    public override void Uninitialize()
    {
        if (m_EffectRenderer != null)
        {
            Object.Destroy(m_EffectRenderer.gameObject);
        }
        m_EffectRenderer = null;
        m_Camera = null;
        m_AnchorZones.Clear();
        base.Uninitialize();
    }

    public override void Tick()
    {
        if (m_Camera == null)
        {
            return;
        }

        UpdateZoom();
        if (m_AnchorZones.RemoveAll(zone => zone == null) > 0)
        {
            OnAnchorZonesChanged();
        }

        PlayerController player = PlayerManager.Get()?.GetPlayerController();
        if (m_FocusPoint.HasValue)
        {
            m_Position = m_FocusPoint.Value;
        }
        else if (player != null)
        {
            Vector2 playerPosition = player.transform.position;
            if (!m_HasPosition)
            {
                m_Position = m_FollowPoint = playerPosition;
                m_HasPosition = true;
            }
            MoveTowards(GetTargetPosition(player, playerPosition, out float maxSpeed), maxSpeed);
        }

        // Shake grows with the square of the trauma and wanders along Perlin noise.
        m_ShakeTime += Time.fixedDeltaTime * m_Data.ScreenShakeSpeed;
        float shake = m_Trauma * m_Trauma;
        m_ShakeOffset = new Vector2(
            m_Data.ScreenShakeMaxAmountX * shake * (Mathf.PerlinNoise(m_ShakeTime, 0.37f) * 2f - 1f),
            m_Data.ScreenShakeMaxAmountY * shake * (Mathf.PerlinNoise(7.71f, m_ShakeTime) * 2f - 1f));
        m_Trauma = Mathf.Max(0f, m_Trauma - m_Data.ReduceTraumaPerTickBy);

        ApplyPosition();
    }

    public override void OnFrame()
    {
        UpdateZoom();
    }

    /// <summary>
    /// Eases the zoom to the given value over time seconds (real time) and returns the zoom it was
    /// at or heading to before.
    /// </summary>
    public float ZoomTo(float zoom, float time)
    {
        float previousZoom = m_ZoomTarget;
        m_ZoomFrom = m_Zoom;
        m_ZoomTarget = zoom;
        m_ZoomStartTime = Time.unscaledTime;
        m_ZoomDuration = time;
        UpdateZoom();
        return previousZoom;
    }

    public void SetCameraZoom(float zoom)
    {
        m_ZoomFrom = m_ZoomTarget = zoom;
        m_ZoomDuration = 0f;
        UpdateZoom();
    }

    /// <summary>
    /// Holds the camera on the point from now on instead of following the player.
    /// </summary>
    public void FocusCameraOn(Vector2 position)
    {
        m_FocusPoint = m_Position = position;
        ApplyPosition();
    }

    public void AddTrauma(float trauma)
    {
        m_Trauma = Mathf.Min(1f, m_Trauma + trauma);
    }

    /// <summary>
    /// A full-screen renderer in front of the camera; disabled until a caller enables it.
    /// </summary>
    public Renderer GetEffectRenderer()
    {
        return m_EffectRenderer;
    }

    public void OnPlayerEnteredAnchorZone(CameraAnchorZone zone)
    {
        float zoomBefore = ZoomTo(zone.CameraZoom, m_Data.ZoomTime);
        if (m_AnchorZones.Count == 0)
        {
            m_ZoomBeforeAnchorZone = zoomBefore;
        }
        m_AnchorZones.Remove(zone);
        m_AnchorZones.Add(zone);
        zone.SetCameraCollidersActive(true);
        m_CameraMode = CameraModes.TransitionToAnchorZone;
    }

    public void OnPlayerLeftAnchorZone(CameraAnchorZone zone)
    {
        if (!m_AnchorZones.Remove(zone))
        {
            return;
        }
        zone.SetCameraCollidersActive(false);
        OnAnchorZonesChanged();
    }

    private void OnAnchorZonesChanged()
    {
        if (m_AnchorZones.Count > 0)
        {
            ZoomTo(m_AnchorZones[m_AnchorZones.Count - 1].CameraZoom, m_Data.ZoomTime);
            m_CameraMode = CameraModes.TransitionToAnchorZone;
            return;
        }
        ZoomTo(m_ZoomBeforeAnchorZone, m_Data.ZoomTime);
        m_FollowPoint = m_Position;
        m_CameraMode = CameraModes.TransitionToFocusPlayer;
    }

    private Vector2 GetViewSize(float zoom)
    {
        return new Vector2(m_Data.SizeY * m_Camera.aspect, m_Data.SizeY) / zoom;
    }

    private Vector2 GetTargetPosition(PlayerController player, Vector2 playerPosition, out float maxSpeed)
    {
        maxSpeed = m_Data.MaximumSpeedFreeCam;
        if (m_AnchorZones.Count > 0)
        {
            if (m_CameraMode == CameraModes.TransitionToAnchorZone)
            {
                maxSpeed = m_Data.MaximumSpeedToLockedCam;
            }
            return m_AnchorZones[m_AnchorZones.Count - 1].GetTargetCameraPosition(GetViewSize(1f), playerPosition);
        }

        // The follow point moves only once the player leaves the threshold box around it, and the
        // lead direction changes only while it moves.
        Vector2 viewSize = GetViewSize(m_Zoom);
        float halfThresholdX = viewSize.x * m_Data.MoveThreshholdPercentageX * 0.5f;
        float halfThresholdY = viewSize.y * m_Data.MoveThreshholdPercentageY * 0.5f;
        Vector2 followPointBefore = m_FollowPoint;
        m_FollowPoint.x = Mathf.Clamp(m_FollowPoint.x, playerPosition.x - halfThresholdX, playerPosition.x + halfThresholdX);
        m_FollowPoint.y = Mathf.Clamp(m_FollowPoint.y, playerPosition.y - halfThresholdY, playerPosition.y + halfThresholdY);
        if (m_FollowPoint != followPointBefore && player.SmoothMovingDirection.sqrMagnitude > 0f)
        {
            m_LeadDirection = player.SmoothMovingDirection.normalized;
        }

        Vector2 lead = m_Data.MovementDirectionOffsetPercentages;
        return m_FollowPoint + new Vector2(m_LeadDirection.x * lead.x * viewSize.x, m_LeadDirection.y * lead.y * viewSize.y);
    }

    /// <summary>
    /// Approaches the target by Smoothness per tick, at most maxSpeed per tick; locked on, it sits
    /// on the target.
    /// </summary>
    private void MoveTowards(Vector2 target, float maxSpeed)
    {
        Vector2 step = target - m_Position;
        if (m_CameraMode != CameraModes.LockOnPlayer)
        {
            step *= Mathf.Clamp01(m_Data.Smoothness);
            if (step.magnitude > maxSpeed)
            {
                step = step.normalized * maxSpeed;
            }
        }
        m_Position += step;

        if ((target - m_Position).magnitude <= ARRIVED_DISTANCE)
        {
            m_Position = target;
            if (m_CameraMode == CameraModes.TransitionToAnchorZone)
            {
                m_CameraMode = CameraModes.LockOnPlayer;
            }
            else if (m_CameraMode == CameraModes.TransitionToFocusPlayer)
            {
                m_CameraMode = CameraModes.FocusPlayer;
            }
        }
    }

    private void ApplyPosition()
    {
        if (m_Camera == null)
        {
            return;
        }
        Transform cameraTransform = m_Camera.transform;
        cameraTransform.position = new Vector3(m_Position.x + m_ShakeOffset.x, m_Position.y + m_ShakeOffset.y, cameraTransform.position.z);
    }

    /// <summary>
    /// Sets the zoom reached along the current ease (smoothstep) and sizes the view to it.
    /// </summary>
    private void UpdateZoom()
    {
        float t = m_ZoomDuration > 0f ? Mathf.Clamp01((Time.unscaledTime - m_ZoomStartTime) / m_ZoomDuration) : 1f;
        m_Zoom = Mathf.SmoothStep(m_ZoomFrom, m_ZoomTarget, t);
        if (m_Camera == null)
        {
            return;
        }
        Vector2 viewSize = GetViewSize(m_Zoom);
        m_Camera.orthographicSize = viewSize.y * 0.5f;
        m_EffectRenderer.transform.localScale = new Vector3(viewSize.x, viewSize.y, 1f);
    }
}
