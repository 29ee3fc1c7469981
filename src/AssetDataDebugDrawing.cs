/*
 * Stores two debug-drawing materials, one with depth testing and one without, in an asset that
 * reports the DebugDrawing kind.
 */
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "AssetDataDebugDrawing", menuName = "AssetData/DebugDrawing")]
public class AssetDataDebugDrawing : IAssetDataObject
{
    public override AssetDataObjectType GetAssetDataType() { return AssetDataObjectType.DebugDrawing; }

    [SerializeField]
    public Material DrawMaterialZTest = null;
    [SerializeField]
    public Material DrawMaterialNoZTest = null;
}
