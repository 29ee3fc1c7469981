/*
 * Hands out target positions for up to three spirits at a totem and plays its completion effect.
 * Callers first take a target from GetNextSpiritTargetPositionQueueStateIncrement, which advances
 * the state, and then hand over the arrived sprite with AddSpirit. When the state is Complete,
 * AddSpirit starts a sequence that fades the totem material in, turns on dash regain on ground
 * contact, fades the material back and destroys the spirit objects. Start resolves the level and
 * area from the scene and resets the state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TotemComponent : MonoBehaviour
{
    private LevelID m_LevelID;
    private AreaID m_AreaID;
    private TotemState m_State;

    public LevelID _LevelID => m_LevelID;

    public AreaID _AreaID => m_AreaID;

    /// <summary>
    /// States 0 to 2 double as indexes into the target position array; Complete, 3, is one past its
    /// end.
    /// </summary>
    private enum TotemState
    {
        NoSpirits,
        OneSpirit,
        TwoSpirits,
        Complete
        
    }

    [SerializeField]
    private Vector3[] m_SpiritRelativeTargetPositions = new Vector3[3];

    [SerializeField]
    private List<SpriteRenderer> m_PlacedSpiritSprites = new List<SpriteRenderer>();

    [SerializeField]
    private Material m_TotemMaterial;

    private void Start()
    {
        (LevelID, AreaID)? levelAndAreaData = AssetManager.GetAssetData<AssetDataLevels>().GetLevelDataForGameObject(gameObject);
        // A missing scene is only logged and leaves level and area unset.
        if (levelAndAreaData is null)
        {
            Debug.LogError($"Could not set level & area for ResetPlantSpawner as scene {gameObject.scene.name} is not part of levelDataDictionary");
        }
        else
        {
            m_LevelID = levelAndAreaData.Value.Item1;
            m_AreaID = levelAndAreaData.Value.Item2;
        }
        m_State = TotemState.NoSpirits;
    }

    public void EndTotemSequence()
    {
        StartCoroutine(C_TotemSequence());
    }
    
    private IEnumerator C_TotemSequence()
    {
        float time = 0;
        // The fade-in lasts 0.7 s and the fade-back 0.5 s; frame-based timing lets the last value
        // overshoot slightly, so 0.72 s gives about 1.03.
        float lerpTime = 0.7f;
        float lerpBackTime = 0.5f;
        const string shaderPercentageId = "_MixFactor";
        const string shaderTransparencyId = "_Transparency";

        var shaderPercentagePropertyID = Shader.PropertyToID(shaderPercentageId);
        var shaderTransparencyPropertyID = Shader.PropertyToID(shaderTransparencyId);

        while (time < lerpTime)
        {
            time += Time.deltaTime;
            var percentage = time / lerpTime;
            m_TotemMaterial.SetFloat(shaderPercentagePropertyID, percentage);
            foreach (var spirit in m_PlacedSpiritSprites)
            {
                m_TotemMaterial.SetFloat(shaderTransparencyPropertyID, 1-percentage);
            }
            yield return new WaitForEndOfFrame();
        }
        // Runs between the two fades, once the fade-in has finished.
        PlayerManager.SetRegainDashOnGroundContact(true);

        time = 0;
        
        
        while (time < lerpBackTime)
        {
            time += Time.deltaTime;
            // Falls from 1 to 0: 0.25 s into the fade-back gives 0.5.
            var percentage = 1f - time / lerpBackTime;
            m_TotemMaterial.SetFloat(shaderPercentagePropertyID, percentage);
            yield return new WaitForEndOfFrame();
        }

        foreach (var spirit in m_PlacedSpiritSprites)
        {
            Destroy(spirit.gameObject);
        }
    }

    public void AddSpirit(SpriteRenderer spirit)
    {
        m_PlacedSpiritSprites.Add(spirit);

        if (m_State == TotemState.Complete)
        {
            EndTotemSequence();
        }
    }

    public Vector3 GetNextSpiritTargetPositionQueueStateIncrement()
    {
        // Once the totem is complete, it logs and returns the totem's own position without
        // advancing.
        if (m_State == TotemState.Complete)
        {
            Debug.LogError("Error, totem already completed");
            return transform.position;
        }

        // Returns a world position for the current state and then advances it; in OneSpirit this
        // is the totem position plus the second offset.
        var target = transform.position + m_SpiritRelativeTargetPositions[(int)m_State];
        m_State++;

        return target;
    }

    private void OnDrawGizmosSelected()
    {
        for (int i = 0; i < m_SpiritRelativeTargetPositions.Length; i++)
        {
            Gizmos.DrawWireSphere(transform.position + m_SpiritRelativeTargetPositions[i], 0.1f);
        }
    }
}
