/*
 * Runs one weapon on a Unity object: the weapon charges, fires shells from its shoot points at a
 * limited rate and sweeps its cannons, all driven from the per-frame Update. Activate must run
 * first. It sets up the fire timers, hooks touch input and starts auto charging or auto firing.
 * SetShooting, Update and SetCharging then hand control back and forth through the shared
 * isShooting and isCharging flags and three clamped timers. MITGunParameter holds one level's
 * numbers. MITGunLevelParameters stores or derives them per level, and MITGunUpgrade swaps them in
 * on level-up. Damage and charge speed are scaled by enhancement effects, boosters and the number
 * of shoot points.
 */
using UnityEngine;
using System.Collections.Generic;
using LSDPool;

[System.Serializable]
public class MITGun : MonoBehaviour
{
    /// <summary>
    /// Matched against each WeaponUseButtonRelation.weapon_id in Start to find this gun's UI
    /// button.
    /// </summary>
    public int id = -1;
    /// <summary>
    /// Current level's numbers. Most properties below read and write straight through to it, and a
    /// level-up replaces the whole object.
    /// </summary>
    public MITGunParameter parameters = new MITGunParameter();
    /// <summary>
    /// Cannons swept back and forth by Update when spray shooting is on.
    /// </summary>
    public List<MITGunCannon> cannons = new List<MITGunCannon>();
    public List<GameObject> activateObjects = new List<GameObject>();
    public List<Transform> shootPoints = new List<Transform>();
    /// <summary>
    /// Only used by LevelUp, which forwards to it.
    /// </summary>
    public MITGunUpgrade upgrades = new MITGunUpgrade();

    public static MITNumberValue BaseSecondaryDPS = new MITNumberValue(10);
    public bool drawGizmos = true;
    public MITGunType type;
    public MITUIButton useButton;
    public bool isActive;
    public string shotSound = "";
    public AudioClip buySound;
    MITSoundEffect shotSoundEffect = new MITSoundEffect();

    /// <summary>
    /// Its type selects special cases: Secondary changes Damage and DamagePerSecond, and Primary
    /// changes ResetShootCounter.
    /// </summary>
    internal MITBoosterUnit mBooster;
    [HideInInspector]
    public MITGunLevelParameters gunData = new MITGunLevelParameters();


    /// <summary>
    /// Lazily made copy of parameters.chargeTime whose max is divided by mChargeSpeedMultiplyer, so
    /// faster charging shortens the wait without changing the stored config.
    /// </summary>
    MITClampedValue mChargeTime;
    /// <summary>
    /// Sweep direction signs: the first cannon uses rotationDirect1, and every later cannon shares
    /// rotationDirect2.
    /// </summary>
    private int rotationDirect1 = 1;
    private int rotationDirect2 = 1;
    /// <summary>
    /// Minimum gap between shots, derived from Rate in Refresh. Update and Shoot both need it run
    /// down to its minimum before firing.
    /// </summary>
    public MITClampedValue rateTimer = new MITClampedValue(0);
    /// <summary>
    /// Second gap, derived from TapRate. It must also run down before any shot.
    /// </summary>
    public MITClampedValue maxRateTimer = new MITClampedValue(0);
    public bool isShooting;
    public bool isCharging;
    Material laserMat;
    /// <summary>
    /// Set once the effect dispatcher returns no muzzle effect, after which no muzzle effects are
    /// tried for this gun again.
    /// </summary>
    bool noMuzzleEff = false;
    public string cameraAnimation = "";
    /// <summary>
    /// Index of the next shoot point for Alternately shooting.
    /// </summary>
    private int curShootpoint;

    //Pooled resource
    List<MITShell> lasers = new List<MITShell>();
    /// <summary>
    /// One laser shell per shoot point, reused on later shots instead of taking a new one from the
    /// pool.
    /// </summary>
    Dictionary<Transform, MITShell> lasersDict = new Dictionary<Transform, MITShell>();
    /// <summary>
    /// One muzzle effect per shoot point, created on first use and reactivated afterwards.
    /// </summary>
    Dictionary<Transform, MITEffect> muzzlesDict = new Dictionary<Transform, MITEffect>();

    /// <summary>
    /// Shots fired since the last ResetShootCounter. Each call of Shoot(Transform) counts one, so a
    /// Together volley from 3 points counts 3.
    /// </summary>
    protected int mShootCount;

    protected float mDamageMultiplyer = 1;
    protected float mChargeSpeedMultiplyer = 1;
    /// <summary>
    /// Static, so it scales ShellSpeed for every gun at once.
    /// </summary>
    internal static float mShellSpeedMultiplyer = 1.0f;

    #region Properties

    public MITGunParameter.UseType UseType
    {
        get { return parameters.useType; }
        set { parameters.useType = value; }
    }

    /// <summary>
    /// Without a Secondary booster, damage is also scaled by the combined secondary DPS, floored at
    /// 1. For example, base 10 plus an overall 5 gives a factor of 15, and a negative total gives
    /// 1.
    /// </summary>
    public MITNumberValue Damage
    {
        get
        {
            if (mBooster != null && mBooster.type == MITUpgradeType.Secondary)
            {
                // This booster path uses DamageMultiplyer. The other path below leaves it out, and
                // DamagePerSecond applies it later.
                return parameters.damage * DamageMultiplyer * MITGameController.PrestigeMultiplyer;
            }
            double dmg = (BaseSecondaryDPS + MITGameController.overallSecondaryDPS).Value;
            if (dmg < 1)
            {
                dmg = 1;
            }

            return parameters.damage * dmg * MITGameController.PrestigeMultiplyer;
        }
        set { parameters.damage = value; }
    }

