/*
 * Connects the manager lifecycle to DebugDrawingInterface: Initialize loads the two draw materials
 * from asset data and then installs a layer-based cull function, while Tick and Uninitialize
 * forward to the interface.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using static DebugDrawingInterface;

[Serializable]
public class DebugDrawingManager : IManager
{
    /// <summary>
    /// Returns false for Always, and otherwise true unless the mask equals the active scene's build
    /// index; in build index 3, masks 3 and -1 give false and mask 2 gives true.
    /// </summary>
    private bool LayerCullFunction(short layerMask)
    {
        if (layerMask == (short)LayerMask.Always)
        {
            return false;
        }
        return layerMask != (short)SceneManager.GetActiveScene().buildIndex;
    }
    
    public enum LayerMask : short
    {
        Always = -1,
        
    }
    public static DebugDrawingManager Get() //For Levels & Lua
    {
        return (DebugDrawingManager)GameCore.Get().GetManager(ManagerType.DebugDrawing);
    }

    public override void Initialize()
    {
        var assetData = AssetManager.GetAssetData<AssetDataDebugDrawing>();
        DebugDrawingInterface.Initialize(assetData.DrawMaterialZTest, assetData.DrawMaterialNoZTest);

        DebugDrawingRenderComponent.SetCullFunction(LayerCullFunction);
    }

    public override void Uninitialize()
    {
        DebugDrawingInterface.Uninitialize();
    }

    public override void Tick()
    {
        DebugDrawingInterface.Tick();
    }
}
