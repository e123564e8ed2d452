/*
 * Drives one enemy from spawn to removal. It moves down the screen relative to the player's fly
 * speed while swaying side to side, or it follows a loaded trajectory prefab. It takes damage per
 * region group, resizes its health bars and toggles crash objects, and pays a reward on death.
 * Init reads base values from MITGameController.GetEnemyParams by prefab name, and
 * CalculateHealthByLevel then scales health and reward for the current stage. OnEnable starts
 * coroutines that poll visibility and the lose line. A non-boss that falls below the lose line
 * goes back to the pool, and a boss is destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class MITEnemy : MITDamagable, MITIPoolable
{
    /// <summary>
    /// Overwritten in Init from the params times a stage speed draw. For bosses AdjustBossSpeed
    /// replaces it again.
    /// </summary>
    public float speed = 5.0f;
    /// <summary>
    /// x is the minimum and y the maximum side speed. A value picked from this range is multiplied
    /// by 0.01 and by the sway direction.
    /// </summary>
    public Vector2 sideSpeedLimits = new Vector2(0f, 0f);
    public float attackDistance = 30f;
    public MITNumberValue reward = new MITNumberValue(10);
    public MITGameController.Currency rewardCurrency = MITGameController.Currency.Gold;

    /// <summary>
    /// Awake copies this into prefabName, which is the key for the params lookup, and it is also
    /// the pool key when the enemy is returned.
    /// </summary>
    public string path = "";
    public int level = 1;

    public int id;
	public bool isBoss = false;
    public bool isMoney = false;
    public bool isMoneyStormItem = false;
    public List<Transform> HPBar;
    /// <summary>
    /// Only the first bar's y scale is recorded, and every bar uses it as its full-health height.
    /// </summary>
    float HPBarOrigScale;
    bool activeHealthBar = true;

    static Material newSharedMat;

    /// <summary>
    /// Shared by all enemies. OnSpawn hands out z values 0 through 20 and then wraps, so successive
    /// spawns get different depths.
    /// </summary>
    private static float mSpawnZ = 0;

    /// <summary>
    /// Its current value is added to x once per frame, not scaled by deltaTime. Its maximum is set
    /// fresh for each swing in SideMoving.
    /// </summary>
    private MITClampedValue curSideSpeed = new MITClampedValue(0f);
    public string trajectoryName = "";

    /// <summary>
    /// Indexed by region group. Entry i is switched on when region i's health first drops to zero,
    /// and deactivateOnCrash works the same way in reverse.
    /// </summary>
    public List<ListOfGameObjects> activateOnCrash;
    public List<ListOfGameObjects> deactivateOnCrash;

    [System.Serializable]
    public class ListOfGameObjects
    {
        public List<GameObject> objects;
    }

    /// <summary>
    /// Both timers are replaced in Init from the params turnTime and turnDelay.
    /// </summary>
    private MITClampedValue sideMoveTimer = new MITClampedValue(2f);
    private MITClampedValue sideMoveDelay = new MITClampedValue(0, 2f, 2f);
    private int sideDirection = 1;

    /// <summary>
    /// Target Euler rotation that Leaving eases toward, set in LeavingDelayRoutine.
    /// </summary>
    private Vector3 leaveRotation = Vector3.zero;
    private MITClampedValue leavingSpeed = new MITClampedValue(0f, 0f, 5f);

    public enum TrajectoryType
    {
        None,
        Sequential,
        Random
    }

    public enum TrajectoryMovingType
    {
        Linear,
        Jump
    }

    private const string TRAJECTORY_PREFAB_PATH = "Prefabs/Enemies/Trajectories/";
    public TrajectoryType trajectoryType = TrajectoryType.None;
    public TrajectoryMovingType trajectoryMovingType = TrajectoryMovingType.Linear;
    /// <summary>
    /// Runtime instance created in InitTrajectory, kept across respawns, and destroyed in
    /// OnDestroy.
    /// </summary>
    MobTrajectory mTrajectory = null;

    [HideInInspector]
    public Transform transform = null;
    MeshColor meshColor = null;

    [HideInInspector]
    public string prefabName;
    [HideInInspector]
    public bool tracking = false;
    private int curLevel;

    [HideInInspector]
    public bool isVisible = false;
    Vector3 screenPos = new Vector3();

    [HideInInspector]
    public bool leaving = false;

    Vector3 newPosition = new Vector3();

    float leaveDirection = 0f;

    bool poolable = true;

    Quaternion mDefaultRotation;

    MITBattleStage.BattleStageType mStageType = MITBattleStage.BattleStageType.Normal;

    MeshRenderer mColorTintRenderer = null;

    [HideInInspector]
    public TextMesh hpText;

    /// <summary>
    /// Null means kill-time tracking is off. ProcessDeath records kill times here and sets it back
    /// to null once the ten-second achievement no longer needs it.
    /// </summary>
    static System.Collections.Generic.List<float> mKillsTimes = null;

    // перед установкой обязательно нужно инициализировать этот список!
    public static void EnableKillsAchievementObservation()
    {
        // Starts an empty list, so only kills after this call count toward the window.
        mKillsTimes = new System.Collections.Generic.List<float>();
    }
    #region properties
    public bool Poolable
    {
        get
        {
            return poolable;
        }
        set
        {
            poolable = value;
        }
    }
    #endregion

    public void AddHPText()
    {
        // Loads and instantiates the prefab from Resources each time it is called. ActivateHPText
        // calls it only when hpText is still null.
        GameObject hpText = (GameObject)GameObject.Instantiate(Resources.Load("Prefabs/GUI/Test/HPText"));
        if (hpText)
        {
            hpText.transform.SetParent(transform);
            // Places the text 2.5 units above the enemy's origin in local space.
            hpText.transform.localPosition = new Vector3(0, 2.5f, -1);
            hpText.transform.localScale = new Vector3(1, 1, 1);
            this.hpText = hpText.GetComponent<TextMesh>();
        }
    }
    public void ActivateHPText(bool val)
    {
        if (val)
        {
            if (hpText == null)
                AddHPText();
            // Shows the total current health across all regions, not one region's value.
            ChangeHPText(GetTotalHealth().current.ToString());
            hpText.gameObject.SetActive(true);
        }
        else
        {
            if (hpText != null)
                hpText.gameObject.SetActive(false);
        }
    }
    public void ChangeHPText(string val)
    {
        if (hpText != null)
        {
            hpText.text = val;
        }
    }

    /// <summary>
    /// Caches components and then runs Init. prefabName must be set before Init, because Init looks
    /// up params by it.
    /// </summary>
    void Awake()
    {
        transform = GetComponent<Transform>();
        mDefaultRotation = transform.localRotation;
        prefabName = path;

        meshColor = GetComponent<MeshColor>();

        // With no bars assigned, HPBarOrigScale stays 0.
        if (HPBar != null && HPBar.Count > 0) 
            HPBarOrigScale = HPBar[0].localScale.y;

        Init();
    }

    void Start()
    {
        UpdateColor();
    }

    /// <summary>
    /// Leaving and normal movement never run in the same frame. A trajectory, when present,
    /// replaces the downward drift and sway.
    /// </summary>
    void Update()
    {
        if (leaving)
            Leaving();
        if (!leaving)
        {
            if (trajectoryType != TrajectoryType.None && mTrajectory != null)
            {
                if (trajectoryMovingType == TrajectoryMovingType.Jump)
                {
                    // Jump eases in: each frame covers speed·dt of the remaining distance. For
                    // example, speed 5 and dt 0.02 cover 10% per frame. Linear moves at a constant
                    // speed·dt units.
                    transform.position = Vector3.Lerp(transform.position, mTrajectory.current_point.position, speed * Time.deltaTime);
                }
                else
                {
                    transform.position = Vector3.MoveTowards(transform.position, mTrajectory.current_point.position, speed * Time.deltaTime);
                }
                // Counts as arrived within about 0.316 units, since 0.316² is about 0.1.
                if ((transform.position - mTrajectory.current_point.position).sqrMagnitude <= 0.1f)
                {
                    // Finds the current point's index by comparing positions. If nothing matches,
                    // the index stays 0.
                    int ind = 0;
                    for (int i = 0; i < mTrajectory.points.Count; i++)
                    {
                        if (mTrajectory.current_point.position == mTrajectory.points[i].position)
                        {
                            ind = i;
                            break;
                        }
                    }
                    if (trajectoryType == TrajectoryType.Sequential)
                    {
                        // Sequential wraps around. With 4 points, index 3 goes to 0.
                        if (ind >= mTrajectory.points.Count - 1) ind = 0;
                        else ind++;
                        mTrajectory.current_point = mTrajectory.points[ind];
                    }
                    else if (trajectoryType == TrajectoryType.Random)
                    {
                        // A random pick equal to the current index is bumped by one and then
                        // wrapped. With 3 points, current 2 and pick 2 gives 3, which wraps to 0.
                        // With a single point the target never changes.
                        int randomPointIndx = UnityEngine.Random.Range(0, mTrajectory.points.Count);
                        if (randomPointIndx == ind)
                            randomPointIndx++;
                        if (randomPointIndx > mTrajectory.points.Count - 1)
                            randomPointIndx = 0;
                        mTrajectory.current_point = mTrajectory.points[randomPointIndx];
                    }
                }
            }
            else
            {
                // Vertical motion is (flySpeed − speed)·dt along up. With speed 5 and flySpeed 2
                // the enemy sinks 3 units per second.
                if (MITPlayer.instance != null)
                {
                    SideMoving();
                    //provide vertical movement
                    newPosition = transform.position + Vector3.up * (0f - speed + (float)MITPlayer.instance.flySpeed) * Time.deltaTime;
                    //provide side movement
                    newPosition.x += (float)curSideSpeed;
                    transform.position = newPosition;
                }
            }
        }

    }

    /// <summary>
    /// Runs in three phases: count down the delay, then run the swing timer, then flip direction,
    /// pick a new peak speed and restart both timers.
    /// </summary>
    void SideMoving()
    {        
        if (leaving) return;

        if (!sideMoveDelay.minimum)
        {
            sideMoveDelay.current -= Time.deltaTime;
        }
        else if (!sideMoveTimer.minimum)
        {
            // Folds the timer's percent so delta rises to 0.5 and falls back. A percent of 0.8
            // becomes 0.2, which gives a triangle-shaped speed profile over one swing.
            float delta = sideMoveTimer.percent;
            if (delta > 0.5f)
                delta = 1f - delta;

            if (delta > 1f || delta < 0f)
                Debug.LogError("delta: " + delta + ", timerRerc: " + sideMoveTimer.percent, gameObject);

            curSideSpeed.SetPercent(delta);
            sideMoveTimer.current -= Time.deltaTime;
            // Tilts the body in proportion to side speed. A side speed of 0.05 gives a z angle of
            // −10°.
            transform.localEulerAngles = Vector3.forward * -(float)curSideSpeed * 200f;
        }
        else
        {
            // The direction alternates every swing. With limits (2, 4), a pick of 3 and direction
            // −1, the new peak is −0.03 per frame.
            sideDirection *= -1;
            curSideSpeed = new MITClampedValue(0f, 0f, UnityEngine.Random.Range(sideSpeedLimits.x, sideSpeedLimits.y) * sideDirection * 0.01f);
            sideMoveTimer.Refresh();
            sideMoveDelay.Refresh();
        }
    }

    /// <summary>
    /// Called from Awake and again from CalculateHealthByLevel on every Respawn. It rebuilds
    /// health, reward, scale and speeds from the params so later multipliers don't stack.
    /// </summary>
    protected override void Init()
    {
        base.Init();

        mProcessingDeath = false;

        //get parameters
        MITEnemyParams pars = MITGameController.GetEnemyParams(prefabName);
        float curGlobalMobScale = 1f;
        float curRegionsScaleAdition = 1f;
        if (pars != null)
        {
            // A money-storm item always gets a single region with 1 HP, whatever the params list.
            if (isMoneyStormItem)
            {
                health = new List<MITClampedNumber>(1);
                health.Add(new MITClampedNumber(0d, 1d, 1d));
            }
            else
            {
                // One health region per params entry, each starting full.
                health = new List<MITClampedNumber>(pars.health.Count);
                foreach (MITNumberValue hp in pars.health)
                {
                    health.Add(new MITClampedNumber(0d, hp.Value, hp.Value));
                }                
            }
            reward = pars.reward.Clone();
            rewardCurrency = pars.rewardCurrency;

            // A non-boss enemy in a boss stage takes its scale from the stages entry at index num
            // − 1 instead of from CurrentStage.
            if (MITGameController.CurrentStage.isBoss && !isBoss)
            {
                curGlobalMobScale = MITGameController.instance.stages[MITGameController.CurrentStage.num - 1].mobScale.RandomValue();
            }
            else
            {
                curGlobalMobScale = MITGameController.CurrentStage.mobScale.RandomValue();
            }

            // Ratio of the new scale to the current x scale, passed to RegionsInit. An old scale
            // of 2 and a new one of 3 give 1.5.
            curRegionsScaleAdition = curGlobalMobScale / transform.localScale.x;
            transform.localScale = new Vector3(curGlobalMobScale, curGlobalMobScale, 1);
            // Side limits and forward speed each use their own random draw of the stage's
            // mobSpeed.
            sideSpeedLimits = new Vector2(pars.sideSpeedMin, pars.sideSpeedMax) * MITGameController.CurrentStage.mobSpeed.RandomValue();
            sideMoveDelay = new MITClampedValue(pars.turnDelay);
            sideMoveTimer = new MITClampedValue(pars.turnTime);

            speed = pars.speed * MITGameController.CurrentStage.mobSpeed.RandomValue();
            // Money enemies skip the stage speed multiplier.
            if (!isMoney)
            {
                speed *= MITGameController.CurrentStage.mobSpeedMiltiplyier;
            }
        }
        else
        {
            // Without params, RegionsInit and InitTrajectory are skipped, and health stays as
            // base.Init left it.
            Debug.LogError("null parameters for '" + prefabName + "'", gameObject);
            return;
        }

        RegionsInit(curRegionsScaleAdition);
        InitTrajectory();
    }

    /// <summary>
    /// Restarts a trajectory that already exists at its first point. Otherwise it loads one by
    /// trajectoryName, and it drops to TrajectoryType.None when the name is empty or the loaded
    /// trajectory has no points.
    /// </summary>
    private void InitTrajectory()
    {
        if (mTrajectory != null && mTrajectory.points.Count > 0)
        {
            mTrajectory.current_point = mTrajectory.points[0];
        }
        else
        {
            if (trajectoryType != TrajectoryType.None)
            {
                if (!string.IsNullOrEmpty(trajectoryName))
                {
                    mTrajectory = Instantiate<MobTrajectory>(Resources.Load<MobTrajectory>(TRAJECTORY_PREFAB_PATH + trajectoryName));
                    if (mTrajectory != null && mTrajectory.points.Count > 0)
                    {
                        mTrajectory.current_point = mTrajectory.points[0];
                        // Parenting to the world camera and zeroing local position and scale
                        // copies the camera's pose. Unparenting then keeps that world pose, so the
                        // points stay fixed while the camera moves.
                        mTrajectory.transform.parent = MITPlayer.instance.worldCamera.transform;
                        mTrajectory.transform.localPosition = Vector3.zero;
                        mTrajectory.transform.localScale = Vector3.one;
                        mTrajectory.transform.parent = null;
                    }
                    else
                        trajectoryType = TrajectoryType.None;
                }
                else
                {
                    trajectoryType = TrajectoryType.None;
                }   
            }   
        }
    }

    /// <summary>
    /// Each frame it moves the rotation and speed 1% of the way toward their targets, then drifts
    /// sideways by leaveDirection and downward.
    /// </summary>
    void Leaving()
    {
        //enemy rotation
        Vector3 normalizeRotation = transform.eulerAngles;
        // Maps z into −180..180 so the lerp turns the short way. For example, 350 becomes −10.
        if (normalizeRotation.z > 180f) normalizeRotation.z -= 360f;
        transform.eulerAngles = Vector3.Lerp(normalizeRotation, leaveRotation, 0.01f);

        //enemy speed
        leavingSpeed.current = Mathf.Lerp(leavingSpeed.current, leavingSpeed.max, 0.01f);
        transform.position += new Vector3(leavingSpeed.current * leaveDirection * Time.deltaTime, (0f - leavingSpeed.current) * Time.deltaTime, 0f);
    }


    /// <summary>
    /// Non-bosses wait a random 0–2 seconds, so a group starts leaving at different times. Bosses
    /// start at once.
    /// </summary>
    IEnumerator LeavingDelayRoutine()
    {
        if (!isBoss)
        {
            yield return new WaitForSeconds(0f + (UnityEngine.Random.Range(0f, 2f)));
        }

        // +1 when the enemy is right of the player's aircraft and −1 when left. It is 0 when they
        // are level, which makes the exit straight down with no tilt change.
        leaveDirection = System.Math.Sign(transform.position.x - MITGameController.instance.player.airCraftModel.transform.position.x);

        Vector3 normalizeRotation = transform.eulerAngles;
        if (normalizeRotation.z > 180f) normalizeRotation.z -= 360f;

        // Tilts 45° against the exit side. A z of 10 with direction +1 gives −35.
        leaveRotation.z = normalizeRotation.z - 45f * leaveDirection;
        if (leaveRotation.z > 360f) leaveRotation.z -= 360f;

        //set start speed
        leavingSpeed.Reset();
        leaving = true;

        sideMoveTimer.Refresh();
        // Stops the side sway so it doesn't add to the exit drift.
        curSideSpeed = MITClampedValue.zero;
    }

    /// <summary>
    /// Skips calls that match the cached state. Because activeHealthBar starts true, a first call
    /// with true leaves the bars untouched.
    /// </summary>
    public virtual void ShowHealthbar(bool val)
    {
        if (activeHealthBar == val)
            return;

        foreach (Transform ht in HPBar)
        {
            ht.gameObject.SetActive(val);
        }
        
        activeHealthBar = val;
    }

    /// <summary>
    /// Ignored damage, damage to a boss that is leaving or after the boss battle has timed out, and
    /// an out-of-range region group all return with no effect.
    /// </summary>
    public override void ChangeHealth(MITNumberValue delta, int region_group = 0, bool ignore = false)
    {
        if (ignore)
            return;

        if (isBoss)
        {
            if (leaving || MITGameController.instance.BossBattleTimedOut)
                return;            
        }

        if (region_group < 0 || region_group >= health.Count)
        {
            return;
        }

        // Snapshot of each region's percent before damage, used to spot a region that crosses to
        // zero in this call.
        float [] prevPercents = new float[health.Count];
        for (int i = 0; i < health.Count; i++)
        {
            prevPercents[i] = health[i].percent;
        }
        
        base.ChangeHealth(delta, region_group, false);
        
        // Bars are resized only when there are at least as many bars as regions.
        if (activeHealthBar && HPBar.Count >= health.Count)
        {            
            int hpBarCnt = Mathf.Min(HPBar.Count, health.Count);
            for (int i = 0; i < hpBarCnt; i++)
            {
                Transform ht = HPBar[i];
                float percent = health[i].percent;
                ht.localScale = new Vector3(ht.localScale.x, HPBarOrigScale * percent, ht.localScale.z);

                // Fires once per region, on the hit that takes it from above zero to zero. It
                // toggles the crash lists at the same index when they have an entry there.
                if (prevPercents[i] > 0f && percent <= 0f)
                {
                    if (deactivateOnCrash.Count >= (i + 1))
                    {
                        var listOfGos = deactivateOnCrash[i];
                        if (listOfGos != null && listOfGos.objects != null)
                        {
                            foreach (GameObject go in listOfGos.objects)
                            {
                                go.SetActive(false);
                            }
                        }
                    }
                    if (activateOnCrash.Count >= (i + 1))
                    {
                        var listOfGos = activateOnCrash[i];
                        if (listOfGos != null && listOfGos.objects != null)
                        {
                            foreach (GameObject go in listOfGos.objects)
                            {
                                go.SetActive(true);
                            }
                        }
                    }

                    // Plays the region explosion only if the enemy as a whole survives this hit.
                    if (!this.IsDead)
                        PlayExplosionEffect(ht.position);
                }
            }
        }
        

        // Starting a coroutine on an inactive object is not allowed in Unity, so the blink is
        // skipped then.
        if (isActiveAndEnabled)
        {
            StartCoroutine(BlinkRoutine());
        }

        if (isBoss)
        {
            MITClampedNumber total = GetTotalHealth();
            MITUI.instance.bossButton.SetHPprogress(total.percent);
            MITUI.instance.bossButton.SetHPText(total.current.ToRoundedString());
        }

        // Adds the requested damage amount, not the health actually removed.
        if (!isMoney)
        {
            AchievementsController.AddTaskValue(AchievementTaskType.Damage, delta.Value, true);
        }
    }

    /// <summary>
    /// Shows the hit flash for 0.05 seconds.
    /// </summary>
    IEnumerator BlinkRoutine()
    {
        if (meshColor != null)
        {
            meshColor.SetFlash(1f);

            yield return new WaitForSeconds(0.05f);
            meshColor.SetFlash(0f);
        }
    }

    /// <summary>
    /// Polls each physics step until the boss drops below bossAppearField. It then fits the boss's
    /// speed to the room left and clears its handle.
    /// </summary>
    IEnumerator CheckBossAppearCollider()
    {
        WaitForFixedUpdate waiter = new WaitForFixedUpdate();
        do
        {
            yield return waiter;
        } while (transform.position.y >= MITPlayer.instance.bossAppearField.position.y);

        AdjustBossSpeed();
        mCheckBossAppearColliderCoroutune = null;
    }

    bool mProcessingDeath = false;
    Coroutine mCheckBossAppearColliderCoroutune = null;
    Coroutine mCheckLoseColliderCoroutine = null;
    Coroutine mCheckEnemyVisibilityCoroutine = null;

    /// <summary>
    /// Polls at a random 1–2 second interval chosen once per run. The mProcessingDeath check
    /// happens only when the coroutine starts.
    /// </summary>
    IEnumerator CheckLoseCollider()
    {
        if (mProcessingDeath)
            yield break;

        WaitForSeconds waiter = new WaitForSeconds(UnityEngine.Random.Range(1f, 2f));
        bool hit = false;
        while (!hit)
        {
            yield return waiter;

            if (transform.position.y < MITPlayer.instance.loseField.position.y)
            {                
                // A boss below the lose line is destroyed only after it is off screen plus one
                // more interval. A non-boss is pooled at once.
                if (isBoss)
                {
                    while (CalculateVisibility())
                    {
                        yield return null;
                    }

                    yield return waiter;
                    DestroyBoss();
                }
                else
                {
                    FakeDestroy();
                }
                hit = true;
            }
        }
    }

    /// <summary>
    /// Returns the enemy to the pool without a reward. It reports the removal with true, while
    /// ProcessDeath reports a kill with false.
    /// </summary>
    public void FakeDestroy()
    {
        LSDPoolManager.SharedInstance.ReturnEnemyToPool(path, this);
        this.gameObject.SetActive(false);

        MITGameController.OnEnemyDestroy(this, true);
    }

    /// <summary>
    /// Stops the lose-line coroutine before destroying the object.
    /// </summary>
    private void DestroyBoss()
    {
        if (mCheckLoseColliderCoroutine != null)
        {
            StopCoroutine(mCheckLoseColliderCoroutine);
            mCheckLoseColliderCoroutine = null;
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// Notifies the controller only when visibility changes.
    /// </summary>
    public void CheckOnVisibility()
    {
        if (isVisible != CalculateVisibility())
        {
            isVisible = !isVisible;
            MITGameController.OnEnemyVisible(this, isVisible);
        }
    }

    /// <summary>
    /// Tests the screen point against the screen rectangle with a bottom margin of 10% of the
    /// height. For a 1000-pixel screen a normal enemy needs y &gt; 100, and a boss only needs y
    /// &gt; −100.
    /// </summary>
    private bool CalculateVisibility()
    {
        if (MITGameController.mainCamera == null)
            return false;

        //check visibility of mob body
        screenPos = MITGameController.mainCamera.WorldToScreenPoint(transform.position);

        float HPOffset = isBoss ? -0.1f : 0.1f;
        bool result = screenPos.x < Screen.width && screenPos.y < Screen.height
                   && screenPos.y > Screen.height * HPOffset && screenPos.x > 0f;

        //если босс еще не видно, проверим видимость регионов
        if (isBoss && !result)
        {
            //if boss body is not visuble, paranoically check boss regions
            foreach (MITDamagableRegion reg in damagableRegions)
            {
                // Fallback for bosses: any region whose screen point, moved up by its radius, is
                // inside the screen makes the boss visible.
                Vector2 regPosition = MITGameController.mainCamera.WorldToScreenPoint(reg.transform.position);
                regPosition.y += reg.radius;
                if (regPosition.x < Screen.width && regPosition.y < Screen.height && regPosition.y > 0f && regPosition.x > 0f)
                    return true;
            }
        }

        return result;
    }

    /// <summary>
    /// Money enemies and enemies already leaving ignore this. The leaving flag itself is set only
    /// after the start delay.
    /// </summary>
    public void GetAway()
    {
        if (isMoney || leaving) return;

        StartCoroutine(LeavingDelayRoutine());
    }

    /// <summary>
    /// Runs until OnDisable stops it, checking every 0.2–0.3 seconds.
    /// </summary>
    IEnumerator CheckEnemyVisibility()
    {
        WaitForSeconds waiter = new WaitForSeconds(UnityEngine.Random.Range(0.2f, 0.3f));
        while (true)
        {
            CheckOnVisibility();
            yield return waiter;
        }
    }

    public void CalculateHealthByLevel()
    {
        // Resets to base params first, so the multipliers below apply once per respawn.
        Init();

        if (!isMoneyStormItem)
        {
            // The stage multiplier is multiplied by each matching enhancement effect. For example,
            // stage 2 with a normal-mode effect of 1.5 gives 3, so a 100 HP region becomes 300.
            double mobHealth = MITGameController.CurrentStage.enemyHealthMultiplier;

            isWeak = false;
            foreach (var effectData in MITGameController.instance.ActiveEnhancementEffects)
            {
                switch (effectData.type)
                {
                    case EnhancementType.NormalModeMobsHealthMultiplyer:
                        if (mStageType == MITBattleStage.BattleStageType.Normal && !isBoss)
                            mobHealth *= effectData.value;
                        break;
                    case EnhancementType.WarpModeMobsHealthMultiplyer:
                        if (mStageType == MITBattleStage.BattleStageType.Warp)
                            mobHealth *= effectData.value;
                        break;
                    case EnhancementType.BossHelthMultiplyer:
                        if(isBoss)
                            mobHealth *= effectData.value;
                        break;
                    case EnhancementType.WeakMobProbability:
                        // Each WeakMobProbability effect rolls once. The first success makes the
                        // mob weak and stops the scan.
                        if(!isBoss) isWeak = isWeak || (UnityEngine.Random.Range(0.0f, 1.0f) < effectData.value);
                        break;
                }
                if (isWeak) break;
            }

            foreach(var reg in health)
            {
                if (isWeak)
                {
                    // A weak mob has every region set to 1 HP, whatever multipliers were found.
                    reg.max.Value      = 1;
                    reg.current.Value  = 1;
                }
                else
                {
                    reg.max.Value       *= mobHealth;
                    reg.current.Value   *= mobHealth;
                }
            }
        }
        else
        {
            foreach (var maxReg in health)
            {
                maxReg.max.Value = 1;
                maxReg.current.Value = 1;
            }
        }

        // Only gold or default-currency rewards get the stage multiplier. The result is floored,
        // so 10 × 1.25 = 12.5 becomes 12.
        if (rewardCurrency == MITGameController.Currency.Gold || rewardCurrency == default(MITGameController.Currency))
            reward *= MITGameController.CurrentStage.enemyRewardMultiplier;
        reward.Value = System.Math.Floor(reward.Value);

        curLevel = MITGameController.CurrentStage.num;
    }

    /// <summary>
    /// mProcessingDeath blocks repeated deaths while the death animation is pending.
    /// </summary>
    protected override void Death()
    {
        if (mProcessingDeath)
            return;

        // A super boss with an Animator plays its death animation first; ProcessDeath runs later
        // from OnDeathAnimationFinished. Without an Animator, it dies at once.
        if (isBoss && MITGameController.CurrentStage.isSuperBoss)
        {
            mProcessingDeath = true;
            Animator animator = GetComponent<Animator>();
            if (animator != null)
            {
                trajectoryType = TrajectoryType.None;
                animator.SetTrigger("Die");
                return;
            }
            ProcessDeath();
        }
        else
        {
            ProcessDeath();
        }
    }

    /// <summary>
    /// Does nothing unless a death is waiting on the animation.
    /// </summary>
    public void OnDeathAnimationFinished()
    {
        if (!mProcessingDeath)
            return;

        ProcessDeath();
    }

    private void ProcessDeath()
    {
        // Clears the flag so a pooled and respawned enemy can die again.
        mProcessingDeath = false;

        base.Death();

        AchievementsController.AddTaskValue(AchievementTaskType.KillMobs, 1d, true);
        
        // In warp stages the reward is always paid in Sphere, whatever the params currency.
        if (mStageType == MITBattleStage.BattleStageType.Warp)
        {
            rewardCurrency = MITGameController.Currency.Sphere;
        }
        // Matching effects multiply the reward one after another. Init resets the reward on the
        // next respawn.
        foreach (var effectData in MITGameController.instance.ActiveEnhancementEffects)
        {
            switch (effectData.type)
            {
                case EnhancementType.AllMoneyMultiplyer:
                    reward *= effectData.value;
                    break;
                case EnhancementType.ActiveGoldMultiplyer:
                    if (mStageType != MITBattleStage.BattleStageType.Warp && rewardCurrency == MITGameController.Currency.Gold)
                        reward *= effectData.value;
                    break;
                case EnhancementType.WarpModeSphereMultiplyer:
                    if (mStageType == MITBattleStage.BattleStageType.Warp)
                        reward *= effectData.value;
                    break;
                case EnhancementType.MoneyStormRewardMultiplyer:
                    if (isMoneyStormItem)
                        reward *= effectData.value;
                    break;
            }
        }

        MITGameController.OnEnemyDestroy(this, false);

        // Pays after OnEnemyDestroy and before the object is deactivated and pooled or destroyed.
        MITGameController.instance.ChangeMoney(reward, rewardCurrency);

        gameObject.SetActive(false);

        if (isBoss)
        {
            DestroyBoss();
        }
        else
        {
            LSDPoolManager.SharedInstance.ReturnEnemyToPool(path, this);
        }

        //учёт убийств за краткий промежуток времени...
        if (mKillsTimes != null)
        {
            // Real time is used, so the ten-second window ignores time scale.
            float curTime = Time.realtimeSinceStartup;

            //удаляем старые элементы
            Achievement ach;
            // Drops kills older than 10 seconds. The i-- keeps the loop from skipping the element
            // that RemoveAt shifts down.
            for (int i = 0; i < mKillsTimes.Count; i++)
            {
                if (curTime - mKillsTimes[i] > 10f)
                {
                    mKillsTimes.RemoveAt(i);
                    i--;
                }
            }

            //добавляем текущее убийство
            mKillsTimes.Add(curTime);

            // Tracking continues only while the achievement is active and incomplete. Otherwise
            // the list is nulled, and later kills are not recorded until
            // EnableKillsAchievementObservation runs again.
            bool keepObservation = false;
            ach = AchievementsController.GetAchievement(AchievementTaskType.KillMobsIn10Seconds);
            if (ach != null && ach.active && !ach.complete)
            {
                keepObservation = true;
                ach.value = mKillsTimes.Count;
            }

            AchievementsController.CheckTasksCompleted();

            if (!keepObservation)
                mKillsTimes = null;
        }
    }

    private void UpdateColor()
    {
        if (meshColor != null)
        {
            meshColor.Colorize(MITGameController.instance.curstage.mobsColor);
            meshColor.SetFlash(0f);
        }
    }

    /// <summary>
    /// Clears the leaving state, restores the spawn rotation, refills the bars to full height and
    /// recolors. CalculateHealthByLevel then rebuilds health and reward.
    /// </summary>
    public override void Respawn()
    {
        base.Respawn();
        leaving = false;
        transform.localRotation = mDefaultRotation;
        if (HPBar != null)
        {
            foreach(Transform ht in HPBar)
            {
                ht.localScale = new Vector3(ht.localScale.x, HPBarOrigScale, ht.localScale.z);
            }            
        }

        UpdateColor();
        CalculateHealthByLevel();
    }

    public void OnSpawn()
    {
        level = MITGameController.CurrentStage.num;

        // Only bosses without a trajectory get the appear check, which later sets their speed. Any
        // earlier check is stopped first, so only one runs.
        if (isBoss && trajectoryType == TrajectoryType.None)
        {
            //установка ограничений по скорости босса, должна учитывать размер босса. сделан коллайдер на старте босса:
            if (mCheckBossAppearColliderCoroutune != null)
                StopCoroutine(mCheckBossAppearColliderCoroutune);
            mCheckBossAppearColliderCoroutune = StartCoroutine(CheckBossAppearCollider());
        }
        //старт, выключим тех, которые включаем после удаления очередного региона
        foreach (var listOfGos in deactivateOnCrash)
        {
            if (listOfGos != null && listOfGos.objects != null)
            {
                foreach (var go in listOfGos.objects)
                {
                    go.SetActive(true);
                }
            }
        }
        foreach (var listOfGos in activateOnCrash)
        {
            if (listOfGos != null && listOfGos.objects != null)
            {
                foreach (var go in listOfGos.objects)
                {
                    go.SetActive(false);
                }
            }
        }

        //init Z
        mStageType = MITGameController.CurrentStage.stageType;
        Vector3 position = transform.position;
        // Assigns the current shared depth and then increments it.
        position.z = mSpawnZ++;
        transform.position = position;
        if (mSpawnZ > 20)
        {
            mSpawnZ = 0;
        }
    }

    /// <summary>
    /// Finds the lowest point of the body and of each region's bottom edge. The boss then gets the
    /// speed that covers 99% of the distance to the lose field in the stage's timeToComplete. For
    /// example, lowest y 10, lose y −40 and 30 seconds give 49.5 / 30 = 1.65.
    /// </summary>
    private void AdjustBossSpeed()
    {
        if (isBoss)
        {
            float emergancyLine = transform.position.y;
            foreach (MITDamagableRegion reg in damagableRegions)
            {
                float curValue = reg.transform.position.y - reg.radius;
                if (curValue < emergancyLine)
                    emergancyLine = curValue;
            }

            //check for room
            float roomY = Mathf.Abs(MITPlayer.instance.loseField.transform.position.y - emergancyLine) * 0.99f;

            //set most optimal timeToComplete
            speed = roomY / MITGameController.CurrentStage.timeToComplete;
        }
    }

    #region unity_internal

    void OnEnable()
    {
        //диспетчеризация видимости мобов. нужно что бы была выполнена до выполнения 
        //методов враженя!!! Если выводить эту строку в OnSpawn, то будет некорректно
        //определяться положение мобов в рамках одного кадра
        mCheckLoseColliderCoroutine = StartCoroutine(CheckLoseCollider()); //just a little check of trigger
        mCheckEnemyVisibilityCoroutine = StartCoroutine(CheckEnemyVisibility());

        // Registers with the controller and applies the global health-bar setting each time the
        // enemy is enabled.
        MITGameController.AddActiveEnemy(this);
        ShowHealthbar(MITGameController.instance.enemyHealthBar);
    }

    void OnDisable()
    {
        // Stops the visibility poll and unregisters from the controller's active list.
        if (mCheckEnemyVisibilityCoroutine != null)
        {
            StopCoroutine(mCheckEnemyVisibilityCoroutine);
            mCheckEnemyVisibilityCoroutine = null;
        }
        MITGameController.RemoveActiveEnemy(this);
    }

    void OnDestroy()
    {
        //обьект, созданый динамитчески, в редакторе не отображается,
        //поэтому нужно удалить обьект при удалении моба, иначе занимает память
        if (mTrajectory != null)
        {
            Destroy(mTrajectory.gameObject);
            mTrajectory = null;
        }
    }

    #endregion
}