    /// <summary>
    /// The getter builds the copy on first use. The setter keeps the copy's current progress and
    /// only replaces and rescales its max, so a charge in progress is not lost.
    /// </summary>
    public MITClampedValue ChargeTime
    {
        get
        {
            if (mChargeTime == null)
            {
                mChargeTime = parameters.chargeTime.Clone();
                // With a multiplier of 2, a configured max of 2 seconds becomes 1 second.
                mChargeTime.max /= mChargeSpeedMultiplyer;
            }
            return mChargeTime;
        }

        set
        {
            parameters.chargeTime = value;
            if (mChargeTime == null)
            {
                mChargeTime = parameters.chargeTime.Clone();
            }
            else
            {
                mChargeTime.max = parameters.chargeTime.max;
            }
            mChargeTime.max /= mChargeSpeedMultiplyer;
        }
    }

    public MITClampedValue ShootTime
    {
        get { return parameters.volleyTime; }
        set { parameters.volleyTime = value; }
    }

    public int Rate
    {
        get { return parameters.rate; }
        set { parameters.rate = value; }
    }

    public int TapRate
    {
        get { return parameters.tapRate; }
        set { parameters.tapRate = value; }
    }

    public float ShellSpeed
    {
        get { return parameters.shellSpeed * mShellSpeedMultiplyer; }
        set { parameters.shellSpeed = value; }
    }

    public float Radius
    {
        get { return parameters.radius; }
        set { parameters.radius = value; }
    }

    public bool AutoCharge
    {
        get { return parameters.autoCharge; }
        set { parameters.autoCharge = value; }
    }

    public bool SoloShooting
    {
        get { return parameters.soloShooting; }
        set { parameters.soloShooting = value; }
    }

    public MITGunParameter.ShootType ShootType
    {
        get { return parameters.shootType; }
        set { parameters.shootType = value; }
    }

    public string Shell
    {
        get { return "Prefabs/Shells/" + parameters.shellName; }
        set { parameters.shellName = value; }
    }

    /// <summary>
    /// Spray sweeping needs both a positive range and a positive speed; either one at 0 keeps the
    /// cannons still.
    /// </summary>
    public bool ShouldShootSpray
    { get { return RotateRange > 0 && RotateSpeed > 0; } }

    public float RotateRange
    {
        get { return parameters.rotateRange; }
        set { parameters.rotateRange = value; }
    }

    public float RotateSpeed
    {
        get { return parameters.rotateSpeed; }
        set { parameters.rotateSpeed = value; }
    }

    public int Level
    {
        get { return parameters.level; }
        set { parameters.level = value; }
    }

    public bool IsCharged { get { return ChargeTime.peaked; } }

    #endregion

    #region DPS Properties 

    public MITNumberValue DamagePerMinute {
        get {
            return DamagePerSecond * 60;
        }
    }

    /// <summary>
    /// Average damage per second, counting the charge pauses between volleys, as
    /// MITGunParameter.CalculateDPS works it out.
    /// </summary>
    public MITNumberValue DamagePerSecond {
        get {
            if (mBooster != null && mBooster.type == MITUpgradeType.Secondary)
            {
                // Uses the parameter's own damage, so the prestige and secondary DPS factors that
                // Damage applies are left out here.
                return parameters.DamagePerSecond * DamageMultiplyer;
            }
            return parameters.CalculateDPS(Damage) * DamageMultiplyer;
        }
    }

    #endregion

    public string Icon
    {
        get { return parameters.iconName; }
        set { parameters.iconName = value; }
    }

    public int sortIndex
    {
        get { return parameters.sortIndex; }
        set { parameters.sortIndex = value; }
    }

    /// <summary>
    /// Multiplies the enhancement factor by the shoot-point factor. For example, an enhancement
    /// factor of 2 with 3 points shooting Together gives 6.
    /// </summary>
    public float DamageMultiplyer
    {
        get { return mDamageMultiplyer * ShootPointsDamageMultiplyer; }
        private set { mDamageMultiplyer = value; }
    }

    /// <summary>
    /// Shooting Together fires every point in one Shoot call, so damage figures are scaled by the
    /// point count. The other shoot types fire one point per call.
    /// </summary>
    float ShootPointsDamageMultiplyer
    {
        get
        {
            if (installed)
            {
                return (ShootType == MITGunParameter.ShootType.Together ? shootPoints.Count : 1);
            }
            // Not installed yet, so the level 1 configuration's shoot type is used, if the table
            // has any entries.
            if (this.gunData != null && this.gunData.parametersByLevel != null && this.gunData.parametersByLevel.Count > 0)
            {
                MITGunParameter par = this.gunData.GetParametersByLevel(1);
                return (par.shootType == MITGunParameter.ShootType.Together ? shootPoints.Count : 1);
            }

            return 1f;
        }
    }

    /// <summary>
    /// A gun counts as installed once its parameters carry a non-negative id.
    /// </summary>
    public bool installed
    {
        get
        {
            return parameters != null && parameters.id >= 0;
        }
    }

    #region Mono

