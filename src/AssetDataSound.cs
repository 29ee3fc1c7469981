/*
 * Asset mapping each sound event to a list of audio clips, so one event can carry several clips;
 * the dictionary is created at construction, so it starts non-null before any asset data is
 * loaded.
 */
using RotaryHeart.Lib.SerializableDictionary;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "AssetDataSound", menuName = "AssetData/Sound")]
public class AssetDataSound : IAssetDataObject
{
  public override AssetDataObjectType GetAssetDataType()
  {
    return AssetDataObjectType.Sound;
  }

  [System.Serializable]
  public struct AudioEntry
  {
    public List< AudioClip > Clips;
  }

  [System.Serializable]
  public class SoundClipDictionary : SerializableDictionaryBase<SoundEvents, AudioEntry>
  {}

  public SoundClipDictionary SoundDictionary = new SoundClipDictionary();
}
