/*
 * Drives the player craft. Once the game controller is initialized, each frame raises the root,
 * slides the model sideways toward a target point within sideMoveLimit, and turns the aircraft
 * around its y axis from the resulting side speed. That same speed also offsets the enemy spawner.
 * MoveToPoint and Roll share modelPos and oldPosition, so Update's order Fly, MoveToPoint, Roll
 * matters. The class also shows the body saved in PlayerPrefs, applies skin textures and binds
 * weapon units to their parameter sets.
 */
using UnityEngine;
using System.Collections.Generic;

public class MITPlayer : MITDamagable {
	public static MITPlayer instance;

	public MITClampedValue flySpeed = new MITClampedValue(0f,1f,2f);
	public float flyHeight = 1f;

	public string flySound = "";
	public Vector3 moveTargetPoint;
	public float moveSpeed = 10f;
	public float rollFactor = 100f;
	public float rollSpeedLimit = 5f;
	
	public List<MITBoosterUnit> weapons = new List<MITBoosterUnit>();

	public Transform model;
	public Transform airCraftModel;
	public Transform loseField;
	public Transform bossAppearField;

	[Header("Graphics")]
	public List<GameObject> bodies = new List<GameObject>();
	public List<GameObject> slots = new List<GameObject>();
	public List<float> yPosByBody = new List<float>();

	public float attackDistance = 45f;
	public float sideMoveLimit = 9.5f;

	[HideInInspector]
	public float currentSideSpeed;
	private Vector3 oldPosition = Vector2.zero;

	public Dictionary<string, MITGunLevelParameters> weaponParams = new Dictionary<string, MITGunLevelParameters>();

	MITSoundEffect flySoundEffect = new MITSoundEffect ();
	[HideInInspector]
	public bool superWeaponIsActive;

	public List<MITNumberValue> bodiesPrices = new List<MITNumberValue>();

	[HideInInspector]
	public Vector3 modelPos;

	public Camera worldCamera;
	Vector3 newEulerAngle = new Vector3(0f,0f,0f);
	Vector3 curRotation;
	[HideInInspector]
	public int curBodyLevel;
	public Vector2 spawnerOffsetMult = new Vector2(50f, 20f);

	public Material bodySharedMaterial;


	void Awake ()
	{
		instance = this;
	}
	void Start () 
	{
		// Bodies and slots are collected in child order, so a child's index is its body level.
		// slots and yPosByBody must follow that same order.
		bodies.Clear ();
		slots.Clear ();
		var bods = airCraftModel.Find ("Bodies");
		if (bods != null) {
			foreach(Transform b in bods) {
				bodies.Add(b.gameObject);
			}
		}
		var slts = airCraftModel.Find ("Slots");
		if (slts != null) {
			foreach(Transform s in slts) {
				slots.Add(s.gameObject);
			}
		}
		ChangeBody (PlayerPrefs.GetInt ("com.cyronor.tapodyssey.BodyLevel",0));
		MITPlayer.instance.model.localPosition = new Vector3 (0f, flyHeight, 0f);
		if(flySound != ""){
			flySoundEffect = MITSoundDispatcher.GetEffect(flySound, MITSoundEffectType.Engine);
			MITSoundDispatcher.PlayEffect(flySoundEffect);
		}
		MITGameController.OnBoosterPanelEvent += OnBoosterPanelShowHideEvent;
	}

	void OnBoosterPanelShowHideEvent (bool active)
	{
		// Showing the panel sets oldPosition to the current position, so the side speed drops to
		// zero.
		if (active) {
			MoveToPoint(true);
		}
	}

	void Update()
	{
		if (!MITGameController.Initialized) {
			return;			
		}
		Fly ();
		MoveToPoint (false);
		Roll ();
	}

	public static void ChangeBody(int lvl)
	{
		instance.DoChangeBody (lvl);
	}

	void DoChangeBody(int lvl)
	{
		// Only upgrades and level 0 pass. With curBodyLevel 2, level 1 is ignored, level 3 applies
		// if four bodies exist, and level 0 always applies when any body exists.
		if ((lvl != 0 && lvl <= curBodyLevel) || lvl >= bodies.Count)
			return;
		curBodyLevel = lvl;
		if (this.curBody == null) {
			this.curBody = this.bodies [curBodyLevel];
		}
		for (int i = 0; i < bodies.Count; i++) {
			bodies[i].SetActive(false);
		}
		this.curBody = bodies[lvl];
		this.curBody.SetActive (true);
		airCraftModel.transform.localPosition = new Vector3(this.airCraftModel.transform.localPosition.x, yPosByBody[lvl],this.airCraftModel.transform.localPosition.z);
		// Slots are only switched on here, so a slot shown for an earlier level stays active.
		slots[lvl].SetActive (true);
		PlayerPrefs.SetInt ("com.cyronor.tapodyssey.BodyLevel", this.curBodyLevel);
	}
	private GameObject curBody;

