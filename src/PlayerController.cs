/*
 * Drives a 2D platformer character one tick at a time. Each Tick polls input, senses void blobs,
 * ground and walls with casts, and lets the current BasePlayerState choose moves and a possible
 * next state. It then updates facing, particles, the companion sprite Oth and any carried spirits.
 * States call back into the public helpers here, which share m_Velocity and the jump, dash and
 * ground tick counters. Movement uses hand-made casts and Rigidbody2D.MovePosition, and touching
 * kill layers calls Die. Start must run before Tick, Reset or SetVisible, since it creates
 * everything they use.
 */
using UnityEngine;
using UnityEngine.Experimental.Rendering.LWRP;
using System;
using System.Collections;
using System.Collections.Generic;
using JALVONEX.Events;
using JALVONEX.Misc;

/// <summary>
/// Start fetches both required components with GetComponent and sets the collider radius from
/// player asset data. The Animator and the child SpriteRenderer, Light2D and AudioSource are looked
/// up without such a guarantee.
/// </summary>
[RequireComponent(typeof(CircleCollider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class PlayerController : MonoBehaviour {

    // ---------------------------------------------------------------------------
    // Enums
    // ---------------------------------------------------------------------------

    [Serializable]
    public enum AnimationParameters {
        Float_Speed,
        Bool_WallContact,
        Bool_Dashing,
        Bool_Rising,
        Bool_Grounded,
        Trigger_WallJump,
        Bool_Falling,
        Int_DashDirection,
        /// <summary>
        /// Count must stay last. SetUpAnimationHashes loops from 0 up to it, so every entry before
        /// it needs a name in AnimationParameterDictionary or it is logged and left without a hash.
        /// </summary>
        Count
    };
    [SerializeField]
    public enum ParticleEffects {
        RechargeDash,
        Death,
        Landing,
        Jump,
        WallJump,
        Dash,
        VoidDash,
        /// <summary>
        /// Count sizes m_PlayerParticleEffectsSystems in SetUpParticleSystems, and each entry above
        /// indexes into it. New effects go before Count and need a slot filled there.
        /// </summary>
        Count
    }
    /// <summary>
    /// Visual charge state of Oth, mapped to rim and mid colors by GetOthColorInformation. As the
    /// zero value, Charged is what m_OthColorState holds until SetUpOth sets UsedUp.
    /// </summary>
    public enum OthColorState {
        Charged,
        UsedUp,
        Disabled,
        TemporaryCharge
    }
    /// <summary>
    /// Decides how TickOth moves Oth. WaitForPlo holds it still until the player is within one
    /// unit. FollowPlo lerps it toward GetOthDesiredPosition every tick. RemoteControlled leaves it
    /// to coroutines such as C_LerpOthTowards.
    /// </summary>
    public enum OthMovementState {
        WaitForPlo,
        FollowPlo,
        RemoteControlled
    }

    // ---------------------------------------------------------------------------
    // Constants
    // ---------------------------------------------------------------------------

    private static int DEBUG_PERSISTENT_TICK_COUNT = 20;
    /// <summary>
    /// Sentinel of -1 meaning airborne. GroundedSince counts up from it, so the first grounded tick
    /// lands on 0.
    /// </summary>
    private static GameTicks NOT_GROUNDED = new GameTicks(-1);
    /// <summary>
    /// Sentinel of -1 meaning no jump is held. SinceJumpStart returns to it on release or reset,
    /// and CheckJump only starts a ground jump from it.
    /// </summary>
    private static GameTicks NO_JUMP = new GameTicks(-1);
    /// <summary>
    /// Shares the -1 sentinel with NO_JUMP. SinceDashStart and SinceVoidDashStart compare against
    /// it to tell whether a dash or void dash is under way.
    /// </summary>
    private static GameTicks NO_DASH = NO_JUMP;

    // ---------------------------------------------------------------------------
    // Properties
    // ---------------------------------------------------------------------------

    [SerializeField] private bool m_Initialized = false;

    /// <summary>
    /// SetUpParticleSystems copies these prefab references into m_PlayerParticleEffectsSystems. An
    /// unassigned one makes GetParticleSystem log an error, and that effect does not play.
    /// </summary>
    [Header("To Balance In Prefab")]
    [SerializeField] public ParticleSystem Prefab_ParticleSystemRechargeDash;
    [SerializeField] public ParticleSystem Prefab_ParticleSystemDeath;
    [SerializeField] public ParticleSystem Prefab_ParticleSystemLanding;
    [SerializeField] public ParticleSystem Prefab_ParticleSystemJump;
    [SerializeField] public ParticleSystem Prefab_ParticleSystemWallJump;
    [SerializeField] public ParticleSystem Prefab_ParticleSystemDash;
    [SerializeField] public ParticleSystem Prefab_ParticleSystemVoidDash;

    [Header("Debug")]
    [SerializeField] private PlayerMovementInput m_Input;

    /// <summary>
    /// Current movement state. Tick replaces it with a new instance from PlayerStateFactory
    /// whenever the state's own Tick returns a next state.
    /// </summary>
    [SerializeField] private BasePlayerState m_State;
    public PlayerMovementInput Input {
        get { return m_Input; }
        private set { m_Input = value; }
    }
    public BasePlayerState State {
        get { return m_State; }
        private set { m_State = value; }
    }

    /// <summary>
    /// Nearest wall hit on each side from the latest PerformWallCheck. A null position means no
    /// wall within reach on that side. Each normal is written together with its position.
    /// </summary>
    [Serializable]
    public class WallContactInfo {
        [SerializeField] public Vector2? ClosestContactLeftPosition;
        [SerializeField] public Vector2? ClosestContactLeftNormal;

        [SerializeField] public Vector2? ClosestContactRightPosition;
        [SerializeField] public Vector2? ClosestContactRightNormal;

        /// <summary>
        /// PerformWallCheck calls this first every tick, so a contact never carries over from an
        /// earlier tick.
        /// </summary>
        public void Reset() {
            ClosestContactLeftPosition = null;
            ClosestContactLeftNormal = null;

            ClosestContactRightPosition = null;
            ClosestContactRightNormal = null;
        }

        /// <summary>
        /// Only positions are checked, because PerformWallCheck writes position and normal as a
        /// pair.
        /// </summary>
        public bool HasAnyContact() {
            return
                ClosestContactLeftPosition.HasValue ||
                ClosestContactRightPosition.HasValue;
        }
    }

    /// <summary>
    /// CheckJump reads this to choose the wall jump direction, and CalculateDesiredMove reads it
    /// for slow wall sliding.
    /// </summary>
    [SerializeField] private WallContactInfo m_ContactInfo;
    public WallContactInfo ContactInfo {
        get { return m_ContactInfo; }
        private set { m_ContactInfo = value; }
    }




    /// <summary>
    /// 0 on every tick the ground check hits, otherwise the count of airborne ticks. Compared
    /// against JumpGraceTicks, so a jump still counts as grounded shortly after leaving an edge.
    /// </summary>
    [SerializeField] private GameTicks m_SinceLastGrounded;
    /// <summary>
    /// -1 while airborne, then 0, 1, 2 and so on for consecutive grounded ticks. ApplyResistance
    /// and the Grounded animator flag read this count.
    /// </summary>
    [SerializeField] private GameTicks m_GroundedSince = NOT_GROUNDED;
    /// <summary>
    /// True only when the ground hit lies closer than GroundContactDetectionDistance. It gates
    /// regaining jump and dash, and the rising and falling animation flags.
    /// </summary>
    [SerializeField] private bool m_HasGroundContact;
    [SerializeField] private Vector2 m_GroundNormal;
    public GameTicks SinceLastGrounded { 
        get { return m_SinceLastGrounded; }
        set { m_SinceLastGrounded = value; }
    }
    public GameTicks GroundedSince { 
        get { return m_GroundedSince; }
        set { m_GroundedSince = value; }
    }
    public bool HasGroundContact {
        get { return m_HasGroundContact; }
        set { m_HasGroundContact = value; }
    }
    public Vector2 GroundNormal {
        get { return m_GroundNormal; }
        set { m_GroundNormal = value; }
    }

    /// <summary>
    /// Not just a sign: PerformMove sets it from the horizontal shift remapped from the ±MaxSpeedX
    /// range onto ±1. UpdateFacing ignores magnitudes below 0.05.
    /// </summary>
    [SerializeField] private float m_FacingX = 1;
    [SerializeField] private float m_SmoothFacingX = 1;
    [SerializeField] private Vector2 m_SmoothMovingDirection;

    public float FacingX {
        get { return m_FacingX; }
        set { m_FacingX = value; }
    }
    public float SmoothFacingX {
        get { return m_SmoothFacingX; }
        set { m_SmoothFacingX = value; }
    }
    public Vector2 SmoothMovingDirection {
        get { return m_SmoothMovingDirection; }
        set { m_SmoothMovingDirection = value; }
    }

    /// <summary>
    /// Per-tick velocity shared by every movement helper. Gravity, drag, jumps and dashes change
    /// it, CalculateDesiredMove turns it into a move, and PerformMove zeroes the axis that hits
    /// something.
    /// </summary>
    [SerializeField] private Vector2 m_Velocity;
    public Vector2 Velocity {
        get { return m_Velocity; }
        set { m_Velocity = value; }
    }




    /// <summary>
    /// Counts ticks since the held jump began and stays -1 when no jump is held. CheckJump adds
    /// per-tick jump force only within each mode's tick window.
    /// </summary>
    [SerializeField] private GameTicks m_SinceJumpStart = NO_JUMP;
    /// <summary>
    /// Cleared when a ground jump starts. Set again by ground contact outside a dash, by a void
    /// dash exit or by ResetJump. Wall jumps do not consult it.
    /// </summary>
    [SerializeField] private bool m_JumpAvailable = true;

    public GameTicks SinceJumpStart {
        get { return m_SinceJumpStart; }
        set { m_SinceJumpStart = value; }
    }
    public bool JumpAvailable {
        get { return m_JumpAvailable; }
        set { m_JumpAvailable = value; }
    }

    /// <summary>
    /// -1 outside a dash. CheckDash sets it to 0, PerformDash adds one per tick, and OnPostDash
    /// returns it to -1.
    /// </summary>
    [SerializeField] private GameTicks m_SinceDashStart = NO_DASH;
    /// <summary>
    /// TakeDash consumes it when a dash starts. RegainDash restores it and also changes Oth's
    /// color.
    /// </summary>
    [SerializeField] private bool m_DashAvailable = true;

    public GameTicks SinceDashStart {
        get { return m_SinceDashStart; }
        set { m_SinceDashStart = value; }
    }
    public bool DashAvailable {
        get { return m_DashAvailable; }
        set { m_DashAvailable = value; }
    }

    /// <summary>
    /// -1 unless the dash is currently inside a void blob. PerformVoidDashingCheck sets it on entry
    /// and counts the ticks spent inside.
    /// </summary>
    [SerializeField] private GameTicks m_SinceVoidDashStart = NO_DASH;

    public GameTicks SinceVoidDashStart {
        get { return m_SinceVoidDashStart; }
        set { m_SinceVoidDashStart = value; }
    }
    /// <summary>
    /// PerformDash uses this to pick the kill layer mask at the end of a blocked dash.
    /// </summary>
    public bool IsVoidDashing() {
        return SinceVoidDashStart != NO_DASH;
    }

    /// <summary>
    /// Picked by CheckJump. WaveDash is a ground jump started with horizontal speed and raises the
    /// X speed cap in CalculateDesiredMove. WallJump applies per-tick force only inside a later
    /// tick window.
    /// </summary>
    [Serializable]
    public enum JumpMode {
        Jump,
        WallJump,
        WaveDash
    }

    public enum MoveType {
        Base,
        Dash
    }

    [SerializeField] private JumpMode m_CurrentJumpMode = JumpMode.Jump;
    /// <summary>
    /// Added to m_Velocity on every tick CheckJump counts as jumping. Each jump start sets it
    /// either straight up or up and away from the wall.
    /// </summary>
    [SerializeField] private Vector2 m_CurrentJumpForceVector = Vector2.zero;

    public JumpMode CurrentJumpMode {
        get { return m_CurrentJumpMode; }
        set { m_CurrentJumpMode = value; }
    }
    public Vector2 CurrentJumpPerTickForceVector {
        get { return m_CurrentJumpForceVector; }
        set { m_CurrentJumpForceVector = value; }
    }

    /// <summary>
    /// CheckDash selects PlattformDash while the create-platform key is held. OnPostDash then adds
    /// a platform from the dash start to the end position.
    /// </summary>
    [Serializable]
    public enum DashMode {
        Dash,
        PlattformDash
    }

    [SerializeField] private DashMode m_CurrentDashMode = DashMode.Dash;

    public DashMode CurrentDashMode {
        get { return m_CurrentDashMode; }
        set { m_CurrentDashMode = value; }
    }


    /// <summary>
    /// Player position when the dash began. Used for the distance limit, for Oth scaling during the
    /// dash, and as one end of the platform segment.
    /// </summary>
    [SerializeField] private Vector2 m_DashStartPosition;

    public Vector2 DashStartPosition {
        get { return m_DashStartPosition; }
        set { m_DashStartPosition = value; }
    }

    [SerializeField] private ParticleHelper m_ParticleHelper = new ParticleHelper();
    /// <summary>
    /// Maps each AnimationParameters value to Animator.StringToHash of its configured name, filled
    /// once in Start. AnimatorSet does nothing while this is still null.
    /// </summary>
    [SerializeField] private Dictionary<AnimationParameters, int> m_AnimatorParameterHashes;
    /// <summary>
    /// Indexed by the int value of ParticleEffects and filled in SetUpParticleSystems.
    /// </summary>
    [SerializeField] private ParticleSystem[] m_PlayerParticleEffectsSystems;

    public ParticleHelper ParticleHelper {
        get { return m_ParticleHelper; }
    }
    /// <summary>
    /// Oth is a companion sprite created in SetUpOth. These fields hold its object, renderer,
    /// particle systems and states.
    /// </summary>
    private GameObject m_OthGameObject;
    private SpriteRenderer m_OthRenderer;
    private OthColorState m_OthColorState;
    private OthMovementState m_OthMovementState;
    private GameObject m_OthParticleSystemGameObject;
    private GameObject m_OthRechargeParticleSystemGameObject;
    private ParticleSystem m_OthParticleSystem;
    private ParticleSystem m_OthRechargeParticleSystem;
    /// <summary>
    /// Base scale from asset data. TickOth multiplies it by a dash-progress curve while dashing, or
    /// by m_OthDashResetScale otherwise.
    /// </summary>
    private float m_OthDefaultScale;
    /// <summary>
    /// 1 at rest. C_AnimateOthOnDashRegain drives it along a curve during the recharge animation
    /// and sets it back to 1 at the end.
    /// </summary>
    private float m_OthDashResetScale;

    /// <summary>
    /// Finds the child AudioSource on first use and caches it. Every sound event here is sent with
    /// its game object as the source.
    /// </summary>
    public GameObject GetSoundObject() {
        if (m_AudioSource == null) {
            m_AudioSource = GetComponentInChildren<AudioSource>();
        }
        return m_AudioSource.gameObject;
    }

    private AudioSource m_AudioSource;
    /// <summary>
    /// Horizontal distance walked since the last footstep sound. Cleared when airborne or on reset.
    /// </summary>
    private float m_GroundStepCounter;

    public CircleCollider2D Collider { get { return m_Collider; } }
    public Rigidbody2D Rigidbody { get { return m_Rigidbody; } }
    public Animator Animator { get { return m_Animator; } }

    /// <summary>
    /// Renderers of collected fallen spirits that follow the player. Created in Start and appended
    /// to by CollectFallenSpirit.
    /// </summary>
    private List<SpriteRenderer> m_KeyRenderers;

    /// <summary>
    /// Shared result buffers for every non-allocating cast. Each cast overwrites them and the hit
    /// counts, so results must be read before the next cast. At most MAX_RACAST_RESULTS hits are
    /// kept.
    /// </summary>
    private RaycastHit2D[] m_RaycastHits = new RaycastHit2D[MAX_RACAST_RESULTS];
    private Collider2D[] m_ColliderResults = new Collider2D[MAX_RACAST_RESULTS];

    // ---------------------------------------------------------------------------
    // Members
    // ---------------------------------------------------------------------------

    private CircleCollider2D m_Collider;
    private Rigidbody2D m_Rigidbody;
    private Animator m_Animator;
    private SpriteRenderer m_SpriteRender;
    private Light2D m_PloLight;
    private Light2D m_OthLight;
    private Material m_Material;
    private const int MAX_RACAST_RESULTS = 8;




    // ---------------------------------------------------------------------------
    // Initialization
    // ---------------------------------------------------------------------------

    public void Start() {
        Input = new PlayerMovementInput();

        m_Collider = GetComponent<CircleCollider2D>();
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();
        // The radius comes from asset data rather than the prefab, so every cast using
        // Collider.radius follows the tuned value.
        m_Collider.radius = playerData.PlayerColliderRadius;

        m_Rigidbody = GetComponent<Rigidbody2D>();
        m_Animator = GetComponent<Animator>();
        m_PloLight = GetComponentInChildren<Light2D>();

        // Hashes, particles and Oth are set up here, before anything can call AnimatorSet,
        // PlayParticleEffect or SetVisible, which all depend on them.
        SetUpAnimationHashes();
        SetUpParticleSystems();
        SetUpOth();

        m_Material = GetComponentInChildren<SpriteRenderer>().material;
        m_SpriteRender = GetComponentInChildren<SpriteRenderer>();

        // Starts in the Default state. NO_JUMP is restated so no jump hold carries into the first
        // tick.
        State = PlayerStateFactory.Create(this, PlayerState.Default);
        SinceJumpStart = NO_JUMP;
        Input.Enable(GameCore.Get().GetInput());
        // Set before SetVisible and any particle play. PlayParticleEffect and StopParticleEffect
        // do nothing until this flag is true, and Reset only touches visibility once it is.
        m_Initialized = true;
        // Visible only during gameplay; otherwise the sprite, the lights and Oth's particles start
        // hidden.
        SetVisible(PlayerManager.Get()._GameState == PlayerManager.GameState.Gameplay);

        // Created last, so TickFallenSpirits and CollectFallenSpirit need Start to have completed.
        m_KeyRenderers = new List<SpriteRenderer>();
    }

    /// <summary>
    /// Unregisters from the same input source that Start enabled.
    /// </summary>
    private void OnDestroy() {
        Input.Disable(GameCore.Get().GetInput());
    }

    // ---------------------------------------------------------------------------
    // Update
    // ---------------------------------------------------------------------------

    public void Tick() {
        // Order matters: input is polled first, then void, ground and wall contacts are sensed.
        // This way the state's Tick sees this tick's input and contacts.
        Input.Poll();

        PerformVoidDashingCheck();
        PerformGroundCheck();
        PerformWallCheck();
        var nextState = State.Tick();

        // On a transition the old state exits before the new one is created and entered, all
        // within the same tick.
        if (nextState.HasValue) {
            State.Exit();
            State = PlayerStateFactory.Create(this, nextState.Value);
            State.Enter();
        }

        if (CheatManager.Get().DrawPlayerInput) {
            Input.DebugDraw();
        }
        // Reset runs after the state has read the one-tick edges such as JumpBegin and DashBegin,
        // so each press is seen only once.
        Input.Reset();

        // Visual follow-up runs after movement, so facing, particles, Oth and spirits use this
        // tick's position.
        UpdateFacing();
        UpdateParticles();
        TickOth();
        TickFallenSpirits();
    }

    /// <summary>
    /// Returns the point straight below the center by radius times the factor. A factor of 1 gives
    /// the bottom of the unscaled circle; smaller values start inside it.
    /// </summary>
    private Vector2 GetPositionAtColliderPercentage(float colliderSizeFactor) {
        return transform.position.xy() - new Vector2(0, Collider.radius * colliderSizeFactor);
    }
    /// <summary>
    /// Tracks whether a dash overlaps a void blob, tested with a circle of 80% radius against
    /// DontCollideDuringDash layers. Outside the Dashing state the counter is cleared. On the first
    /// tick inside, the counter is -1, so the dash effect swaps to the void effect, the enter sound
    /// plays, and the counter becomes 0. Further ticks inside count 1, 2 and so on. The first tick
    /// outside after that runs the exit block and restores -1.
    /// </summary>
    private void PerformVoidDashingCheck() {
        if (State.GetState() != PlayerState.Dashing) {
            SinceVoidDashStart = NO_DASH;
            return;
        }

        var voidCheckResults = Physics2D.OverlapCircle(transform.position.xy(), Collider.radius * 0.8f, (int)CommonLayerMasks.DontCollideDuringDash);
        var isInVoid = voidCheckResults != null;

        if (SinceVoidDashStart != NO_DASH && !isInVoid) {
            // stop dashing 
            GroundNormal = Vector2.up;
            // Leaving a void blob counts as fresh ground. SinceLastGrounded of 0 opens the jump
            // grace window, and JumpAvailable allows a jump right after the exit.
            SinceLastGrounded = 0;
            GroundedSince = NOT_GROUNDED;
            JumpAvailable = true;
            EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_Event_ExitVoidBlob, GetSoundObject()));
            StopParticleEffect(ParticleEffects.VoidDash);
        }


        if (!isInVoid) {
            SinceVoidDashStart = NO_DASH;
            return;
        }

        if (SinceVoidDashStart == NO_DASH) {
            StopParticleEffect(ParticleEffects.Dash);
            PlayParticleEffect(ParticleEffects.VoidDash);
            EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_Event_EnterVoidBlob, GetSoundObject()));
        }

        SinceVoidDashStart++;
    }
    /// <summary>
    /// Casts down from a point inside the collider, first from the center. Only if that misses does
    /// it try left, then right, offset by radius times PlayerGroundAndWallCheckSizeFactor. The
    /// first cast with any hit decides, and its first hit supplies normal and distance. Returns
    /// whether anything was found.
    /// </summary>
    private bool PerformGroundCheck() {
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();
        var groundCheckStartPosition = GetPositionAtColliderPercentage(playerData.GroundDetectionStartAtColliderPercentage);

        // try ground check downawrds
        m_RaycastHitCount = Physics2D.RaycastNonAlloc(groundCheckStartPosition, Vector2.down, m_RaycastHits, playerData.GroundDetectionDistance,
                (int)CommonLayerMasks.CollideDuringBaseMovementNoKill);

        if (m_RaycastHitCount == 0) {
            // try check downwards-left
            m_RaycastHitCount = Physics2D.RaycastNonAlloc(groundCheckStartPosition + Vector2.left * Collider.radius * playerData.PlayerGroundAndWallCheckSizeFactor, Vector2.down, m_RaycastHits, playerData.GroundDetectionDistance,
                    (int)CommonLayerMasks.CollideDuringBaseMovementNoKill);
        }

        if (m_RaycastHitCount == 0) {
            // try check downwards-right
            m_RaycastHitCount = Physics2D.RaycastNonAlloc(groundCheckStartPosition + Vector2.right * Collider.radius * playerData.PlayerGroundAndWallCheckSizeFactor, Vector2.down, m_RaycastHits, playerData.GroundDetectionDistance,
                    (int)CommonLayerMasks.CollideDuringBaseMovementNoKill);
        }


        var isGrounded = m_RaycastHitCount != 0;

        if (isGrounded) {
            // Back from being airborne?
            if (SinceLastGrounded != 0) {
                // The landing effect fires only on the first grounded tick after at least one
                // airborne tick.
                PlayParticleEffect(ParticleEffects.Landing);
            }

            GroundNormal = m_RaycastHits[0].normal;
            SinceLastGrounded = 0;
            // From NOT_GROUNDED (-1) the first grounded tick gives 0. After five consecutive
            // grounded ticks the count is 4, and the Grounded flag below turns on.
            GroundedSince += 1;
            // The detection range finds ground; only the shorter contact range counts as standing
            // on it.
            HasGroundContact = m_RaycastHits[0].distance < playerData.GroundContactDetectionDistance;

            // Skipped while a dash is in progress, so landing mid-dash refunds neither jump nor
            // dash.
            if (HasGroundContact && SinceDashStart == NO_DASH) {
                if (!DashAvailable && PlayerManager.Get().RegainDashOnGroundContact) {
                    RegainDash(RegainDashContext.Default, playerParticleEffect: true);
                }
                JumpAvailable = true;
            }

        } else {
            // Airborne: the normal is flat, ticks are counted for the jump grace window, and the
            // footstep distance starts over.
            GroundNormal = Vector2.up;
            SinceLastGrounded += 1;
            GroundedSince = NOT_GROUNDED;
            HasGroundContact = false;
            m_GroundStepCounter = 0;
        }

        if (CheatManager.Get().DrawPlayerGroundCheck) {
            DebugDrawingInterface.DrawPersistentSSText(SinceLastGrounded < playerData.JumpGraceTicks ? "Can Jump" : "",
                position: new Vector2(5, Screen.height - 25),
                color: Color.white,
                tickCount: PlayerManager.Get().GetDebugDrawTickCountForPlayer(),
                fontSize: 11);

            DebugDrawingInterface.DrawPersistentArrow(
                start: groundCheckStartPosition,
                end: groundCheckStartPosition + (Vector2.down * playerData.GroundDetectionDistance),
                color: isGrounded ? Color.red : Color.white,
                tickCount: PlayerManager.Get().GetDebugDrawTickCountForPlayer(),
                lineLength: 0.1f,
                angle: 20);

            DebugDrawingInterface.DrawPersistentPointBox(
                middle: groundCheckStartPosition,
                size: 0.01f,
                color: Color.black,
                tickCount: PlayerManager.Get().GetDebugDrawTickCountForPlayer());
        }

        // Requires GroundedSince above 3, so brief touches do not switch the animator to grounded.
        AnimatorSet(AnimationParameters.Bool_Grounded, GroundedSince > 3);

        return isGrounded;
    }

    /// <summary>
    /// Box-casts left and right from the collider center, up to radius plus MaxWallDistanceForJump,
    /// with a square of side radius times PlayerGroundAndWallCheckSizeFactor. Triggers are ignored,
    /// as are hits whose normal differs from the facing-back direction by more than
    /// MaxWallAngleDeg. Of the rest, the left side keeps the hit with the greatest x and the right
    /// side the hit with the smallest x, which is the wall nearest the player.
    /// </summary>
    private void PerformWallCheck() {
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();

        ContactInfo.Reset();

        Vector2 middle = m_Collider.transform.position.xy() + m_Collider.offset;
        var distance = m_Collider.radius + playerData.MaxWallDistanceForJump;

        m_RaycastHitCount = Physics2D.BoxCastNonAlloc(middle, Vector2.one * Collider.radius * playerData.PlayerGroundAndWallCheckSizeFactor, 0, Vector2.left, m_RaycastHits, distance,
                 (int)CommonLayerMasks.CollideDuringBaseMovementNoKill);
        for (int i = 0; i < m_RaycastHitCount; i++) {
            if (m_RaycastHits[i].collider.isTrigger) continue;
            if (Vector2.Angle(m_RaycastHits[i].normal, Vector2.right) > playerData.MaxWallAngleDeg) continue;

            if (!ContactInfo.ClosestContactLeftPosition.HasValue) {
                ContactInfo.ClosestContactLeftPosition = m_RaycastHits[i].point;
                ContactInfo.ClosestContactLeftNormal = m_RaycastHits[i].normal;
            } else if (ContactInfo.ClosestContactLeftPosition.Value.x < m_RaycastHits[i].point.x) {
                ContactInfo.ClosestContactLeftPosition = m_RaycastHits[i].point;
                ContactInfo.ClosestContactLeftNormal = m_RaycastHits[i].normal;
            }
        }

        // This second cast reuses the hit buffer, which is why the left results were copied into
        // ContactInfo first.
        m_RaycastHitCount = Physics2D.BoxCastNonAlloc(middle, Vector2.one * Collider.radius * playerData.PlayerGroundAndWallCheckSizeFactor, 0, Vector2.right, m_RaycastHits, distance,
               (int)CommonLayerMasks.CollideDuringBaseMovementNoKill);
        for (int i = 0; i < m_RaycastHitCount; i++) {
            if (m_RaycastHits[i].collider.isTrigger) continue;
            if (Vector2.Angle(m_RaycastHits[i].normal, Vector2.left) > playerData.MaxWallAngleDeg) continue;

            if (!ContactInfo.ClosestContactRightPosition.HasValue) {
                ContactInfo.ClosestContactRightPosition = m_RaycastHits[i].point;
                ContactInfo.ClosestContactRightNormal = m_RaycastHits[i].normal;
            } else if (ContactInfo.ClosestContactRightPosition.Value.x > m_RaycastHits[i].point.x) {
                ContactInfo.ClosestContactRightPosition = m_RaycastHits[i].point;
                ContactInfo.ClosestContactRightNormal = m_RaycastHits[i].normal;
            }
        }

        AnimatorSet(AnimationParameters.Bool_WallContact, ContactInfo.HasAnyContact());

        if (CheatManager.Get().DrawPlayerWallJumpCheck) {
            if (ContactInfo.ClosestContactLeftPosition.HasValue) {
                var middlePosition = ContactInfo.ClosestContactLeftPosition.Value.To3D_Z(0);
                DebugDrawingInterface.DrawPersistentPointBox(middlePosition, 0.05f, Color.blue, PlayerManager.Get().GetDebugDrawTickCountForPlayer());
                DebugDrawingInterface.DrawPersistentArrow(middlePosition, middlePosition + m_ContactInfo.ClosestContactLeftNormal.Value.To3D_Z(0) * 0.3f, Color.blue, PlayerManager.Get().GetDebugDrawTickCountForPlayer(), 0.15f, 30);
            }
            if (ContactInfo.ClosestContactRightPosition.HasValue) {
                var middlePosition = ContactInfo.ClosestContactRightPosition.Value.To3D_Z(0);
                DebugDrawingInterface.DrawPersistentPointBox(middlePosition, 0.05f, Color.yellow, PlayerManager.Get().GetDebugDrawTickCountForPlayer());
                DebugDrawingInterface.DrawPersistentArrow(middlePosition, middlePosition + m_ContactInfo.ClosestContactRightNormal.Value.To3D_Z(0) * 0.3f, Color.yellow, PlayerManager.Get().GetDebugDrawTickCountForPlayer(), 0.15f, 30);
            }
        }
    }

    /// <summary>
    /// Adds one tick of gravity to vertical velocity. Near the top of a jump, when 0 &lt; |vy|
    /// &lt;= JumpTipVerticalSpeedThresholdMax, gravity is scaled by (1 + |vy| / threshold) *
    /// JumpTipGravityModifier. For example, with threshold 2 and |vy| 1 the factor is 1.5 times the
    /// modifier. A speed of exactly zero, or above the threshold, gets plain gravity.
    /// </summary>
    public void ApplyGravity() {
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();
        var gravity = playerData.Gravity;
        var absVelocity = Mathf.Abs(m_Velocity.y);
        if (absVelocity <= playerData.JumpTipVerticalSpeedThresholdMax && absVelocity > 0.0001f) {
            var gravityScale = (1f + Mathf.InverseLerp(0, playerData.JumpTipVerticalSpeedThresholdMax, Mathf.Abs(m_Velocity.y))) * playerData.JumpTipGravityModifier;
            gravity *= gravityScale;
        }

        m_Velocity.y += gravity;
    }

    /// <summary>
    /// Damps horizontal velocity once per tick by lerping toward 0; speeds at or below 0.0001 snap
    /// to 0. During the first ResetXVelocityAfterTicksOnGround grounded ticks nothing is damped, so
    /// landing momentum survives briefly. After that, grounded drag is PlayerDragXWhenGroundedABit.
    /// In the air, counter-move drag applies when stick and velocity signs disagree, plain drag
    /// otherwise. Example: drag 0.2 turns vx 10 into 8.
    /// </summary>
    public void ApplyResistance() {
        if (Mathf.Abs(m_Velocity.x) > 0.0001f) {
            var playerData = AssetManager.GetAssetData<AssetDataPlayer>();
            if (SinceLastGrounded == 0 && GroundedSince <= playerData.ResetXVelocityAfterTicksOnGround) {
                return;
            }

            if (SinceLastGrounded == 0) {
                m_Velocity.x = Mathf.Lerp(m_Velocity.x, 0, playerData.PlayerDragXWhenGroundedABit);
            } else {
                bool isCounterMoving = !(Input.StickDirection.x > 0 == m_Velocity.x > 0);
                m_Velocity.x = Mathf.Lerp(m_Velocity.x, 0, isCounterMoving ? playerData.PlayerDragXWhenCounterMoveInput : playerData.PlayerDragX);
            }
        } else {
            m_Velocity.x = 0;
        }

    }

    /// <summary>
    /// Handles jump starts and held jumps for one tick. Returns true only on a tick where a ground
    /// or wall jump starts, and returns false without effect when player input is blocked. Ground
    /// jumps need the grace window, JumpAvailable and no held jump; wall jumps need a wall contact
    /// outside the grace window. While the button stays down, SinceJumpStart counts up and per-tick
    /// force is added within each mode's window.
    /// </summary>
    public bool CheckJump(bool currentlyDashing) {
        if (!PlayerManager.Get().AcceptPlayerInput) return false;

        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();
        var wasJumping = SinceJumpStart != NO_JUMP;
        bool isJumping = false;
        // Coyote window: with JumpGraceTicks 5, a jump pressed 3 ticks after leaving an edge still
        // counts as a ground jump.
        bool isGroundedJump = SinceLastGrounded <= playerData.JumpGraceTicks;


        // Requiring !wasJumping means the previous jump must be released (JumpEnd resets the
        // counter) before a new ground jump can start.
        bool startedJumpFromGround = !currentlyDashing && Input.JumpBegin && !wasJumping && isGroundedJump && JumpAvailable;
        if (startedJumpFromGround) {
            JumpAvailable = false;
            m_Velocity.y = 0; // Set to 0 instead so the boost always feels the same 
            m_Velocity.y += playerData.JumpInitialForceY;
            SinceJumpStart = 0;
            isJumping = true;

            CurrentJumpPerTickForceVector = Vector2.up * playerData.JumpPerTickForceY;


            // Any horizontal speed above 0.05 turns the jump into a wave dash, replacing vx with
            // JumpForceXWaveDash in the same direction.
            bool isWaveDash = Mathf.Abs(m_Velocity.x) > 0.05f;
            if (isWaveDash) {
                m_Velocity.x = Mathf.Sign(m_Velocity.x) * playerData.JumpForceXWaveDash;
            }

            CurrentJumpMode = isWaveDash ? JumpMode.WaveDash : JumpMode.Jump;

            EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_Jump, GetSoundObject()));
            PlayParticleEffect(ParticleEffects.Jump);
        }


        // Excluding isGroundedJump keeps a press near the ground from becoming a wall jump, even
        // when the ground jump was refused.
        bool startedWallJump = !startedJumpFromGround && !isGroundedJump && Input.JumpBegin && ContactInfo.HasAnyContact();
        if (startedWallJump) {
            // During a dash, upward speed is kept rather than cleared, then the dash-specific wall
            // jump force is added.
            m_Velocity.y = currentlyDashing ? Mathf.Max(m_Velocity.y, 0) : 0; // Set to 0 instead so the boost always feels the same 
            m_Velocity.y += currentlyDashing ? playerData.WallJumpInitialForceYDuringDash : playerData.WallJumpInitialForceY;
            isJumping = true;

            SinceJumpStart = 0;

            CurrentJumpMode = JumpMode.WallJump;

            // A wall on the left pushes right, otherwise the push goes left. When walls touch both
            // sides, the left one wins.
            if (ContactInfo.ClosestContactLeftPosition.HasValue) {
                CurrentJumpPerTickForceVector = Vector2.up * playerData.WallJumpPerTickForceY + Vector2.right * playerData.WallJumpPerTickForceX;
                m_Velocity.x += currentlyDashing ? playerData.WallJumpInitialForceXDuringDash : playerData.WallJumpInitialForceX;
            } else {
                CurrentJumpPerTickForceVector = Vector2.up * playerData.WallJumpPerTickForceY + Vector2.left * playerData.WallJumpPerTickForceX;
                m_Velocity.x -= currentlyDashing ? playerData.WallJumpInitialForceXDuringDash : playerData.WallJumpInitialForceX;
            }

            EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_Jump, GetSoundObject()));
            PlayParticleEffect(ParticleEffects.WallJump);
            AnimatorSet(AnimationParameters.Trigger_WallJump);
        }

        // This uses wasJumping, so on the tick a jump starts the counter stays 0 and the force
        // comes through isJumping from the start branch. Ground and wave-dash jumps get force on
        // ticks 1 to JumpMaxTicks of the hold. Wall jumps get it only from
        // WallJumpMinBonusSpeedTicks to WallJumpMaxTicks, for example ticks 3 to 8 when those are
        // 3 and 8.
        if (Input.JumpKeyPressed && wasJumping) {
            SinceJumpStart += 1;
            if (CurrentJumpMode == JumpMode.Jump || CurrentJumpMode == JumpMode.WaveDash ? (SinceJumpStart <= playerData.JumpMaxTicks) : (SinceJumpStart >= playerData.WallJumpMinBonusSpeedTicks && SinceJumpStart <= playerData.WallJumpMaxTicks)) {
                isJumping = true;
            }
        }

        // Releasing returns the counter to NO_JUMP, which ends the per-tick force and allows the
        // next ground jump.
        if (Input.JumpEnd && wasJumping) {
            SinceJumpStart = NO_JUMP;
        }


        // The per-tick force lands in velocity here, on top of any initial impulse added this
        // tick.
        if (isJumping) {
            m_Velocity += CurrentJumpPerTickForceVector;

            if (CheatManager.Get().DrawPlayerJumpNumbers) {
                Color color = Color.yellow;
                if (startedJumpFromGround) {
                    color = Color.white;
                } else if (startedWallJump) {
                    color = currentlyDashing ? Color.blue : Color.white;
                }
                DebugDrawingInterface.DrawPersistentWSText(m_SinceJumpStart.ToString(), transform.position, color, DEBUG_PERSISTENT_TICK_COUNT);
            }
        }

        return startedJumpFromGround || startedWallJump;
    }

    /// <summary>
    /// Compares squared lengths to avoid a square root. With DashMaxDistance 3, the dash ends once
    /// the squared offset from DashStartPosition reaches 9.
    /// </summary>
    public bool CheckDashEndToDistance() {
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();

        var currentDistanceVector = transform.position.xy() - DashStartPosition;
        return currentDistanceVector.SqrMagnitude() >= playerData.DashMaxDistance * playerData.DashMaxDistance;
    }

    /// <summary>
    /// Starts a dash when a press, an available charge and no running dash coincide, and returns
    /// PlayerState.Dashing; otherwise returns null. The direction snaps to one of eight 45-degree
    /// steps, and velocity becomes DashSpeed along it. The charge is consumed, the start point
    /// recorded, and the sound, effect, Oth color and camera trauma are applied.
    /// </summary>
    public PlayerState? CheckDash() {
        if (!PlayerManager.Get().AcceptPlayerInput) return null;

        if (!Input.DashBegin) return null;
        if (!DashAvailable) return null;
        if (SinceDashStart != NO_DASH) {
            Debug.LogWarning("Check for dashing while already dashing?!");
            return null;
        }

        // A stick deflection at or below about 0.32 (0.1 squared) is too small to aim with, so the
        // dash goes the way the player faces.
        bool dashDirectionInvalid = Input.StickDirection.sqrMagnitude <= 0.1f;

        // -> Use current direction if input is close to 0 ("dash into the aether")
        var validDashDirection = Input.StickDirection;
        if (dashDirectionInvalid) {
            validDashDirection = FacingX >= 0 ? Vector2.right : Vector2.left;
        }

        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();

        // SignedAngle from the direction to right is the negated direction angle, hence the minus
        // on the sine below. Stick up gives -90 and the vector (cos -90°, -sin -90°) = (0, 1).
        // Stick down-right gives +45 and (0.71, -0.71).
        float roundedDegrees = Mathf.Round(Vector2.SignedAngle(validDashDirection, Vector2.right) / 45) * 45;
        var straightAngleVector = new Vector2(
            Mathf.Cos(roundedDegrees / 180 * Mathf.PI),
            -Mathf.Sin(roundedDegrees / 180 * Mathf.PI));

        m_Velocity = straightAngleVector * playerData.DashSpeed;
        CurrentDashMode = Input.CreatePlatformKeyPressed ? DashMode.PlattformDash : DashMode.Dash;
        DashStartPosition = transform.position.xy();
        // TakeDash sets SinceDashStart to NO_DASH, so the start counter must be written after it.
        TakeDash();
        SinceDashStart = 0;

        // Send anim parameters
        int animationDirection = Mathf.Abs((int)((roundedDegrees + 180 + 90) % 360) / 45 - 4);
        AnimatorSet(AnimationParameters.Int_DashDirection, animationDirection);

        EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_Dash, GetSoundObject()));

        PlayParticleEffect(ParticleEffects.Dash);
        SetOthColorStateImmediate(OthColorState.UsedUp);
        var cameraData = AssetManager.GetAssetData<AssetDataCamera>();
        CameraManager.Get().AddTrauma(cameraData.TraumaOnDash);

        return PlayerState.Dashing;
    }

    /// <summary>
    /// Turns velocity plus stick input into this tick's displacement; velocity itself is not
    /// changed. The stick's x adds MovementFactorX times a signed 0-to-1 ramp between
    /// MovementThreshholdXMin and Max. Pushing down past the fast-fall threshold adds extra
    /// downward force. Sliding down a wall while pushing into it adds
    /// MovementMalusYForceSlowWallFall back upward. X is clamped to the mode's max speed and Y to
    /// the fall and rise limits before the extra Y force is added.
    /// </summary>
    public Vector2 CalculateDesiredMove() {
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();
        // Without input, velocity passes through with only Y clamped, and without the time scaling
        // at the end.
        if (!PlayerManager.Get().AcceptPlayerInput) {
            var trashMove = m_Velocity;
            trashMove.y = Mathf.Clamp(m_Velocity.y, -playerData.MaxSpeedYFalling, playerData.MaxSpeedY);
            return trashMove;
        }

        // Example: thresholds 0.2 and 0.8 with stick x -0.5 give InverseLerp 0.5 and sign -1, so
        // -0.5 times MovementFactorX.
        var normalization = Mathf.InverseLerp(playerData.MovementThreshholdXMin, playerData.MovementThreshholdXMax, Mathf.Abs(Input.StickDirection.x)) *
            Mathf.Sign(Input.StickDirection.x);
        var designerStickControlledVelocity = new Vector2(normalization, 0) * playerData.MovementFactorX;

        var desiredMove = m_Velocity + designerStickControlledVelocity; // Add Input to move

        // Calculate additionals
        var yForce = 0f;
        if (Input.StickDirection.y < -playerData.MovementFastFallThreshholdYMin) {
            yForce = Mathf.Min(0, Input.StickDirection.y) * playerData.MovementBonusYForceFastFall;
        }

        if (desiredMove.y < -playerData.MovementSlowWallFallDownSpeedYTreshholdMin) {
            // Inside this branch -desiredMove.y exceeds the malus, so the Min below always yields
            // the full malus.
            if (desiredMove.y < -playerData.MovementMalusYForceSlowWallFall) {
                var alternateConditionMet =
                    (ContactInfo.ClosestContactLeftPosition.HasValue && Input.StickDirection.x < -playerData.MovementSlowWallFallInputTreshholdMin) ||
                    (ContactInfo.ClosestContactRightPosition.HasValue && Input.StickDirection.x > playerData.MovementSlowWallFallInputTreshholdMin);

                if (alternateConditionMet) {
                    float slowFallVelocitySupport = Math.Min(-desiredMove.y, playerData.MovementMalusYForceSlowWallFall);
                    yForce += slowFallVelocitySupport;
                }

            }
        }

        // Clamp and apply
        float maxSpeedX = CurrentJumpMode == JumpMode.WaveDash ? playerData.MaxSpeedXWaveDash : playerData.MaxSpeedX;
        desiredMove.x = Mathf.Clamp(desiredMove.x, -maxSpeedX, maxSpeedX);
        desiredMove.y = Mathf.Clamp(desiredMove.y, -playerData.MaxSpeedYFalling, playerData.MaxSpeedY) + yForce;
        // Scales per-tick speed by fixed step times tick rate. For example, a 0.02 s step with 50
        // ticks per second leaves it unchanged.
        desiredMove = desiredMove * Time.fixedDeltaTime * GameTicks.TICKS_PER_SECOND;

        return desiredMove;
    }

    #region Colission

    /// <summary>
    /// Shared hit counts for the result buffers, overwritten by each cast.
    /// </summary>
    private int m_RaycastHitCount = 0;
    private int m_ColliderResultCount = 0;

    /// <summary>
    /// Moves the player by desiredMove while sliding along obstacles. A circle cast finds the first
    /// blocking surface. The move is split into a part along that surface's inward normal and a
    /// part along the surface; with no hit, the split is along and across the move direction. Each
    /// nonzero part is ray-cast in turn, the second starting where the first ended, and stopped one
    /// scaled radius short of any hit. A hit on a KillDuringBaseMovement layer calls Die and
    /// returns without moving.
    /// </summary>
    public void PerformMove(Vector2 desiredMove) {

        var scalarTolerance = 0.01f;
        var vectorTolerance = 0.1f;

        var middle = GetPositionAtColliderPercentage(1);

        float distance = desiredMove.magnitude;
        float upDistance = Mathf.Abs(desiredMove.magnitude + Collider.radius * transform.localScale.x);


        #region Colission Check
        m_RaycastHitCount = Physics2D.CircleCastNonAlloc(transform.position, Collider.radius, desiredMove, m_RaycastHits, distance, (int)CommonLayerMasks.CollideDuringBaseMovement);
        var normal = desiredMove.normalized;
        var perpendicular = Vector2.Perpendicular(desiredMove.normalized);

        // Upward moves pass isUpMovement, so platforms are ignored on the way up.
        var firstValidColliderIndex = GetFirstValidCollider(m_RaycastHits, m_RaycastHitCount, desiredMove.y > scalarTolerance);
        if (firstValidColliderIndex.HasValue) {
            normal = -m_RaycastHits[firstValidColliderIndex.Value].normal.normalized;
            perpendicular = Vector2.Perpendicular(normal);
        }

        if (CheatManager.Get().DrawPlayerCollisionCheck) {
            DebugDrawingInterface.DrawPersistentPointBox(middle.To3D_Z(-0.5f), 0.02f, Color.magenta.WithAlpha(0.3f), PlayerManager.Get().GetDebugDrawTickCountForPlayer());
            DebugDrawingInterface.DrawPersistentCircleXY(transform.position.xy().To3D_Z(-0.5f), Collider.radius, Color.white.WithAlpha(0.3f), PlayerManager.Get().GetDebugDrawTickCountForPlayer());
            DebugDrawingInterface.DrawPersistentRay(middle.To3D_Z(-0.5f), desiredMove * upDistance, Color.magenta.WithAlpha(0.9f) * 0.6f, authorativeTickTillForceRemoval: PlayerManager.Get().GetDebugDrawTickCountForPlayer());
            DebugDrawingInterface.DrawPersistentRay(middle.To3D_Z(-0.5f), normal * distance, Color.blue.WithAlpha(0.7f) * 0.5f, authorativeTickTillForceRemoval: PlayerManager.Get().GetDebugDrawTickCountForPlayer());
            DebugDrawingInterface.DrawPersistentPointBox((middle + normal * distance).To3D_Z(-0.5f), 0.01f, Color.blue.WithAlpha(0.3f), PlayerManager.Get().GetDebugDrawTickCountForPlayer());
            DebugDrawingInterface.DrawPersistentRay(middle.To3D_Z(-0.5f), perpendicular * distance, Color.blue.WithAlpha(0.5f) * 0.2f, authorativeTickTillForceRemoval: PlayerManager.Get().GetDebugDrawTickCountForPlayer());
            DebugDrawingInterface.DrawPersistentPointBox((middle + perpendicular * distance).To3D_Z(-0.5f), 0.01f, Color.blue.WithAlpha(0.3f), PlayerManager.Get().GetDebugDrawTickCountForPlayer());
        }

        // Without a hit the normal is the move direction, so the perpendicular part is about zero
        // and only one cast runs below.
        var normalShift = normal * Vector2.Dot(desiredMove, normal);
        var perpendicularShift = perpendicular * Vector2.Dot(desiredMove, perpendicular);
        if (CheatManager.Get().DrawPlayerCollisionCheck) {
            DebugDrawingInterface.DrawPersistentRay(middle, normalShift, Color.green.WithAlpha(0.8f), authorativeTickTillForceRemoval: PlayerManager.Get().GetDebugDrawTickCountForPlayer());
            DebugDrawingInterface.DrawPersistentRay(middle, perpendicularShift, Color.red.WithAlpha(0.8f), authorativeTickTillForceRemoval: PlayerManager.Get().GetDebugDrawTickCountForPlayer());
            DebugDrawingInterface.DrawPersistentPointBox(middle + normalShift, 0.01f, Color.green.WithAlpha(0.3f), PlayerManager.Get().GetDebugDrawTickCountForPlayer());
            DebugDrawingInterface.DrawPersistentPointBox(middle + perpendicularShift, 0.01f, Color.red.WithAlpha(0.3f), PlayerManager.Get().GetDebugDrawTickCountForPlayer());
        }

        Vector2 targetShift = transform.position;
        // A part with both components within 0.01 is skipped entirely, leaving the target
        // unchanged.
        if ((Mathf.Abs(normalShift.x) > scalarTolerance || Mathf.Abs(normalShift.y) > scalarTolerance)) {
            var targetShiftNormal = targetShift + normalShift;

            m_RaycastHitCount = Physics2D.RaycastNonAlloc(targetShift, normalShift, m_RaycastHits, upDistance, (int)CommonLayerMasks.CollideDuringBaseMovement);

            firstValidColliderIndex = GetFirstValidCollider(m_RaycastHits, m_RaycastHitCount, normalShift.y > scalarTolerance);
            if (firstValidColliderIndex.HasValue) {

                if (((int)CommonLayerMasks.KillDuringBaseMovement & (1 << m_RaycastHits[firstValidColliderIndex.Value].collider.gameObject.layer)) != 0) {
                    Die();
                    return;
                }

                // The new target sits one scaled collider radius back from the hit point, along
                // the part's direction.
                targetShiftNormal = m_RaycastHits[firstValidColliderIndex.Value].point + -normalShift.normalized * (Collider.radius * transform.localScale.x);

                if (CheatManager.Get().DrawPlayerCollisionCheck) {
                    DebugDrawingInterface.DrawPersistentCircleXY(m_RaycastHits[firstValidColliderIndex.Value].point, Collider.radius, Color.green.WithAlpha(0.3f), PlayerManager.Get().GetDebugDrawTickCountForPlayer());
                    DebugDrawingInterface.DrawPersistentCircleXY(targetShiftNormal, Collider.radius, Color.green.WithAlpha(0.1f), PlayerManager.Get().GetDebugDrawTickCountForPlayer());
                }

                // Only the dominant axis of the blocked part loses its velocity. A mostly
                // horizontal block clears vx and keeps the falling speed.
                if (Mathf.Abs(normalShift.x) > Mathf.Abs(normalShift.y)) {
                    m_Velocity.x = 0;
                } else {
                    m_Velocity.y = 0;
                }
            }


            if (CheatManager.Get().DrawPlayerCollisionCheck) {
                DebugDrawingInterface.DrawPersistentRay(middle, targetShiftNormal - targetShift, Color.green.WithAlpha(firstValidColliderIndex.HasValue ? 0.8f : 0.2f), DEBUG_PERSISTENT_TICK_COUNT);
                DebugDrawingInterface.DrawPersistentPointBox(middle + (targetShiftNormal - targetShift), 0.02f, Color.green.WithAlpha(firstValidColliderIndex.HasValue ? 0.8f : 0.2f), DEBUG_PERSISTENT_TICK_COUNT);
            }

            targetShift = targetShiftNormal;
        }

        if ((Mathf.Abs(perpendicularShift.x) > scalarTolerance || Mathf.Abs(perpendicularShift.y) > scalarTolerance)) {
            var targetShiftPerpendicular = targetShift + perpendicularShift;

            m_RaycastHitCount = Physics2D.RaycastNonAlloc(targetShift, perpendicularShift, m_RaycastHits, upDistance, (int)CommonLayerMasks.CollideDuringBaseMovement);
            firstValidColliderIndex = GetFirstValidCollider(m_RaycastHits, m_RaycastHitCount, perpendicularShift.y > scalarTolerance);
            if (firstValidColliderIndex.HasValue) {

                if (((int)CommonLayerMasks.KillDuringBaseMovement & (1 << m_RaycastHits[firstValidColliderIndex.Value].collider.gameObject.layer)) != 0) {
                    Die();
                    return;
                }

                if (CheatManager.Get().DrawPlayerCollisionCheck) {
                    DebugDrawingInterface.DrawPersistentCircleXY(m_RaycastHits[firstValidColliderIndex.Value].point, Collider.radius, Color.red.WithAlpha(0.3f), PlayerManager.Get().GetDebugDrawTickCountForPlayer());
                    DebugDrawingInterface.DrawPersistentCircleXY(targetShiftPerpendicular, Collider.radius, Color.red.WithAlpha(0.1f), PlayerManager.Get().GetDebugDrawTickCountForPlayer());
                }
                targetShiftPerpendicular = m_RaycastHits[firstValidColliderIndex.Value].point + -perpendicularShift.normalized * (Collider.radius * transform.localScale.x);

                if (Mathf.Abs(perpendicularShift.x) > Mathf.Abs(perpendicularShift.y)) {
                    m_Velocity.x = 0;
                } else {
                    m_Velocity.y = 0;
                }
            }


            if (CheatManager.Get().DrawPlayerCollisionCheck) {
                DebugDrawingInterface.DrawPersistentRay(middle, targetShiftPerpendicular - targetShift, Color.red.WithAlpha(firstValidColliderIndex.HasValue ? 0.8f : 0.2f), DEBUG_PERSISTENT_TICK_COUNT);
                DebugDrawingInterface.DrawPersistentPointBox(middle + (targetShiftPerpendicular - targetShift), 0.02f, Color.red.WithAlpha(firstValidColliderIndex.HasValue ? 0.8f : 0.2f), DEBUG_PERSISTENT_TICK_COUNT);
            }

            targetShift = targetShiftPerpendicular;
        }
        #endregion

        if (!CheatManager.Get().FreezePlayer) {
            var playerData = AssetManager.GetAssetData<AssetDataPlayer>();

            #region Shift Anims and Particles
            if (targetShift != transform.position.xz()) {
                if (CheatManager.Get().DrawPlayerMovementTrail) {
                    DebugDrawingInterface.DrawPersistentLine(transform.position, targetShift.To3D_Z(0), Color.white.WithAlpha(0.4f), DEBUG_PERSISTENT_TICK_COUNT);
                }
                var shiftedDiff = targetShift - transform.position.xy();

                // Shifts of 0.1 or less on both axes leave facing and the smoothed direction
                // unchanged, so small jitter does not flip the sprite.
                if (Mathf.Abs(shiftedDiff.x) > vectorTolerance || Mathf.Abs(shiftedDiff.y) > vectorTolerance) {
                    var cameraData = AssetManager.GetAssetData<AssetDataCamera>();
                    // Example: with MaxSpeedX 0.2, a shift of 0.1 to the right maps to FacingX
                    // 0.5.
                    m_FacingX = shiftedDiff.x.Remap(-playerData.MaxSpeedX, playerData.MaxSpeedX, -1, 1);
                    m_SmoothMovingDirection = Vector2.Lerp(m_SmoothMovingDirection, shiftedDiff, cameraData.Smoothness2 * Time.fixedDeltaTime);
                }

                // Scaled by 1000, so a shift of 0.005 units sets Speed to 5.
                AnimatorSet(AnimationParameters.Float_Speed, Mathf.Abs(shiftedDiff.x) * 1000);
                AnimatorSet(AnimationParameters.Bool_Rising, shiftedDiff.y >= playerData.AnimationSignificantVerticalMove && !HasGroundContact);
                AnimatorSet(AnimationParameters.Bool_Falling, shiftedDiff.y <= -playerData.AnimationSignificantVerticalMove && !HasGroundContact);

                // Footsteps: horizontal distance walked while grounded accumulates. Each time it
                // passes StepSoundDistance, a randomized step length is subtracted and a sound
                // fires. With distance 1 and variation 0.2, a counter of 1.05 drops to somewhere
                // between -0.15 and 0.25.
                if (GroundedSince != NOT_GROUNDED) {
                    m_GroundStepCounter += Mathf.Abs(shiftedDiff.x);
                    if (m_GroundStepCounter > playerData.StepSoundDistance) {
                        m_GroundStepCounter -= playerData.StepSoundDistance + UnityEngine.Random.Range(-playerData.StepSoundDistanceVariation, playerData.StepSoundDistanceVariation);
                        EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_Footstep, GetSoundObject()));
                    }
                }
                #endregion

                // MovePosition takes effect on the next physics step; reset plants are checked
                // from the current position.
                Rigidbody.MovePosition(targetShift);

                CheckResetPlant();
            }

            // Smoothed facing trails FacingX at OthFacingLerpFactor per second and is used to
            // place Oth and the spirits.
            m_SmoothFacingX = Mathf.Lerp(m_SmoothFacingX, m_FacingX, playerData.OthFacingLerpFactor * Time.fixedDeltaTime);
        }
    }

    /// <summary>
    /// Resets the movement animation flags, hides the player, plays the death effects, raises
    /// PlayerDeathEvent and briefly freezes physics. It does not reset position or state itself.
    /// </summary>
    private void Die() {
        AnimatorSet(AnimationParameters.Float_Speed, 0);
        AnimatorSet(AnimationParameters.Bool_Falling, false); //cut me off from falling when I still am in the void
        AnimatorSet(AnimationParameters.Bool_Rising, false);
        AnimatorSet(AnimationParameters.Bool_Grounded, true);
        SetVisible(false);
        PlayParticleEffect(ParticleEffects.Death);
        EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_Death, GetSoundObject()));
        EventManager.Get().FireEvent(new PlayerDeathEvent());
        StartCoroutine(C_DieLockPlayerControls());
    }


    /// <summary>
    /// Pauses the physics simulation for 0.075 s of real time, so the pause is unaffected by time
    /// scale.
    /// </summary>
    IEnumerator C_DieLockPlayerControls() {
        PhysicsManager.Get().SetPhysicsSimulationPaused(true);
        yield return new WaitForSecondsRealtime(0.075f);
        PhysicsManager.Get().SetPhysicsSimulationPaused(false);
    }

    /// <summary>
    /// Advances a dash by one tick, using velocity as the displacement. If the circle cast against
    /// dash colliders finds nothing, the player moves the full step, pops every blob along the
    /// path, checks reset plants and returns false. Otherwise the player stops where the circle
    /// first touches, dies if that spot overlaps a kill layer, and returns true.
    /// </summary>
    public bool PerformDash() {
        SinceDashStart += 1;

        #region Colission Check
        Vector2 desiredMove = m_Velocity;

        var distance = desiredMove.magnitude;

        //CircleCast!
        m_RaycastHitCount = Physics2D.CircleCastNonAlloc(transform.position, Collider.radius, desiredMove, m_RaycastHits, distance, (int)CommonLayerMasks.CollideDuringDashMovement);
        // isUpMovement is always true here, so platforms never block a dash in any direction.
        var firstValidColliderIndex = GetFirstValidCollider(m_RaycastHits, m_RaycastHitCount, isUpMovement: true);

        var colissionDetected = firstValidColliderIndex.HasValue;

        Vector2 targetShift = transform.position.xy() + desiredMove;
        #endregion

        if (!colissionDetected) {
            if (CheatManager.Get().DrawPlayerMovementTrail) {
                DebugDrawingInterface.DrawPersistentLine(transform.position, targetShift.To3D_Z(0), Color.gray.WithAlpha(0.4f), DEBUG_PERSISTENT_TICK_COUNT);
            }

            Rigidbody.MovePosition(targetShift);

            #region Kill Spikes
            // Cast from the pre-move position along the same path, since MovePosition only takes
            // effect on the next physics step.
            m_RaycastHitCount = Physics2D.CircleCastNonAlloc(transform.position, Collider.radius, desiredMove, m_RaycastHits, distance, (int)CommonLayerMasks.Blob);
            for (int i = 0; i < m_RaycastHitCount; i++) {
                var blobComponent = m_RaycastHits[i].collider.gameObject.GetComponent<BlobComponent>();
                if (blobComponent == null) {
                    Debug.LogError($"Found object on blob layer without blob component: {m_RaycastHits[i].collider.gameObject.name}");
                    continue;
                }

                PlayerManager.Get().PopBlob(blobComponent);
            }
            #endregion

            CheckResetPlant();
            AnimatorSet(AnimationParameters.Bool_Dashing, true);
            return false;
        }

        #region Kill Spikes
        // The cast distance is how far the circle center travels before touching, so moving that
        // far leaves the circle against the surface.
        var distanceValue = m_RaycastHits[firstValidColliderIndex.Value].distance;
        var targetShiftPosition = transform.position.xy() + desiredMove.normalized * distanceValue;

        if (CheatManager.Get().DrawPlayerMovementTrail) {
            DebugDrawingInterface.DrawPersistentLine(transform.position, targetShiftPosition.To3D_Z(0), Color.red.WithAlpha(0.4f), DEBUG_PERSISTENT_TICK_COUNT);
        }

        Rigidbody.MovePosition(targetShiftPosition);

        // Void dashing uses its own kill mask.
        int currentLayers = IsVoidDashing() ? (int)CommonLayerMasks.KillDuringVoidDashMovement : (int)CommonLayerMasks.KillDuringDashMovement;
        var killResults = Physics2D.OverlapCircle(targetShiftPosition, Collider.radius, currentLayers);


        if (killResults != null && killResults.gameObject != null) {
            Die();
        }


        return true;
        #endregion
    }
  
    /// <summary>
    /// Pops every reset plant overlapping the collider at the current position. Objects on that
    /// layer without the component are logged and skipped.
    /// </summary>
    public void CheckResetPlant() {
        m_ColliderResultCount = Physics2D.OverlapCircleNonAlloc(transform.position, Collider.radius, m_ColliderResults, (int)CommonLayerMasks.ResetPlant);
        for (int i = 0; i < m_ColliderResultCount; i++) {
            var resetPlantComponent = m_ColliderResults[i].gameObject.GetComponent<ResetPlantComponent>();
            if (resetPlantComponent == null) {
                Debug.LogError($"Found object on resetPlant layer without resetPlant component: {m_ColliderResults[i].gameObject.name}");
                continue;
            }

            PlayerManager.Get().PopResetPlant(resetPlantComponent);
        }
    }
    #endregion
    /// <summary>
    /// Ends a dash. Dash velocity is converted to normal movement by per-axis factors. A platform
    /// dash that covered more than about 0.32 units (0.1 squared) adds a platform. Dash effects
    /// stop and the dash counter is cleared.
    /// </summary>
    public void OnPostDash() {
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();

        m_Velocity.x *= playerData.PostDashSpeedConversionToVelocityX;
        m_Velocity.y *= playerData.PostDashSpeedConversionToVelocityY;


        if (CurrentDashMode == DashMode.PlattformDash) {
            if ((DashStartPosition - transform.position.xy()).sqrMagnitude > 0.1f) {
                PlayerManager.Get().AddPlatform(new PlatformData(DashStartPosition, transform.position.xy()));
            }
        }


        StopParticleEffect(ParticleEffects.Dash);
        StopParticleEffect(ParticleEffects.VoidDash);
        AnimatorSet(AnimationParameters.Bool_Dashing, false);
        SinceDashStart = NO_DASH;
    }

    public enum RegainDashContext {
        Default,
        TemporaryReset
    }

    /// <summary>
    /// Restores the dash and marks Oth Charged by default, or TemporaryCharge for temporary resets.
    /// Without effects the color switches at once. With effects, a coroutine animates the color and
    /// scale, and a sound and the recharge particles play.
    /// </summary>
    public void RegainDash(RegainDashContext context, bool playerParticleEffect = true) {
        DashAvailable = true;
        SinceDashStart = NO_DASH;

        OthColorState newColorState = context == RegainDashContext.Default ? OthColorState.Charged : OthColorState.TemporaryCharge;

        if (!playerParticleEffect) {
            SetOthColorStateImmediate(newColorState);
            return;
        }

        StartCoroutine(C_AnimateOthOnDashRegain(newColorState));

        EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_DashReset, GetSoundObject()));
        PlayParticleEffect(ParticleEffects.RechargeDash);
    }

    /// <summary>
    /// Consumes the dash charge and shows Oth as Disabled. CheckDash sets the dash counter itself
    /// afterwards.
    /// </summary>
    public void TakeDash() {
        DashAvailable = false;
        SinceDashStart = NO_DASH;

        SetOthColorStateImmediate(OthColorState.Disabled);
    }

    /// <summary>
    /// Depending on RegainDashOnGroundContact, the player respawns with or without a dash, without
    /// effects, and platform dash mode is cleared.
    /// </summary>
    public void ResetDash() {
        if (PlayerManager.Get().RegainDashOnGroundContact) {
            RegainDash(RegainDashContext.Default, playerParticleEffect: false);
        } else {
            TakeDash();
        }

        DashStartPosition = Vector2.zero;
        CurrentDashMode = DashMode.Dash;
    }

    /// <summary>
    /// Returns to a fresh jump state: no hold, jump allowed, plain mode and no per-tick force.
    /// </summary>
    public void ResetJump() {
        SinceJumpStart = NO_JUMP;
        JumpAvailable = true;

        CurrentJumpMode = JumpMode.Jump;
        m_CurrentJumpForceVector = Vector2.zero;
    }

    /// <summary>
    /// Respawns at the given position. Velocity is cleared, the player is marked grounded, and dash
    /// and jump are reset. The state is replaced without calling Exit or Enter. Animator flags and
    /// effects are reset, Oth and the spirits snap into place, and PlayerResetEvent is raised.
    /// </summary>
    public void Reset(Vector3 position) {
        // SetVisible needs the renderers, light and Oth set up in Start, so it is skipped before
        // initialization.
        if (m_Initialized) {
            SetVisible(true);
        }
        Velocity = Vector2.zero;
        SinceLastGrounded = 0;
        // Set to 0 rather than NOT_GROUNDED, so the Grounded animator flag still waits for more
        // ground ticks.
        GroundedSince = 0;
        transform.position = position;

        ResetDash();
        ResetJump();

        State = PlayerStateFactory.Create(this, PlayerState.Default);

        AnimatorSet(AnimationParameters.Bool_Dashing, false);
        AnimatorSet(AnimationParameters.Float_Speed, 0);
        AnimatorSet(AnimationParameters.Bool_Rising, false);
        AnimatorSet(AnimationParameters.Bool_Falling, true);

        EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_Event_ExitVoidBlob_OnReset, GetSoundObject()));

        StopParticleEffect(ParticleEffects.Dash);
        StopParticleEffect(ParticleEffects.VoidDash);

        ResetOth();
        ResetFallenSpirits();

        m_GroundStepCounter = 0;

        EventManager.Get().FireEvent(new PlayerResetEvent());
    }

    /// <summary>
    /// Returns the index of the first hit, in the cast's order, that should block. Triggers are
    /// skipped, platforms are skipped when moving up, and AlwaysKill hits count only within radius
    /// times KillColliderDetectionFactor. An optional predicate can reject more. Null means nothing
    /// blocks.
    /// </summary>
    private int? GetFirstValidCollider(RaycastHit2D[] raycastHits, int checkLength, bool isUpMovement, Func<RaycastHit2D, bool> additionalIsValidFunc = null) {
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();

        for (int i = 0; i < checkLength; i++) {
            if (raycastHits[i].collider.isTrigger) continue;

            if (isUpMovement) { // Ignore background when moving upwards
                if (raycastHits[i].collider.gameObject.layer.Equals((int)GameLayer.Platform)) continue;
            }

            if (raycastHits[i].collider.gameObject.layer.Equals((int)GameLayer.AlwaysKill) && raycastHits[i].distance > Collider.radius * playerData.KillColliderDetectionFactor) continue;

            if (additionalIsValidFunc != null && !additionalIsValidFunc(raycastHits[i])) continue;

            return i;
        }

        return null;
    }
    #region Animator
    /// <summary>
    /// Hashes each parameter name once, so AnimatorSet avoids string lookups. Missing names are
    /// logged and left out.
    /// </summary>
    private void SetUpAnimationHashes() {
        m_AnimatorParameterHashes = new Dictionary<AnimationParameters, int>();
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();
        for (int i = 0; i < (int)AnimationParameters.Count; i++) {
            AnimationParameters animParam = (AnimationParameters)i;
            if (!playerData.AnimationParameterDictionary.TryGetValue(animParam, out var parameterName)) {
                Debug.LogError($"No animator controller parameter string set for parameter {animParam.ToString()} found.");
                continue;
            }

            int nameHash = UnityEngine.Animator.StringToHash(parameterName);
            m_AnimatorParameterHashes.Add(animParam, nameHash);
        }
    }

    /// <summary>
    /// Every parameter passed to the AnimatorSet overloads needs an entry from
    /// SetUpAnimationHashes. The null check only covers calls made before that ran.
    /// </summary>
    private void AnimatorSet(AnimationParameters animationParameter, float value) {
        if (m_AnimatorParameterHashes == null) {
            return;
        }

        m_Animator.SetFloat(m_AnimatorParameterHashes[animationParameter], value);
    }
    private void AnimatorSet(AnimationParameters animationParameter, bool value) {
        if (m_AnimatorParameterHashes == null) {
            return;
        }

        m_Animator.SetBool(m_AnimatorParameterHashes[animationParameter], value);
    }

    private void AnimatorSet(AnimationParameters animationParameter, int value) {
        if (m_AnimatorParameterHashes == null) {
            return;
        }

        m_Animator.SetInteger(m_AnimatorParameterHashes[animationParameter], value);
    }

    /// <summary>
    /// Trigger overload; only Trigger_WallJump is set this way.
    /// </summary>
    private void AnimatorSet(AnimationParameters animationParameter) {
        if (m_AnimatorParameterHashes == null) {
            return;
        }

        m_Animator.SetTrigger(m_AnimatorParameterHashes[animationParameter]);
    }

    #endregion

    #region Helper
    /// <summary>
    /// Positive FacingX sets flipX. Values within 0.05 of zero keep the previous flip.
    /// </summary>
    private void UpdateFacing() {
        if (Mathf.Abs(FacingX) < 0.05f) {
            return;
        }

        m_SpriteRender.flipX = FacingX > 0;
    }

    /// <summary>
    /// Toggles the player's sprite and light and Oth's sprite and light. Hiding also stops and
    /// clears both of Oth's particle systems; showing restarts only the main one.
    /// </summary>
    public void SetVisible(bool visible) {
        m_SpriteRender.enabled = visible;
        m_PloLight.enabled = visible;

        m_OthRenderer.enabled = visible;
        m_OthLight.enabled = visible;

        if (visible) {
            m_OthParticleSystem.Play();
        } else {
            m_OthParticleSystem.Stop();
            m_OthParticleSystem.Clear();

            m_OthRechargeParticleSystem.Stop();
            m_OthRechargeParticleSystem.Clear();
        }
    }
    #endregion

    #region Particle Systems
    private void SetUpParticleSystems() {
        m_PlayerParticleEffectsSystems = new ParticleSystem[(int)ParticleEffects.Count];

        m_PlayerParticleEffectsSystems[(int)ParticleEffects.RechargeDash] = Prefab_ParticleSystemRechargeDash;
        m_PlayerParticleEffectsSystems[(int)ParticleEffects.Death] = Prefab_ParticleSystemDeath;
        m_PlayerParticleEffectsSystems[(int)ParticleEffects.Landing] = Prefab_ParticleSystemLanding;
        m_PlayerParticleEffectsSystems[(int)ParticleEffects.Jump] = Prefab_ParticleSystemJump;
        m_PlayerParticleEffectsSystems[(int)ParticleEffects.WallJump] = Prefab_ParticleSystemWallJump;
        m_PlayerParticleEffectsSystems[(int)ParticleEffects.Dash] = Prefab_ParticleSystemDash;
        m_PlayerParticleEffectsSystems[(int)ParticleEffects.VoidDash] = Prefab_ParticleSystemVoidDash;
    }
    /// <summary>
    /// Logs and returns null for an unassigned slot; callers absorb the null with checks.
    /// </summary>
    private ParticleSystem GetParticleSystem(ParticleEffects effect) {
        var particleSystem = m_PlayerParticleEffectsSystems[(int)effect];
        if (particleSystem == null) {
            Debug.LogError($"No particle system for particle effect {effect.ToString()} set up.");
            return null;
        }

        return particleSystem;
    }
    /// <summary>
    /// No-op until Start has finished.
    /// </summary>
    private void PlayParticleEffect(ParticleEffects effect) {
        if (!m_Initialized) {
            return;
        }

        GetParticleSystem(effect)?.Play();
    }
    private void StopParticleEffect(ParticleEffects effect) {
        if (!m_Initialized) {
            return;
        }
        GetParticleSystem(effect)?.Stop();
    }



    /// <summary>
    /// While the dash recharge effect plays, each tick pulls its particles toward Oth through
    /// ParticleHelper.
    /// </summary>
    private void UpdateParticles() {
        var rechargeParticleSystem = GetParticleSystem(ParticleEffects.RechargeDash);
        if (!rechargeParticleSystem) {
            return;
        }

        if (rechargeParticleSystem.isPlaying) {
            ParticleHelper.DoAttractionStep(rechargeParticleSystem, m_OthGameObject.transform.position);
        }
    }
    #endregion

    #region To remove
    /// <summary>
    /// The rim color goes to the sprite color and the mid color to the material's _MidColor
    /// property.
    /// </summary>
    public struct OthColorInformation {
        public Color MidColor;
        public Color RimColor;
    }
    #endregion

    #region Oth
    /// <summary>
    /// Creates Oth as a sibling of the player, so it moves only through TickOth and coroutines, not
    /// with the player's transform. It gets the configured sprite, material, scale and two child
    /// particle systems, with its light taken from the main particle object. It starts UsedUp and
    /// waiting for the player.
    /// </summary>
    private void SetUpOth() {
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();

        m_OthGameObject = new GameObject("~ Oth");
        m_OthGameObject.transform.parent = transform.parent;

        m_OthGameObject.transform.position = transform.position + playerData.OthStartPositionRelativeToPlayer;
        if (PlayerManager.Get()._GameState == PlayerManager.GameState.Gameplay) {
            // During gameplay Oth starts at its follow position; otherwise it starts at the fixed
            // start offset.
            m_OthGameObject.transform.position = GetOthDesiredPosition();
        }

        m_OthDefaultScale = playerData.OthScale;
        m_OthDashResetScale = 1;
        m_OthGameObject.transform.localScale = Vector3.one * m_OthDefaultScale;

        m_OthRenderer = m_OthGameObject.AddComponent<SpriteRenderer>();
        m_OthRenderer.sprite = playerData.OthSprite;
        m_OthRenderer.sortingLayerName = "Default_AlwaysLit";
        m_OthRenderer.material = playerData.OthMaterial;

        m_OthParticleSystemGameObject = Instantiate(playerData.OthParticleSystem, m_OthGameObject.transform);
        m_OthRechargeParticleSystemGameObject = Instantiate(playerData.OthRechargeParticleSystem, m_OthGameObject.transform);
        m_OthParticleSystem = m_OthParticleSystemGameObject.GetComponent<ParticleSystem>();
        m_OthRechargeParticleSystem = m_OthRechargeParticleSystemGameObject.GetComponent<ParticleSystem>();
        m_OthRechargeParticleSystem.Clear();
        m_OthLight = m_OthParticleSystemGameObject.GetComponent<Light2D>();

        // m_OthColorState is still Charged here, so UsedUp differs and the colors are applied.
        SetOthColorStateImmediate(OthColorState.UsedUp);
        SetOthMovementState(OthMovementState.WaitForPlo);
    }

    /// <summary>
    /// Switches colors at once and skips repeats. The state is stored even when the renderer does
    /// not exist yet, so a later call with the same state will not color it.
    /// </summary>
    public void SetOthColorStateImmediate(OthColorState newState) {
        if (m_OthColorState == newState) {
            return;
        }

        m_OthColorState = newState;

        if (m_OthRenderer == null) {
            return;
        }

        var colorInfo = GetOthColorInformation(newState);
        m_OthRenderer.color = colorInfo.RimColor;
        m_OthRenderer.material.SetColor("_MidColor", colorInfo.MidColor);
    }

    /// <summary>
    /// Looks up rim and mid colors. Magenta is returned only when both are missing; a state defined
    /// in just one dictionary gets the default Color for the other.
    /// </summary>
    public OthColorInformation GetOthColorInformation(OthColorState colorState) {
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();

        bool hasColorDefinition = playerData.OthColorDictionary.TryGetValue(colorState, out var outerColor);
        bool hasMidColorDefinition = playerData.OthMidColorDictionary.TryGetValue(colorState, out var innerColor);
        if (!hasColorDefinition && !hasMidColorDefinition) {
            Debug.LogError($"Could not load OthColor for othVisualState {colorState.ToString()}");
            return new OthColorInformation {
                RimColor = Color.magenta,
                MidColor = Color.magenta
            };
        }

        return new OthColorInformation {
            MidColor = innerColor,
            RimColor = outerColor
        };
    }

    public void SetOthMovementState(OthMovementState newState) {
        if (m_OthMovementState == newState) {
            return;
        }

        m_OthMovementState = newState;
    }

    /// <summary>
    /// Runs once per tick. While remote controlled it does nothing. While waiting, it switches to
    /// following once the player is within one unit (squared distance below 1) and leaves Oth in
    /// place that tick. While following, it scales Oth along the dash curve during a dash, or by
    /// the recharge scale when a dash is available. It then lerps Oth a fixed fraction toward its
    /// desired spot.
    /// </summary>
    private void TickOth() {
        if (m_OthMovementState == OthMovementState.RemoteControlled) {
            return;
        }

        if (m_OthMovementState == OthMovementState.WaitForPlo) {
            var dist = Vector2.SqrMagnitude(transform.position - m_OthGameObject.transform.position);
            if (dist < 1) {
                SetOthMovementState(OthMovementState.FollowPlo);
            }
            return;
        }

        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();

        float positionLerpFactor = playerData.OthPositionLerpFactor;

        if (State.GetState() == PlayerState.Dashing) {
            // Example: 1.5 units into a 3-unit dash evaluates the curve at 0.5.
            var dashingProgress = (transform.position.xy() - DashStartPosition).magnitude / playerData.DashMaxDistance;
            var scale = playerData.OthScaleOverDashTime.Evaluate(dashingProgress);
            m_OthRenderer.transform.localScale = Vector3.one * m_OthDefaultScale * scale;
        } else {
            // Without an available dash outside a dash, the scale stays as it was when the dash
            // ended.
            if (DashAvailable) {
                m_OthRenderer.transform.localScale = Vector3.one * m_OthDefaultScale * m_OthDashResetScale;
            }

        }

        var desiredPosition = GetOthDesiredPosition();
        // The lerp factor is applied per tick and is not time scaled.
        m_OthGameObject.transform.position = Vector3.Lerp(m_OthGameObject.transform.position, desiredPosition.To3D_Z(0), positionLerpFactor);
    }

    /// <summary>
    /// Oth hovers above and toward the side the player faces, with separate offsets while dashing.
    /// The horizontal factor works out to m_SmoothFacingX, so Oth glides across as the facing
    /// turns. The vertical bob is sin(Time.time) times OthUpDownOffsetOverTime, repeating every 2π
    /// seconds.
    /// </summary>
    public Vector2 GetOthDesiredPosition() {
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();

        float scaleLerpFactor = Mathf.Sign(m_SmoothFacingX) * Mathf.Max(Mathf.Abs(m_SmoothFacingX), 0);
        if (State.GetState() != PlayerState.Dashing) {
            return transform.position.xy()
                + Vector2.up * (playerData.OthTargtOffset.y + Mathf.Sin(Time.time) * playerData.OthUpDownOffsetOverTime)
                + scaleLerpFactor * Vector2.right * playerData.OthTargtOffset.x;
        } else {
            return transform.position.xy()
                + Vector2.up * (playerData.OthTargtOffsetDashing.y + Mathf.Sin(Time.time) * playerData.OthUpDownOffsetOverTime)
                + scaleLerpFactor * Vector2.right * playerData.OthTargtOffsetDashing.x;
        }
    }

    /// <summary>
    /// Stores the new color state at once. Then, over OthScaleDashRechargeTime seconds, it drives
    /// the recharge scale and blends old to new colors by curves. The recharge particles start
    /// once, when progress passes the configured point. The scale returns to 1 at the end.
    /// </summary>
    IEnumerator C_AnimateOthOnDashRegain(OthColorState newColorState) {
        bool playedRechargeParticleEffect = false;

        if (m_OthRenderer == null) {
            yield break;
        }

        var previousColorInfo = GetOthColorInformation(m_OthColorState);
        var colorInfo = GetOthColorInformation(newColorState);
        m_OthColorState = newColorState;

        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();
        var maxTime = playerData.OthScaleDashRechargeTime;
        var currentTime = 0f;
        while (currentTime < maxTime) {
            currentTime += Time.deltaTime;

            var progress = currentTime / maxTime;
            m_OthDashResetScale = playerData.OthScaleOverDashRecharge.Evaluate(progress);

            if (!playedRechargeParticleEffect && progress > playerData.OthStartRechargeParticleEffectAtRechargeAnimProgress) {
                m_OthRechargeParticleSystem.Play();
                playedRechargeParticleEffect = true;
            }

            var colorLerpAlpha = playerData.OthColorLerpOverDashRecharge.Evaluate(progress);
            m_OthRenderer.color = Color.Lerp(previousColorInfo.RimColor, colorInfo.RimColor, colorLerpAlpha);
            m_OthRenderer.material.SetColor("_MidColor", Color.Lerp(previousColorInfo.MidColor, colorInfo.MidColor, colorLerpAlpha));

            yield return new WaitForEndOfFrame();
        }


        m_OthDashResetScale = 1;
    }

    /// <summary>
    /// Moves Oth to a point over time and then runs the callback. C_GainDashSequence sets
    /// RemoteControlled first, so TickOth does not move Oth meanwhile.
    /// </summary>
    public void LerpOthTowards(Vector2 othTargetPosition, float time, Action callback = null) {
        StartCoroutine(C_LerpOthTowards(othTargetPosition, time, callback));
    }

    /// <summary>
    /// Progress advances by Time.fixedDeltaTime each frame. Vector2.Lerp clamps a final progress
    /// above 1, and the position is snapped to the exact target afterward.
    /// </summary>
    IEnumerator C_LerpOthTowards(Vector2 targetPosition, float time, Action callback = null) {

        var currentOthPosition = m_OthGameObject.transform.position.xy();
        var currentTime = 0f;
        while (currentTime < time) {
            currentTime += Time.fixedDeltaTime;

            var progress = currentTime / time;
            m_OthGameObject.transform.position = Vector2.Lerp(currentOthPosition, targetPosition, progress);

            yield return new WaitForEndOfFrame();
        }

        m_OthGameObject.transform.position = targetPosition.To3D_Z(0);

        callback?.Invoke();
    }

    /// <summary>
    /// Snaps Oth to its follow position; does nothing before SetUpOth.
    /// </summary>
    private void ResetOth() {
        if (m_OthGameObject == null) {
            return;
        }

        Vector2 desiredPosition = GetOthDesiredPosition();
        m_OthGameObject.transform.position = desiredPosition;
    }
    #endregion

    #region Fallen Spirits
    /// <summary>
    /// Spawns a spirit sprite that shares Oth's sprite and material, with the given colors. It is a
    /// sibling of the player and is added to the followers.
    /// </summary>
    public void CollectFallenSpirit(Vector3 position, Color color, Color midColor) {
        Debug.Log("Tick Fallen Spirits");
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();

        var keyObject = new GameObject("~ KeyObject");
        keyObject.transform.parent = transform.parent;
        keyObject.transform.position = position;
        keyObject.transform.localScale = Vector3.one * playerData.KeyScale;

        var renderer = keyObject.AddComponent<SpriteRenderer>();
        renderer.sprite = playerData.OthSprite;
        renderer.sortingLayerName = "Default_AlwaysLit";
        renderer.material = playerData.OthMaterial;
        renderer.color = color;
        renderer.material.SetColor("_MidColor", midColor);

        m_KeyRenderers.Add(renderer);
    }

    /// <summary>
    /// Each tick, if the player should place spirits at the totem, only the first spirit is sent
    /// there and the method returns. So one spirit leaves per tick, and the list is not iterated
    /// after Remove. Otherwise each spirit lerps toward a point beside the player plus a 0.2-radius
    /// orbit slot.
    /// </summary>
    private void TickFallenSpirits() {
        if (m_KeyRenderers.Count == 0) return;

        bool isAtTotem = PlayerManager.Get().ShouldPlayerPlaceSpiritsAtTotem();
        int index = 0;
        foreach (var keyRenderer in m_KeyRenderers) {
            if (isAtTotem) {
                StartCoroutine(C_PlaceSpiritAtTotem(keyRenderer, PlayerManager.Get().GetNextSpiritTargetPosition()));
                m_KeyRenderers.Remove(keyRenderer);
                return;
            }

            var playerData = AssetManager.GetAssetData<AssetDataPlayer>();

            float scaleLerpFactor = Mathf.Sign(m_SmoothFacingX) * Mathf.Max(Mathf.Abs(m_SmoothFacingX), 0);
            float positionLerpFactor = playerData.KeyLerpFactor;
            // Slots are index/3 of a turn apart and rotate with Time.time. Spirits 0, 1 and 2 sit
            // 120° apart, and spirit 3 shares slot 0.
            var orbityOffset = new Vector2(Mathf.Cos(index / 3f * Mathf.PI * 2 + Time.time), Mathf.Sin(index / 3f * Mathf.PI * 2 + Time.time)) * 0.2f;
            Vector2 desiredPosition = transform.position.xy()
                + scaleLerpFactor * Vector2.right * playerData.KeyTargetOffset.x
                + orbityOffset;

            keyRenderer.transform.position = Vector3.Lerp(keyRenderer.transform.position, desiredPosition.To3D_Z(0), positionLerpFactor);
            index++;
        }
    }

    /// <summary>
    /// Snaps spirits to the same orbit targets as TickFallenSpirits, without lerping. The null
    /// check covers Reset running before Start creates the list.
    /// </summary>
    private void ResetFallenSpirits() {
        if (m_KeyRenderers == null) return;

        int index = 0;
        foreach (var keyRenderer in m_KeyRenderers) {
            var playerData = AssetManager.GetAssetData<AssetDataPlayer>();
            float scaleLerpFactor = Mathf.Sign(m_SmoothFacingX) * Mathf.Max(Mathf.Abs(m_SmoothFacingX), 0);
            var orbityOffset = new Vector2(Mathf.Cos(index / 3f * Mathf.PI * 2 + Time.time), Mathf.Sin(index / 3f * Mathf.PI * 2 + Time.time)) * 0.2f;
            Vector2 desiredPosition = transform.position.xy() + scaleLerpFactor * Vector2.right * playerData.KeyTargetOffset.x + orbityOffset;
            keyRenderer.transform.position = desiredPosition.To3D_Z(0);
            index++;
        }
    }

    /// <summary>
    /// Moves the spirit linearly to the target over 2 seconds of frame time, waits one more frame,
    /// then hands the renderer to PlayerManager.
    /// </summary>
    private IEnumerator C_PlaceSpiritAtTotem(SpriteRenderer keyRenderer, Vector3 targetPosition) {
        var startPosition = keyRenderer.transform.position;

        float time = 0;
        var duration = 2;
        while (time < duration) {
            time += Time.deltaTime;

            var progress = time / duration;
            keyRenderer.transform.position = Vector3.Lerp(startPosition, targetPosition, progress);

            yield return new WaitForEndOfFrame();
        }

        yield return null;

        PlayerManager.Get().PlaceSpiritsAtTotem(keyRenderer);
    }
    #endregion

    #region Tutorial
    /// <summary>
    /// Lua entry point that forwards to the active player's instance method.
    /// </summary>
    [ExposeToLua]
    public static void StartGainDashSequence() {
        PlayerManager.Get().GetPlayerController().S_StartGainDashSequence();
    }

    /// <summary>
    /// Skips the cutscene once dashes already regain on ground contact, which the cutscene itself
    /// turns on.
    /// </summary>
    public void S_StartGainDashSequence() {
        if (PlayerManager.Get().RegainDashOnGroundContact) return;

        StartCoroutine(C_GainDashSequence());
    }

    /// <summary>
    /// Cutscene that grants the dash. It blocks input, zooms to 2, flies Oth to its cutscene spot
    /// and turns on RegainDashOnGroundContact. It then flies Oth back, restores the zoom,
    /// re-enables input and resumes following. The real-time waits add up to 2 + 1 + 0.5 + 0.8 + 1
    /// + 2 = 7.3 seconds, unaffected by time scale.
    /// </summary>
    private IEnumerator C_GainDashSequence() {
        var playerData = AssetManager.GetAssetData<AssetDataPlayer>();
        var playerManager = PlayerManager.Get();
        var cameraManager = CameraManager.Get();

        playerManager.AcceptPlayerInput = false;

        var zoomTime = 2f;
        var othLerpTime = 1f;

        var previousZoom = cameraManager.ZoomTo(2, zoomTime);

        yield return new WaitForSecondsRealtime(zoomTime);

        SetOthMovementState(OthMovementState.RemoteControlled);
        LerpOthTowards((transform.position + playerData.OthGainDashCutscenePositionRelativeToPlayer).xy(), othLerpTime);

        yield return new WaitForSecondsRealtime(othLerpTime);

        yield return new WaitForSecondsRealtime(0.5f);

        PlayerManager.Get().RegainDashOnGroundContact = true;

        yield return new WaitForSecondsRealtime(0.8f);

        LerpOthTowards(GetOthDesiredPosition(), othLerpTime, callback: null);

        yield return new WaitForSecondsRealtime(othLerpTime);

        cameraManager.ZoomTo(previousZoom, zoomTime);


        yield return new WaitForSecondsRealtime(zoomTime);

        PlayerManager.Get().AcceptPlayerInput = true;
        SetOthMovementState(OthMovementState.FollowPlo);
    }
    #endregion
}
