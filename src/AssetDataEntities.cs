/*
 * Stores entity visuals and tuning in an asset that reports the Entities kind. It holds one sprite
 * array for each blob variation and each reset-plant variation, a float for each MovingSpeed, the
 * reset-plant spawner sprite, a glow length factor and curve, and a PloppedFor tick value. Each
 * dictionary is a closed SerializableDictionaryBase subclass, which gives the serializer a
 * concrete type to store.
 */
using RotaryHeart.Lib.SerializableDictionary;
using System;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "AssetDataEntities", menuName = "AssetData/Entities")]
public class AssetDataEntities : IAssetDataObject
{
    [Serializable] public class SpeedDirectory : SerializableDictionaryBase<AssetDataEntities.MovingSpeed, float> { }

    [Serializable]
    public class BlobVariationData
    {
        /// <summary>
        /// Has (int)BlobState.Count slots, so each state whose int value is below Count indexes one
        /// sprite. A new array starts with every slot null.
        /// </summary>
        public Sprite[] Sprites = new Sprite[(int)BlobState.Count];
    }

    [Serializable] public class BlobVisualDictionary : SerializableDictionaryBase<BlobVariation, BlobVariationData> { }
    
    [Serializable]
    public class ResetPlantVariationData
    {
        /// <summary>
        /// Sized the same way from ResetPlantState.Count, giving one sprite slot for each plant
        /// state below Count.
        /// </summary>
        public Sprite[] Sprites = new Sprite[(int)ResetPlantState.Count];
    }

    [Serializable] public class ResetPlantVisualDictionary : SerializableDictionaryBase<ResetPlantVariation, ResetPlantVariationData> { }

    public override AssetDataObjectType GetAssetDataType() { return AssetDataObjectType.Entities; }

    [Serializable]
    public enum MovingSpeed
    {
        Slow,
        Medium,
        Fast
    }
    [Serializable]
    public enum BlobVariation
    {
        Mockup_West_0 = 0, //+ 0*10
        Mockup_East_0 = 10, //+ 1*10
        Debug_NoDir_0 = 20 //+ 2*10
    }

    [Serializable]
    public enum ResetPlantVariation
    {
        Debug_NoDir_0 = 0,
    }

    [SerializeField]
    public BlobVisualDictionary _BlobVisualDictionary;
    [SerializeField]
    public ResetPlantVisualDictionary _ResetPlantVisualDictionary;
    [SerializeField]
    public SpeedDirectory _EntitySpeedDictionary;
    [SerializeField]
    public Sprite _ResetPlantSpawnerSprite;

    [SerializeField]
    public float _ResetPlantGlowingLengthFactor = 1;
    [SerializeField]
    public AnimationCurve _ResetPlantGlowingCurve;

    [SerializeField]
    public GameTicks PloppedFor;
}