    /// <summary>
    /// Activating shows the linked objects, recomputes fire timers, hooks touch input, starts auto
    /// charging and prepares the button, and for AutoUse starts firing at once. Deactivating hides
    /// them, clears isShooting and hides the button.
    /// </summary>
    public void Activate(bool val = true)
    {
        isActive = val;

        for (int i = 0; i < activateObjects.Count; i++)
        {
            GameObject obj = activateObjects[i];

            if (obj != null)
            {
                obj.SetActive(val);
            }
        }

        // Refresh runs before any firing so the rate timers have their maxima from the current
        // Rate.
        if (val)
        {
            Refresh();
            Subscribe();

            if (AutoCharge)
            {
                SetCharging(true);
                // The button's charge track, index 0, starts from the current charge percent.
                if (useButton != null && UseType == MITGunParameter.UseType.ByButton)
                {
                    useButton.gameObject.SetActive(true);
                    useButton.Reset();
                    useButton.SetProgress(0, ChargeTime.percent);
                    if (useButton.additionalBackGround != null)
                    {
                        useButton.additionalBackGround.gameObject.SetActive(true);
                    }
                }
            }

            if (UseType == MITGunParameter.UseType.AutoUse)
            {
                SetShooting(true);
            }
        }
        else
        {
            SetCharging(false);
            isShooting = false;
            if (useButton != null)
            {
                useButton.gameObject.SetActive(false);
            }
        }

        if (shotSound != "")
        {
            // The shot effect is looked up again on every Activate call, so a changed shotSound
            // takes effect then.
            shotSoundEffect = MITSoundDispatcher.GetEffect(shotSound, MITSoundEffectType.Shot);
        }

        if (isActive)
            RecalculateDamageMultiplyer();
    }

    void Awake()
    {
        if (shootPoints.Count == 0)
        {
            Debug.LogError("No shoot points!!!", gameObject);
            return;
        }

    }

    protected virtual void Start()
    {
        // The first relation whose weapon_id matches id wins. If none matches, useButton keeps its
        // inspector value.
        foreach (WeaponUseButtonRelation c in MITUI.instance.weaponsButtons)
        {
            if (c.weapon_id == id)
            {
                useButton = c.button;
                break;
            }
        }

        // Guns marked active in the inspector activate themselves here, after useButton is found,
        // so the button can be set up.
        if (isActive)
            Activate();
    }


    /// <summary>
    /// Rebuilds both multipliers from fixed starting values by multiplying in every matching active
    /// enhancement effect, so calling it again does not stack earlier results.
    /// </summary>
    public void RecalculateDamageMultiplyer()
    {
        mDamageMultiplyer = 15;
        float prevChargeM = mChargeSpeedMultiplyer;
        mChargeSpeedMultiplyer = 50;
        foreach (EnhancementEffect effect in MITGameController.instance.ActiveEnhancementEffects)
        {
            switch (effect.type)
            {
                case EnhancementType.AllWeaponsDamageMultiplyer : {
                    mDamageMultiplyer *= effect.value; break;
                }
                case EnhancementType.MainGunDamageMultiplyer : {
                    // A parameters id of 0 is what counts as the main gun here.
                    if (parameters.id == 0)
                    {
                        mDamageMultiplyer *= effect.value; 
                    }
                    break;
                }
                case EnhancementType.WeaponDamageMultiplyer : {
                    if (parameters.id == effect.weapon_id)
                    {
                        mDamageMultiplyer *= effect.value;
                    }
                    break;
                }
                case EnhancementType.CommonWeaponsDamageMultiplyer : {
                    if (parameters.gunType == MITGunParameter.GunType.Common)
                    {
                        mDamageMultiplyer *= effect.value; 
                    }
                    break;
                }
                case EnhancementType.LaserWeaponsDamageMultiplyer : {
                    if (parameters.gunType == MITGunParameter.GunType.Laser)
                    {
                        mDamageMultiplyer *= effect.value; 
                    }
                    break;
                }
                case EnhancementType.RocketWeaponsDamageMultiplyer : {
                    if (parameters.gunType == MITGunParameter.GunType.Rocket)
                    {
                        mDamageMultiplyer *= effect.value; 
                    }
                    break;
                }
                case EnhancementType.ImpulseWeaponsDamageMultiplyer : {
                    if (parameters.gunType == MITGunParameter.GunType.Impulse)
                    {
                        mDamageMultiplyer *= effect.value; 
                    }
                    break;
                }
                case EnhancementType.SuperWeaponsDamageMultiplyer : {
                    if (parameters.gunType == MITGunParameter.GunType.Super)
                    {
                        mDamageMultiplyer *= effect.value; 
                    }
                    break;
                }
                case EnhancementType.SuperWeaponsRechargeAccelerator : {
                    if (parameters.gunType == MITGunParameter.GunType.Super)
                    {
                        mChargeSpeedMultiplyer *= effect.value;
                    }
                    break;
                }
            }
        }
        // Only when the charge speed changed is the charge copy rescaled from the config max.
        // Current is then capped so a shortened charge cannot sit above its new max.
        if (prevChargeM != mChargeSpeedMultiplyer)
        {
            if (mChargeTime == null)
            {
                mChargeTime = parameters.chargeTime.Clone();
            }
            else
            {
                mChargeTime.max = parameters.chargeTime.max;
            }
            mChargeTime.max /= mChargeSpeedMultiplyer;
            if (mChargeTime.current > mChargeTime.max)
            {
                mChargeTime.current = mChargeTime.max;
            }
        }
    }

    public void LevelUp()
    {
        upgrades.LevelUp(this);
    }

