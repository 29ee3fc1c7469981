/*
 * Marks a 2D area where the player can spawn. In edit mode, Start only renumbers Index so it
 * differs from the indices of the other spawn points in the scene. In play mode, Start caches the
 * collider, makes the audio fully spatial when visualized, and reads level and area from the level
 * asset data for the object's scene. CollidesWithPlayer depends on that play-mode Start. Gizmos
 * show the box collider and a small sphere.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
[ExecuteInEditMode]
public class PlayerSpawnPoint : MonoBehaviour
{
    public int Index;

    /// <summary>
    /// LevelID.Count is the value until Start finds level data, and it stays so if the lookup
    /// fails.
    /// </summary>
    LevelID m_LevelID = LevelID.Count;
    public LevelID _LevelID => m_LevelID;
    AreaID m_AreaID;
    public AreaID _AreaID => m_AreaID;
    [SerializeField] bool m_IsVizualized = true;
    public bool _IsVizualized => m_IsVizualized;

    Collider2D m_Collider;
    AudioSource m_AudioSourceIfVisualized;

    void Start()
    {
        if (!Application.isPlaying)
        {
            var points = new List<PlayerSpawnPoint>(FindObjectsOfType<PlayerSpawnPoint>());
            // Ascending sort lets one pass settle the index. Example: this point is 2 and the
            // others are 2 and 3. Meeting the other 2 raises it to 3, then meeting 3 raises it to
            // 4.
            points.Sort((lhs, rhs) => lhs.Index == rhs.Index ? 0 : (lhs.Index < rhs.Index ? -1 : 1));

            for (int i = 0; i < points.Count; ++i)
            {
                if (points[i] != this && points[i].Index == Index)
                {
                    Index += 1;
                }
            }

            return;
        }

        // Cached here and used by CollidesWithPlayer, which therefore works only after a play-mode
        // Start.
        m_Collider = GetComponent<Collider2D>();

        if (m_IsVizualized)
        {
            m_AudioSourceIfVisualized = GetComponent<AudioSource>();
            // A spatialBlend of 1.0 makes the audio fully 3D, so it is heard from the point's
            // position.
            m_AudioSourceIfVisualized.spatialBlend = 1.0f;
        }

        var levelData = AssetManager.GetAssetData<AssetDataLevels>().GetLevelDataForGameObject(gameObject);
        if (!levelData.HasValue)
        {
            // The level and area fields are left at their defaults.
            Debug.LogError("Could not set level & area for PlayerSpawnPoint as scene " + this.gameObject.scene.name + " is not part of levelDataDictionary");
            return;
        }
        m_LevelID = levelData.Value.level;
        m_AreaID = levelData.Value.area;
    }

    public bool CollidesWithPlayer(PlayerController player)
    {
        // The player's transform position is tested as a 2D point against this collider.
        return m_Collider.OverlapPoint(player.transform.position);
    }

    public void OnDrawGizmos()
    {
        var box = GetComponent<BoxCollider2D>();
        if (box != null)
        {
            Gizmos.color = new Color(0.0f, 0.0f, 1.0f, 0.1f);
            // The collider offset is added without scaling; the size is multiplied by the local
            // scale per axis.
            Gizmos.DrawCube(this.transform.position + new Vector3(box.offset.x, box.offset.y, 0.0f), box.size * (Vector2)this.transform.localScale);
        }

        Gizmos.color = new Color(0.0f, 0.0f, 1.0f, 0.3f);
        Gizmos.DrawWireSphere(this.transform.position, 0.5f);
    }

    /// <summary>
    /// With createNew, a new "Visual" child and SpriteRenderer are always built. Otherwise child 0
    /// and its SpriteRenderer are reused, and the renderer is added if missing.
    /// </summary>
    void UpdateVizualization(bool createNew)
    {
        if (!m_IsVizualized)
            return;

        var playerAssetData = (AssetDataPlayer)AssetManager.LoadAssetDataUnmanagedEditor(AssetDataObjectType.Player);

        GameObject visualiazationGO = null;
        if (!createNew)
            visualiazationGO = transform.GetChild(0).gameObject;

        if (visualiazationGO == null)
            visualiazationGO = new GameObject("Visual");

        visualiazationGO.transform.parent = transform;
        visualiazationGO.transform.localScale = Vector3.one * playerAssetData.SavePointVisualScale;
        visualiazationGO.transform.localPosition = playerAssetData.SavePointVisualOffset;

        SpriteRenderer spriteRenderer = null;
        if (!createNew)
            spriteRenderer = visualiazationGO.GetComponent<SpriteRenderer>();

        if (spriteRenderer == null)
            spriteRenderer = visualiazationGO.AddComponent<SpriteRenderer>();

        spriteRenderer.sprite = playerAssetData.SavePointSprite;
    }
}
