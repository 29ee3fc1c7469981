/*
 * Maps an asset data class to its AssetDataObjectType value by comparing the generic argument with
 * each known class in turn. The comparison is exact, so a subclass of a listed class does not
 * match.
 */
using UnityEngine;

public static class AssetDataObjectTypeHelper
{
    public static AssetDataObjectType GetEnumType<T>() where T : IAssetDataObject
    {
        if (typeof(T) == typeof(AssetDataDebugDrawing))
        {
            return AssetDataObjectType.DebugDrawing;
        }
        else if (typeof(T) == typeof(AssetDataPlayer))
        {
            return AssetDataObjectType.Player;
        }
        else if (typeof(T) == typeof(AssetDataSound))
        {
            return AssetDataObjectType.Sound;
        }
        else if (typeof(T) == typeof(AssetDataCamera))
        {
            return AssetDataObjectType.Camera;
        }
        else if (typeof(T) == typeof(AssetDataLevels))
        {
            return AssetDataObjectType.Levels;
        }
        else if (typeof(T) == typeof(AssetDataScripting))
        {
            return AssetDataObjectType.Scripting;
        }
        else if (typeof(T) == typeof(AssetDataEntities))
        {
            return AssetDataObjectType.Entities;
        }
        else
        {
            Debug.LogError("Failed To Get AssetDataType for type " + typeof(T).ToString());
            // An unknown type is logged and returns Count, which the Resources loader uses as the
            // loop bound over all types, so it names no real data type.
            return AssetDataObjectType.Count;
        }
    }
}