    /// <summary>
    /// Per frame: run down the volley timer and sweep the cannons while shooting, then run down
    /// both fire timers. Once both are empty, either advance the charge or fire, or start a new
    /// volley for AutoUse and for press modes while the display is touched.
    /// </summary>
    protected virtual void Update()
    {
        if (!isActive)
        {
            return;
        }

        if (isShooting)
        {
            // A volley time max of 0 means no volley limit: shooting goes on until
            // SetShooting(false).
            if (ShootTime.max > 0)
            {
                if (!ShootTime.minimum)
                {
                    ShootTime.current -= Time.deltaTime;
                    if (useButton != null && UseType == MITGunParameter.UseType.ByButton)
                    {
                        useButton.SetProgress(1, ShootTime.percent);
                        if (ShootTime.current > 0)
                        {
                            // Shows whole seconds left, rounded up: 1.2 seconds shows "2".
                            useButton.SetText(1, Mathf.Ceil(ShootTime.current).ToString());
                        }
                    }
                }
                else
                {
                    SetShooting(false);
                    return;
                }
            }

            if (ShouldShootSpray)
            for (int i = 0; i < cannons.Count; i ++)
            {
                MITGunCannon cannon = cannons[i];
                Transform cTran = cannon.transform;
                Vector3 angle = cTran.localEulerAngles;
                // Mirrored cannons have their angle negated before and after the step, so they
                // sweep opposite to unmirrored ones under the same direction sign.
                if (cannon.rotationType == MITGunCannonRotationType.Mirrored) {
                    angle.z *= -1;
                }
                angle.z += RotateSpeed * Mathf.Sign(i < 1 ? rotationDirect1 : rotationDirect2) * Time.deltaTime;
                if (cannon.rotationType == MITGunCannonRotationType.Mirrored) {
                    angle.z *= -1;
                }
                // ClampAngle returns negative angles as values from 180 up to 360. With a range of
                // 30, the lower bound therefore shows up as 330, which is why the bound check
                // below compares against 360 minus the range.
                angle.z = ClampAngle(angle.z, -RotateRange, RotateRange);
                cTran.localEulerAngles = angle;
                // Reaching either bound flips that cannon's direction sign for the next frame.
                if (angle.z == RotateRange || angle.z == 360 - RotateRange)
                {
                    if (i < 1)
                    {
                        rotationDirect1 *= (-1);
                    }
                    else
                    {
                        rotationDirect2 *= (-1);

                    }
                }
            }
        }

        if (!rateTimer.minimum)
        {
            rateTimer.current -= Time.deltaTime;
        }
        if (!maxRateTimer.minimum)
        {
            maxRateTimer.current -= Time.deltaTime;
        }

        // Charging and firing wait until both rate timers are empty, so a fresh shot blocks
        // charging too.
        if (rateTimer.minimum && maxRateTimer.minimum)
        {
            if (isCharging)
            {
                if (!ChargeTime.peaked)
                {
                    ChargeTime.current += Time.deltaTime;
                }
                else
                {
                    // Once peaked, charging stops, and the next frame with empty timers takes the
                    // firing branch.
                    SetCharging(false);
                }

                if (useButton != null)
                {
                    useButton.SetProgress(0, ChargeTime.percent);

                    // For example, a max of 2 and a current of 0.3 gives ceil(1.7) = 2 seconds
                    // shown.
                    int remainingCharge = Mathf.CeilToInt(ChargeTime.max - ChargeTime.current);
                    useButton.SetText(0, remainingCharge > 0 ? remainingCharge.ToString() : "");

                }
            }
            else
            {
                if (isShooting)
                {
                    // While a solo weapon is active, non-solo guns hold fire without leaving the
                    // shooting state.
                    if (!SoloShooting && MITPlayer.instance.superWeaponIsActive)
                    {
                        return;
                    }
                    Shoot();
                    // Both gaps restart after each shot, which sets the pace: a rate timer max of
                    // 0.3 gives about one shot every 0.3 seconds.
                    rateTimer.Refresh();
                    maxRateTimer.Refresh();
                }
                else
                {
                    if (UseType == MITGunParameter.UseType.AutoUse)
                    {
                        isShooting = true;

                        ShootTime.Refresh();

                        if (useButton != null && useButton.mainBackGround != null)
                        {
                            useButton.mainBackGround.gameObject.SetActive(true);
                        }
                    }
                    else if (UseType == MITGunParameter.UseType.PressToUse || UseType == MITGunParameter.UseType.PressOrTapToUse)
                    {
                        if (MITGameController.instance.displayTouching)
                        {
                            isShooting = true;

                            ShootTime.Refresh();
                        }
                    }
                }
            }
        }
    }

    #endregion

    #region Shoot Methods

