/*
 * Holds the player's tuning values as an asset created from the Assets menu under
 * AssetData/Player, covering movement, jumping, wall jumps, dashing, platforms, collision, the Oth
 * companion, keys, sound and save points. The initializers only seed a newly created asset; once
 * it is saved, Unity loads the values serialized in the asset instead. Header attributes only
 * group fields in the Inspector. The two dictionary types derive from SerializableDictionaryBase
 * so enum-keyed maps can be stored and edited, which a plain Dictionary cannot be in Unity.
 */
using RotaryHeart.Lib.SerializableDictionary;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu(fileName = "AssetDataPlayer", menuName = "AssetData/Player")]
public class AssetDataPlayer : IAssetDataObject
{
  public override AssetDataObjectType GetAssetDataType()
  {
    return AssetDataObjectType.Player;
  }

  [SerializeField]
  public GameObject PlayerPrefab;

  [SerializeField]
  public float PlayerColliderRadius = 0.5f;

  [Header("Movement")]
  // Movement
  [SerializeField]
  public float Gravity = -0.012f;
  [SerializeField]
  public float MovementThreshholdXMin = 0.3f;
  [SerializeField]
  public float MovementThreshholdXMax = 0.8f;
  [SerializeField]
  public float MovementFactorX = 0.13f;
  // fast fall
  [SerializeField]
  public float MovementFastFallThreshholdYMin = 0.2f;
  [SerializeField]
  public float MovementBonusYForceFastFall = 0.1f;
  // slow wall fall
  [SerializeField]
  public float MovementSlowWallFallInputTreshholdMin = 0.2f;
  [SerializeField]
  public float MovementSlowWallFallDownSpeedYTreshholdMin = 0.2f;
  [SerializeField]
  public float MovementMalusYForceSlowWallFall = 0.1f;
  [SerializeField]
  public float MaxSpeedX = 0.18f;
  /// <summary>
  /// Sits 0.07 above MaxSpeedX (0.18), roughly 39 percent higher.
  /// </summary>
  [SerializeField]
  public float MaxSpeedXWaveDash = 0.25f;
  [SerializeField]
  public float MaxSpeedY = 0.17f;
  [SerializeField]
  public float MaxSpeedYFalling = 0.17f;
  [SerializeField]
  public float PlayerDragX = 0.1f;
  [SerializeField]
  public float PlayerDragXWhenCounterMoveInput = 0.1f;
  /// <summary>
  /// Far larger than the other two drag defaults, 0.9 against 0.1.
  /// </summary>
  [SerializeField]
  public float PlayerDragXWhenGroundedABit = 0.9f;

  [SerializeField]
  public float MaxAngleProjectionMovement = 50.0f;
  [SerializeField]
  public float PlayerGroundAndWallCheckSizeFactor = 0.95f;

  // Jump
  [Header("Jump")]
  [SerializeField]
  public float JumpInitialForceY = 0.065f;
  [SerializeField]
  public float JumpPerTickForceY = 0.025f;
  [Tooltip("How many ticks can we still jump after being off a platform?")]
  [SerializeField]
  public GameTicks JumpGraceTicks = 7;
  [Tooltip("How many ticks can we press the jump button and still add force to the player?")]
  [SerializeField]
  public GameTicks JumpMaxTicks = 7;
  [SerializeField]
  public float JumpTipVerticalSpeedThresholdMax = 0.065f;
  [SerializeField]
  public float JumpTipGravityModifier = 1.2f;
  [SerializeField]
  public float JumpForceXWaveDash = 1.0f;

  // wall jumps
  [Header("Wall Jumps")]
  [SerializeField]
  public float MaxWallAngleDeg = 20.0f;
  [SerializeField]
  public float MaxWallDistanceForJump = 0.35f;
  
  [SerializeField]
  public float WallJumpInitialForceX = 0.45f;
  [SerializeField]
  public float WallJumpInitialForceXDuringDash = 0.45f;
  [SerializeField]
  public float WallJumpInitialForceY = 0.2f;
  [SerializeField]
  public float WallJumpInitialForceYDuringDash = 0.2f;

  [SerializeField]
  public float WallJumpPerTickForceX = 0.02f;
  [SerializeField]
  public float WallJumpPerTickForceY = 0.03f;
  [SerializeField]
  public GameTicks WallJumpMinBonusSpeedTicks = 3;
  [SerializeField]
  public GameTicks WallJumpMaxTicks = 5;

  // dash
  [Header("Dashing")]
  [SerializeField]
  public float DashSpeed = 0.3f;
  [SerializeField]
  public float PostDashSpeedConversionToVelocityX = 0.5f;
  [SerializeField]
  public float PostDashSpeedConversionToVelocityY = 0.6f;
  [SerializeField]
  public float DashMaxDistance = 2.2f;


