/*
 * Runs the game session as a scene singleton. Start loads the locale and finds scene objects, then
 * a coroutine waits for the game config before it loads stages, enhancement effects, saved
 * progress, currencies and idle rewards from PlayerPrefs. Each frame, Update turns touches into
 * drag steering and tap events, moves the camera with the upgrade panel, runs the boss timer, and
 * counts play time for achievements and daily rewards. Stage moves go through ChangeStage, which
 * kicks enemies away, raises ChangeStageEvent and saves the stage index. ChangeMoney clamps,
 * encrypts and saves a balance, then checks what can be upgraded. Many static helpers read the
 * shared instance, so they depend on Awake having run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using UnityEngine;
using UnityEngine.UI;
using CyroNor.Utils;

using BattleStage = MITBattleStage;
using SpawnElement = MITSpawnElement;

using CyroNor.TapOdyssey;

/// <summary>
/// Controller of whole game process
/// </summary>
public class MITGameController : MonoBehaviour
{
	/// <summary>
	/// How the player is tapping: held down, tapping fast, or not touching. ShootTapState derives
	/// it from touch counts, and the DPS methods use it to scale the main weapon's damage.
	/// </summary>
	public enum EShootState
	{
		NotPressed,
		Pressed,
		FastTap,
	}

	/// <summary>
	/// Counts presses and releases between DPS refreshes. InitTouchEventForTrackFireRate subscribes
	/// ChangeTapCount to DisplayTouchEvent, and CalculateDamageRoutine calls UpdateState once per
	/// DPSRefreshInterval before the state is read.
	/// </summary>
	public class ShootTapState
	{
		/// <summary>
		/// Counts since the last reset. UpdateState lowers or clears them once an interval has been
		/// classified.
		/// </summary>
		private int pressedTapCount = 0;
		private int releasedTapCount = 0;
		public EShootState state = EShootState.NotPressed;

		/// <summary>
		/// Gets true from each touch start and false from each touch end that passes the tutorial
		/// lock. A press count higher than the release count means a finger is still down.
		/// </summary>
		public void ChangeTapCount(bool pressed)
		{
			if (pressed)
				pressedTapCount++;
			else
				releasedTapCount++;
		}

		public void UpdateState()
		{
			// A press with no release since the last reset means a finger has been held for the
			// whole interval. For example, pressed 1 and released 0 gives Pressed, and the counts
			// carry into the next interval.
			if (pressedTapCount > releasedTapCount && releasedTapCount == 0)
			{
				state = EShootState.Pressed;
			}
			else  if (pressedTapCount >= releasedTapCount && releasedTapCount > 1)
			{
				// Reached when the interval has at least two releases and no fewer presses. For
				// example, 3 presses and 2 releases gives FastTap, and the press count becomes 1
				// because a finger is still down. With 2 and 2, both counts restart at 0.
				state = EShootState.FastTap;
				if (pressedTapCount > releasedTapCount)
					pressedTapCount = 1;
				else
					pressedTapCount = 0;
				releasedTapCount = 0;
			}
			else
				state = EShootState.NotPressed;

			// Equal counts mean no finger is held, so both counts restart. This clears a single
			// tap (1 press, 1 release), which is classed NotPressed. Unequal counts in the
			// NotPressed case, such as 2 presses and 1 release, carry over and are judged again
			// with the next interval's taps.
			if (pressedTapCount == releasedTapCount)
			{
				pressedTapCount = releasedTapCount = 0;
			}
		}
	}

	/// <summary>
	/// Chooses the balance that ChangeMoney changes. Unspecified is handled like Gold there,
	/// including the incomeFactor scaling, and CalculateIdleEnemyParams also treats it as gold.
	/// </summary>
	public enum Currency
	{
		Unspecified = 0,
		Gold = 1,
		Sphere = 2,
		Crystal = 3,
	}

    /// <summary>
    /// Plain static delegates with no initial handler. They receive an animation name
    /// ("OpenShopNotification" or "OpenShopIdle", "PanelShow" or "PanelHide"), so every caller
    /// checks them for null.
    /// </summary>
    public static System.Action<string> PlayUpgradeAvailableAnimationEvent;
    public static System.Action<string> PlayUpgradePanelAnimationEvent;
    /// <summary>
    /// CheckForUpgrades and OnUpgrade use this without a null check, so it has to be assigned
    /// before they run.
    /// </summary>
    public static PanelToggleNotify PanelToggleNotifyObject;

    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check. After
    /// ClearAllEvents sets them to null, raising one depends on a handler having been added again.
    /// The exceptions are the call sites that check for null: AfterMoneyChangeEvent,
    /// BossBattleFailedEvent and BossButtonCooldownEvent.
    /// </summary>
    public static event MITDelegates.DisplayTouch DisplayTouchEvent = (a) => { };
	public static event MITDelegates.DisplayTouch EmptyTouchEvent = (a) => { };
	public static event MITDelegates.StageState ChangeStageEvent = (stage) => { };
	public static event MITDelegates.Upgrade UprgadeEvent = (MITBoosterUnit unit) => { };
	public static event MITDelegates.EnemyState EnemySpawnEvent = (enemy) => { };
	public static event MITDelegates.EnemyState EnemyDestroyEvent = (enemy) => { };
	public static event MITDelegates.MoneyState MoneyChangeEvent = () => { };
	public static event MITDelegates.MoneyState AfterMoneyChangeEvent = () => { };
	public static event MITDelegates.EnemyVisible EnemyVisibleEvent = (a, b) => { };
	// событие для реакции UI при изменении состояния BoosterPanel в момент нажатия
	public static event MITDelegates.BoosterPanelState OnBoosterPanelEvent = (a) => { };
	// событие при проигрыше на арке
	public static event MITDelegates.BossState BossBattleFailedEvent = () => { };
	// событие при срабатывании кнопки арки
	public static event MITDelegates.BossState BossButtonCooldownEvent = () => { };

	/// <summary>
	/// Drops the subscribers of every static event and both animation callbacks at once. Static
	/// members live on across scene loads, so handlers added by earlier objects stay attached until
	/// this runs.
	/// </summary>
	public static void ClearAllEvents()
	{
		DisplayTouchEvent = null;
		EmptyTouchEvent = null;
		ChangeStageEvent = null;
		UprgadeEvent = null;
		EnemySpawnEvent = null;
		EnemyDestroyEvent = null;
		MoneyChangeEvent = null;
		AfterMoneyChangeEvent = null;
		EnemyVisibleEvent = null;
		OnBoosterPanelEvent = null;
		BossBattleFailedEvent = null;
		BossButtonCooldownEvent = null;
		PlayUpgradeAvailableAnimationEvent = null;
		PlayUpgradePanelAnimationEvent = null;
	}

	/// <summary>
	/// Set in Awake and cleared in OnDestroy. The static members that do not check it for null work
	/// only between those two calls.
	/// </summary>
	public static MITGameController instance = null;

	/// <summary>
	/// Filled on first use by MainCameraAnimator and then reused.
	/// </summary>
	private static Animator mMainCameraAnimator = null;

	/// <summary>
	/// Trigger IDs are hashed once, so animator calls can use ints instead of strings.
	/// </summary>
	public static readonly int MAIN_CAMERA_ANIM_TRIGGER_PANEL_SHOW = Animator.StringToHash("Cam_Panel_Open");
	public static readonly int MAIN_CAMERA_ANIM_TRIGGER_PANEL_HIDE = Animator.StringToHash("Cam_Panel_Close");

	/// <summary>
	/// Holds the DPS of non-main weapons. It is written only when OverallDamagePerSecond runs with
	/// ignore_main_and_super set. Awake sets it to zero only when it is still null, so a value from
	/// an earlier scene instance is kept.
	/// </summary>
	public static MITNumberValue overallSecondaryDPS { get; private set; }

	/// <summary>
	/// ChangeMoney adds only positive gold income after incomeFactor, so spending never lowers this
	/// total.
	/// </summary>
	public MITNumberValue totalGold = MITNumberValue.Zero;

	/// <summary>
	/// Awake marks all three balances Secure. LoadGameState replaces each with its decrypted saved
	/// value through ChangeMoney.
	/// </summary>
	public MITNumberValue money = MITNumberValue.Zero;
	public MITNumberValue moneySphere = MITNumberValue.Zero;
	public MITNumberValue moneyCrystal = MITNumberValue.Zero;

	public int score = 0;
	public MITPlayer player;

	[Header("Skills")]
	public float incomeFactor = 1.0f;

	[Header("GUI Indicators")]
	public bool enemyHealthBar = true;

	/// <summary>
	/// fingerId of the touch that started the current drag, or -1 when there is none. Only this
	/// finger's Moved and Ended phases steer or end the drag.
	/// </summary>
	private int mDragFingerID = -1;
	/// <summary>
	/// Multiplies the world-space drag distance into the player's target offset in GetDragPosition.
	/// </summary>
	public float controlSensitivity = 1.0f;
	/// <summary>
	/// The most, in screen units, that MoveStartDragPosition pulls the drag anchor toward the
	/// finger in one frame.
	/// </summary>
	public float moveStartDragPositionSpeed = 0.5f;
	/// <summary>
	/// Start overwrites this with layer 8 only, and both raycasts also check the hit object's layer
	/// against 8.
	/// </summary>
	public LayerMask movingMask;

	/// <summary>
	/// Added to the default orthographic size and camera y while the upgrade panel is open.
	/// CameraFar eases toward the sums.
	/// </summary>
	public float cameraSizeOffset = 5.0f;
	public float cameraYOffset = -6.0f;

	[Space]
	public MITSpawner enemySpawner;
	/// <summary>
	/// Filled on first use in OverallDamagePerSecond, which scales the spawner's x on each DPS
	/// refresh.
	/// </summary>
	private Transform mEnemySpawnerTransform;
	//Battle parameters
	public List<BattleStage> stages = new List<BattleStage>();
	/// <summary>
	/// Filled from config in WaitForConfigReady and copied into enemyParamsDict, which
	/// GetEnemyParams searches. CalculateIdleEnemyParams indexes this dictionary directly by spawn
	/// name.
	/// </summary>
	public Dictionary<string, MITEnemyParams> enemyParams = new Dictionary<string, MITEnemyParams>();
	/// <summary>
	/// Total damage dealt, which DamagePerMinute divides by minutes played.
	/// </summary>
	public float overallDamage = 0.0f;
	public EnemyParamsDict enemyParamsDict = new EnemyParamsDict();

	/// <summary>
	/// Indexed by location number. ChangeLocation treats index 0 as the warp location. Start
	/// replaces this list with the one from a LocationsList in the scene when there is one.
	/// </summary>
	public List<GameObject> locations = new List<GameObject>();

	/// <summary>
	/// Step added to cameraPivot's z on each frame of AnimateUpgradePanel.
	/// </summary>
	public float animSpeed = 0.1f;
	/// <summary>
	/// Seconds that WaitPanelAnim blocks new panel toggles.
	/// </summary>
	public float slowMoWait = 1.0f;

	/// <summary>
	/// When true, InitStages keeps the stages set in the inspector instead of reading them from
	/// config.
	/// </summary>
	public bool isAndroid = false;
	public bool tutorial = true;
	public bool useJSON = false;

	[HideInInspector]
	public List<MITEnemy> enemies = new List<MITEnemy>();
	/// <summary>
	/// MaxEnemies compares the active enemy list against this.
	/// </summary>
	[HideInInspector]
	public int enemiesLimit = 5;
	/// <summary>
	/// Index in locations of the location now shown. SetLocation does nothing when asked for this
	/// same number.
	/// </summary>
	[HideInInspector]
	public int currentLocation = 1;
	[HideInInspector]
	public BattleStage curstage;
	/// <summary>
	/// Keyed by owner object, then by index. An index can be held once per owner until
	/// RemoveCoroutine frees it; adding it again throws from Dictionary.Add.
	/// </summary>
	private Dictionary<object, Dictionary<int, IEnumerator>> routines = new Dictionary<object, Dictionary<int, IEnumerator>>(); // will contain all active coroutines
	[HideInInspector]
	public bool drag = false;
	/// <summary>
	/// Toggled only by ShowUpgradePanel. It drives the camera pull-back, the back-key close and the
	/// early return in CheckForUpgrades.
	/// </summary>
	[HideInInspector]
	public bool upgradePanelIsActive = false;
	[HideInInspector]
	public bool upgradePanelIsLocked = false;
	/// <summary>
	/// True for slowMoWait seconds after each toggle. ShowUpgradePanel ignores requests during that
	/// time.
	/// </summary>
	[HideInInspector]
	public bool upgradePanelIsMoving = false;
	[HideInInspector]
	public Transform playerTransform;
	/// <summary>
	/// Found by name in Init. AnimateUpgradePanel moves it on z and CameraControl moves it on x.
	/// </summary>
	[HideInInspector]
	public Transform cameraPivot;
	[HideInInspector]
	public MITEnemy boss;
	[HideInInspector]
	public Transform coinsHarvestingPoint;
	[HideInInspector]
	public Transform coinsHarvestingPointMoneyMob;

	public static Camera mainCamera
	{
		// Read through MITPlayer.instance on every access, so it needs that player to exist.
		get { return MITPlayer.instance.worldCamera; }
	}

	public static Animator MainCameraAnimator
	{
		get
		{
			// The first access fetches the Animator from the camera object. Later accesses reuse
			// the cached one, even if the camera changes.
			if (mMainCameraAnimator != null)
				return mMainCameraAnimator;

			mMainCameraAnimator = mainCamera.gameObject.GetComponent<Animator>();
			return mMainCameraAnimator;
		}
	}

	public static Vector3 cameraPos
	{
		get
		{
			if (mainCamera != null)
				return mainCamera.transform.position;

			// Zero when no camera is available.
			return Vector3.zero;
		}
	}

	public static BattleStage CurrentStage
	{
		get { return instance.curstage; }
		private set { instance.curstage = value; }
	}

	public static bool MaxEnemies
	{
		// True once the active list reaches the limit, for example 5 enemies with a limit of 5.
		get { return instance.enemies.Count >= instance.enemiesLimit; }
	}

	/// <summary>
	/// Screen point the drag is measured from. MoveStartDragPosition slides it toward the finger
	/// every frame while dragging.
	/// </summary>
	private Vector3 mStartDragPosition;
	/// <summary>
	/// Latest screen point of the finger's hit, which the anchor drifts toward.
	/// </summary>
	private Vector3 mCurrentDragScreenPosition;

	private int mPrevTouchCount = 0;
	[HideInInspector]
	public bool hpText = false;

	[HideInInspector]
	public bool displayTouching = false;  // есть текущее(не обязательно новое) касание экрана

	private RaycastHit dragPositionHit;
	private float startPlayTime;
	private Vector3 camPos;
	/// <summary>
	/// Boss countdown. ChangeStage creates a new one sized to the stage's timeToComplete, and
	/// minimum turns true when it runs out.
	/// </summary>
	private MITClampedValue stageTimer = new MITClampedValue();
	public bool BossBattleTimedOut { get { return stageTimer.minimum; } }
	/// <summary>
	/// Set when the player holds back from a boss and persisted as BossIsWaiting. While it is set,
	/// stage changes requested from a non-boss stage only restart that stage.
	/// </summary>
	private bool bossIsWaiting = false;
	/// <summary>
	/// Set by BossArrived and cleared when the boss dies or the fight is lost. The boss timer
	/// counts down only while it is true.
	/// </summary>
	private bool bossWasArrived = false;

	/// <summary>
	/// Share of offline damage that IdleReward counts as kills.
	/// </summary>
	public float idleKillRate = 0.3f;
	/// <summary>
	/// Caps the time away that ProcessIdleState pays for; 72 hours is 259200 seconds.
	/// </summary>
	public float idleMaxHours = 72.0f;

	/// <summary>
	/// Captured in Start before Update can run CameraFar, so these are the scene's unlerped values.
	/// </summary>
	private float defaultCameraSize;
	private Vector3 defaultCameraPosotion;

	public bool credit = false;

	public GameObject noConnectionText;

	private float mGrowthCoef = 0;

	[HideInInspector]
	public MITBattleDifficulty difficultyCoefs;

	// Enhancements
	// NOTE keys is Enhancements 'num'
	[HideInInspector]
	public Dictionary<int, Enhancement> mShopEnhancements = new Dictionary<int, Enhancement>();
	/// <summary>
	/// Saved as EnhancementLevel. WaitForConfigReady re-adds the effects of levels 1 up to this
	/// value when no effect list has been saved yet.
	/// </summary>
	[HideInInspector]
	public int mCurrentEnhancementLevel = 0;
	/// <summary>
	/// Holds both bought effects and temporary ones. Entries with temp set are left out by
	/// SaveActiveEnhancementEffects.
	/// </summary>
	[HideInInspector]
	public List<EnhancementEffect> mActiveEnhancementEffects = new List<EnhancementEffect>();
	[HideInInspector]
	public AircraftSkin mActiveSkin = null;
	/// <summary>
	/// When the active skin has effects, this returns a new list that joins both, so adding to that
	/// result does not change mActiveEnhancementEffects. Otherwise it returns the field itself.
	/// </summary>
	public List<EnhancementEffect> ActiveEnhancementEffects
	{
		get
		{
			if (mActiveSkin != null && mActiveSkin.effects != null && mActiveSkin.effects.Count > 0)
			{
				List<EnhancementEffect> result = new List<EnhancementEffect>(mActiveEnhancementEffects);
				result.AddRange(mActiveSkin.effects);
				return result;
			}

			return mActiveEnhancementEffects;
		}
	}

	/// <summary>
	/// When above zero, LoadActiveEnhancementEffects adds a temporary WeakMobProbability effect
	/// with this value.
	/// </summary>
	public float baseWeakMobsProbability = 0;
	/// <summary>
	/// True while ActivateMoneyStormForSeconds runs.
	/// </summary>
	public bool moneyStormMode = false;

	[HideInInspector]
	public Dictionary<string, WeaponEffect> mSuperWeaponsEffects = new Dictionary<string, WeaponEffect>();

	[HideInInspector]
	public Dictionary<int, AircraftSkin> mShopSkins = new Dictionary<int, AircraftSkin>();

	/// <summary>
	/// Shared tap tracker. DisplayTouchEvent feeds it, and CalculateDamageRoutine closes its
	/// interval.
	/// </summary>
	public ShootTapState shootingState = new ShootTapState();

	/// <summary>
	/// False from Awake until the end of Start. Update returns early until then.
	/// </summary>
	public static bool Initialized { get; private set; }

	/// <summary>
	/// true if LoadGameState() was called
	/// </summary>
	public bool LoadingGameState { get; private set; }

	/// <summary>
	/// Seconds gathered toward the next full minute of presence.
	/// </summary>
	private float mPressenceTimeMinutesCounter = 0;
	/// <summary>
	/// Seconds since the last kill, gathered toward the next 5-second DontKill credit.
	/// OnEnemyDestroy resets it.
	/// </summary>
	private float mDontKillSecondsCounter = 0;

	/// <summary>
	/// Corrected UTC ticks when loading finished. SaveExitTime and GetSessionTicks measure the
	/// session from here.
	/// </summary>
	private long mSessionStartTicks = 0;
	/// <summary>
	/// Internet time minus the local clock, in ticks. It is added to DateTime.UtcNow wherever a
	/// timestamp is saved or compared.
	/// </summary>
	private long mCorrectionTicks = 0;

    public GameObject preloaderPrefab = null;
    public GameObject preloader = null;

	/// <summary>
	/// Location whose FPS sample is running, or -1 when none is. Changing it makes the running
	/// sample loop in ChangeLocation stop without reporting.
	/// </summary>
	private int mGatheringFPSStatisticsLocation = -1;

    private Coroutine mChangeLocationCoroutine;
    /// <summary>
    /// LoadGameState sets this false so the next SetLocation shows the restored location without a
    /// transition. SetLocation sets it true again after every call.
    /// </summary>
    private bool mPlayAnimationOnChangeLocaltion = false;

	/// <summary>
	/// Loaded in Start from the saved taps count, then incremented and saved on each counted tap.
	/// </summary>
	private int _tapsCount;

	/// <summary>
	/// Camera x offset when the player is at the side move limit.
	/// </summary>
	public float camOffset = 7.8f;

    /// <summary>
    /// Awake runs before any Start, so other components can use instance in their Start.
    /// LoadingGameState stays true until WaitForConfigReady finishes.
    /// </summary>
    private void Awake()
	{
		instance = this;

		Initialized = false;
		LoadingGameState = true;

		if (overallSecondaryDPS == null)
			overallSecondaryDPS = MITNumberValue.Zero;

		money.Secure = true;
		moneySphere.Secure = true;
		moneyCrystal.Secure = true;

		// Stores the running app version under its key on each launch.
		PlayerPrefs.SetString("com.cyronor.tapodyssey.AppVersion", Application.version);
	}

	/// <summary>
	/// The order matters. Init starts the config coroutine, the camera defaults are read before
	/// Update may lerp the camera, and Initialized is set last so Update stays idle until then.
	/// </summary>
	private void Start()
	{
	    if (preloaderPrefab != null)
	    {
	        preloader = GameObject.Instantiate(preloaderPrefab);
	        preloader.SetActive(true);
	    }

		LoadLocale();

		Init();

		// Restricts the drag raycasts to layer 8.
		movingMask = 1 << 8;

		startPlayTime = Time.time;

		defaultCameraSize = mainCamera.orthographicSize;
		defaultCameraPosotion = mainCamera.transform.localPosition;

		LocationsList tempLocationList = FindObjectOfType<LocationsList>();
		if (tempLocationList != null)
		{
			locations = tempLocationList.locations;
		}

		// Refreshes the DPS display and spawn tuning every DPSRefreshInterval for as long as this
		// controller lives.
		StartCoroutine(CalculateDamageRoutine());

		Initialized = true;

		_tapsCount = PlayerPrefs.GetInt("com.cyronor.tapodyssey.TapsCount", 0);
	}

	/// <summary>
	/// Adds two handlers that refresh the prestige and warp buttons on every stage change. They
	/// stay on the static event until ClearAllEvents removes them.
	/// </summary>
	private void SetupDelegates()
	{
        ChangeStageEvent += (stage) =>
        {
            MITUI.instance.UpdatePrestigeButton();
        };

        ChangeStageEvent += (stage) =>
        {
            MITUI.instance.UpdateWarpButton();
        };
    }

    /// <summary>
    /// Restores the prestige multiplier and the first-load flag. InitStages and
    /// PrestigeResetAllowedLvl read the flag. The already-available flag is loaded only when the
    /// scene has been loaded before.
    /// </summary>
    private void SetupPrestigeParams()
	{
		PrestigeMultiplyer = PlayerPrefsParams.GetPrestigeDpsMult();			// текущий множитель урона
		SceneLoadedFirstTime = PlayerPrefsParams.GetSceneLoadedFirstTime();		// была ли сцена загружена впервые

		if (!SceneLoadedFirstTime)
			instance.PrestigeAlreadyAllowed = PlayerPrefsParams.GetPrestigeAlreadyAvailable();	// можно ли отресетиться (загружается только при не первой загрузке)
	}

	/// <summary>
	/// Sets initial parameters
	/// </summary>
	private void Init()
	{
        // Prestige params are set before the config coroutine starts because InitStages, which
        // that coroutine calls, reads SceneLoadedFirstTime.
        SetupDelegates();

        SetupPrestigeParams();

		// Objects with these names must exist in the scene; GameObject.Find returns null otherwise
		// and .transform throws.
		cameraPivot = GameObject.Find("CameraPivot").transform;

		enemySpawner = FindObjectOfType<MITSpawner>();
		// The spawner stays off until InitStages or LoadGameState decides it should run.
		enemySpawner.gameObject.SetActive(false);

		player = FindObjectOfType<MITPlayer>();

		playerTransform = player.transform;

		coinsHarvestingPoint = GameObject.Find("CoinsHarvestPoint").transform;
		coinsHarvestingPointMoneyMob = GameObject.Find("CoinsHarvestPointMoneyMob").transform;

		StartCoroutine(WaitForConfigReady());
		InitTouchEventForTrackFireRate();
	}

	/// <summary>
	/// Loads player`s data
	/// </summary>
	public bool LoadGameState()
	{
		// The screen stays awake unless the player stored a non-zero value (OptionsWindow stores 0
		// for "never sleep").
		if (PlayerPrefs.HasKey("com.cyronor.tapodyssey.PreventScreenSleep")) {
			if (PlayerPrefs.GetInt("com.cyronor.tapodyssey.PreventScreenSleep") <= 0) {
				Screen.sleepTimeout = SleepTimeout.NeverSleep;
			} else {
				Screen.sleepTimeout = SleepTimeout.SystemSetting;
			}
		} else {
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
		}

		// LoadGameState restores screen sleep, tutorial, stage, kills, currencies and weapon
		// levels from PlayerPrefs, in that order, then pays any idle reward. It runs after
		// InitStages, which has set curstage. A missing tutorial key counts as an active tutorial.
		tutorial = PlayerPrefs.GetInt("com.cyronor.tapodyssey.TutorialActive", 1) == 1;

		// A saved stage index marks an existing save. Without one, the game stays on the first
		// stage set by InitStages.
		if (PlayerPrefs.HasKey("com.cyronor.tapodyssey.StageIndex"))
		{
			// The first location shown after loading appears without a transition animation.
			mPlayAnimationOnChangeLocaltion = false;
			int levelKills = PlayerPrefs.GetInt("com.cyronor.tapodyssey.LevelKills", 0);
			bool isInWarp = PlayerPrefs.GetInt("com.cyronor.tapodyssey.StageIsWarp", 0) != 0;
			int currentLevelIndex = 0;
			// GoToWarpStage increments the saved warp counter, so it is decremented first to keep
			// the count unchanged on reload. For example, a saved 3 drops to 2 and goes back to 3.
			if (isInWarp)
			{
				currentLevelIndex = PlayerPrefs.GetInt("com.cyronor.tapodyssey.StageWarpIndex", 0);
				if (currentLevelIndex > 0)
				{
					int warpNum = PlayerPrefs.GetInt("com.cyronor.tapodyssey.WaprNumber", 0);
					if (warpNum > 0)
						PlayerPrefs.SetInt("com.cyronor.tapodyssey.WaprNumber", warpNum - 1);
					GoToWarpStage(currentLevelIndex);
				}
				else
				{
					Debug.Log("Error loading warp stage");
				}
			}
			else
			{
				currentLevelIndex = PlayerPrefs.GetInt("com.cyronor.tapodyssey.StageIndex", 0);

				// Local UTC is the fallback when there is no internet time.
				DateTime dt = DateTime.UtcNow;

				// get current time from internet
				if (GameConfigReader.InternetAccess)
				{
					// Uses the HTTP Date header of a response from a time URL, taken from an
					// environment variable or a default, as the reference clock. An error response
					// still carries headers, so the WebException's response is used too.
					WebResponse response = null;
					try
					{
						response = WebRequest.Create(Environment.GetEnvironmentVariable("GAME_TIME_URL") ?? "http://google.com").GetResponse();
					}
					catch (WebException ex)
					{
						response = ex.Response;
					}

					if (response != null)
					{
						// Parses the RFC 1123 Date header as UTC. The correction is internet minus
						// local, so a local clock 10 minutes fast gives a correction of minus 10
						// minutes.
						DateTime dtn = DateTime.ParseExact(response.Headers["date"], "ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AssumeUniversal);
						dtn = dtn.ToUniversalTime();

						Debug.Log ("+++++++++++++++++++++++++");
						Debug.Log ("Local UTC:" + dt.ToString ());
						Debug.Log ("Internet UTC:" + dtn.ToString ());

						mCorrectionTicks = dtn.Ticks - dt.Ticks;
						dt = dtn;

						response.Close();
						response = null;
					}
				}

				// ExitTime holds the corrected tick count written by SaveExitTime. Ticks are 100
				// ns, so dividing by 1e7 gives seconds; for example, 600,000,000 ticks is 60 s.
				long fromTicks = long.Parse(PlayerPrefs.GetString("com.cyronor.tapodyssey.ExitTime"), CultureInfo.InvariantCulture);
				float passedSeconds = (float)((dt.Ticks - fromTicks) / 1e7);
				Debug.Log("Passed seconds: " + passedSeconds.ToString());

				// curstage is still the first stage from InitStages here, so the warp flag comes
				// from that stage's type.
				BattleStage loadStage = GetStage(currentLevelIndex, (curstage.stageType == BattleStage.BattleStageType.Warp));

				// Within a minute the saved stage resumes unchanged. After a longer absence, a
				// boss or super-boss stage is replaced by the stage before it; for example, a
				// saved boss stage 10 resumes at 9.
				if (passedSeconds < 60f)
				{
					if (loadStage.isBoss || loadStage.isSuperBoss)
					{
						Debug.Log("Loading... stage = " + currentLevelIndex);
						ChangeStage(currentLevelIndex, PlayerPrefs.GetInt("com.cyronor.tapodyssey.StageWin", 0) == 1, false);
					}
					else
					{
						ChangeStage(currentLevelIndex, PlayerPrefs.GetInt("com.cyronor.tapodyssey.StageWin", 0) == 1, false);
					}
				}
				else
				{
					if (loadStage.isBoss || loadStage.isSuperBoss)
					{
						Debug.Log("Loading... stage = " + currentLevelIndex);
						ChangeStage(--currentLevelIndex, PlayerPrefs.GetInt("com.cyronor.tapodyssey.StageWin", 0) == 1, false);
					}
					else
					{
						ChangeStage(currentLevelIndex, PlayerPrefs.GetInt("com.cyronor.tapodyssey.StageWin", 0) == 1, false);
					}
				}
			}

			if (levelKills > 0)
			{
				// Restored kills are capped at needkill + 1. For example, needkill 10 and a saved
				// 15 gives 11.
				if (levelKills > curstage.needkill)
					levelKills = curstage.needkill + 1;
				curstage.SetKills(levelKills);
			}

			// activate spawner
			if (currentLevelIndex > 1)
				enemySpawner.gameObject.SetActive(true);

			// Warp stage numbers are not reported as the player's Level.
			if (!isInWarp)
				Statistics.SetUserProperty("Level", currentLevelIndex);
		}

		if (PlayerPrefs.HasKey("com.cyronor.tapodyssey.MoneyGold"))
		{
			// Each balance is zeroed, then its decrypted saved value is added through ChangeMoney,
			// which also updates the UI, saves again and raises the money events. A value that
			// fails to decrypt restores as zero. Gold goes through the incomeFactor scaling in
			// ChangeMoney.
			money = MITNumberValue.Zero;
			MITNumberValue mGold;
			if (!MITNumberValue.TryDecryptFromBase64String(PlayerPrefs.GetString("com.cyronor.tapodyssey.MoneyGold"), out mGold))
				mGold = MITNumberValue.Zero;
			ChangeMoney(mGold, Currency.Gold);
		}
		if (PlayerPrefs.HasKey("com.cyronor.tapodyssey.MoneySphere"))
		{
			moneySphere = MITNumberValue.Zero;
			MITNumberValue mSphere;
			if (!MITNumberValue.TryDecryptFromBase64String(PlayerPrefs.GetString("com.cyronor.tapodyssey.MoneySphere"), out mSphere))
				mSphere = MITNumberValue.Zero;
			ChangeMoney(mSphere, Currency.Sphere);
		}
		if (PlayerPrefs.HasKey("com.cyronor.tapodyssey.MoneyCrystal"))
		{
			moneyCrystal = MITNumberValue.Zero;
			MITNumberValue mCrystal;
			if (!MITNumberValue.TryDecryptFromBase64String(PlayerPrefs.GetString("com.cyronor.tapodyssey.MoneyCrystal"), out mCrystal))
				mCrystal = MITNumberValue.Zero;
			ChangeMoney(mCrystal, Currency.Crystal);
		}


		foreach (var w in player.weapons)
		{
			string key = "com.cyronor.tapodyssey.Weapon" + w.id.ToString ();
			if (PlayerPrefs.HasKey(key))
			{
				// Saved weapon levels are absolute. The current level is subtracted so
				// MultiUpgrade adds only the difference; for example, a saved 12 with a starting
				// level of 1 upgrades by 11.
				var level = PlayerPrefs.GetInt(key);
				if (w.unitLevel > 0)
					level -= w.unitLevel;
				w.MultiUpgrade(level, true);
			}

			if (w != null && w.unitLevel > 0)
			{
				Statistics.SetUserProperty("Weapon level " + w.stringID, w.unitLevel);
			}
		}

		AchievementsController.LoadSavedValues();

		Debug.Log("CHECK IDLE: ExitTime: " + PlayerPrefs.GetString("com.cyronor.tapodyssey.ExitTime", "-NULL-") + " Idle mode enabled = " + PlayerPrefs.GetInt("com.cyronor.tapodyssey.IdleModeEnabled", 0));

		// Damage is recalculated after the weapon levels are restored and before ProcessIdleState,
		// because the idle reward is based on DPS.
		MITUI.instance.RecalculateWeaponsDamage();

		// Runs after stage and weapons are restored, since the reward uses the current stage's
		// enemies and the player's DPS.
		ProcessIdleState();

		// Отправка аналитики
		Statistics.SetUserProperty("Money Gold", money.Value);
		Statistics.SetUserProperty("Money Sphere", moneySphere.Value);
		Statistics.SetUserProperty("Money Crystal", moneyCrystal.Value);
		Statistics.SetUserProperty("DPS", OverallDamagePerSecond(true, false).Value);
		Statistics.SetUserProperty("Enhancement", mCurrentEnhancementLevel);
		Statistics.SetUserProperty("Body level", PlayerPrefs.GetInt("com.cyronor.tapodyssey.BodyLevel", 0));

		// The result is stored in BIsStateLoaded, which CheckForUpgrades needs before it checks
		// bodies and engines.
		return true;
	}

	/// <summary>
	/// Turns time away into kills as DPS × seconds × idleKillRate divided by average enemy health,
	/// rounded up, and pays kills × average reward. For example, DPS 100 for 3600 s at rate 0.3 is
	/// 108000 damage; with health 5000 that is 21.6, so 22 kills.
	/// </summary>
	internal void IdleReward(float passed_seconds)
	{
		double overallDPS = OverallDamagePerSecond(true, false).Value;
		double killsCount = overallDPS * (double)passed_seconds * idleKillRate;

		double enemy_health = 0;
		double enemy_reward = 0;
		CalculateIdleEnemyParams(out enemy_health, out enemy_reward);

		// Zero health, meaning no gold-paying enemies, gives zero kills, so no window is shown.
		int kills = enemy_health > 0 ? (int) Math.Ceiling(killsCount / enemy_health) : 0;

		MITNumberValue gold = new MITNumberValue(kills * enemy_reward);
		Debug.Log("Idle kills: " + kills + "  idle money: " + gold.ToString());

		// Only the first IdleGoldMultiplyer effect is applied, because of the break.
		foreach (EnhancementEffect effect in ActiveEnhancementEffects)
		{
			if (effect.type == EnhancementType.IdleGoldMultiplyer)
			{
				gold *= effect.value;
				break;
			}
		}

		if (kills > 0)
		{
			// round the number down if there are decimals
			double goldValue = gold.Value;
			// Drops any fraction, for example 1234.7 becomes 1234.
			double goldValueFloored = Math.Floor(goldValue);
			if (goldValueFloored < goldValue)
				gold.Value = goldValueFloored;

			// Time.timeScale stays at 0.001 when this method returns, with the reward window open.
			Time.timeScale = 0.001f;
			MITUI.instance.ShowIdleRewardWindow(kills, gold, (int)passed_seconds);
		}
	}

	/// <summary>
	/// Averages health and reward over the current stage's gold-paying spawn entries, scaled by the
	/// stage multipliers. For example, two entries with health 100 and 300 and a multiplier of 2
	/// give 400 × (2 / 2) = 400. A boss stage is swapped for the stage before it, whose enemy
	/// objects are initialized first because their rewards are read.
	/// </summary>
	public void CalculateIdleEnemyParams(out double enemy_health, out double enemy_reward)
	{
		enemy_health = 0;
		enemy_reward = 0;

		BattleStage stage = CurrentStage;
		
		if (stage.isBoss)
		{
			stage = GetStage(stage.num - 1, stage.stageType == BattleStage.BattleStageType.Warp);
			stage.EnemyObjectsInit();
		}

		if (stage.enemies.Count > 0)
		{
            int enemiesCount = 0;
			foreach (SpawnElement e in stage.enemies) {
				// The dictionary indexer throws when the name is missing, so every spawn name of
				// the stage has to be present in enemyParams.
				MITEnemyParams enemyPar = enemyParams [e.name];

				if (enemyPar != null)
				{
					if (enemyPar.rewardCurrency == MITGameController.Currency.Gold || enemyPar.rewardCurrency == MITGameController.Currency.Unspecified)
					{
						// An enemy can have several health parts; all of them are summed.
						for (int k = 0; k < enemyPar.health.Count; k++)
							enemy_health += enemyPar.health [k].Value;
						// Reward comes from the spawn element's enemy object, not from the
						// parameters, so EnemyObjectsInit has to have run for this stage.
						enemy_reward += e.enemyObj.reward.Value;
						enemiesCount++;
					}
				}
			}

			enemy_health = enemy_health * (stage.enemyHealthMultiplier / enemiesCount);
			enemy_reward = enemy_reward * (stage.enemyRewardMultiplier / enemiesCount);

		}
	}

	void Update()
	{
		if (!Initialized)
			return;

		// Runs before CameraControl, so both the panel pull-back and the x follow apply in the
		// same frame.
		AnimateUpgradePanel();

		CameraControl();

		// The anchor drifts toward the finger every frame, not only on frames where the finger
		// moves.
		if (drag)
			MoveStartDragPosition(Time.deltaTime);

		// Only the first touch that begins while no drag is active becomes the drag finger. Other
		// fingers still raise touch events and count as presses.
		if (Input.touchCount > 0)
		{
			bool pressed = false;
			for (int i = 0; i < Input.touchCount; ++i)
			{
				Touch touch = Input.GetTouch(i);

				// Began and Moved count as pressed. A finger resting still (Stationary) does not,
				// so displayTouching can be false while a finger is down.
				if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved)
					pressed = true;

				if (touch.phase == TouchPhase.Began)
				{
					// Raised for every new touch, including extra fingers during a drag, so
					// ShootTapState counts them all.
					ProcessTouchStart();

					if (!drag)
					{
						UpdateStartDragPosition(touch);

						drag = true;
						mDragFingerID = touch.fingerId;

						player.SetMoving(true);
					}
				}
				else if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
				{
					// Only the drag finger ends the drag. Other fingers that lift are handed over
					// as non-drag releases, which count as taps.
					bool finish_drag = drag && touch.fingerId == mDragFingerID;
					ProcessTouchEnd(finish_drag);
					if (finish_drag)
						drag = false;
				}
				else if (touch.phase == TouchPhase.Moved)
				{
					if (drag && touch.fingerId == mDragFingerID)
						GetDragPosition(touch);
				}
			}

			displayTouching = pressed;
		}
		else
		{
			// With no touches at all, the drag state is cleared even when no Ended phase was seen.
			mDragFingerID = -1;
			drag = false;
			displayTouching = false;
		}

		// On a boss stage the timer counts down only after the boss has spawned. When it runs out,
		// a warp boss goes to BossBattleFailed. A normal boss stage falls back one stage, and the
		// lost-boss path in ChangeStage runs BossBattleFailed there.
		if (curstage.isBoss)
		{
			if (!stageTimer.minimum)
			{
				if (bossWasArrived)
				{
					stageTimer.current -= Time.deltaTime;
					MITUI.instance.bossButton.SetTimerProgress(stageTimer.percent);
					// Shows the remaining seconds with two decimals, for example 12.50.
					MITUI.instance.bossButton.SetTimerText(stageTimer.current.ToString("F2"));
				}
			}
			else
			{
				if (curstage.stageType == BattleStage.BattleStageType.Warp)
				{
					BossBattleFailed();
				}
				else
				{
					ChangeStage (CurrentStage.num - 1, false, false);
				}
			}
		}

		// Presence and no-kill counters start only once loading has finished.
		if (!LoadingGameState)
		{
			mPressenceTimeMinutesCounter += Time.deltaTime;
			if (mPressenceTimeMinutesCounter >= 60f)
			{
				// Subtracting 60 instead of zeroing keeps the leftover fraction; for example,
				// 60.02 leaves 0.02.
				mPressenceTimeMinutesCounter -= 60f;

				AchievementsController.AddTaskValue(AchievementTaskType.PlayContinuously, 1.0, true);
				AchievementsController.AddTaskValue(AchievementTaskType.PlayTimeTotal, 1.0, true);

				// Checked once a minute. Each daily reward pays when 24 corrected hours have
				// passed since its last payout. A missing timestamp parses as 0, so the first
				// check pays.
				long correctedNow = DateTime.UtcNow.Ticks + mCorrectionTicks;
				long lastGiveDailyReward = 0;
				long lastGiveDailySphereReward = 0;
				long.TryParse(PlayerPrefs.GetString("com.cyronor.tapodyssey.DailyGoldLastRewardTime", "0"), out lastGiveDailyReward);
				long.TryParse(PlayerPrefs.GetString("com.cyronor.tapodyssey.DailySphereLastRewardTime", "0"), out lastGiveDailySphereReward);

				bool isDailyRewardAvailable = TimeSpan.FromTicks(correctedNow - lastGiveDailyReward).TotalHours >= 24.0;
				bool isDailySphereRewardAvailable = TimeSpan.FromTicks(correctedNow - lastGiveDailySphereReward).TotalHours >= 24.0;
				// Both flags are computed before the loop, so every matching effect pays in the
				// same check and each one rewrites the same timestamp.
				if (isDailyRewardAvailable || isDailySphereRewardAvailable)
				{
					for (int i = 0; i < mActiveEnhancementEffects.Count; ++i)
					{
						EnhancementEffect effect = mActiveEnhancementEffects[i];

						if (effect.type == EnhancementType.DailyMoneyGold && isDailyRewardAvailable)
						{
							ChangeMoney(new MITNumberValue(effect.value), Currency.Gold);
							PlayerPrefs.SetString("com.cyronor.tapodyssey.DailyGoldLastRewardTime", correctedNow.ToString());
						}
						else if (effect.type == EnhancementType.DailyMoneySphere && isDailySphereRewardAvailable)
						{
							ChangeMoney(new MITNumberValue(effect.value), Currency.Sphere);
							PlayerPrefs.SetString("com.cyronor.tapodyssey.DailySphereLastRewardTime", correctedNow.ToString());
						}
					}
				}
			}

			mDontKillSecondsCounter += Time.deltaTime;
			// Credits 5 seconds to DontKill every 5 seconds without a kill. OnEnemyDestroy resets
			// both the counter and the task.
			if (mDontKillSecondsCounter >= 5f)
			{
				mDontKillSecondsCounter -= 5f;
				AchievementsController.AddTaskValue(AchievementTaskType.DontKill, 5.0, true);
			}
		}

		// Back button handling for android
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			// close upgrade panel
			if ((upgradePanelIsActive) && (MITUI.popupsAllowed) && (MITUI.instance.upgradePanelAnimator.gameObject.activeSelf)) {
				// The back key closes the upgrade panel only when popups are allowed and the
				// panel's animator object is active.
				ShowUpgradePanel (false);
			}
		}
		if (Input.GetKeyDown(KeyCode.Alpha1))
		{
			CommonNotify.Show("Header", "111", CommonNotify.IconType.Positive);
		}
		if (Input.GetKeyDown(KeyCode.Alpha2))
		{
			CommonNotify.Show("Header", "222", CommonNotify.IconType.Negative);
		}
	}

	/// <summary>
	/// Ignores the current location and any number above locations.Count. A running change is
	/// stopped only while its FPS sample is active, which is when mGatheringFPSStatisticsLocation
	/// is 0 or more.
	/// </summary>
	public void SetLocation(int num)
    {
		if (num != currentLocation && num <= locations.Count)
        {
		    if (mGatheringFPSStatisticsLocation >= 0)
            {
                mGatheringFPSStatisticsLocation = -1;

                if (mChangeLocationCoroutine != null)
                {
                    StopCoroutine(mChangeLocationCoroutine);
                }
            }

            mChangeLocationCoroutine = StartCoroutine(ChangeLocation(num, mPlayAnimationOnChangeLocaltion));
        }
        mPlayAnimationOnChangeLocaltion = true;
    }

    private Dictionary<int, GameObject> _changeLocationAnimations;
    private GameObject _enterWarpAnim;
    private GameObject _leaveWarpAnim;

    // Loads particle animations (active state = false)
    private void LoadLocationTransinitonAnimations()
    {
        // Transition objects are created once, inactive, after loading. They cover entering and
        // leaving warp, plus locations 2 to 5.
        _enterWarpAnim = (GameObject)Instantiate(Resources.Load("Prefabs/ChangeLocation/Transition_Warp"));
        _enterWarpAnim.SetActive(false);

        // Анимация выхода из варпа
        _leaveWarpAnim = (GameObject)Instantiate(Resources.Load("Prefabs/ChangeLocation/Transition_LeaveWarp"));
        _leaveWarpAnim.SetActive(false);

        // Keyed by target location. ChangeLocation indexes this for forward moves between normal
        // locations, so such moves need a target from 2 to 5.
        _changeLocationAnimations = new Dictionary<int, GameObject>(4);
        for (int i = 2; i <= 5; i++)
        {
            var animation = (GameObject)Instantiate(Resources.Load("Prefabs/ChangeLocation/Transition_Loc_" + i));
            animation.SetActive(false);
            _changeLocationAnimations.Add(i, animation);
        }
    }


    /// <summary>
    /// Optionally plays a transition and waits for it with popups locked, swaps the active location
    /// object, then samples FPS. Choice of animation: a target of 0 enters warp; a higher target
    /// from 0 leaves warp; any other higher target uses that location's transition. Moving back, or
    /// to 1 from a normal location, plays nothing.
    /// </summary>
    private IEnumerator ChangeLocation(int num, bool show_animation = true)
    {
        GameObject anim = null;

        if (show_animation)
        {
            if (num != 1 || currentLocation == 0)
            {
                if (num == 0)
                {
                    // Enter warp
                    anim = _enterWarpAnim;
                }
                else if (num > currentLocation)
                {
                    if (currentLocation == 0)
                    {
                        anim = _leaveWarpAnim;
                    }
                    else
                    {
                        anim = _changeLocationAnimations[num];
                    }
                }

                if (anim != null)
                {
                    MITUI.LockPopups();

                    Lev_Transition transitionScript = anim.GetComponentInChildren<Lev_Transition>();

                    // Parented under the UI root and reset, so it covers the UI at the UI's scale.
                    anim.transform.parent = MITUI.instance.transform;
                    anim.transform.localScale = Vector3.one;
                    anim.transform.localPosition = Vector3.zero;
                    anim.SetActive(true);

                    transitionScript.isReady = false;
                    // The location swap waits until the transition's script sets isReady. Popups
                    // stay locked for that whole wait.
                    while (!transitionScript.isReady)
                    {
                        yield return new WaitForEndOfFrame();
                    }

                    MITUI.UnlockPopups();
                }
            }
        }

        if (currentLocation >= 0)
        {
            // The old location is hidden and every OrdinalLocation in the scene is reset before
            // the new one is shown.
            locations[currentLocation].SetActive(false);

            var ordinalLocations = GameObject.FindObjectsOfType<OrdinalLocation>();
            foreach (OrdinalLocation item in ordinalLocations)
            {
                if (item != null)
                {
                    item.Reset();
                }
            }
        }

        // Counts only a one-step forward move between normal locations, such as 2 to 3. Moves from
        // warp (0 to 1) or skips (3 to 5) do not count.
        if (currentLocation > 0 && num == currentLocation + 1)
        {
            AchievementsController.AddTaskValue(AchievementTaskType.PassLocation, 1.0, true);
        }

        locations[num].SetActive(true);
        currentLocation = num;

        if (anim != null)
        {
            // The transition object is kept for 5 seconds after the swap, then destroyed.
            yield return new WaitForSeconds(5.0f);
            anim.SetActive(false);
            Destroy(anim);
        }

        // Adds ten one-second samples and divides by 10. If a newer location change overwrites
        // mGatheringFPSStatisticsLocation, this loop exits without reporting.
        mGatheringFPSStatisticsLocation = num;

        float average_fps = 0.0f;
        for (int i = 0; i < 10; ++i)
        {
            average_fps += FPSCounter.CurrentValue;
            yield return new WaitForSeconds(1.0f);

            if (mGatheringFPSStatisticsLocation != num)
                yield break;
        }

        if (mGatheringFPSStatisticsLocation == num)
        {
            average_fps /= 10.0f;

            var extra_params = new Dictionary<string, object>(2);
            extra_params["fps"] = average_fps;
            extra_params["location"] = num;
            Statistics.TrackEvent("FPS", extra_params);

            mGatheringFPSStatisticsLocation = -1;
        }
	}

	/// <summary>
	/// Initializes the stages.
	/// </summary>
	public void InitStages()
	{
	    // Takes stages from config unless isAndroid is set, then links stages and starts the first
	    // one. It also decides whether the spawner runs and, when the scene was loaded before,
	    // turns on money-mob generation.
	    if (!isAndroid)
			stages = GameConfigReader.GetStages();

	    if (stages == null)
	    {
	        Debug.LogError("GameConfigReader.GetStages() returns null");
	        return;
	    }

		if (stages.Count < 1)
		{
		    Debug.LogError("Stages count = 0");
		    return;
		}

		// A stage whose nextStageNum is below 1 links to the next list entry. For example, stages
		// 1, 2, 3 with no links get 1 to 2 and 2 to 3; the last stage keeps its value.
		for (int i = 0; i < stages.Count - 1; i++)
		{
			if (stages[i].nextStageNum < 1)
				stages[i].nextStageNum = stages[i + 1].num;
		}

		// Always starts at the head of the list. LoadGameState moves on to the saved stage
		// afterwards.
		curstage = stages[0];
		curstage.Start();

		// The tutorial starts only on a scene's first load, and only when the first stage's number
		// is below 5.
		if (curstage.num < 5 && SceneLoadedFirstTime)
		{
			MITTutorial.instance.Activate();
			MoneyChangeEvent();
		}
		// if not new player, then start spawn
		if (tutorial && SceneLoadedFirstTime)
		{
			if (curstage.num > 1)
				enemySpawner.gameObject.SetActive(true);
		}
		else
			enemySpawner.gameObject.SetActive(true);

		if (!SceneLoadedFirstTime)
		{
			enemySpawner.gameObject.SetActive(true);
			enemySpawner.EnableMoneyMobGeneration();
		}

		difficultyCoefs = new MITBattleDifficulty();
		GameConfigReader.GetDifficultyCoefs();
	}

	/// <summary>
	/// Gets parameters for enemy route by it name
	/// </summary>
	/// <returns>MIT enemy parameters</returns>
	/// <param name="path">Path of enemy route</param>
	public static MITEnemyParams GetEnemyParams(string path)
	{
		// Tries the full path first, then the part after the last slash; for example,
		// "Routes/Wave1" falls back to "Wave1". When neither key exists it logs and returns null,
		// so callers must handle null.
		if (instance.enemyParamsDict.ContainsKey(path))
			return instance.enemyParamsDict[path];

		if (path.Contains("/"))
		{
			path = path.Substring(path.LastIndexOf("/") + 1);
			if (instance.enemyParamsDict.ContainsKey(path))
				return instance.enemyParamsDict[path];
		}

		Debug.LogError("Parameters for '" + path + "' not found in GameController!", instance.gameObject);
		return null;
	}

	public void Exit()
	{
		Application.Quit();
	}

	/// <summary>
	/// Adds the coroutine to the routines dictionary
	/// </summary>
	/// <param name="obj">Owner object.</param>
	/// <param name="ndx">Coroutine index</param>
	/// <param name="routine">Coroutine object</param>
	public static void AddCoroutine(object obj, int ndx, IEnumerator routine)
	{
		// Does nothing when the controller, owner or routine is missing. The routine runs on this
		// controller, so it stops when the controller is destroyed.
		if (instance == null || routine == null || obj == null)
			return;
		if (!instance.routines.ContainsKey(obj))
		{
			instance.routines.Add(obj, new Dictionary<int, IEnumerator>());
		}
		instance.routines[obj].Add(ndx, routine);
		instance.StartCoroutine(routine);
	}

	/// <summary>
	/// Removes the coroutine from routines
	/// </summary>
	/// <param name="obj">Owner obj</param>
	/// <param name="ndx">Coroutine index</param>
	public static void RemoveCoroutine(object obj, int ndx)
	{
		if (instance != null)
		{
			// The routine is stopped and its entry removed, so the index can be added again.
			if (instance.routines.ContainsKey(obj))
			{
				// An owner that was never added is ignored. A known owner with an unknown index
				// makes the indexer throw KeyNotFoundException.
				instance.StopCoroutine(instance.routines[obj][ndx]);
				instance.routines[obj].Remove(ndx);
			}
		}
	}

	/// <summary>
	/// Animates positional upgrade of the booster panel
	/// </summary>
	public void AnimateUpgradePanel()
	{
		// Moves the pivot one animSpeed step per frame between z 0 and -11. The speed depends on
		// frame rate; with 0.1 the full travel takes about 110 frames, and it may stop up to one
		// step past the limit.
		if (upgradePanelIsActive)
		{
			if (cameraPivot.localPosition.z > -11.0f)
				cameraPivot.localPosition = cameraPivot.localPosition - new Vector3(0f, 0f, 1f) * animSpeed;
		}
		else
		{
			if (cameraPivot.localPosition.z < 0.0f)
				cameraPivot.localPosition = cameraPivot.localPosition + new Vector3(0f, 0f, 1f) * animSpeed;
		}
	}

	/// <summary>
	/// Moving camera for improving effect of the booster panel
	/// </summary>
	private void CameraControl()
	{
		// Sets the pivot's x in proportion to the player's x, so at the side limit the camera sits
		// camOffset away. For example, limit 5, offset 7.8 and player at 2.5 give 3.9. With the
		// player exactly at 0, x is left unchanged.
		if (MITPlayer.instance == null)
			return;
	    if (MITPlayer.instance.modelPos.x != 0) {
			camPos = cameraPivot.position;
			camPos.x = (camOffset / MITPlayer.instance.sideMoveLimit) * MITPlayer.instance.modelPos.x;
			cameraPivot.position = camPos;
	    }

		// Called every frame, so the camera keeps easing toward the open or closed panel framing.
		CameraFar(upgradePanelIsActive);
	}

	/// <summary>
	/// Reacts on the boss button click
	/// </summary>
	public void BossButtonReaction()
	{
		// On a boss stage the button does nothing until the boss has arrived.
		if (curstage.isBoss)
		{
			if (!bossWasArrived)
				return;
		}

		// The button is disabled on every press that gets past the boss check.
		if (MITUI.instance.bossButton.button != null)
			MITUI.instance.bossButton.button.interactable = false;

		// In warp the button leaves warp. Otherwise it toggles holding back: starting to hold
		// moves back a stage, and stopping moves on to the next. From a boss stage it also starts
		// the cooldown and shows an interstitial.
		if (curstage.stageType == BattleStage.BattleStageType.Warp)
		{
			LeaveWarp();
		}
		else
		{
			if (curstage.isBoss)
			{
				MITUI.instance.bossButton.BeginCooldown();
				AdsController.ShowInterstitial();
			}

			bossIsWaiting = !bossIsWaiting;
			PlayerPrefs.SetInt("com.cyronor.tapodyssey.BossIsWaiting", bossIsWaiting ? 1 : 0);

			ChangeStage(!bossIsWaiting);
		}
	}

	/// <summary>
	/// Shows the upgrade panel
	/// </summary>
	/// <param name="val">If set to <c>true</c> value.</param>
	public void ShowUpgradePanel(bool val)
	{
		// Ignores a request that matches the current state or comes during the slowMoWait lock.
		// The animation name is chosen before the toggle, so opening plays "PanelShow".
		if (val == upgradePanelIsActive || upgradePanelIsMoving)
			return;

        if(PlayUpgradePanelAnimationEvent != null)
            PlayUpgradePanelAnimationEvent(upgradePanelIsActive ? "PanelHide" : "PanelShow");

		upgradePanelIsActive = !upgradePanelIsActive;

		if (upgradePanelIsActive)
			MITSoundDispatcher.instance.PlaySound(MITSoundDispatcher.instance.panelShowClip);
		else
			MITSoundDispatcher.instance.PlaySound(MITSoundDispatcher.instance.panelHideClip);

		OnBoosterPanelEvent(upgradePanelIsActive);

		StartCoroutine(WaitPanelAnim());
	}

	/// <summary>
	/// Locks boosters in menu panel
	/// </summary>
	/// <param name="val">If set to <c>true</c> value.</param>
	public static void LockUpgradePanel(bool val)
	{
		// Null entries are skipped, and scroll stays disabled while the panel is locked.
		for (int i = 0; i < MITUI.instance.boosterScrollRects.Count; i++)
		{
			if (MITUI.instance.boosterScrollRects[i] != null)
			{
				MITUI.instance.boosterScrollRects[i].enabled = !val;
			}
		}

		instance.upgradePanelIsLocked = val;
	}

	/// <summary>
	/// Each call closes 10% of the gap, and it runs every frame. For example, a gap of 5 shrinks
	/// below 0.5 after about 22 frames (0.9^22 ≈ 0.098).
	/// </summary>
	public void CameraFar(bool val)
	{
	    Vector3 pos = mainCamera.transform.localPosition;
		if (val)
		{
			mainCamera.orthographicSize = Mathf.Lerp(mainCamera.orthographicSize, defaultCameraSize + cameraSizeOffset, 0.1f);
		    pos.y = Mathf.Lerp(pos.y, defaultCameraPosotion.y + cameraYOffset, 0.1f);
		}
		else
		{
			mainCamera.orthographicSize = Mathf.Lerp(mainCamera.orthographicSize, defaultCameraSize, 0.1f);
		    pos.y = Mathf.Lerp(pos.y, defaultCameraPosotion.y, 0.1f);
		}
	    mainCamera.transform.localPosition = pos;
	}

	/// <summary>
	/// Snaps only y. The size keeps easing through CameraFar.
	/// </summary>
	public void ResetCameraPosition()
	{
		Vector3 pos = mainCamera.transform.localPosition;
		pos.y = defaultCameraPosotion.y;
		mainCamera.transform.localPosition = pos;
	}

	public IEnumerator SlowMo()
	{
		yield return new WaitForSeconds(slowMoWait);
	}

	/// <summary>
	/// WaitForSeconds uses scaled time, so under the idle reward's 0.001 time scale the panel lock
	/// lasts 1000 times longer.
	/// </summary>
	public IEnumerator WaitPanelAnim()
	{
		upgradePanelIsMoving = true;
		yield return new WaitForSeconds(slowMoWait);
		upgradePanelIsMoving = false;
	}

	/// <summary>
	/// Runs when on drag test
	/// </summary>
	public void OnDragStart()
	{
		if (drag || MITTutorial.instance.moveLock)
			return;
	}

	/// <summary>
	/// Runs when on drag
	/// </summary>
	public void OnDrag()
	{
		if (MITTutorial.instance.moveLock)
			return;
	}

	/// <summary>
	/// Runs when on drag end
	/// </summary>
	public void OnDragEnd()
	{
		drag = false;
	}

	/// <summary>
	/// Runs when touch start 
	/// </summary>
	public void OnTouchStart()
	{
		return;
	}

	private void ProcessTouchStart()
	{
		// While the tutorial locks movement, touches raise no DisplayTouchEvent, so ShootTapState
		// sees no presses either.
		if (MITTutorial.instance.moveLock)
			return;

		DisplayTouchEvent(true);
		displayTouching = true;
	}

	/// <summary>
	/// Raised by other code for taps that hit nothing. The tutorial lock suppresses it too.
	/// </summary>
	public static void OnEmptyTap()
	{
		if (MITTutorial.instance.moveLock)
			return;
		EmptyTouchEvent(true);
	}

	/// <summary>
	/// Runs when touch ended
	/// </summary>
	public void OnTouchEnd()
	{
		return;
	}

	private void ProcessTouchEnd(bool is_drag)
	{
		// Releases are also dropped under the tutorial lock.
		if (MITTutorial.instance.moveLock)
			return;

		// Only non-drag releases count toward the Tap achievement and the saved taps count.
		if (!is_drag)
		{
			AchievementsController.AddTaskValue(AchievementTaskType.Tap, 1.0, true);
			PlayerPrefs.SetInt("com.cyronor.tapodyssey.TapsCount", ++_tapsCount);
		}

		DisplayTouchEvent(false);
		// Clears drag when the drag finger lifts, in addition to Update doing the same.
		if (is_drag)
			drag = false;
	}

	#region Calculations tools

	void InitTouchEventForTrackFireRate()
	{
		// ClearAllEvents removes this subscription. Nothing here adds it again after that.
		DisplayTouchEvent += shootingState.ChangeTapCount;
	}

	/// <summary>
	/// Gets the overall damage per second.
	/// </summary>
	/// <returns>The damage per second</returns>
	public MITNumberValue OverallDamagePerSecond(bool ignore_main_and_super = false, bool ignore_super_only = false)
	{
		// Sums gun DPS over weapons with a level above zero in one of three modes, then separately
		// builds a secondary DPS that tunes the spawner. Each counted gun has ResetShootCounter
		// called, so every call changes gun counters and spawner settings.
		MITNumberValue overallDPS = MITNumberValue.Zero;

		for (int i = 0; i < player.weapons.Count; ++i)
		{
			MITBoosterUnit weapon = player.weapons[i];

			if (weapon.unitLevel <= 0)
				continue;

			// With ignore_super_only, main, secondary and currently shooting guns count. Shooting
			// guns are left out when ignore_main_and_super is also set.
			if (ignore_super_only)
			{
				if (weapon.type == MITUpgradeType.Main || weapon.type == MITUpgradeType.Secondary || (!ignore_main_and_super && weapon.gun.isShooting))
				{
					overallDPS += weapon.gun.DamagePerSecond;
					weapon.gun.ResetShootCounter();
				}
			}
			else if (ignore_main_and_super)
			{
				// With ignore_main_and_super alone, this condition narrows to Secondary weapons
				// only.
				if ((!ignore_main_and_super || weapon.type != MITUpgradeType.Main) && (weapon.type == MITUpgradeType.Main || weapon.type == MITUpgradeType.Secondary || (!ignore_main_and_super && weapon.gun.isShooting)))
				{
					overallDPS += weapon.gun.DamagePerSecond;
					weapon.gun.ResetShootCounter();
				}
			}
			else if (weapon.gun.UseType == MITGunParameter.UseType.AutoUse || weapon.gun.isShooting || weapon.type == MITUpgradeType.Main || weapon.type == MITUpgradeType.Secondary)
			{
				// With neither flag, auto-use, shooting, main and secondary guns count. Only the
				// main weapon is scaled by the tap state.
				if (weapon.type == MITUpgradeType.Main)
				{
					// In NotPressed the main weapon adds nothing to the result.
					if (shootingState.state == EShootState.NotPressed)
					{
						if (weapon.type == MITUpgradeType.Secondary)
							overallDPS += weapon.gun.DamagePerSecond;
					}
					else if (shootingState.state == EShootState.Pressed)
					{
						overallDPS += weapon.gun.DamagePerSecond;
						weapon.gun.ResetShootCounter();
					}
					else
					{
						// FastTap scales the main gun by TapRate percent; for example, TapRate 60
						// adds 60% of its DPS.
						overallDPS += weapon.gun.DamagePerSecond * (weapon.gun.TapRate / 100);
						weapon.gun.ResetShootCounter();
					}
				}
				else
				{
					overallDPS += weapon.gun.DamagePerSecond;
					weapon.gun.ResetShootCounter();
				}
			}
		}

		// This local shadows the static property of the same name. The static one is written only
		// at the end, through the class name.
		MITNumberValue overallSecondaryDPS = MITNumberValue.Zero;
		// The secondary total starts at 15 before any weapon is added.
		overallSecondaryDPS.Value = 15.0;
		for (int i = 0; i < player.weapons.Count; ++i)
		{
			MITBoosterUnit weapon = player.weapons[i];
			if (weapon.type == MITUpgradeType.Main || weapon.unitLevel <= 0)
				continue;

			// These branches use the same mode rules as above, except that main weapons are
			// already skipped.
			if (ignore_super_only)
			{
				if (weapon.type == MITUpgradeType.Main || weapon.type == MITUpgradeType.Secondary || (!ignore_main_and_super && weapon.gun.isShooting))
				{
					overallSecondaryDPS += weapon.gun.DamagePerSecond;
					weapon.gun.ResetShootCounter();
				}
			}
			else if (ignore_main_and_super)
			{
				if ((!ignore_main_and_super || weapon.type != MITUpgradeType.Main) && (weapon.type == MITUpgradeType.Main || weapon.type == MITUpgradeType.Secondary || (!ignore_main_and_super && weapon.gun.isShooting)))
				{
					overallSecondaryDPS += weapon.gun.DamagePerSecond;
					weapon.gun.ResetShootCounter();
				}
			}
			else if (weapon.gun.UseType == MITGunParameter.UseType.AutoUse || weapon.gun.isShooting || weapon.type == MITUpgradeType.Main)
			{
				// With neither flag, only auto-use or currently shooting non-main guns are added.
				overallSecondaryDPS += weapon.gun.DamagePerSecond;
				weapon.gun.ResetShootCounter();
			}
		}

		double dps = overallSecondaryDPS.Value;
		float enemiesPerSec;

		if (dps < 0.1f)
		{
			enemiesPerSec = 0;
		}
		else
		{
			// Enemies per second is secondary DPS per thousandth of stage health, divided by
			// difficulty. For example, DPS 15 with health multiplier 1000 and difficulty 3 gives
			// 15 / 3 = 5.
			mGrowthCoef = (float)(dps / curstage.enemyHealthMultiplier * 1000);
			enemiesPerSec = mGrowthCoef / curstage.difficulty;
		}

		var coefs = difficultyCoefs.GetCoefs(enemiesPerSec);

		// The spawn interval is the stage's spawnSpeed times the multiplier that difficultyCoefs
		// gives for that rate.
		enemySpawner.timeBetweenSpawns = curstage.spawnSpeed * coefs.spawn_interval_multiplyier;

		// Boss stages keep mob speed at 1, and the spawner scale is left untouched there.
		if (!curstage.isBoss)
		{
			curstage.mobSpeedMiltiplyier = coefs.mob_speed_multiplyier;

			if (mEnemySpawnerTransform == null)
			    mEnemySpawnerTransform = enemySpawner.gameObject.transform;
			
			// The spawner narrows as mobs speed up. A speed of 1 or less keeps width 1; 1.2 gives
			// 1 − 0.2 / 0.65 ≈ 0.69; 1.65 or more bottoms out at 0.1.
			mEnemySpawnerTransform.localScale = new Vector3(
				(coefs.mob_speed_multiplyier <= 1f) ? 1f : Mathf.Max(1f - (coefs.mob_speed_multiplyier - 1f) / 0.65f, 0.1f),
				mEnemySpawnerTransform.localScale.y,
				mEnemySpawnerTransform.localScale.z);
		}
		else
		{
			curstage.mobSpeedMiltiplyier = 1.0f;
		}

		if (ignore_main_and_super)
		{
			MITGameController.overallSecondaryDPS = overallSecondaryDPS;
		}

		// Either flag returns the secondary total; only the plain call returns the full total.
		if (ignore_main_and_super || ignore_super_only)
			return overallSecondaryDPS;

		return overallDPS;
	}

	/// <summary>
	/// Uses the same weapon and tap-state rules as the plain OverallDamagePerSecond call, but
	/// leaves secondary weapons out unless they are auto-use or shooting. It also resets the
	/// counted guns' shoot counters, and it does not touch the spawner.
	/// </summary>
	public MITNumberValue DPSForInterface()
	{
		MITNumberValue overall = MITNumberValue.Zero;

		int resetableCount = 0;

		// cycle through all of the upgrades 
		for (int i = 0; i < player.weapons.Count; ++i)
		{
			MITBoosterUnit weapon = player.weapons[i];

			if (weapon.unitLevel <= 0)
				continue;

			if (weapon.gun.UseType == MITGunParameter.UseType.AutoUse || weapon.gun.isShooting || weapon.type == MITUpgradeType.Main)
			{
				if (weapon.type == MITUpgradeType.Main)
				{
					if (shootingState.state == EShootState.NotPressed)
					{
						Debug.Log("From NotPressed");
						continue;
					}

					if (shootingState.state == EShootState.Pressed)
					{
						resetableCount++;
						overall += weapon.gun.DamagePerSecond;
						weapon.gun.ResetShootCounter();
						Debug.Log("From pressed");
					}
					else
					{
						resetableCount++;
						overall += weapon.gun.DamagePerSecond * (weapon.gun.TapRate / 100);
						weapon.gun.ResetShootCounter();
						Debug.Log("From FastTap");
					}
				}
				else
				{
					resetableCount++;
					overall += weapon.gun.DamagePerSecond;
					weapon.gun.ResetShootCounter();
				}
			}
		}
		return overall;
	}

	#endregion

	void LoadLocale()
	{
		string locale;
		// A saved locale wins. Otherwise Russian, Belarusian and Ukrainian systems get "ru" and
		// every other language gets "en".
		if (PlayerPrefs.HasKey("com.cyronor.tapodyssey.Locale"))
		{
			locale = PlayerPrefs.GetString("com.cyronor.tapodyssey.Locale");
		}
		else
		{
			switch (Application.systemLanguage)
			{
				case (SystemLanguage.Russian):
				case (SystemLanguage.Belarusian):
				case (SystemLanguage.Ukrainian):
					locale = "ru";
					break;
				default:
					locale = "en";
					break;
			}
		}
		// Loads "Locale/<code>_strings" from Resources, then refreshes every localizable text.
		LocaleManager.LoadFromResources("Locale/" + locale + "_strings");
		LocalizableText.UpdateAll();

		Statistics.SetUserProperty("Locale", locale);
	}

#region config reader
	/// <summary>
	/// Waits unti game config is fully loaded
	/// </summary>
	/// <returns>The for config ready.</returns>
	private IEnumerator WaitForConfigReady()
	{
		// Popups stay locked through loading until UnlockPopups near the end of this coroutine.
		MITUI.LockPopups();
		// Waits one frame first, so every Start in the scene has run before the config is polled.
		yield return null;

		// Polls once per frame, with no timeout, until the config reader reports ready.
		while (!GameConfigReader.Ready)
			yield return null;

	    enemyParams = GameConfigReader.GetEnemiesParams();

		// The dictionary is rebuilt from the config each time, so stale keys do not survive.
		enemyParamsDict.Clear();
		foreach (var kvp in enemyParams)
		{
			enemyParamsDict.Add(kvp.Key, kvp.Value);
		}
		
		GameConfigReader.GetPlayerParams();

	    Statistics.SetUserProperty("Balance version", GameConfigReader.BalanceVersion);
	    
		player.weaponParams = GameConfigReader.GetWeaponParams();

		GameConfigReader.GetEnhancements();
		GameConfigReader.GetAchievements();

		GameConfigReader.GetSkins();

		GameConfigReader.GetSuperWeaponsEffects();

		// Restores saved effects before the re-add loop below checks for them. Weapon damage is
		// recalculated later, in LoadGameState.
		LoadActiveEnhancementEffects(false);

		string currentSkinName = PlayerPrefs.GetString("com.cyronor.tapodyssey.CurrentSkin", "");
		// A saved skin name is applied by name. An empty value keeps the default skin.
		if (!string.IsNullOrEmpty(currentSkinName))
			player.ChangeSkin(currentSkinName);

		// Kill-speed observation is turned on only when that achievement is available.
		if (AchievementsController.IsAvailable(AchievementTaskType.KillMobsIn10Seconds))
			MITEnemy.EnableKillsAchievementObservation();

		GameConfigReader.GetBodyPrices();
		GameConfigReader.GetIAPCoefs();

		MITUI.instance.UpdateBodyPrice();

	    player.InitWeapons();

		// Needs enemyParams and SceneLoadedFirstTime, and the weapon cards' panels, which a
		// resumed tutorial hint opening the upgrade panel reads. It sets curstage, which
		// LoadGameState depends on.
		InitStages();

		// Adding all enhancements included in shop
		mCurrentEnhancementLevel = PlayerPrefs.GetInt("com.cyronor.tapodyssey.EnhancementLevel", 0);
		// Re-adds the effects of every owned enhancement level from 1 to the saved level, then
		// saves the list. Only a save holding no effects yet needs it: LoadActiveEnhancementEffects
		// has restored the saved ones.
		for (int i = 1; i <= mCurrentEnhancementLevel && !PlayerPrefs.HasKey("com.cyronor.tapodyssey.ActiveEnhancementEffect"); i++)
			if (mShopEnhancements.ContainsKey(i))
				foreach (var effect in mShopEnhancements[i].effects)
					mActiveEnhancementEffects.Add(effect);
		// Saving here always creates the key, even as an empty string, so later launches skip the
		// re-add loop above.
		SaveActiveEnhancementEffects();

		BIsStateLoaded = LoadGameState();
        MITUI.instance.SetMoney(money, false);
	    MITUI.instance.SetMoneySphere(moneySphere, false);
	    MITUI.instance.SetMoneyCrystal(moneyCrystal, false);

	    // Coin pools used by CoinsExplosion are created here, after the state has loaded.
	    LSDPoolManager.SharedInstance.InitPools();

		if (!tutorial)
		{
			enemySpawner.EnableMoneyMobGeneration();
		}

		// mCorrectionTicks has been set by the time checks in LoadGameState, so the session start
		// uses corrected time.
		mSessionStartTicks = DateTime.UtcNow.Ticks + mCorrectionTicks;

	    if (preloader)
	    {
	        preloader.SetActive(false);
	    }

		// From here on Update counts presence, ChangeStage shows notifications and ads, and
		// CheckForUpgrades works.
		LoadingGameState = false;

        MITUI.UnlockPopups();

        LoadLocationTransinitonAnimations();

        //Проверка на наличие апгрейда
        CheckForUpgrades();

        MITSoundDispatcher.instance.RestoreMusicSettings();
	}
#endregion

	private void OnDestroy()
	{
		// Also stops the static ad timer, which runs on this controller. The static flags keep
		// their values.
		StopAllCoroutines();
		instance = null;
	}

	/// <summary>
	/// Syncs the clock correction again, then pays idle time when idle mode is on and an exit time
	/// was saved. LoadGameState calls this once, and OnApplicationFocus calls it each time the app
	/// regains focus.
	/// </summary>
	private void ProcessIdleState()
	{
		long fromTicks = 0;
		DateTime dt = DateTime.UtcNow;

		// get current time from internet
		if (GameConfigReader.InternetAccess)
		{
			WebResponse response = null;
			try
			{
				response = WebRequest.Create(Environment.GetEnvironmentVariable("GAME_TIME_URL") ?? "http://google.com").GetResponse();
			}
			catch (WebException ex)
			{
				response = ex.Response;
			}

			if (response != null)
			{
				DateTime dtn = DateTime.ParseExact(response.Headers["date"], "ddd, dd MMM yyyy HH:mm:ss 'GMT'", CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AssumeUniversal);
				dtn = dtn.ToUniversalTime();

				Debug.Log ("+++++++++++++++++++++++++");
				Debug.Log ("Local UTC:" + dt.ToString ());
				Debug.Log ("Internet UTC:" + dtn.ToString ());

				mCorrectionTicks = dtn.Ticks - dt.Ticks;
				dt = dtn;

				response.Close();
				response = null;
			}
		}

		// A missing or unparsable exit time leaves fromTicks at 0.
		long.TryParse(PlayerPrefs.GetString("com.cyronor.tapodyssey.ExitTime"), out fromTicks);
		float passedSeconds = (float)((dt.Ticks - fromTicks) / 1e7);
		if (PlayerPrefs.HasKey("com.cyronor.tapodyssey.ExitTime") && PlayerPrefs.GetInt("com.cyronor.tapodyssey.IdleModeEnabled", 0) > 0)
		{
			Debug.Log("Passed seconds: " + passedSeconds.ToString());

			float idleTime = PlayerPrefs.GetFloat("com.cyronor.tapodyssey.TotalIdleTime", 0);
			idleTime += passedSeconds;
			PlayerPrefs.SetFloat("com.cyronor.tapodyssey.TotalIdleTime", idleTime);
			// The idle-time achievement is measured in minutes, so 7200 s stored gives 120.
			AchievementsController.SetTaskValue(AchievementTaskType.IdleTimeTotal, idleTime / 60.0f, true);

			float maxIdleSeconds = idleMaxHours * 3600f;
			// For example, 100 hours away with a 72-hour cap pays for 259200 s.
			if (passedSeconds > maxIdleSeconds)
				passedSeconds = maxIdleSeconds;

			// Absences of one minute or less add to the idle total but pay no reward.
			if (passedSeconds > 60.0f)
				IdleReward(passedSeconds);

	        enemySpawner.EnableMoneyMobGeneration();
		}

		// Weapon charge timers get the elapsed seconds whether or not idle mode is on. The
		// idleMaxHours cap applies only inside the idle branch.
		PlayerPrefsParams.LoadWeaponsChargeTime(passedSeconds);
	}

	private void OnApplicationQuit()
	{
		// Losing focus and then quitting would both save; this flag lets only the first one run.
		if (!alreadySaved)
		{
			SaveExitTime();
			PlayerPrefsParams.SaveWeaponsChargeTime();

			alreadySaved = true;
		}
	}

	private void OnApplicationFocus(bool focus)
	{
		if (!focus)
		{
			if (!alreadySaved)
			{
				SaveExitTime();
				PlayerPrefsParams.SaveWeaponsChargeTime();

				alreadySaved = true;
			}
		}
		else
		{
			// Regaining focus allows the next save and pays the time spent in the background as
			// idle time.
			alreadySaved = false;
			ProcessIdleState();
		}
	}

	public long GetSessionTicks()
	{
		// Corrected ticks since loading finished. Before WaitForConfigReady sets the start, the
		// start is 0.
		return DateTime.UtcNow.Ticks + mCorrectionTicks - mSessionStartTicks;
	}

	private float passedSecondsFromLastRun;
	private bool alreadySaved = false;

    public bool BIsStateLoaded = false;
	
	internal void SaveExitTime()
	{
		// The exit time is corrected ticks, which ProcessIdleState and LoadGameState subtract from
		// the next start's time.
		long currentTicks = DateTime.UtcNow.Ticks + mCorrectionTicks;

		PlayerPrefs.SetString("com.cyronor.tapodyssey.ExitTime", currentTicks.ToString());

		// Once a session has started, this adds the ticks since its start to the saved
		// TotalActiveTime.
		if (mSessionStartTicks > 0)
		{
			currentTicks -= mSessionStartTicks;
			long totalActiveTimeTicks = long.Parse(PlayerPrefs.GetString("com.cyronor.tapodyssey.TotalActiveTime", "0"));
			currentTicks += totalActiveTimeTicks;
			PlayerPrefs.SetString("com.cyronor.tapodyssey.TotalActiveTime", currentTicks.ToString());
		}

		// Flushes every pending PlayerPrefs change to disk, not just these keys.
		PlayerPrefs.Save();
	}

	public void ActivateHPText()
	{
		// Toggles one shared flag and pushes it to all active enemies.
		hpText = !hpText;
		for (int i = 0; i < enemies.Count; i++)
			enemies[i].ActivateHPText(hpText);
	}

	/// <summary>
	/// A coroutine for considering the damage per second for receiving this indicator
	/// Prevent huge Estimation of the value
	/// </summary>
	/// <returns>Time pause for calculating</returns>
	private IEnumerator CalculateDamageRoutine()
	{
		// Closes the tap interval with UpdateState before computing DPS, since the main weapon's
		// share depends on it. Without a damage indicator neither runs, so the spawner is not
		// retuned either.
		while (true)
		{
		    if (MITUI.instance.damageIndicator)
		    {
                shootingState.UpdateState();
		        MITUI.instance.damageIndicator.text = (OverallDamagePerSecond(false, false)).ToRoundedString();
            }
			yield return new WaitForSeconds(DPSRefreshInterval);
		}
	}

	/// <summary>
	/// Seconds between DPS refreshes, which is also the tap-counting window. It is read on each
	/// loop, so a change applies from the next wait.
	/// </summary>
	public float DPSRefreshInterval = 1.0f;

	/// <summary>
	/// Gets the damage per minute.
	/// </summary>
	/// <value>The damage per minute (!!)</value>
	public int DamagePerMinute
	{
		// Divides by the minutes played, but by 1 during the first minute. For example, 600 damage
		// after 30 s gives 600, and after 120 s gives 300.
		get { return (int)(overallDamage / (CurrentPlayTime < 60 ? 1f : CurrentPlayTime / 60f)); }
	}

	/// <summary>
	/// Gets the current play time.
	/// </summary>
	/// <value>The current play time</value>
	public float CurrentPlayTime
	{
		// Scaled seconds since Start, so slowed time adds less.
		get { return Time.time - startPlayTime; }
	}

	/// <summary>
	/// Performs reactions on the enemy destruction
	/// </summary>
	/// <param name="obj">Destoyed Enemy</param>
	public static void OnEnemyDestroy(MITDamagable obj, bool fake = false)
	{
		// Start first advertisement show trigger
		if (firstTimeStartAdvCoro)
		{
			// firstTimeStartAdvCoro is static, so only the first enemy destroyed in the app's run
			// starts the ad timer this way. Later timers are started by money-mob kills.
			firstTimeStartAdvCoro = false;
			instance.StartCoroutine(WaitForNextAdvTime());
		}

		// Pays coins, score and stage kills for a real kill, handles boss death, then raises
		// EnemyDestroyEvent. While a tutorial message is shown, it returns before any of that,
		// including the event.
		if (MITTutorial.instance.messegeIsActive)
			return;

		MITEnemy enemy = obj as MITEnemy;

		// Fake destroys, such as enemies leaving the screen, give nothing but still raise
		// EnemyDestroyEvent.
		if (!fake)
		{
			// Once the ad delay has passed, any non-boss kill while money mobs are available is
			// paid as a money mob, and the ad timer restarts. In this branch no score or stage
			// kill is added, and the no-kill counters are not reset.
			if (nextAdvTimeReached && !enemy.isBoss && MITSpawner.instance.mMoneyMobAvailable)
			{
				if (enemy.isMoneyStormItem)
				{
					instance.CoinsExplosion(obj.transform.position,
						UnityEngine.Random.Range(6, 10),
						UnityEngine.Random.Range(0.5f, 1.5f),
						enemy.rewardCurrency,
						false);
				}
				else if (CurrentStage.GetMoneyMobReward(true).ad)
				{
					// When the money-mob reward for this stage is ad-based, the ad button appears
					// and a bigger burst falls left.
					MITUI.instance.ShowMoneyAdButton();

					instance.CoinsExplosion(obj.transform.position,
						UnityEngine.Random.Range(12, 16),
						UnityEngine.Random.Range(0.5f, 1.5f),
						enemy.rewardCurrency,
						true);
				}
				else instance.CoinsExplosion(obj.transform.position,
					UnityEngine.Random.Range(6, 10),
					UnityEngine.Random.Range(0.5f, 1.5f),
					enemy.rewardCurrency,
					false);

				// Time until next mob-advertisement
				instance.StartCoroutine(WaitForNextAdvTime());
			}
			else
			{
				// Give boss coins
				if (enemy.isBoss)
				{
					instance.CoinsExplosion(obj.transform.position,
						UnityEngine.Random.Range(10, 15),
						UnityEngine.Random.Range(0.5f, 3.0f),
						enemy.rewardCurrency,
						false);

					// Counts when the boss dies within 5 seconds of the timer's start; for
					// example, max 30 and current 26 gives 4.
					if ((instance.stageTimer.max - instance.stageTimer.current) <= 5.0f)
					{
						AchievementsController.AddTaskValue(AchievementTaskType.KillBossIn5Seconds, 1.0, true);
					}
				}
				else
				{
					instance.CoinsExplosion(obj.transform.position,
						UnityEngine.Random.Range(1, 6),
						UnityEngine.Random.Range(0.5f, 1.5f),
						enemy.rewardCurrency,
						false);
				}

				// Score grows by the enemy's maximum total health.
				instance.ChangeScore((int)obj.GetTotalHealth().max.Value);

				// A kill counts for the stage only when the enemy's level matches the current
				// stage number, so enemies left over from another stage do not count.
				if (CurrentStage.num == enemy.level)
					CurrentStage.ChangeKills(enemy != null ? enemy.isBoss : false);

				if (enemy.isBoss)
				{
					instance.BossDestroyed();
					instance.boss = null;
				}

				// A real kill restarts the no-kill timer and zeroes the DontKill task.
				instance.mDontKillSecondsCounter = 0;
				AchievementsController.SetTaskValue(AchievementTaskType.DontKill, 0.0, false);
			}
		}

		EnemyDestroyEvent(enemy);
	}

	/// <summary>
	/// Delays between money-mob ad windows, in minutes. GetNextDelay walks the list and then
	/// repeats the last entry.
	/// </summary>
	public float[] advTimeDelayList;
	private static int sessionAdvCount = 0;
	private static bool nextAdvTimeReached = false;
	private static bool firstTimeStartAdvCoro = true;

	public static float GetNextDelay()
	{
		Debug.LogWarning("Get next delay for ad");

		// For [3, 5, 10] this gives 180, 300, 600, 600 and so on. The list needs at least one
		// entry.
		if (sessionAdvCount < instance.advTimeDelayList.Length - 1)
		{
			float res = instance.advTimeDelayList[sessionAdvCount] * 60f;
			sessionAdvCount++;
			return res;
		}
		else
		{
			return instance.advTimeDelayList[sessionAdvCount] * 60f;
		}
	}

	private static IEnumerator WaitForNextAdvTime()
	{
		Debug.LogWarning("Call WaitForNextAdvTime");

		nextAdvTimeReached = false;
		// Realtime wait, so the idle reward's slowed time does not stretch it.
		yield return new WaitForSecondsRealtime(GetNextDelay());
		Debug.LogWarning("Next ad time reached");
		nextAdvTimeReached = true;
	}

	public static void OnEnemySpawn(MITEnemy enemy)
	{
		// A boss spawn shows the boss UI and starts its timer through BossArrived.
		if (enemy.isBoss)
		{
			instance.BossArrived(enemy);
			instance.boss = enemy;
		}

		EnemySpawnEvent(enemy);
	}

	// Вызывается, когда враг отображается на экране или, когда пропадает из поля зрения. Это нужно для деактивации колизии врага, чтобы он не мешал другим
	public static void OnEnemyVisible(MITEnemy enemy, bool val)
	{
		// Handlers see every visibility change. A leaving enemy that goes out of view is then
		// fake-destroyed.
		EnemyVisibleEvent(enemy, val);
		//Destroy fake when mob goes away from screen
		if (!val)
			if (enemy.leaving)
				enemy.FakeDestroy();
	}

	/// <summary>
	/// Determines whether money is enough to pay
	/// </summary>
	/// <returns><c>true</c> if money is enough; otherwise, <c>false</c>.</returns>
	/// <param name="checkSum">Amount of money</param>
	public static bool HaveMoney(MITNumberValue checkSum)
	{
		// Inclusive check: an exact balance is enough.
		return checkSum <= instance.money;
	}
	/// <summary>
	/// Haves the money sphere.
	/// </summary>
	/// <returns><c>true</c>, if money sphere was haved, <c>false</c> otherwise.</returns>
	/// <param name="checkSum">Check sum.</param>
	public static bool HaveMoneySphere(MITNumberValue checkSum)
	{
		return checkSum <= instance.moneySphere;
	}
	/// <summary>
	/// Haves the money crystal.
	/// </summary>
	/// <returns><c>true</c>, if money crystal was haved, <c>false</c> otherwise.</returns>
	/// <param name="checkSum">Check sum.</param>
	public static bool HaveMoneyCrystal(MITNumberValue checkSum)
	{
		return checkSum <= instance.moneyCrystal;
	}

	public void ChangeScore(int delta)
	{
		score += delta;
        // The score indicator is optional; the score still changes without it.
        if (MITUI.instance.scoreIndicator != null)
        {
            MITUI.instance.scoreIndicator.text = score.ToString();
        }
	}

	/// <summary>
	/// Changes money to desired amount.
	/// </summary>
	/// <param name="delta">Amount of money</param>
	/// <param name="currency">Currency</param>
	public void ChangeMoney(MITNumberValue delta, Currency currency = Currency.Unspecified)
	{
		// Crystals and spheres add the delta as it is. Gold is scaled by incomeFactor. Balances
		// never go below zero.
		if (currency == Currency.Crystal)
		{
			moneyCrystal += delta;

			// check for negative numbers
			if (moneyCrystal.IsNegative)
				moneyCrystal = MITNumberValue.Zero;

			// The second argument is true only for a positive delta.
			MITUI.instance.SetMoneyCrystal(moneyCrystal, delta.IsPositive);

			if (delta.IsNegative)
			{
				// Spending achievements take the absolute value of the delta that was passed in.
				AchievementsController.AddTaskValue(AchievementTaskType.SpendCrystal, Math.Abs(delta.Value), true);
			}
		}
		else if (currency == Currency.Sphere)
		{
			moneySphere += delta;

			// check for negative numbers
			if (moneySphere.IsNegative)
				moneySphere = MITNumberValue.Zero;

			MITUI.instance.SetMoneySphere(moneySphere, delta.IsPositive);

			if (delta.IsNegative)
			{
				AchievementsController.AddTaskValue(AchievementTaskType.SpendSphere, Math.Abs(delta.Value), true);
			}
		}
		else
		{
			// Gold is scaled before it is added; for example, 100 at incomeFactor 1.5 adds 150.
			// Negative deltas are scaled as well.
			MITNumberValue deltaIncome = delta * incomeFactor;
			money += deltaIncome;

			if (deltaIncome > MITNumberValue.Zero)
				totalGold += deltaIncome;

			// The total-gold text is refreshed on every gold change, before the balance is
			// clamped.
			MITUI.instance.totalGoldText.text = totalGold.ToRoundedString();

			// check for negative numbers
			if (money.IsNegative)
				money = MITNumberValue.Zero;

			MITUI.instance.SetMoney(money, delta.IsPositive);

			if (delta.IsNegative)
			{
				AchievementsController.AddTaskValue(AchievementTaskType.SpendGold, Math.Abs(delta.Value), true);
			}
		}

		// save money
		if (delta != MITNumberValue.Zero)
		{
			if (currency == Currency.Crystal)
			{
				string encodedMoneyCrystal = moneyCrystal.EncryptToBase64String();
				PlayerPrefs.SetString("com.cyronor.tapodyssey.MoneyCrystal", encodedMoneyCrystal);

				Statistics.SetUserProperty("Money Crystal", moneyCrystal.Value);
			}
			else if (currency == Currency.Sphere)
			{
				string encodedMoneySphere = moneySphere.EncryptToBase64String();
				PlayerPrefs.SetString("com.cyronor.tapodyssey.MoneySphere", encodedMoneySphere);

				Statistics.SetUserProperty("Money Sphere", moneySphere.Value);
			}
			else
			{
				string encodedMoney = money.EncryptToBase64String();
				PlayerPrefs.SetString("com.cyronor.tapodyssey.MoneyGold", encodedMoney);

				Statistics.SetUserProperty("Money Gold", money.Value);
			}
		}

		// Raised without a null check, unlike the after-event below.
		MoneyChangeEvent();
		if (AfterMoneyChangeEvent != null)
			AfterMoneyChangeEvent();

		// apply enhancement "BulletSpeedMultiplyer"
		for (int i = 0; i < ActiveEnhancementEffects.Count; i++)
		{
			// Re-applied on every money change. When several effects match, the last one in the
			// list sets the multiplier.
			var effect = ActiveEnhancementEffects[i];
			if (effect.type == EnhancementType.BulletSpeedMultiplyer)
			{
				MITGun.mShellSpeedMultiplyer = effect.value;
			}
		}

		// check boosterPanel
		if (delta > MITNumberValue.Zero)
			CheckForUpgrades();
	}

	/// <summary>
	/// Raises the when boss arrived event
	/// </summary>
	/// <param name="boss">Boss</param>
	private void BossArrived(MITEnemy boss)
	{
		// Shows the boss's health and makes the boss button active with no cooldown. It starts the
		// stage timer and clears any holding back.
		MITClampedNumber clampedHealth = boss.GetTotalHealth();
		MITUI.instance.bossButton.SetHPprogress(clampedHealth.percent);
		MITUI.instance.bossButton.SetHPText(clampedHealth.current.ToRoundedString());
		MITUI.instance.bossButton.gameObject.SetActive(true);

		MITUI.instance.bossButton.Activate(true);
		MITUI.instance.bossButton.ResetCooldown();

		MITUI.instance.progressIndicatorVisible = false;
		bossWasArrived = true;
		stageTimer.Refresh();

		bossIsWaiting = false;
		PlayerPrefs.SetInt("com.cyronor.tapodyssey.BossIsWaiting", 0);

		if (MITUI.instance.bossArrivingIndicator != null)
		{
			// The arriving indicator appears only when popups are allowed.
			if (MITUI.popupsAllowed)
				MITUI.instance.bossArrivingIndicator.SetActive(true);
		}

		Statistics.TrackEvent("Fight boss");
	}

	/// <summary>
	/// Raises the boss destroyed event
	/// </summary>
	private void BossDestroyed()
	{
		// Hides the boss button and brings the progress indicator back. Holding back is cleared in
		// memory and in PlayerPrefs.
		bossWasArrived = false;
		MITUI.instance.bossButton.Reset();
		MITUI.instance.bossButton.Activate(false);
		MITUI.instance.bossButton.gameObject.SetActive(false);
		MITUI.instance.progressIndicatorVisible = true;

		bossIsWaiting = false;
		PlayerPrefs.SetInt("com.cyronor.tapodyssey.BossIsWaiting", 0);
	}

	/// <summary>
	/// Boss battle failed and go to the previous stage
	/// </summary>
	private void BossBattleFailed()
	{
		// Kicks enemies away and resets the boss button. On a normal stage the player is then held
		// before the boss, with a cooldown and an interstitial. A warp stage clears holding back
		// instead, and the UI leaves warp.
		EnemiesKickAway();
		MITUI.instance.bossButton.Reset();
		MITUI.instance.bossButton.Activate(false);
		bossWasArrived = false;
		boss = null;

		if (curstage.stageType == BattleStage.BattleStageType.Normal)
		{
			bossIsWaiting = true;
			PlayerPrefs.SetInt("com.cyronor.tapodyssey.BossIsWaiting", 1);
			MITUI.instance.bossButton.BeginCooldown();
			AdsController.ShowInterstitial();
		}
		else
		{
			bossIsWaiting = false;
			PlayerPrefs.SetInt("com.cyronor.tapodyssey.BossIsWaiting", 0);
		}

		// ClearAllEvents (prestige) leaves it null until a tutorial step subscribes.
		if (BossBattleFailedEvent != null)
			BossBattleFailedEvent();
		MITUI.instance.ShowBossBattleFailedNotification();

		if (CurrentStage.stageType == BattleStage.BattleStageType.Warp)
			MITUI.instance.LeaveWarp();
	}

	internal void DispatchBossButtonCooldownEvent()
	{
		if (BossButtonCooldownEvent != null)
			BossButtonCooldownEvent();
	}

	/// <summary>
	/// Changes the stage by num.
	/// </summary>
	/// <param name="num">stage number</param>
	/// <param name="win">If set to <c>true</c> win</param>
	public void ChangeStage(int num, bool win, bool reset_boss_waiting = false)
	{
		// Looks the number up among warp stages when the current stage is a warp, otherwise among
		// all stages. A missing number gives null, which the overload below ignores.
		BattleStage newStage = GetStage(num, (curstage.stageType == BattleStage.BattleStageType.Warp));

		if (reset_boss_waiting)
			bossIsWaiting = false;

		ChangeStage(newStage, win);
	}

	/// <summary>
	/// Changes stage by stage object
	/// </summary>
	/// <param name="stage">stage object</param>
	/// <param name="win">If set to <c>true</c> win</param>
	public void ChangeStage(BattleStage stage, bool win)
	{
		if (stage == null)
			return;

		// Leaving a boss stage without a win counts as a lost boss fight. LoseBossRepetitively
		// then keeps growing until a change is made from a non-boss stage.
		if (curstage.isBoss)
		{
			if (!win)
			{
				BossBattleFailed();

				AchievementsController.AddTaskValue(AchievementTaskType.LoseBossRepetitively, 1.0, true);
				AchievementsController.AddTaskValue(AchievementTaskType.LoseBossTotal, 1.0, true);
			}
		}
		else
		{
			AchievementsController.SetTaskValue(AchievementTaskType.LoseBossRepetitively, 0.0, false);

			// While holding back, any change requested from a non-boss stage restarts that stage
			// instead. This lasts until bossIsWaiting is cleared by reset_boss_waiting,
			// BossArrived, BossDestroyed, GoToWarpStage or BossButtonReaction.
			if (bossIsWaiting)
			{
				curstage.Start();
				return;
			}
		}

		// Show level up notification
		if (curstage != stage)
		{
			// Level-up notices appear only between non-boss stages of the same type, after
			// loading.
			if (!LoadingGameState && !stage.isBoss && !curstage.isBoss && curstage.stageType == stage.stageType)
				MITUI.instance.ShowLevelUpNotification(stage.num);

			// Show ad before new locaiton
			if (!LoadingGameState && stage.num > 5 && stage.num % 5 == 1)
			{
				AdsController.ShowInterstitial();
			}

			// Enemies are kept when leaving a boss stage for a stage of the same type; every other
			// change kicks them away.
			if (!curstage.isBoss || curstage.stageType != stage.stageType)
				EnemiesKickAway();

			// Уничтожить арку, когда заходим/выходим из варпа
			if (curstage.stageType != stage.stageType && !stage.isBoss)
				BossDestroyed();

			// Отсылаем событие прогрессии
			if (!LoadingGameState && curstage != null)
			{
				if (curstage.num < stage.num || curstage.stageType != stage.stageType)
				{
					Statistics.TrackEvent("Level reached", stage.num);
				}
			}
		}
		
		Statistics.SetUserProperty("Level", stage.num);

		// Computed before curstage is replaced, so it means "this change leaves warp".
		bool wasInWarp = curstage.stageType != stage.stageType && curstage.stageType == BattleStage.BattleStageType.Warp;

		curstage = stage;

		// Only normal stages are reported to the server, and only when logged in.
		if (stage.stageType == BattleStage.BattleStageType.Normal && Server.Instance.LoggedIn)
			Server.Instance.SetLevel (stage.num);

		float bossTimeReduction = 1.0f;

		// A new timer for every stage, so BossBattleTimedOut is false right after a change.
		stageTimer = new MITClampedValue(curstage.timeToComplete * bossTimeReduction);

		// Runs before Start so the leave-warp level matches the new stage.
		UpdateLeaveWarpLevel();
		curstage.Start();

		ChangeStageEvent(curstage);
		
		if (wasInWarp)
		{
			MITUI.instance.commonProgressIndicator.gameObject.SetActive(true);
			MITUI.instance.warpProgressIndicator.gameObject.SetActive(false);
		}
		
		// A warp change writes only the warp index. The saved normal StageIndex stays as it was,
		// for LeaveWarp to return to.
		if (stage.stageType == BattleStage.BattleStageType.Normal)
		{
			PlayerPrefs.SetInt("com.cyronor.tapodyssey.StageIsWarp", 0);
			PlayerPrefs.SetInt("com.cyronor.tapodyssey.StageIndex", curstage.num);
			PlayerPrefs.SetInt("com.cyronor.tapodyssey.StageWin", win ? 1 : 0);
		}
		else
		{
			PlayerPrefs.SetInt("com.cyronor.tapodyssey.StageIsWarp", 1);
			PlayerPrefs.SetInt("com.cyronor.tapodyssey.StageWarpIndex", curstage.num);
		}
	}

	public void EnemiesKickAway()
	{
		for (int enemyNdx = 0; enemyNdx < enemies.Count; enemyNdx++)
		{
			// Each active enemy is told to leave; the list is walked by index.
			enemies[enemyNdx].GetAway();
		}
	}

	/// <summary>
	/// Adds the active enemeis list
	/// </summary>
	/// <param name="enemy">Enemy</param>
	public static void AddActiveEnemy(MITEnemy enemy)
	{
		if (instance != null)
		{
			// The list feeds MaxEnemies, GetNearestEnemy, EnemiesKickAway and ActivateHPText.
			instance.enemies.Add(enemy);
		}
	}

	/// <summary>
	/// Removes the active enemies list
	/// </summary>
	/// <param name="enemy">Enemy</param>
	public static void RemoveActiveEnemy(MITEnemy enemy)
	{
		if (instance != null)
		{
			instance.enemies.Remove(enemy);
		}
	}

	/// <summary>
	/// Changes the stage to the next or previous
	/// </summary>
	/// <param name="next">If set to <c>true</c> next</param>
	public void ChangeStage(bool next)
	{
		// Going back needs a stage number above 1. Going forward follows nextStageNum, and a value
		// of 0 or less does nothing. Going back passes win as false, so from a boss stage it
		// counts as a lost fight.
		if (!next)
		{
			if (curstage.num - 1 > 0)
			{
				ChangeStage(curstage.num - 1, false, false);
			}
		}
		else
		{
			if (curstage.nextStageNum > 0)
			{
				ChangeStage(curstage.nextStageNum, true, false);
			}
		}
	}

	/// <summary>
	/// Gets stage by number
	/// </summary>
	/// <returns>The stage.</returns>
	/// <param name="num">Stage number</param>
	public BattleStage GetStage(int num, bool warp = false)
	{
		// Returns the first stage with the number. With warp set it must also be a warp stage, so
		// normal stages with the same number are skipped. Without warp set, whichever type comes
		// first in the list is returned.
		for (int i = 0; i < stages.Count; i++)
		{
			if (stages[i].num == num)
			{
				if (!warp || warp && stages[i].stageType == BattleStage.BattleStageType.Warp)
				{
					return stages[i];
				}
			}
		}

		Debug.LogError("Stage with number '" + num + "' not found! total=" + stages.Count, gameObject);
		return null;
	}

	/// <summary>
	/// Calculated nearest to the spehre of influence of the tower of the enemy
	/// </summary>
	/// <returns>nearest Enemy</returns>
	/// <param name="tr">Sphere of influence</param>
	public static MITEnemy GetNearestEnemy(Transform tr)
	{
        // Only enemies 3 to 20 units above and within 5 units sideways of the aircraft are
        // considered. Of those, the one nearest to tr wins; with none, it returns null.
        MITEnemy enemy = null;
		float tempDist = 10000;
		float dist = 0;
		for (int i = 0; i < instance.enemies.Count; i++)
		{
            MITEnemy item = instance.enemies[i];
			if (item.transform.position.y > MITPlayer.instance.airCraftModel.position.y + 20)
				continue;
			if (item.transform.position.y < MITPlayer.instance.airCraftModel.position.y + 3)
				continue;
			if (item.transform.position.x > MITPlayer.instance.airCraftModel.position.x + 5)
				continue;
			if (item.transform.position.x < MITPlayer.instance.airCraftModel.position.x - 5)
				continue;

			dist = Vector3.Distance(tr.position, item.transform.position);
			if (dist < tempDist)
			{
				tempDist = dist;
                enemy = item;
			}

		}
		return enemy;
	}

	/// <summary>
	/// Anchors the drag at the screen point of the ray's hit on layer 8. When nothing is hit, the
	/// previous anchor stays.
	/// </summary>
	private void UpdateStartDragPosition(Touch touch)
	{
		if (Camera.main == null)
			return;
		if (Physics.Raycast(Camera.main.ScreenPointToRay(touch.position), out dragPositionHit, float.PositiveInfinity, movingMask))
		{
			if (dragPositionHit.collider.gameObject.layer == 8)
			{
				mStartDragPosition = mainCamera.WorldToScreenPoint(dragPositionHit.point);
				mCurrentDragScreenPosition = mStartDragPosition;
			}
		}
	}

	/// <summary>
	/// Skips gaps smaller than speed × deltaTime. Otherwise it moves the anchor toward the finger
	/// by at most moveStartDragPositionSpeed; for example, a gap of 10 with speed 0.5 closes by 0.5
	/// per frame.
	/// </summary>
	private void MoveStartDragPosition(float deltaTime)
	{
		float diff = Mathf.Abs(mCurrentDragScreenPosition.x - mStartDragPosition.x);
		if (diff < moveStartDragPositionSpeed * deltaTime)
			return;
		diff = Mathf.Min(diff, moveStartDragPositionSpeed);

		if (mCurrentDragScreenPosition.x < mStartDragPosition.x)
			mStartDragPosition.x -= diff;
		else
			mStartDragPosition.x += diff;
	}

	/// <summary>
	/// Target x = model x + (hit x − anchor world x) × sensitivity. For example, model 1, hit 3,
	/// anchor 2 and sensitivity 1.5 give 2.5.
	/// </summary>
	public void GetDragPosition(Touch touch)
	{
		if (Physics.Raycast(mainCamera.ScreenPointToRay(touch.position), out dragPositionHit, float.PositiveInfinity, movingMask))
		{
			if (dragPositionHit.collider.gameObject.layer == 8)
			{
				// The anchor keeps the depth it got from WorldToScreenPoint, so converting it back
				// gives a point at the hit's distance.
				Vector3 startDrag = mainCamera.ScreenToWorldPoint(mStartDragPosition);
				float tmpPos = (dragPositionHit.point.x - startDrag.x) * controlSensitivity;
				mCurrentDragScreenPosition = mainCamera.WorldToScreenPoint(dragPositionHit.point);
				player.moveTargetPoint.x = player.modelPos.x + tmpPos;
			}
		}
	}

    /// <summary>
    /// Handles the upgrade action
    /// </summary>
    /// <param name="booster">Booster.</param>
    public static void OnUpgrade(MITBoosterUnit booster)
    {
        // Saves the absolute level under the weapon's key, which LoadGameState reads back. A level
        // of 0 is not saved.
        if (booster.unitLevel > 0)
        {
            PlayerPrefs.SetInt("com.cyronor.tapodyssey.Weapon" + booster.id.ToString(), booster.unitLevel);

            foreach (var w in MITPlayer.instance.weapons)
            {
                if (w != null && w.unitLevel > 0)
                    Statistics.SetUserProperty("Weapon level " + w.stringID, w.unitLevel);
            }

            Statistics.SetUserProperty("DPS", instance.OverallDamagePerSecond(true, false).Value);
        }

        // The upgrade event and the notify reset run for every upgrade, whatever the level.
        UprgadeEvent(booster);
        PanelToggleNotifyObject.DeactivateWeaponsNotify();
    }

    /// <summary>
    /// Проверяет есть ли возможность апгрейда
    /// </summary>
    private void CheckForUpgrades()
    {
		// Если панель апгрейдов открыта, то не нужно проверять, тк ее не видно
		if (upgradePanelIsActive)
		{
			return;
		}

		// Чтобы не засорять дебаг, если проверка запущена пока не проинициализированы все переменные
		if (LoadingGameState)
			return;

		// The shop animation plays at most once per check, for the first affordable weapon not yet
		// shown at its current level. Every affordable weapon still gets its notify flag. When no
		// animation was triggered, the idle animation plays instead.
		bool hasAvailableBoosters = false;
		bool firstMessage = true;
    	
		// Проверить все бустеры в игре на возможность апгрейда
		for (int i = 0; i < player.weapons.Count; ++i)
		{
			if (HaveMoney(player.weapons[i].GetPrice()))
			{
				if (!PanelToggleNotifyObject.AlreadyShowedWeapon(player.weapons[i].stringID, player.weapons[i].unitLevel)
					&& firstMessage && PlayUpgradeAvailableAnimationEvent != null)
				{
					PlayUpgradeAvailableAnimationEvent("OpenShopNotification");
					hasAvailableBoosters = true;
					firstMessage = false;
				}

				PanelToggleNotifyObject.ActivateWeaponsNotify(player.weapons[i].id);
			}
		}

		// Body and engine checks wait until LoadGameState has returned.
		if (BIsStateLoaded)
		{
			//BODIES
			if (player.curBodyLevel < player.bodies.Count - 1)
			{
				// Checks only the next body level, priced in spheres; the last body has no next
				// level.
				int nextBodyLevel = player.curBodyLevel + 1;
				if (HaveMoneySphere(player.bodiesPrices[nextBodyLevel]))
				{
					PanelToggleNotifyObject.ActivateAircraftNewNotify();
				}
			}

			//ENGINE
			int nextEngineLvl = instance.mCurrentEnhancementLevel + 1;

			Enhancement nextEngine = null;
			// A missing next level throws from the indexer and is caught, so the top engine level
			// gives null.
			try {
				nextEngine = instance.mShopEnhancements[nextEngineLvl];
			}catch(Exception){
				nextEngine = null;
			}
			if (nextEngine != null)
			{
				var prSphere = nextEngine.GetPriceSphere();
				var prCrystal = nextEngine.GetPriceCrystal();
				bool havePriceSphere = HaveMoneySphere(prSphere);
				bool havePriceCrystal = HaveMoneyCrystal(prCrystal);


				// The engine notice needs both the sphere price and the crystal price to be
				// affordable.
				if (havePriceSphere && havePriceCrystal)
				{
					PanelToggleNotifyObject.ActivateEngineNewNotify();
				}
			}
		}

		if (MITUI.instance.buttonPrestige != null)
		{
			MITUI.instance.buttonPrestige.UpdateDpsValue ();
		}

	    if(!hasAvailableBoosters && PlayUpgradeAvailableAnimationEvent != null)
	        PlayUpgradeAvailableAnimationEvent("OpenShopIdle");
    }

	/// <summary>
	/// Draws coins from pools: spheres for Sphere, gold coins for every other currency. Spread is
	/// divided by the coin's scale, and coins are parented to the player.
	/// </summary>
	public void CoinsExplosion(Vector3 position, int coinsCount, float dir, Currency currency, bool fall_left = false)
	{
	    for (int i = 0; i < coinsCount; i++)
	    {
			MITCoin coin;

			if (currency == Currency.Sphere)
				coin = LSDPoolManager.SharedInstance.GetSphereFromPool();
			else
				coin = LSDPoolManager.SharedInstance.GetGoldFromPool();

	        coin.transform.position = position;
	        coin.transform.SetParent (playerTransform);
	        coin.moneyMobCoin = fall_left;
	        coin.Refresh(dir / coin.transform.localScale.x);
	        coin.gameObject.SetActive(true);
	    }
	}

	/// <summary>
	/// -1 until it is read from PlayerPrefs. UpdateLeaveWarpLevel reads it when it is still -1.
	/// </summary>
	private int mCurrentWarpNumber = -1;

	public void GoToWarp()
	{
		GoToWarpStage();
	}

	/// <summary>
	/// Finds the warp stage with the given number and does nothing when there is none. The count is
	/// read before it is increased, so for a saved 2 this stores 2, saves 3 and reports "Warp
	/// enter" 2.
	/// </summary>
	private void GoToWarpStage(int stage_num = 1)
	{
		MITBattleStage warpStage = null;

		foreach (var st in stages)
		{
			if (st.stageType == BattleStage.BattleStageType.Warp && st.num == stage_num)
			{
				warpStage = st;
				break;
			}
		}

		if (warpStage != null)
		{
			mCurrentWarpNumber = PlayerPrefs.GetInt("com.cyronor.tapodyssey.WaprNumber", 0);
			int warpNum = IncreaseWarpNumber();

			// Cleared so ChangeStage goes into the warp instead of restarting the current stage.
			bossIsWaiting = false;
			ChangeStage(warpStage, true);

			Statistics.TrackEvent("Warp enter", warpNum);
		}
	}

	private bool mLeavingWarp = false;
	
	/// <summary>
	/// The flag blocks a second call made while this one is still running, for example from the UI
	/// reacting to the stage change. The player returns to the saved normal stage (1 by default)
	/// with win false, so leaving from a warp boss stage takes the lost-boss path.
	/// </summary>
	public void LeaveWarp()
	{
		if (mLeavingWarp)
			return;

		mLeavingWarp = true;

		if (curstage.stageType != BattleStage.BattleStageType.Warp)
		{
			mLeavingWarp = false;
			return;
		}

		if (LeaveWarpAllowed)
		{
			int stage = PlayerPrefs.GetInt("com.cyronor.tapodyssey.StageIndex", 1);
			BattleStage nextStage = GetStage(stage, false);
			ChangeStage(nextStage, false);

			int warpNum = PlayerPrefs.GetInt("com.cyronor.tapodyssey.WaprNumber", 0);
			Statistics.TrackEvent("Warp exit", warpNum);

			AchievementsController.AddTaskValue(AchievementTaskType.WarpCount, 1.0, true);

			// Start cooldown
			long currentTicks = DateTime.UtcNow.Ticks + mCorrectionTicks;
			// The cooldown that GetWarpChargeTimeLeft measures starts at this corrected timestamp.
			PlayerPrefs.SetString("com.cyronor.tapodyssey.WarpExitTime", currentTicks.ToString());
		}

		mLeavingWarp = false;
	}

	public static int WarpAllowedLevel = 75;
	/// <summary>
	/// Warp cooldown in seconds: 86400, one day.
	/// </summary>
	public static int WarpChargeTime = 24 * 60 * 60;
	public static int WarpUnlockPrice = 1;

    #region PrestigeParams

    public static int prestigeAllowedLvl = 0;

    public static float PrestigeAllowedLvlGrow = 0;

    public static double PrestigeLogK = 0;

    private static bool _prestigeAlreadyAvailable = false;
    private static double _prestigeMultiplyer = 1;
    #endregion

    public bool WarpAllowed
	{
		// False inside warp. Otherwise true from stage WarpAllowedLevel on.
		get { return curstage.stageType != BattleStage.BattleStageType.Warp && curstage.num >= WarpAllowedLevel; }
	}

    public bool PrestigeResetAllowed { get { return curstage.num >= PrestigeResetAllowedLvl; } }

    /// <summary>
    /// Нужно для отображения кнопки "Призмик" на сцене
    /// </summary>
    public static bool SceneLoadedFirstTime = true;

    public bool PrestigeAlreadyAllowed { get { return _prestigeAlreadyAvailable; } set { _prestigeAlreadyAvailable = value; } }

    /// <summary>
    /// On a first load this is the base level; after that it grows with the multiplier. For
    /// example, base 100, multiplier 2.5 and growth 20 give 100 + 50 = 150. The setter changes only
    /// the base.
    /// </summary>
    public static int PrestigeResetAllowedLvl
    {
        get
        {
            return SceneLoadedFirstTime ? prestigeAllowedLvl : prestigeAllowedLvl + (int)(PrestigeMultiplyer * PrestigeAllowedLvlGrow);
        }

        set
        {
            prestigeAllowedLvl = value;
        }
    }

    public static double PrestigeMultiplyer
    {
        get { return _prestigeMultiplyer; }
        // Values of 1 or less store 1; for example, 0.5 becomes 1.
        set
        {
            if (value <= 1)
                _prestigeMultiplyer = 1;
            else
                _prestigeMultiplyer = value;
        }
    }

    public bool WarpAllowedByLevel
	{
		// Uses the saved normal stage index, so it still answers while inside warp.
		get { return PlayerPrefs.GetInt("com.cyronor.tapodyssey.StageIndex", 1) >= WarpAllowedLevel; }
	}

	/// <summary>
	/// For example, leaving warp 6 hours ago gives 86400 − 21600 = 64800 s. It returns 0 if warp
	/// was never left or the cooldown is over.
	/// </summary>
	public float GetWarpChargeTimeLeft()
	{
		if (PlayerPrefs.HasKey("com.cyronor.tapodyssey.WarpExitTime"))
		{
			long fromTicks = long.Parse(PlayerPrefs.GetString("com.cyronor.tapodyssey.WarpExitTime"));
			long currentTicks = DateTime.UtcNow.Ticks + mCorrectionTicks;
			float passedSeconds = (float)((currentTicks - fromTicks) / 1e7);
			return Mathf.Max(0, WarpChargeTime - passedSeconds);
		}
		return 0;
	}

	public bool LeaveWarpAllowed
	{
		get { return true; }
	}

	public int LeaveWarpLevel
	{
		get;
		private set;
	}

	private void UpdateLeaveWarpLevel()
	{
		// Picks the lowest warp stage whose warpExitNumber equals the next warp count. When none
		// matches, Int32.MaxValue loses to Min and the highest warp stage number is used. For
		// example, warp count 2 looks for exit number 3; stages 5 and 8 with it give 5.
		if (mCurrentWarpNumber < 0)
			mCurrentWarpNumber = PlayerPrefs.GetInt("com.cyronor.tapodyssey.WaprNumber", 0);
		var currentWarpNumber = mCurrentWarpNumber + 1;
		int mostWarpLevel = 0;
		int warpLevel = Int32.MaxValue;

		foreach (var st in stages)
		{
			if (st.stageType == BattleStage.BattleStageType.Warp)
			{
				if (st.num > mostWarpLevel)
					mostWarpLevel = st.num;

				if (st.warpExitNumber == currentWarpNumber)
					if (st.num < warpLevel)
						warpLevel = st.num;
			}
		}

		LeaveWarpLevel = Mathf.Min(warpLevel, mostWarpLevel);
	}

	private int IncreaseWarpNumber()
	{
		// Returns the count before the increase and saves the count plus one.
		int currentWarpNumber = PlayerPrefs.GetInt("com.cyronor.tapodyssey.WaprNumber", 0);
		PlayerPrefs.SetInt("com.cyronor.tapodyssey.WaprNumber", currentWarpNumber + 1);
		return currentWarpNumber;
	}

    public int IncreasePrestigeNumber() {
		// Same scheme as IncreaseWarpNumber: returns the old prestige count and saves it plus one.
		int currentPrestigeNumber = PlayerPrefs.GetInt ("com.cyronor.tapodyssey.PrestigeNumber", 0);
		PlayerPrefs.SetInt ("com.cyronor.tapodyssey.PrestigeNumber", currentPrestigeNumber + 1);
		return currentPrestigeNumber;
    }

	public void UseSuperWeaponMoneyMult()
	{
		UseSuperWeaponEffect("WEAPON_ENH_MONEY_MULT");
	}

	public void UseSuperWeaponRechargeAccelerator()
	{
		UseSuperWeaponEffect("WEAPON_ENH_RECHARGE_ACCELERATOR");
	}

	public void UseSuperWeaponDamageMult()
	{
		UseSuperWeaponEffect("WEAPON_ENH_DAMAGE_MULT");
	}

	/// <summary>
	/// Runs money-storm mode for the weapon's volley time and applies its level effect. Only the
	/// first weapon with this ID is used.
	/// </summary>
	public void UseSuperWeaponMoneyStorm()
	{
		foreach (var w in MITPlayer.instance.weapons)
		{
			if (w.stringID == "WEAPON_ENH_MONEY_STORM")
			{
				MITSpawner spawner = FindObjectOfType<MITSpawner>();
				StartCoroutine(ActivateMoneyStormForSeconds(spawner, w.gun.parameters.volleyTime.max));
				UseSuperWeaponEffect("WEAPON_ENH_MONEY_STORM");
	            MITPlayer.instance.StartShoot(w.id);
				break;
			}
		}
	}

	/// <summary>
	/// Uses the first weapon with the ID. It stops without firing when there is no effect config or
	/// no effect for that weapon's level. Otherwise it adds a temporary effect for the volley time
	/// and fires the weapon.
	/// </summary>
	private void UseSuperWeaponEffect(string weapon_string_id)
	{
		foreach (var w in MITPlayer.instance.weapons)
		{
			if (w.stringID != weapon_string_id)
				continue;

			if (!mSuperWeaponsEffects.ContainsKey(weapon_string_id))
				break;

			var weapon_effect = mSuperWeaponsEffects[w.stringID];
			if (weapon_effect == null)
				break;

			var enhancement_effect = weapon_effect.GetEffectByLevel(w.gun.Level, this.player.weaponParams[w.name]);
			if (enhancement_effect == null)
				break;

			StartCoroutine(ActivateEffectForSeconds(enhancement_effect, w.gun.parameters.volleyTime.max));
            MITPlayer.instance.StartShoot(w.id);
			break;
		}
	}

	/// <summary>
	/// Marked temp so saving skips it. Damage is recalculated on both adding and removing, and the
	/// wait uses scaled time.
	/// </summary>
	private IEnumerator ActivateEffectForSeconds(EnhancementEffect effect, float time)
	{
		effect.temp = true;
		this.mActiveEnhancementEffects.Add(effect);

		MITUI.instance.RecalculateWeaponsDamage();

		yield return new WaitForSeconds (time);

		this.mActiveEnhancementEffects.Remove(effect);

		MITUI.instance.RecalculateWeaponsDamage();
	}

	/// <summary>
	/// Scaled wait, so slowed time stretches the storm.
	/// </summary>
	private IEnumerator ActivateMoneyStormForSeconds(MITSpawner spawner, float time)
	{
	    moneyStormMode = true;

		yield return new WaitForSeconds (time);

		moneyStormMode = false;
	}

	/// <summary>
	/// Format is type;value pairs joined by |, for example
	/// "IdleGoldMultiplyer;2|DailyMoneyGold;100". Temporary effects are left out, and values use
	/// the current culture's number format, as the float.Parse in the loader does.
	/// </summary>
	public void SaveActiveEnhancementEffects()
	{
		string encoded_data = "";

		bool first = true;
		foreach (EnhancementEffect effect in mActiveEnhancementEffects)
		{
			if (effect.temp)
				continue;

			if (!first)
				encoded_data += "|";
			first = false;
			encoded_data += effect.type.ToString() + ";" + effect.value.ToString();
		}

		PlayerPrefs.SetString("com.cyronor.tapodyssey.ActiveEnhancementEffect", encoded_data);
	}

	/// <summary>
	/// Rebuilds the list from the saved string after adding the config-based weak-mob effect. Pairs
	/// without exactly two parts are skipped, and an unknown type name makes Enum.Parse throw. An
	/// empty save returns before any recalculation.
	/// </summary>
	public void LoadActiveEnhancementEffects(bool recalculate_weapons = true)
	{
		// reset probability of weak mobs
		mActiveEnhancementEffects.Clear();

		if (baseWeakMobsProbability > 0f)
		{
			EnhancementEffect weak_probability = new EnhancementEffect(EnhancementType.WeakMobProbability, baseWeakMobsProbability);
			// Comes from the config at every load, so it is not saved with the bought effects.
			weak_probability.temp = true;
			instance.ActiveEnhancementEffects.Add(weak_probability);
		}

		string encoded_data = PlayerPrefs.GetString("com.cyronor.tapodyssey.ActiveEnhancementEffect", "");
		if (string.IsNullOrEmpty(encoded_data))
			return;

		string[] pairs = encoded_data.Split('|');
		foreach (string pair in pairs)
		{
			string[] pair_components = pair.Split(';');

			if (pair_components == null || pair_components.Length != 2)
				continue;

			EnhancementEffect effect = new EnhancementEffect();
			effect.type = (EnhancementType)Enum.Parse(typeof(EnhancementType), pair_components[0]);
			effect.value = float.Parse(pair_components[1]);

			this.ActiveEnhancementEffects.Add(effect);
		}

		if (recalculate_weapons)
			MITUI.instance.RecalculateWeaponsDamage();
	}
}