    /// <summary>
    /// Returns false if the gun is inactive or cannot start because it is still charging. Otherwise
    /// it returns the requested state. A request equal to the current state returns at once without
    /// touching charge or timers.
    /// </summary>
    public virtual bool SetShooting(bool fire)
    {
        // Turning fire off always clears the camera animation flag, even when the call then
        // returns early.
        if (!fire && !string.IsNullOrEmpty(cameraAnimation))
        {
            MITGameController.MainCameraAnimator.SetBool(cameraAnimation, false);
        }
        if (!isActive || isShooting == fire)
        {
            if (!isActive)
            {
                return false;
            }
            return fire;
        }

        if (fire && isCharging)
        {
            if (!string.IsNullOrEmpty(cameraAnimation))
            {
                MITGameController.MainCameraAnimator.SetBool(cameraAnimation, false);
            }
            return false;
        }
        // A solo gun sets the global flag that pauses every non-solo gun in Update.
        if (SoloShooting)
        {
            MITPlayer.instance.superWeaponIsActive = fire;
        }

        // Once the charge has peaked, any change of state spends it: both fire timers restart, the
        // charge empties and a new charge begins. Before the peak, charging simply follows the
        // fire request.
        if (UseType != MITGunParameter.UseType.ByButton && ChargeTime.max > 0)
        {
            if (!ChargeTime.peaked)
            {
                SetCharging(fire);
            }
            else
            {
                rateTimer.Refresh();
                maxRateTimer.Refresh();
                ChargeTime.Reset();
                SetCharging(true);
            }
        }
        if (ShootTime.max > 0 & fire)
        {
            ShootTime.Refresh();
        }

        switch (UseType)
        {
            case MITGunParameter.UseType.PressToUse :
            case MITGunParameter.UseType.AutoUse :
                isShooting = fire;
                break;
            // Fires a single shot at once and spends the charge. isShooting is left unchanged.
            case MITGunParameter.UseType.PressToCharge :
                if (fire)
                {
                    if (SoloShooting)
                    {
                        MITPlayer.instance.superWeaponIsActive = fire;
                    }
                    Shoot();
                    rateTimer.Refresh();
                    maxRateTimer.Refresh();
                    ChargeTime.Reset();
                    SetCharging(false);
                }
                break;
            // One shot per tap. maxRateTimer only restarts when it has already run out, and the
            // shooting flag drops right away.
            case MITGunParameter.UseType.TapToUse :
                if (fire)
                {
                    Shoot();
                    if (maxRateTimer.minimum)
                    {
                        maxRateTimer.Refresh();
                    }
                    isShooting = false;
                }
                break;
            case MITGunParameter.UseType.PressOrTapToUse :
                // Clears the rate timer so the first shot of a press is not held back by it.
                // maxRateTimer still applies.
                rateTimer.Reset();
                isShooting = fire;
                break;
            // A button press fires immediately and spends the charge. Releasing with auto charge
            // on starts the next charge.
            case MITGunParameter.UseType.ByButton :
                isShooting = fire;
                if (fire)
                {
                    Shoot();
                    rateTimer.Refresh();
                    maxRateTimer.Refresh();
                    ChargeTime.Reset();
                    SetCharging(false);
                }
                else if (AutoCharge)
                {
                    SetCharging(true);
                }
                break;
        }
        if (!string.IsNullOrEmpty(cameraAnimation))
        {
            MITGameController.MainCameraAnimator.SetBool(cameraAnimation, fire);
        }

        return fire;
    }

    /// <summary>
    /// Has no effect unless the gun is active and has a positive charge time. The button shows the
    /// additional background while charging and the main one while idle, and hides both once the
    /// charge has peaked.
    /// </summary>
    public void SetCharging(bool val)
    {
        if (isActive && ChargeTime.max > 0)
        {
            isCharging = val;
            if (useButton != null)
            {
                if (ChargeTime.peaked)
                {
                    if (useButton.mainBackGround != null)
                    {
                        useButton.mainBackGround.gameObject.SetActive(false);
                    }
                    if (useButton.additionalBackGround != null)
                    {
                        useButton.additionalBackGround.gameObject.SetActive(false);
                    }
                }
                else
                {
                    useButton.SetProgress(0, ChargeTime.percent);
                    if (useButton.additionalBackGround != null)
                    {
                        useButton.additionalBackGround.gameObject.SetActive(val);
                    }
                    if (useButton.mainBackGround != null)
                    {
                        useButton.mainBackGround.gameObject.SetActive(!val);
                    }
                }
            }
        }
    }


    /// <summary>
    /// Fires one shot through the shoot-point rule. It does nothing while either rate timer is
    /// still running unless forcible is set. The shot sound plays once per call, however many
    /// points fire.
    /// </summary>
    public virtual void Shoot(bool forcible = false)
    {
        if (!isActive)
        {
            return;
        }
        if (!rateTimer.minimum || !maxRateTimer.minimum)
        {
            if (!forcible)
            {
                return;
            }
        }

        if (shootPoints.Count == 1)
        {
            MITSoundDispatcher.PlayEffect(shotSoundEffect);
            Shoot(shootPoints[0]);
            return;
        }
        
        switch (ShootType)
        {
            case MITGunParameter.ShootType.Together:
                Shoot(shootPoints);
            break;
            case MITGunParameter.ShootType.Random:
                // Random.Range with int arguments excludes the upper bound, so every index from 0
                // to Count - 1 can be chosen.
                Shoot(shootPoints[Random.Range(0, shootPoints.Count)]);
            break;
            // Cycles through the points in order. With 3 points, successive calls use 0, 1, 2, 0,
            // and so on.
            case MITGunParameter.ShootType.Alternately:
                Shoot(shootPoints[curShootpoint]);
                if (curShootpoint == shootPoints.Count - 1)
                {
                    curShootpoint = 0;
                }
                else
                {
                    curShootpoint ++;
                }
            break;
        }

        MITSoundDispatcher.PlayEffect(shotSoundEffect);
    }

