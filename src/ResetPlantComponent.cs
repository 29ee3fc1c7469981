/*
 * Moves a reset plant that a spawner launches. InitializeBySpawner sets its lifetime, direction,
 * speed and look, and TickMovement is then called once per fixed step. Each tick moves the plant
 * and reports true once it should end, either because it hit something solid or because its
 * lifetime ran out. Start looks up the level and area that own the plant.
 */
using UnityEngine;

using UnityEngine.Experimental.Rendering.LWRP;

[
     RequireComponent(typeof(Collider2D)),
     RequireComponent(typeof(SpriteRenderer))
]
public class ResetPlantComponent : MonoBehaviour
{
    private LevelID m_LevelID;
    private AreaID m_AreaID;

    [SerializeField]
    private AssetDataEntities.ResetPlantVariation m_ResetPlantVariation;

    [HideInInspector]
    private float m_Time;

    [HideInInspector]
    private Vector2 m_Direction = Vector2.zero;

    [HideInInspector]
    private float m_MaximumLifeTime;

    [HideInInspector]
    private float m_Speed;

    private SpriteRenderer m_SpriteRenderer;
    private Collider2D m_Collider;

    public LevelID _LevelID { get { return m_LevelID; } }
    public AreaID _AreaID { get { return m_AreaID; } }

    public void Start()
    {
        m_SpriteRenderer = GetComponent<SpriteRenderer>();
        m_Collider = GetComponent<Collider2D>();
        // The collider is made solid, not a trigger, in Start.
        m_Collider.isTrigger = false;

        var levelLevelIDandAreaID = AssetManager.GetAssetData<AssetDataLevels>().GetLevelDataForGameObject(this.gameObject);
        if (levelLevelIDandAreaID == null)
        {
            Debug.LogError("Could not set level & area for ResetPlant as scene " + gameObject.scene.name + " is not part of levelDataDictionary");
        }
        else
        {
            m_LevelID = levelLevelIDandAreaID.Value.Item1;
            m_AreaID = levelLevelIDandAreaID.Value.Item2;
        }
    }

    public void InitializeBySpawner(AssetDataEntities.ResetPlantVariation variation, float maximumLifetime, Vector2 direction, float speed)
    {
        m_MaximumLifeTime = maximumLifetime;
        m_Time = 0f;
        m_Speed = speed;
        m_Direction = direction;

        m_ResetPlantVariation = variation;

        // The sprite and collider are set through m_SpriteRenderer and m_Collider, which Start
        // assigns.
        TransitionToState(ResetPlantState.Default, false);
    }

    public bool TickMovement()
    {
        m_Time += Time.fixedDeltaTime;
        // A lifetime of zero or less makes the plant stay put, and the method reports false on
        // every tick.
        if (m_MaximumLifeTime <= 0f)
        {
            return false;
        }

        // The direction is normalized, so m_Speed is the distance moved per tick and is not scaled
        // by time. A zero direction gives no movement.
        transform.position += m_Direction.normalized.To3D_Z(0) * m_Speed;

        // It checks for collisions with free floating stuff and detonates early if it hits something
        if (Physics2D.OverlapPointNonAlloc(transform.position, ColliderResults, (int)CommonLayerMasks.CollideDuringBaseMovement) > 0)
        {
            return true;
        }

        // Time advances by fixedDeltaTime per tick. For example, a lifetime of 1 with a step of
        // 0.02 ends on the 50th tick.
        return m_Time >= m_MaximumLifeTime;
    }

    public void TransitionToState(ResetPlantState state, bool playTransitionAnimation)
    {
        AssetDataEntities assetDataBlobs = AssetManager.GetAssetData<AssetDataEntities>();
        TransitionToState_GivenAssetDataFile(assetDataBlobs, state, playTransitionAnimation);
    }

    private void TransitionToState_GivenAssetDataFile(AssetDataEntities assetDataBlobs, ResetPlantState state, bool playTransitionAnimation)
    {
        if (!assetDataBlobs._ResetPlantVisualDictionary.TryGetValue(m_ResetPlantVariation, out var resetPlantVariationData))
        {
            Debug.LogError("Could not load resetPlantVariationData for resentPlant variation " + m_ResetPlantVariation + ". This will result in no visible transition to state " + state);
            return;
        }

        m_SpriteRenderer.sprite = resetPlantVariationData.Sprites[(int)state];

        // Like the blobs, the plant has its collider and children enabled only in the default
        // state.
        bool bIsDefault = state == ResetPlantState.Default;
        m_Collider.enabled = bIsDefault;

        for (int i = 0; i < transform.childCount; ++i)
        {
            transform.GetChild(i).gameObject.SetActive(bIsDefault);
        }
    }

    public void UpdateLight()
    {
        Light2D light = gameObject.GetComponent<Light2D>();
        if (light == null)
        {
            light = gameObject.AddComponent<Light2D>();
        }

        light.lightType = Light2D.LightType.Point;
        light.intensity = 0.9f;
        light.pointLightOuterRadius = 2.3f;
        light.pointLightInnerRadius = 0.2f;
    }

    private void OnValidate()
    {
    }

    private System.Collections.IEnumerator SetSpriteAfterValidate(AssetDataEntities assetDataBlobs)
    {
        yield return null;

        TransitionToState_GivenAssetDataFile(assetDataBlobs, ResetPlantState.Default, false);

        Resources.UnloadAsset(assetDataBlobs);
    }

    /// <summary>
    /// A single static buffer shared by all plants, so the overlap check allocates no memory on
    /// each tick.
    /// </summary>
    static Collider2D[] ColliderResults = new Collider2D[4];
}
