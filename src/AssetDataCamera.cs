/*
 * Holds camera tuning values in an asset made from the AssetData/Camera menu, and reports the
 * Camera kind through GetAssetDataType. The values cover follow thresholds, smoothing and speed
 * caps, view size and zoom time, screen-shake limits, and the trauma amount for each event.
 * Parallax data is keyed by AreaID. Each area holds a list of layer entries, each pairing a sprite
 * with two size ratios, plus a bounds rect under a generated header. The class only stores these
 * values and reads none of them itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
[CreateAssetMenu(fileName = "AssetDataCamera", menuName = "AssetData/Camera")]
public class AssetDataCamera : IAssetDataObject
{
    public override AssetDataObjectType GetAssetDataType() { return AssetDataObjectType.Camera; }

    [Header("Movement")]
    [SerializeField]
    public float MoveThreshholdPercentageX = 0.1f;
    [SerializeField]
    public float MoveThreshholdPercentageY = 0.1f;

    [SerializeField]
    public float Smoothness = 0.5f;
    [SerializeField]
    public float Smoothness2 = 0.5f;

    [SerializeField]
    public float MaximumSpeedFreeCam = 0.5f;
    [SerializeField]
    public float MaximumSpeedToLockedCam = 0.2f;
    [SerializeField]
    public Vector2 MovementDirectionOffsetPercentages = Vector2.zero;

    [SerializeField]
    public float SizeY = 12f;
    [SerializeField]
    public float ZoomTime = 1f;

    [Header("Shake")]
    [SerializeField]
    public float ReduceTraumaPerTickBy = 0.05f;
    [SerializeField]
    public float ScreenShakeSpeed = 2f;
    [SerializeField]
    public float ScreenShakeMaxAmountX = 10f;
    [SerializeField]
    public float ScreenShakeMaxAmountY = 2f;
    [SerializeField]
    public float TraumaOnPlayerDeath = 0.4f;
    [SerializeField]
    public float TraumaOnDash = 0.4f;
    [SerializeField]
    public float TraumaOnBlobPop = 0.4f;

    [Serializable]
    public class ParallaxLayerData
    {
        [SerializeField]
        public Sprite _Sprite = null;
        [Header("Size")]
        [SerializeField]
        public OrientSizeAt _OrientLayerSizeAt = OrientSizeAt.Area;
        [SerializeField]
        public float _LayerToScreenSizeRatio = -1;
        [SerializeField]
        public float _LayerToAreaSizeRatio = -1;

        [Serializable]
        public enum OrientSizeAt
        {
            Area,
            Screen
        }
    }

    [Serializable]
    public class ParallaxAreaData
    {
        [SerializeField]
        public List<ParallaxLayerData> _LayerDatas = null;
        [Header("Generated - Do Not Modify")]
        [SerializeField]
        public Rect generated_AreaBoundsForParallax = new Rect();
    }

    [SerializeField]
    public ParallaxLayerDictionary _ParallaxLayerDictionary;
    /// <summary>
    /// Declared as a closed, non-generic subclass so Unity's serializer gets a concrete dictionary
    /// type rather than an open generic one.
    /// </summary>
    [Serializable] public class ParallaxLayerDictionary : RotaryHeart.Lib.SerializableDictionary.SerializableDictionaryBase<AreaID, ParallaxAreaData> { }

    [Header("Parallax")]
    [SerializeField]
    public int _ParallaxMaxLayers = 2;
}