  // platform
  [Header("Platform")]
  [SerializeField]
  public GameTicks PlatformTime = 100;
  [SerializeField]
  public float PlatformWidth = 0.1f;

  // detection
  [Header("GroundDetection & Collision")]
  [SerializeField]
  public float GroundDetectionDistance = 0.13f;
  [SerializeField]
  public float GroundDetectionStartAtColliderPercentage = 0.95f;
  [SerializeField]
  public float GroundContactDetectionDistance = 0.04f;
  [SerializeField]
  public GameTicks ResetXVelocityAfterTicksOnGround = 10;

  [Header("Kill Zones")]
  [SerializeField]
  public float KillColliderDetectionFactor = 1.0f;

  // material
  [SerializeField]
  public Material PlatformMaterial;

  // death transition
  [SerializeField]
  public Material ScreenDeathTransitionMaterial;
  [SerializeField]
  public float ScreenDeathTransitionLength1stHalf = 0.35f;
  [SerializeField]
  public float ScreenDeathTransitionLength2ndHalf = 0.35f;

  // animation
  [SerializeField]
  public float AnimationSignificantVerticalMove = 0.005f;

  [System.Serializable]
  public class PlayerAnimationParameterDictionary : SerializableDictionaryBase<PlayerController.AnimationParameters, string>
  {}

  [Header("Animation")]
  [SerializeField]
  public PlayerAnimationParameterDictionary AnimationParameterDictionary;


  // colors
  [SerializeField]
  public Material ScreenColorTextureMaterial;

  [System.Serializable]
  public class OthVisualColorDictionary : SerializableDictionaryBase<PlayerController.OthColorState, Color>
  {}

  [SerializeField]
  public Vector3 OthStartPositionRelativeToPlayer = new Vector3( 3.0f, 0.2f, 0.0f );
  [SerializeField]
  public Vector3 OthGainDashCutscenePositionRelativeToPlayer = new Vector3( 3.0f, 0.2f, 0.0f );
  [SerializeField]
  public Vector2 OthTargtOffset = new Vector2( -0.5f, 0.2f );
  /// <summary>
  /// Mirrors OthTargtOffset: X flips from -0.5 to +0.5 while Y stays 0.2, so only the side changes
  /// when dashing.
  /// </summary>
  [SerializeField]
  public Vector2 OthTargtOffsetDashing = new Vector2( 0.5f, 0.2f );
  [SerializeField]
  public float OthUpDownOffsetOverTime = 0.2f;
  [SerializeField]
  public float OthFacingLerpFactor = 0.2f;
  [SerializeField]
  public float OthPositionLerpFactor = 0.2f;
  [SerializeField]
  public float OthScale = 0.3f;
  [SerializeField]
  public float OthScaleDashRechargeTime = 0.2f;
  [SerializeField]
  public float OthStartRechargeParticleEffectAtRechargeAnimProgress = 0.25f;

  [Header("Oth")]
  [SerializeField]
  public OthVisualColorDictionary OthColorDictionary;
  [SerializeField]
  public OthVisualColorDictionary OthMidColorDictionary;

  [SerializeField]
  public Sprite OthSprite;
  [SerializeField]
  public Material OthMaterial;

  [SerializeField]
  public GameObject OthParticleSystem;

  [SerializeField]
  public GameObject OthRechargeParticleSystem;

  [SerializeField]
  public AnimationCurve OthScaleOverDashTime;
  [SerializeField]
  public AnimationCurve OthScaleOverDashRecharge;
  [SerializeField]
  public AnimationCurve OthColorLerpOverDashRecharge;

  [Header("Keys")]
  [SerializeField]
  public float KeyLerpFactor = 0.0f;
  [SerializeField]
  public float KeyScale = 0.25f;
  /// <summary>
  /// Defaults to the same offset as OthTargtOffset.
  /// </summary>
  [SerializeField]
  public Vector2 KeyTargetOffset = new Vector2( -0.5f, 0.2f );
  [SerializeField]
  public float KeyPlaceDistance = 6.0f;

  // sound
  [Header("Sound")]
  [SerializeField]
  public float StepSoundDistance = 2.5f;
  [SerializeField]
  public float StepSoundDistanceVariation = 0.2f;

  // save points
  [Header("Save Points")]
  [SerializeField]
  public Sprite SavePointSprite;
  [SerializeField]
  public float SavePointVisualScale = 0.5f;
  [SerializeField]
  public Vector3 SavePointVisualOffset;
  [SerializeField]
  public Vector3 SavePointEffectOffset = new Vector3( 0.0f, 0.3f, 0.0f );

  [SerializeField]
  public GameObject FirePlantParticleSystem;
}