	public void ChangeSkin(string skin_texture){
		if(this.bodySharedMaterial != null){
			var img = Resources.Load<Texture2D> ("PlaneSkins/"+skin_texture);
			// The texture is applied before ownership is checked. An unbought skin is shown but is
			// not saved or made active.
			if (img != null) {
				this.bodySharedMaterial.mainTexture = img;
			}
			foreach(AircraftSkin item in MITGameController.instance.mShopSkins.Values){
				if(item.texture == skin_texture){
					if(item.bought){
						PlayerPrefs.SetString ("com.cyronor.tapodyssey.CurrentSkin", item.texture);
						MITGameController.instance.mActiveSkin = item;
					} else {
						return;
					}
					break;
				}
			}
		}
	}

	void Roll()
	{
		float newY;
		// The target angle is clamped to ±90. For example, a side speed of 0.12 with rollFactor
		// 100 gives -10, and from an angle of 0 the step is capped at -5 by the default
		// rollSpeedLimit.
		newY = -this.currentSideSpeed * rollFactor/1.2f;
		if (Mathf.Abs (newY) > 90f) {
			newY = newY < 0f ? -90 : 90;
		}
		float curY = airCraftModel.transform.eulerAngles.y;
		// eulerAngles reports 0..360, so for example 350 becomes -10 before the difference is
		// taken.
		if(curY > 180f){
			curY = curY - 360f;	
		}
		var delta = newY - curY;
		if (Mathf.Abs (delta) > rollSpeedLimit) {
			delta = delta < 0 ? -rollSpeedLimit : rollSpeedLimit;
		}
		newEulerAngle.y = curY + delta;
		airCraftModel.transform.eulerAngles = newEulerAngle;
		// The next MoveToPoint measures side speed against this frame's position.
		this.oldPosition = this.modelPos;
	}

	public void InitWeapons()
	{
		// The first pass copies each unit's sortIndex from the level-1 parameters with the same
		// id. Units with no match keep their current value.
		for (int i = 0; i < this.weapons.Count; i++) {
			MITBoosterUnit item = this.weapons[i];
			foreach(MITGunLevelParameters k in weaponParams.Values){
				MITGunParameter param = k.GetParametersByLevel(1);
				if(item.id == param.id){
					item.sortIndex = param.sortIndex;
					break;
				}
			}
		}
		// Sorts by ascending sortIndex, so UpgradeWeapon's index refers to this sorted order.
		this.weapons.Sort (delegate(MITBoosterUnit a, MITBoosterUnit b) {
			return a.sortIndex - b.sortIndex;
		});
		for (int i = 0; i < this.weapons.Count; i++) {
			MITBoosterUnit item = this.weapons[i];
			foreach(KeyValuePair<string, MITGunLevelParameters> it in weaponParams){
				if(item.id == it.Value.GetParametersByLevel(1).id){
					item.name = it.Key;
					item.gun.name = it.Key;
					item.gun.gunData = MITPlayer.GetWeaponParams(it.Key);
					item.stringID = item.gun.gunData.GetParametersByLevel(1).stringID;
					// A gun at level 0 gets its rate, radius and charge time from level 1 and no full
					// parameter set. The charge time goes through ChargeTime, which rebuilds its cache.
					if(item.gun.Level > 0) {
						item.gun.parameters = item.gun.gunData.GetParametersByLevel(item.gun.Level);
						item.gun.Radius = item.gun.gunData.GetParametersByLevel(item.gun.Level).radius;
					}else {
						item.gun.Rate = item.gun.gunData.GetParametersByLevel(1).rate;
						item.gun.Radius = item.gun.gunData.GetParametersByLevel(1).radius;
					}
					item.gun.ChargeTime = item.gun.gunData.GetParametersByLevel(Mathf.Max(1, item.gun.Level)).chargeTime;
					item.gun.Refresh();
					item.Init();
					break;
				}
			}
		}
	}