    /// <summary>
    /// Gets a shell for one point, configures it and plays the muzzle effect.
    /// </summary>
    protected virtual void Shoot(Transform point)
    {
        if (point == null)
        {
            return;
        }

        MITShell shell = null;

        // Laser guns keep one shell per point, so repeated shots reuse the same shell.
        if (type == MITGunType.Laser)
        {
            if (!lasersDict.ContainsKey(point))
            {
                shell = LSDPoolManager.SharedInstance.GetShellFromPool(Shell);
                AddLaserRay(shell, point);
            }
            else
            {
                shell = lasersDict[point];
            }
        }
        else if (type == MITGunType.Wave)
        {
            shell = LSDPoolManager.SharedInstance.GetShellFromPool(Shell);
        }
        else
        {
            // For a gun not yet typed as Laser or Wave, the first pooled shell decides: a laser or
            // wave shell switches the gun's type, so later shots take the branches above.
            shell = LSDPoolManager.SharedInstance.GetShellFromPool(Shell);
            if (shell.shellType == MITShell.ShellType.Laser)
            {
                type = MITGunType.Laser;
                AddLaserRay(shell, point);
            }
            else if (shell.shellType == MITShell.ShellType.Wave)
            {
                type = MITGunType.Wave;
                // A wave shell is parented to its point only on this first detection. Later wave
                // shots stay unparented.
                shell.transform.SetParent(point);
            }
        }

        if (shell != null)
        {
            shell.hitRadius = Radius;
            shell.gun = this;
            if (shell.shellType != MITShell.ShellType.Laser && shell.shellType != MITShell.ShellType.Wave)
            {
                shell.transform.position = new Vector3(point.position.x, point.position.y, point.position.z);
            }
            else
            {
                shell.transform.position = point.position;
            }
            shell.speed = ShellSpeed;
            shell.gameObject.SetActive(true);
            // Keeps the point's x and z rotation but zeroes y.
            shell.transform.eulerAngles = new Vector3(point.eulerAngles.x, 0, point.eulerAngles.z);
            if (!noMuzzleEff)
            {
                // The first shot from a point creates and parents its muzzle effect. Later shots
                // reactivate that same effect.
                if (!muzzlesDict.ContainsKey(point))
                {
                    MITEffect muzzle = MITEffectDispatcher.PlayEffect(shell.muzzleEffect, point.position, point.rotation, true, false);
                    if (muzzle != null)
                    {
                        muzzle.transform.SetParent(point);
                        muzzlesDict.Add(point, muzzle);
                    }
                    else
                    {
                        noMuzzleEff = true;
                    }
                }
                else
                {
                    muzzlesDict[point].Activate(true);
                }
            }
        }

        // Counted even when no shell was obtained.
        mShootCount ++;
    }

    /// <summary>
    /// Turns the shots counted since the last call into rate at 60 per shot. For example, 4 shots
    /// set rate to 240. The new rate only changes the fire timers at the next Refresh.
    /// </summary>
    public void ResetShootCounter()
    {
        // A Primary booster keeps the count at least 1, so the rate cannot be set to 0.
        if (mBooster != null && mBooster.type == MITUpgradeType.Primary)
        {
            if (mShootCount < 1)
            {
                mShootCount = 1;
            }
        }

        if (UseType == MITGunParameter.UseType.TapToUse || UseType == MITGunParameter.UseType.PressToUse || UseType == MITGunParameter.UseType.PressOrTapToUse)
        {
            parameters.rate = mShootCount * 60;
        }
        mShootCount = 0;
    }

    /// <summary>
    /// Registers a laser shell once per point and parents it to the point so it follows the cannon.
    /// </summary>
    void AddLaserRay(MITShell ray, Transform point)
    {
        if (!lasersDict.ContainsKey(point))
        {
            lasersDict.Add(point, ray);
            ray.transform.SetParent(point);
            lasers.Add(ray);
        }
    }

    /// <summary>
    /// Mathf.DeltaAngle maps the angle into -180 to 180 before the clamp, then negatives are
    /// shifted into 180 to 360. For example, with a range of 30, 300 becomes -60, clamps to -30 and
    /// returns 330.
    /// </summary>
    public float ClampAngle(float current, float min, float max)
    {
        current = Mathf.Clamp(Mathf.DeltaAngle(0, current), min, max);
        if (current < 0)
        {
            current = 360 + current;
        }
        return current;
    }

    protected virtual void Shoot(List<Transform> points)
    {
        for (int i = 0; i < points.Count; i ++)
        {
            Shoot(points[i]);
        }
    }

