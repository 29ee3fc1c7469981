/*
 * Base for ScriptableObject data assets, each reporting the enum key it is stored under.
 */
using UnityEngine;

public abstract class IAssetDataObject : ScriptableObject
{
    public abstract AssetDataObjectType GetAssetDataType();
}
