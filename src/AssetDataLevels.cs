/*
 * Keeps per-level settings in a serialized asset: a dictionary from level id to area, asset bundle
 * name, scene build index and linked level, plus the start level and spawn point.
 * GetLevelDataForGameObject finds an object's level by comparing the build index of its scene with
 * each entry's SceneID.
 */
using RotaryHeart.Lib.SerializableDictionary;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "AssetDataLevels", menuName = "AssetData/Levels")]
public class AssetDataLevels : IAssetDataObject
{
  /// <summary>
  /// Walks the dictionary in enumeration order and returns the first entry whose SceneID matches,
  /// so if two levels share a scene only one is reported; null means no entry matched.
  /// </summary>
  public (LevelID level, AreaID area)? GetLevelDataForGameObject( GameObject gameObject )
  {
    var sceneID = gameObject.scene.buildIndex;
    foreach ( var levelData in _LevelDataDictionary )
    {
      if ( levelData.Value.SceneID != sceneID )
      {
        continue;
      }
      return ( levelData.Key, levelData.Value.Area );
    }
    return null;
  }

  public override AssetDataObjectType GetAssetDataType()
  {
    return AssetDataObjectType.Levels;
  }

  [SerializeField]
  public LevelID LevelWithIntroCutscene = LevelID.Light_Intro;
  [SerializeField]
  public LevelID StartLevel;
  [SerializeField]
  public int StartSpawnPointID;

  [System.Serializable]
  public class LevelData
  {
    [SerializeField]
    public AreaID Area;
    [SerializeField]
    public string AssetBundleName = "";
    [SerializeField]
    public int SceneID = -1;
    [SerializeField]
    public LevelID LinkToLevel = LevelID.Invalid;

    [Header("Generated - Do Not Modify")]
    [SerializeField]
    public Vector2 generated_SceneRootWS = Vector2.zero;
    [SerializeField]
    public Rect generated_SceneBoundsWS = Rect.zero;
  };

  [System.Serializable]
  public class LevelDataDictionary : SerializableDictionaryBase<LevelID, LevelData>
  {}

  [SerializeField]
  public LevelDataDictionary _LevelDataDictionary;
}