    /// <summary>
    /// Converts shots per minute into seconds between shots. With Rate 200 and TapRate 400 and no
    /// accelerator, the gaps are 0.3 and 0.15 seconds.
    /// </summary>
    public void Refresh()
    {
        // A Rate of 0 zeroes only the rate timer gap and leaves maxRateTimer as it was.
        if (Rate == 0)
        {
            rateTimer.max = 0;
            return;
        }
        float m = 1;
        foreach (EnhancementEffect effect in MITGameController.instance.ActiveEnhancementEffects)
        {
            // Only the first matching accelerator counts, and super guns ignore it. A value of 2
            // halves both gaps.
            if (effect.type == EnhancementType.CommonWeaponsRechargeAccelerator && parameters.gunType != MITGunParameter.GunType.Super)
            {
                m = effect.value; break;
            }
        }
        rateTimer.max = 60 / (Rate * m);
        maxRateTimer.max = 60 / (TapRate * m);
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Screen touches start and stop shooting only for touch-driven modes, not for button, auto or
    /// solo guns.
    /// </summary>
    void OnTouch(bool val)
	{
        if (UseType != MITGunParameter.UseType.ByButton && UseType != MITGunParameter.UseType.AutoUse && !SoloShooting)
        {
            SetShooting(val);
        }
	}

    /// <summary>
    /// Removing a handler that was never added leaves the event unchanged, so unsubscribing here
    /// and in OnDestroy is harmless.
    /// </summary>
    void OnDisable()
    {
        UnSubscribe();
    }

    void OnDestroy()
    {
        UnSubscribe();
    }

    #endregion

    #region Delegates

    /// <summary>
    /// Called on every Activate(true).
    /// </summary>
    void Subscribe()
    {
        MITGameController.DisplayTouchEvent += OnTouch;
    }

    void UnSubscribe()
    {
        MITGameController.DisplayTouchEvent -= OnTouch;
    }

    /// <summary>
    /// Levels at which a gun ranks up. Past the last one, every multiple of 25 also counts.
    /// </summary>
    internal static int[] mRankUpLevels = new int[] { 5, 10, 30, 50, 100 };
    internal static bool IsSuperLevel(int level)
    {
        int prev, next;
        return IsSuperLevel(level, out prev, out next);
    }

    /// <summary>
    /// Also reports the surrounding rank-up levels. For level 7, prev is 5 and next is 10, and it
    /// returns false. For 130, prev is 125 and next is 150. On an exact hit inside the table, such
    /// as 10, it returns early with prev 10 and next left at 0.
    /// </summary>
    internal static bool IsSuperLevel(int level, out int prev_super_level, out int next_super_level)
    {
        prev_super_level = 0;
        next_super_level = 0;
        foreach (int l in mRankUpLevels)
        {
            // Once next is set above prev, the bounds are fixed and later entries only check for
            // an exact match.
            if (next_super_level <= prev_super_level)
            {
                if (level < l)
                {
                    next_super_level = l;
                }
                else
                {
                    prev_super_level = l;
                }
            }
            if (l == level)
            {
                return true;
            }
        }

        if (level > mRankUpLevels[mRankUpLevels.Length - 1])
        {
            // Integer division rounds down: 130 / 25 = 5, so the bounds become 125 and 150.
            int next = (level / 25);
            prev_super_level = next * 25;
            next_super_level = (next + 1) * 25;
            return (prev_super_level == level);
        }

        return false;
    }

    /// <summary>
    /// Counts how many rank-up levels the level has reached: levels up to 4 give 0, 7 gives 1, 60
    /// and 99 give 4, 100 gives 5.
    /// </summary>
    internal static int GetGradeNumber(int level)
    {
        // Levels 0 and 1 skip the table and give grade 0.
        if (level <= 1)
        {
            return 0;
        }

        int lvlIdx = 0;
        int nextGrade = 0;
        for (; lvlIdx < mRankUpLevels.Length; lvlIdx ++)
        {
            nextGrade = mRankUpLevels[lvlIdx];
            if (level < nextGrade)
            {
                return lvlIdx;
            }
        }

        // Past the last rank-up level a grade is added every 25 levels: 125 gives 6, 150 gives 7.
        int additional = 0;
        while (level >= nextGrade + 25)
        {
            nextGrade += 25;
            additional ++;
        }

        return lvlIdx + additional;
    }

    #endregion
}

#region Upgrade

public class MITGunUpgrade
{
    public enum MITGunUpgradeType
    {
        Damage,
        Rate
    }

    /// <summary>
    /// Does nothing while the gun's GameObject is inactive.
    /// </summary>
    public void LevelUp(MITGun gun)
    {
        if (!gun.gameObject.activeSelf)
        {
            return;
        }

        // The next level's own parameters replace the current ones, which may be the config's
        // shared copy, so they are not raised in place.
        gun.parameters = gun.gunData.GetParametersByLevel(gun.Level + 1);
        // Recomputes the fire timers from the new level's rates. An AutoUse gun is then asked to
        // fire again, which is a no-op if it is already shooting.
        gun.Refresh();
        if (gun.UseType == MITGunParameter.UseType.AutoUse) {
            gun.SetShooting(true);
        }
    }
}

#endregion

#region Parameters

/// <summary>
/// Per-level parameter table plus growth coefficients. Entry 1 is the template for every level that
/// is not stored.
/// </summary>
[System.Serializable]
public class MITGunLevelParameters {
    public Dictionary<int, MITGunParameter> parametersByLevel = new Dictionary<int, MITGunParameter>();

    public double dmg_k = 1;
    public double dmg_grow = 1;
    public double dmg_pow = 1;

    /// <summary>
    /// Static, so the grade damage factor is shared by all guns, like price_grade below.
    /// </summary>
    public static double dmg_grade = 1;

    public double price_k = 1;
    public double price_pow = 1;
    public double price_grow = 1;

    public static double price_grade = 1;

    /// <summary>
    /// A stored entry is returned as is. Any other level is derived from level 1, and only AutoUse
    /// results are stored, so other types get a fresh copy on each call.
    /// </summary>
    public MITGunParameter GetParametersByLevel(int level) {
        if (parametersByLevel.ContainsKey(level))
        {
            return parametersByLevel[level];
        }
        else
        {
            MITGunParameter par = CalculateParametersByLevel(level);
            if (par.useType == MITGunParameter.UseType.AutoUse)
            {
                parametersByLevel[level] = par;
            }
            return par;
        }
    }

