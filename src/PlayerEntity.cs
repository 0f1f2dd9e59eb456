/*
 * The player-controlled entity: drag input sets moveDirection, which the base class turns into
 * rotation and steps. It builds its model and weapon from the current blocky. It reacts to where
 * it lands: fire grids kill it, empty tiles drop it, and the exit takes the key and closes the
 * gate. Items give a sword, the key or coins, and each attack spends one weapon use until none
 * remain. Reaching new forward rows in scoring dungeons adds score.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class PlayerEntity : Entity
{
	public GameObject containerGo;
	public GameObject blockyGo;
	public ParticleSystem collectCoinParticle;

	private UserManager userManager;
	private int maxZScore = -1;
	private Blocky blocky;
	private bool isCreatedBlocky;
	private bool isPassTutorial;

	private float lastShootArrowTime = -1f;

	public override void OnEnableProcess ()
	{
		userManager = Singleton<UserManager>.Instance;
		// The flag survives disable and enable, so the model is built once per object while the
		// drag handler is re-subscribed each time.
		if (!isCreatedBlocky) {
			isCreatedBlocky = true;
			CreateBlocky (userManager.GetCurrentBlockyObject ());
		}
		moveSpeed = 4f;
		moveDirection = Vector3.zero;
		rotateTf.transform.localEulerAngles = new Vector3 (0, 180f, 0);
		entityModTileType = ModTile.MODTILE_PLAYER;
		targetModTileType = ModTile.MODTILE_ENEMY;
		Singleton<TouchManager>.Instance.OnDrag += OnSetMoveDirection;
	}

	void OnDisable ()
	{
		Singleton<TouchManager>.Instance.OnDrag -= OnSetMoveDirection;
	}

	private void CreateBlocky (BlockyObject blockyObj)
	{
		// Loads the prefab named after the blocky from Resources/Blockys, parents it under
		// containerGo with an identity local transform, and uses its Animator as the entity's
		// animator.
		string path = "Blockys/" + blockyObj.blockyData.blockyName;
		blockyGo = Instantiate (Resources.Load (path, typeof(GameObject))) as GameObject;
		blockyGo.transform.parent = containerGo.transform;
		blockyGo.transform.localScale = Vector3.one;
		blockyGo.transform.localEulerAngles = Vector3.zero;
		blockyGo.transform.localPosition = Vector3.zero;

		blocky = blockyGo.GetComponent<Blocky> ();
		weaponGo = blocky.weaponGo;
		animator = blockyGo.GetComponent<Animator> ();
		weaponGo.SetActive (false);
	}

	private void OnSetMoveDirection (Vector3 direction)
	{
		if (!isPassTutorial) {
			isPassTutorial = true;
			Singleton<WidgetManager>.Instance.PassTutorial ();
		}

		moveDirection = direction;
	}

	public override void OnMoving ()
	{
		if (blocky.moveParticle != null)
			Instantiate (blocky.moveParticle, new Vector3 (correctPos.x, correctPos.y + 0.25f, correctPos.z), Quaternion.identity);
	}

	public override void OnMoved (int movedModTileId)
	{
		if (movedModTileId == ModTile.MODTILE_TRAP_FIREGRID)
			Dead ();
		else if (movedModTileId == ModTile.MODTILE_EMPTY)
			Fall ();
		else if (movedModTileId == ModTile.MODTILE_EXIT) {
			hasKey = false;
			dungeonManager.CloseExitGate ();
		}
	}

	public override void OnMoveTo (Vector3 moveTo)
	{
		// No scoring before any dungeon has been passed or in bonus dungeons.
		if (dungeonManager.passDungeonCount <= 0 || dungeonManager.isBonusDungeon)
			return;
		
		// The first scored move only sets the baseline: reaching row 10 sets it to 10, row 11 then
		// adds a point, stepping back and returning to 11 adds none, and row 12 adds another.
		if (maxZScore == -1)
			maxZScore = (int)moveTo.z;

		if ((int)moveTo.z > maxZScore) {
			maxZScore = (int)moveTo.z;
			userManager.AddScore (1);
			userManager.AddBonusPoint (1);
		}
	}

	public override void OnTakeDamage (Vector3 damagePos)
	{
		// Only a hit on the player's own tile counts.
		if (damagePos == correctPos) {
			MasterAudio.PlaySound3DAtVector3AndForget ("SwordHit", correctPos);
			Instantiate (hitParticle, new Vector3 (correctPos.x, correctPos.y + 0.5f, correctPos.z), Quaternion.identity);
			Dead ();
		}
	}

	public override void OnLootItem (Item item)
	{
		item.OnLoot ();
		if (item.modTile.id == ModTile.MODTILE_ITEM_SWORD) {
			MasterAudio.PlaySound3DAtVector3AndForget ("GetSword", correctPos);
			EquipWeapon (item.modTile.id);
		} else if (item.modTile.id == ModTile.MODTILE_ITEM_KEY) {
			MasterAudio.PlaySound3DAtVector3AndForget ("GetKey", correctPos);
			Instantiate (collectCoinParticle, new Vector3 (item.correctPos.x, item.correctPos.y + 0.2f, item.correctPos.z), Quaternion.identity);
			hasKey = true;
			userManager.SetKey (true);
		} else if (item.modTile.id == ModTile.MODTILE_ITEM_COIN) {
			MasterAudio.PlaySound3DAtVector3AndForget ("CollectCoin", correctPos);
			Instantiate (collectCoinParticle, new Vector3 (item.correctPos.x, item.correctPos.y + 0.2f, item.correctPos.z), Quaternion.identity);
			userManager.AddCoin (1);
		}
	}

	public override void OnTrapped (Trap trap)
	{
		if (trap.modTile.id == ModTile.MODTILE_TRAP_PRICKER || trap.modTile.id == ModTile.MODTILE_TRAP_FIREGRID)
			Dead ();
	}

	public override void OnStepOnFallGround (FallGround fallGround)
	{
		fallGround.ActiveFallGround ();
	}

	public override void OnAttackProcess ()
	{
		// When no uses remain, the weapon is hidden and hasWeapon is cleared, so later blocked
		// target tiles lead to Idle instead of Attack.
		userManager.UseWeapon ();
		if (userManager.IsEmptyWeapon ())
			UnequipWeapon ();
	}

	public override void OnAttackProcessFX (int targetId)
	{
		GameObject targetEntityGo = dungeonManager.GetEntityGoFromEntityId (targetId);
		if (targetEntityGo != null) {
			Entity targetEntity = targetEntityGo.GetComponent<Entity> ();
			WeaponEntity weapon = weaponGo.GetComponent<WeaponEntity> ();
			// Uses the weapon's own hit effect when weaponGo carries a WeaponEntity, and the
			// player's default effect otherwise.
			if (weapon != null)
				Instantiate (weapon.hitParticle, new Vector3 (targetEntity.correctPos.x, targetEntity.correctPos.y + 0.5f, targetEntity.correctPos.z), Quaternion.identity);
			else
				Instantiate (hitParticle, new Vector3 (targetEntity.correctPos.x, targetEntity.correctPos.y + 0.5f, targetEntity.correctPos.z), Quaternion.identity);
		}
	}

	private void EquipWeapon (int weaponModTileId)
	{
		if (weaponModTileId == ModTile.MODTILE_ITEM_SWORD) {
			hasWeapon = true;
			userManager.AddWeapon (1);
			weaponGo.SetActive (true);
		}
	}

	private void UnequipWeapon ()
	{
		hasWeapon = false;
		weaponGo.SetActive (false);
	}

	public override void DestroyEntity ()
	{
		Instantiate (deadParticle, new Vector3 (correctPos.x, correctPos.y + 1f, correctPos.z), Quaternion.identity);
		dungeonManager.DestroyPlayerEntity ();
		Singleton<WidgetManager>.Instance.ShowGameResult ();
	}

	public override void ReviveEntity ()
	{
		dungeonManager.CreatePlayerEntity ();
	}
}
