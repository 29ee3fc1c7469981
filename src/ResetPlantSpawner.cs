/*
 * Periodically spawns reset plants that move off in a set direction, and drives a glow on its own
 * sprite that builds up as the next spawn nears. Start caches the renderer and shader property,
 * derives the spawn speed from asset data and primes the timer. Tick advances by the fixed time
 * step per call, spawns when the interval is passed and updates the glow. Each spawn is built in a
 * coroutine, registered with PlayerManager and initialized with this spawner's settings at the end
 * of the frame.
 */
using System.Collections;
using UnityEngine;
using static AssetDataEntities;
using static MathExtensions;
using Random = UnityEngine.Random;

public class ResetPlantSpawner : MonoBehaviour
{
    private LevelID m_LevelID;
    private AreaID m_AreaID;

    public LevelID _LevelID => m_LevelID;

    public AreaID _AreaID => m_AreaID;

    [SerializeField]
    public float m_SpawnEvery = 2;
    [SerializeField]
    public float m_SpawnOffset = 0;

    [SerializeField]
    public MovingSpeed m_SpawnedObjectMovingSpeed = MovingSpeed.Medium;
    [SerializeField]
    public float m_SpawnedObjectLifetime = 10;
    [SerializeField]
    public ResetPlantVariation m_SpawnedObjectVariation;
    [SerializeField]
    public Vector2 m_SpawnedObjectDirection = Vector2.left;

    private float m_SpawnedObjectSpeed;

    private SpriteRenderer m_SpriteRenderer;
    private int m_MaterialProgressFloatPropertyID;

    private float m_SpawnTimer;
    
    public void Start()
    {
        m_SpriteRenderer = GetComponentInChildren<SpriteRenderer>();
        m_MaterialProgressFloatPropertyID = Shader.PropertyToID("_MixFactor");

        // A missing speed entry falls back to 0.1 before the division below; the stored speed is a
        // tenth of the table value, so 0.1 becomes 0.01.
        if (!AssetManager.GetAssetData<AssetDataEntities>()._EntitySpeedDictionary.TryGetValue(m_SpawnedObjectMovingSpeed, out var entitySpeed))
        {
            Debug.LogError("Could not load entity speed value for entity speed " + m_SpawnedObjectMovingSpeed + ". This will result in unexpected movement speeds for reset plants");
            entitySpeed = 0.1f;
        }
        m_SpawnedObjectSpeed = entitySpeed / 10;

        ResetSpawnTimer();

        (LevelID, AreaID)? levelAndAreaData = AssetManager.GetAssetData<AssetDataLevels>().GetLevelDataForGameObject(gameObject);
        // A null result is only logged and leaves level and area unset.
        if (levelAndAreaData is null)
        {
            Debug.LogError($"Could not set level & area for ResetPlantSpawner as scene {gameObject.scene.name} is not part of levelDataDictionary");
        }
        else
        {
            m_LevelID = levelAndAreaData.Value.Item1;
            m_AreaID = levelAndAreaData.Value.Item2;
        }
    }

    public void ResetSpawnTimer()
    {
        // The timer starts at the interval minus the offset, so the first spawn comes once the
        // offset has passed: with interval 2 and offset 0.5 it starts at 1.5, and with offset 0 it
        // starts at 2, so the first Tick spawns.
        m_SpawnTimer = -m_SpawnOffset + m_SpawnEvery;
    }

    public void Tick()
    {
        m_SpawnTimer += Time.fixedDeltaTime;
        // The loop catches up when one step spans more than an interval, spawning once per whole
        // interval and keeping the remainder.
        while (m_SpawnTimer > m_SpawnEvery)
        {
            m_SpawnTimer -= m_SpawnEvery;
            StartCoroutine(C_SpawnResetPlant());
        }
        
        //Update Glow
        var timeToSpawn = m_SpawnEvery - m_SpawnTimer;
        var assetDataEntities = AssetManager.GetAssetData<AssetDataEntities>();
        timeToSpawn *= assetDataEntities._ResetPlantGlowingLengthFactor;

        // The time left until the next spawn, scaled by the glow length factor, is mirrored around
        // 0.5: with factor 1 and 0.2 s left the curve is read at 0.3, and at the moment of
        // spawning it is read at 0.5.
        var curveValue =  assetDataEntities._ResetPlantGlowingCurve.Evaluate(0.5f - timeToSpawn);
       
        // Reading material gives this renderer its own material instance, so the glow value does
        // not change other renderers.
        m_SpriteRenderer.material.SetFloat(m_MaterialProgressFloatPropertyID, curveValue);
    }

    private IEnumerator C_SpawnResetPlant()
    {
        GameObject spawnedObject = new GameObject();
        spawnedObject.transform.parent = transform;
        spawnedObject.transform.localPosition = Vector3.zero;
        spawnedObject.transform.rotation = Quaternion.FromToRotation(Vector3.up, m_SpawnedObjectDirection);
        spawnedObject.layer = gameObject.layer;

        spawnedObject.AddComponent<CircleCollider2D>();
        spawnedObject.AddComponent<SpriteRenderer>();
        var resetPlant = spawnedObject.AddComponent<ResetPlantComponent>();
        resetPlant.UpdateLight();

        PlayerManager.Get().RegisterSpawnedResetPlant(resetPlant);

        yield return new WaitForEndOfFrame();
        resetPlant.InitializeBySpawner(m_SpawnedObjectVariation, m_SpawnedObjectLifetime, m_SpawnedObjectDirection, m_SpawnedObjectSpeed);
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow.WithAlpha(0.5f);
        Gizmos.DrawWireSphere(transform.position, 0.3f);
        Gizmos.DrawLine(transform.position, transform.position + m_SpawnedObjectDirection.To3D_Z());
    }

    private void OnValidate()
    {
    }
 
    private IEnumerator SetSpriteAfterValidate(AssetDataEntities assetDataBlobs)
    {
        yield return null;
        GetComponentInChildren<SpriteRenderer>().sprite = assetDataBlobs._ResetPlantSpawnerSprite;
        Resources.UnloadAsset(assetDataBlobs);
    }
}
