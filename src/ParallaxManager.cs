using UnityEngine;

/// <summary>
/// Shows the parallax layers of the area the player is in and places them each frame so that
/// each layer spans the area's bounds while the camera crosses them.
/// </summary>
public class ParallaxManager : IManager
{
    /// <summary>
    /// Layers sit behind the level (z 0); the first layer is the farthest.
    /// </summary>
    private const float LAYER_Z = 50f;

    private GameObject m_LayerRoot;
    private SpriteRenderer[] m_Layers;

    public override void Initialize()
    {
        var data = AssetManager.GetAssetData<AssetDataCamera>();
        m_LayerRoot = new GameObject("ParallaxLayers");
        m_Layers = new SpriteRenderer[Mathf.Max(0, data._ParallaxMaxLayers)];
        for (int i = 0; i < m_Layers.Length; ++i)
        {
            var layerObject = new GameObject("ParallaxLayer" + i);
            layerObject.transform.SetParent(m_LayerRoot.transform, false);
            m_Layers[i] = layerObject.AddComponent<SpriteRenderer>();
            m_Layers[i].enabled = false;
        }
        base.Initialize();
    }

    public override void Uninitialize()
    {
        Object.Destroy(m_LayerRoot);
        m_LayerRoot = null;
        base.Uninitialize();
    }

    public override void OnLateTick()
    {
        Camera camera = Camera.main;
        PlayerController player = PlayerManager.Get()?.GetPlayerController();
        if (camera == null || player == null || m_LayerRoot == null)
        {
            return;
        }

        // The area is the first whose bounds hold the player, else that of the player's current
        // spawn point.
        var layerDictionary = AssetManager.GetAssetData<AssetDataCamera>()._ParallaxLayerDictionary;
        AssetDataCamera.ParallaxAreaData area = null;
        for (int i = 0; i < (int)AreaID.Count && area == null; ++i)
        {
            if (layerDictionary.TryGetValue((AreaID)i, out var areaData) && areaData.generated_AreaBoundsForParallax.Contains((Vector2)player.transform.position))
            {
                area = areaData;
            }
        }
        PlayerSpawnPoint spawnPoint = PlayerManager.Get().GetCurrentPlayerSpawnPoint();
        if (area == null && spawnPoint != null)
        {
            layerDictionary.TryGetValue(spawnPoint._AreaID, out area);
        }

        Vector2 cameraPosition = camera.transform.position;
        Vector2 viewSize = new Vector2(camera.orthographicSize * 2f * camera.aspect, camera.orthographicSize * 2f);
        for (int i = 0; i < m_Layers.Length; ++i)
        {
            var layerData = area != null && area._LayerDatas != null && i < area._LayerDatas.Count ? area._LayerDatas[i] : null;
            SpriteRenderer layer = m_Layers[i];
            layer.enabled = layerData != null && layerData._Sprite != null;
            if (!layer.enabled)
            {
                continue;
            }

            Rect bounds = area.generated_AreaBoundsForParallax;
            Vector2 size = layerData._OrientLayerSizeAt == AssetDataCamera.ParallaxLayerData.OrientSizeAt.Screen
                ? viewSize * GetRatio(layerData._LayerToScreenSizeRatio)
                : bounds.size * GetRatio(layerData._LayerToAreaSizeRatio);
            Vector3 spriteSize = layerData._Sprite.bounds.size;
            layer.sprite = layerData._Sprite;
            layer.transform.localScale = new Vector3(size.x / (spriteSize.x > 0f ? spriteSize.x : 1f), size.y / (spriteSize.y > 0f ? spriteSize.y : 1f), 1f);
            layer.transform.position = new Vector3(
                GetLayerCenter(cameraPosition.x, viewSize.x, bounds.xMin, bounds.xMax, size.x),
                GetLayerCenter(cameraPosition.y, viewSize.y, bounds.yMin, bounds.yMax, size.y),
                LAYER_Z + m_Layers.Length - i);
        }
    }

    /// <summary>
    /// -1 means unset, which sizes the layer 1:1.
    /// </summary>
    private static float GetRatio(float ratio)
    {
        return ratio > 0f ? ratio : 1f;
    }

    /// <summary>
    /// While the view moves from the area's min edge to its max edge, the layer slides from
    /// touching the view's min edge to touching its max edge, so it moves (size - view) less than
    /// the camera; a layer as large as the area stays on it.
    /// </summary>
    private static float GetLayerCenter(float cameraPosition, float viewSize, float areaMin, float areaMax, float layerSize)
    {
        float t = Mathf.InverseLerp(areaMin + viewSize * 0.5f, areaMax - viewSize * 0.5f, cameraPosition);
        return cameraPosition + Mathf.Lerp(layerSize - viewSize, viewSize - layerSize, t) * 0.5f;
    }
}