	public bool StartShoot(int gunId)
	{
		bool result = false;
		for (int i = 0; i < this.weapons.Count; i++) {
			if(this.weapons[i].id == gunId){
				MITGun gun = this.weapons[i].gun;
				// Returns false for a gun that is already shooting, for a failed SetShooting, and
				// for an id that matches no weapon.
				if(!gun.isShooting){
					result = gun.SetShooting(true);
					if(result && gun.gunData.GetParametersByLevel(1).gunType == MITGunParameter.GunType.Super){
						AchievementsController.AddTaskValue(AchievementTaskType.UseSuperWeapon, 1, true);
					}
				}
				return result;
			}
		}
		return result;
	}

	public static MITNumberValue GetUpgradePrice(int _id) 
	{
		for (int i = 0; i < instance.weapons.Count; i++) {
			if(instance.weapons[i].id == _id){
				return instance.weapons[i].GetPrice();
			}
		}
		Debug.LogError ("No weapon with ID " + _id);
		// An unknown id logs an error and gives a default price value.
		return new MITNumberValue(); 
	}

	static public MITGunLevelParameters GetWeaponParams(string gunName)
	{
		if (instance.weaponParams.ContainsKey (gunName)) {
			return instance.weaponParams[gunName];
		}
		return null;
	}

	public void UpgradeWeapon(int ndx)
	{
		weapons [ndx].Upgrade (false, false);
	}

	public void SetMoving(bool move)
	{
		if (isMoving != move) {
			this.isMoving = move;
			// A zero target means no target, and MoveToPoint skips movement while it stays zero.
			this.moveTargetPoint = Vector3.zero;
		}
	}
	private bool isMoving = false;

	public void MoveToPoint(bool reset_old_position = false)
	{
		if (this.model.transform != null) {
			this.modelPos = this.model.transform.position;
		}
		if (isMoving && moveTargetPoint != Vector3.zero) {
			// Only x and z are steered, because the target takes the model's own height.
			moveTargetPoint.y = modelPos.y;
			if(MITGameController.instance.upgradePanelIsActive)
				moveTargetPoint.x = modelPos.x + (moveTargetPoint.x - modelPos.x) * 0.5f;
			// The default moveSpeed of 10 gives a factor of 0.05, closing 5% of the remaining gap
			// each call.
			modelPos = Vector3.Lerp(modelPos, moveTargetPoint, this.moveSpeed/200f);
			if(!MITGameController.instance.drag && Mathf.Abs(modelPos.x - moveTargetPoint.x) < 0.5f){
				SetMoving(false);
			}
		}
		var limit = sideMoveLimit;
		// For example, x 10 becomes 9.5 at the default limit. Resetting oldPosition then makes the
		// side speed zero while pressed against the edge.
		if(Mathf.Abs(modelPos.x) > limit){
			modelPos.x = limit * Mathf.Sign(modelPos.x);
			reset_old_position = true;
		}
		model.transform.position = modelPos;
		if (reset_old_position) {
			oldPosition = modelPos;
		}
		currentSideSpeed = modelPos.x - oldPosition.x;
		SpawnerPositionControl ();
	}

	void SpawnerPositionControl()
	{
		Vector3 pos = MITGameController.instance.enemySpawner.transform.localPosition;
		// Near-zero speed recenters the spawner. At a speed of 0.1 it sits at local x 5, z -2,
		// with world x then clamped to ±6.5 at the default limit.
		if (Mathf.Abs(this.currentSideSpeed) < 0.05f) {
			pos.x = 0f;
			pos.z = 0f;
			MITGameController.instance.enemySpawner.transform.localPosition = pos;
		} else {
			pos.x = this.currentSideSpeed * this.spawnerOffsetMult.x;
			pos.z = - Mathf.Abs(this.currentSideSpeed) * this.spawnerOffsetMult.y;
			MITGameController.instance.enemySpawner.transform.localPosition = pos;
			var v_pos = MITGameController.instance.enemySpawner.transform.position;
			v_pos.x = Mathf.Clamp(v_pos.x, -(this.sideMoveLimit - 3f), (this.sideMoveLimit - 3f));
			MITGameController.instance.enemySpawner.transform.position = v_pos;
		}
	}

	public void Fly()
	{
		this.transform.position += Vector3.up * flySpeed.current * Time.deltaTime;
	}

	public override void ChangeHealth (MITNumberValue delta, int region_group = 0, bool ignore = false)
	{
		// A call with ignore set is dropped entirely. Otherwise the base runs with ignore forced
		// to true.
		if (ignore) {
			return;
		}
		base.ChangeHealth (delta, region_group, true);
	}
}
