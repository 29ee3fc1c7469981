/*
 * Asset holding the scripting startup file name, "Startup" unless changed in the Inspector, and
 * reporting its type as Scripting.
 */
using RotaryHeart.Lib.SerializableDictionary;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "AssetDataScripting", menuName = "AssetData/Scripting")]
public class AssetDataScripting : IAssetDataObject
{
  [SerializeField]
  public string StartUpFileName = "Startup";

  public override AssetDataObjectType GetAssetDataType()
  {
    return AssetDataObjectType.Scripting;
  }
}