    /// <summary>
    /// Requires a level 1 entry; the Dictionary indexer throws KeyNotFoundException without one.
    /// The copy keeps every level 1 field except level, damage and price.
    /// </summary>
    MITGunParameter CalculateParametersByLevel(int level)
    {
        MITGunParameter par = parametersByLevel[1].Clone();
        par.level = level;
        // The divisor is dmg_pow - 1, replaced by 1 when zero. With dmg_pow of 1, the numerator is
        // also 0, so the damage comes out 0.
        double pow = dmg_pow - 1;
        if (pow == 0)
            pow = 1;
        // A geometric sum k·(1 + p + … + p^(level-1)) scaled by the grade factor. For example, k =
        // 2, p = 1.5 and level 2, whose grade is 0, gives 2·1.25·1/0.5 = 5.
        par.damage.Value = (
            dmg_k * (System.Math.Pow(dmg_pow, level) - 1.0) *
            System.Math.Pow(System.Math.Pow(dmg_grade, MITGun.GetGradeNumber(level)), dmg_grow)
        ) / pow;
        pow = price_pow - 1;
        if (pow == 0)
            pow = 1;

        // Same geometric sum for price. price_grade is applied only on rank-up levels, such as 10
        // or 125.
        par.price.Value = (
            price_k * (System.Math.Pow(price_pow, level) - 1.0) * (MITGun.IsSuperLevel(level) ? price_grade : 1.0)
        ) / pow;

        return par;
    }



    /// <summary>
    /// Copies each level entry through MITGunParameter.Clone. The growth coefficients are not
    /// copied.
    /// </summary>
    public MITGunLevelParameters Clone()
    {
        MITGunLevelParameters par = new MITGunLevelParameters();
        foreach (KeyValuePair<int, MITGunParameter> p in parametersByLevel)
        {
            par.parametersByLevel.Add(p.Key, p.Value.Clone());
        }
        return par;
    }
}

[System.Serializable]
public class MITGunParameter
{
    public string name = "weapon_name";
    public int id = -1;
    public MITNumberValue damage = new MITNumberValue();
    public MITClampedValue chargeTime = new MITClampedValue(2);
    public MITClampedValue volleyTime = new MITClampedValue(0);
    public int rate = 200;
    public int tapRate = 400;
    public float shellSpeed = 10;
    public bool autoCharge = true;
    public ShootType shootType = ShootType.Random;
    public string shellName = "shell_1";
    public int level = 1;
    public MITNumberValue price = new MITNumberValue(250);
    public float radius = 1;
    public GunType gunType = GunType.Common;
    public UseType useType = UseType.PressToUse;
    public string iconName = "";
    public string stringID = "";

    public bool soloShooting;
    public float rotateRange;
    public float rotateSpeed;
    public int sortIndex;
    [System.NonSerialized]
    public int defaultRate = 200;

    public MITNumberValue DamagePerSecond {
        get {
            return CalculateDPS(damage);
        }
    }

    /// <summary>
    /// Average DPS: shots per second times the share of time spent in a volley. For example, damage
    /// 10, defaultRate 200, volley 3 and charge 2 give 10·200/60·3/5 = 20. Equality with
    /// MITNumberValue.ZERO short-circuits to zero.
    /// </summary>
    internal MITNumberValue CalculateDPS(MITNumberValue dmg)
    {
        if ( dmg == MITNumberValue.ZERO) {
            return MITNumberValue.Zero;
        }
        // NOTE: rate by Button doesn't use and shootTime is internal time, so it doesnot change avg fire rate
        float chargeT = useType == UseType.ByButton ? 0 : chargeTime.max;
        return dmg * defaultRate / 60 * volleyTime.max / (volleyTime.max + chargeT);
    }

    /// <summary>
    /// Field-by-field copy. The damage, price and both clamped timers come from their own Clone
    /// calls rather than sharing references with this object.
    /// </summary>
    public MITGunParameter Clone()
    {
        MITGunParameter par = new MITGunParameter();

        par.name = name;
        par.id = id;
        par.damage = damage.Clone();
        par.chargeTime = chargeTime.Clone();
        par.volleyTime = volleyTime.Clone();
        par.rate = rate;
        par.tapRate = tapRate;
        par.shellSpeed = shellSpeed;
        par.shellName = shellName;
        par.level = level;
        par.price = price.Clone();
        par.gunType = gunType;
        par.useType = useType;
        par.soloShooting = soloShooting;
        par.shootType = shootType;
        par.radius = radius;
        par.autoCharge = autoCharge;
        par.rotateRange = rotateRange;
        par.rotateSpeed = rotateSpeed;
        par.iconName = iconName;
        par.stringID = stringID;
        par.sortIndex = sortIndex;
        par.defaultRate = defaultRate;

        return par;
    }

    public enum GunType
    {
        Common,
        Rocket,
        Laser,
        Impulse,
        Super
    }

    public enum ShootType
    {
        Together,
        Alternately,
        Random
    }

    public enum UseType
    {
        PressToUse,
        PressToCharge,
        TapToUse,
        PressOrTapToUse,
        AutoUse,
        ByButton
    }
}

/// <summary>
/// Update reads rotationType to decide whether this cannon sweeps mirrored.
/// </summary>
public class MITGunCannon : MonoBehaviour
{
    public MITGunCannonRotationType rotationType;
}

#endregion
