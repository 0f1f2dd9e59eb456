// The console host standing in for Unity's scenes, prefabs and input: the prefabs and animator
// controllers that the Unity editor would hold as assets, built here in code. Art, particles and
// UI decoration are blank placeholders (named with a leading '_', which the view skips).
using UnityEngine;
using MarchingBytes;
using System.Collections.Generic;

public partial class GameHost
{
	/// <summary>Characters in list order (the free one first); each has BlockyObjects/&lt;id&gt;.json.</summary>
	public static readonly string[] BlockyIds = { "knight", "wizard", "ninja", "viking", "pirate", "robot", "ghost" };
	/// <summary>
	/// Names that PoolInfos turns into pool entries. Each must equal the name of a prefab stored by
	/// AddPool (its Root name), or the dictionary lookup there throws. The tile names are also the
	/// ones ReadTiles recognises once "(Clone)" is stripped, so a rename has to change all three
	/// places.
	/// </summary>
	public static readonly string[] PoolNames = { "TileRoom", "TileBridge", "TileWall", "TileEnter", "TileExit",
		"TilePricker", "TileFireGrid", "TilePillar", "TileFirePillar", "TileCoin", "TileGem", "TileSword", "TileKey",
		"TileFallGround", "Player", "Enemy0", "Enemy1", "Enemy2", "Arrow" };

	/// <summary>
	/// Filled by BuildControllers, which BuildPrefabs calls before anything that uses them.
	/// widgetController is also read later by BuildPreMain, which relies on Start having built the
	/// prefabs before it loads a scene.
	/// </summary>
	RuntimeAnimatorController entityController, trapController, fallGroundController, itemController,
		widgetController, modelController, simpleController;
	/// <summary>
	/// Shared placeholder prefabs. particlePrefab must exist before BuildPoolPrefabs runs, since
	/// Particle reads it for every entity.
	/// </summary>
	GameObject particlePrefab, enviParticlePrefab, meshCombinerPrefab, characterItemPrefab;
	/// <summary>
	/// Pool prefabs keyed by prefab name. Start clears it before rebuilding, and AddPool overwrites
	/// an entry of the same name.
	/// </summary>
	readonly Dictionary<string, GameObject> poolPrefabs = new Dictionary<string, GameObject>();

	#region Building helpers
	/// <summary>A new root object, inactive, so nothing wakes before it is wired.</summary>
	static GameObject Root(string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	/// <summary>
	/// Adds a child at its parent's origin. Passing active false hides it from the start, and a
	/// child left active is still not live while its root is inactive.
	/// </summary>
	static GameObject Child(GameObject parent, string name, bool active = true)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		if(!active)
			go.SetActive(false);
		return go;
	}

	/// <summary>
	/// A child holding a UILabel with the given text; the view prints the child's name followed by
	/// the label's text.
	/// </summary>
	static UILabel Label(GameObject parent, string name, string text = "", bool active = true)
	{
		UILabel label = Child(parent, name, active).AddComponent<UILabel>();
		label.text = text;
		return label;
	}

	/// <summary>
	/// The object's name is the method name. Press finds buttons by object name and invokes the
	/// owning widget's public parameterless method of that name, so both names must match.
	/// </summary>
	static GameObject Button(GameObject parent, string method, bool active = true)
	{
		GameObject go = Child(parent, method, active);
		go.AddComponent<UIButton>();
		return go;
	}

	static Animator AddAnimator(GameObject go, RuntimeAnimatorController controller)
	{
		Animator animator = go.AddComponent<Animator>();
		animator.runtimeAnimatorController = controller;
		return animator;
	}

	/// <summary>
	/// Every call returns the same ParticleSystem component of the one shared prefab, not a new
	/// instance.
	/// </summary>
	ParticleSystem Particle()
	{
		return particlePrefab.GetComponent<ParticleSystem>();
	}
	#endregion

	/// <summary>
	/// Each controller attaches a behaviour class to a named state. Entities, traps, fall grounds,
	/// items and widgets get their state machines here, while models and decorations use the plain
	/// Idle ones.
	/// </summary>
	void BuildControllers()
	{
		entityController = new RuntimeAnimatorController();
		entityController.AddState("Idle", 0f, null, new BlockyIdleState());
		entityController.AddState("Rotate", 0f, null, new BlockyRotateState());
		entityController.AddState("Move", 0f, null, new BlockyMoveState());
		entityController.AddState("Attack", 0f, null, new BlockyAttackState());
		entityController.AddState("Dead", 0f, null, new BlockyDeadState());
		entityController.AddState("Fall", 0f, null, new BlockyFallState());

		trapController = new RuntimeAnimatorController();
		trapController.AddState("UnActive", 0f, null, new TrapUnActiveState());
		trapController.AddState("Active", 0f, null, new TrapActiveState());

		fallGroundController = new RuntimeAnimatorController();
		fallGroundController.AddState("UnActive", 0f, null, new FallGroundUnActiveState());
		fallGroundController.AddState("Active", 0f, null, new FallGroundActiveState());
		fallGroundController.AddState("Fall", 0f, null, new FallGroundFallState());

		itemController = new RuntimeAnimatorController();
		itemController.AddState("Active", 0f, null, new ItemActiveState());

		widgetController = new RuntimeAnimatorController();
		widgetController.AddState("Widget", 0f, null, new WidgetBehaviour());

		modelController = new RuntimeAnimatorController();
		modelController.AddState("Idle");
		// The Attack state (0.5f, then "Idle") carries events at 0.25 and 0.45 named after
		// Blocky's AttackHit and AttackEnd. The hit is therefore sent before isAttack is cleared.
		modelController.AddState("Attack", 0.5f, "Idle").AddEvent(0.25f, "AttackHit").AddEvent(0.45f, "AttackEnd");

		simpleController = new RuntimeAnimatorController();
		simpleController.AddState("Idle");
	}

	/// <summary>
	/// Order matters: controllers come before any Animator is wired, the particle prefab before the
	/// entities that share it, and widgets and models before the pools. Each character's model
	/// prefab is registered under "Blockys/" plus the blockyName read from its BlockyObject, not
	/// under its id.
	/// </summary>
	void BuildPrefabs()
	{
		BuildControllers();

		// Placeholders: a one-shot effect that goes away by itself, an ambient effect, a mesh combiner.
		particlePrefab = Root("_Particle");
		particlePrefab.AddComponent<ParticleSystem>();
		particlePrefab.AddComponent<OneShotEffect>();
		Engine.MakePrefab(particlePrefab);
		enviParticlePrefab = Root("_EnviParticle");
		enviParticlePrefab.AddComponent<ParticleSystem>();
		Engine.MakePrefab(enviParticlePrefab);
		// MakePrefab's return value is kept as the mesh combiner that BuildMain hands to
		// DungeonGenerator.
		meshCombinerPrefab = Engine.MakePrefab(Root("MeshCombiner"));

		BuildWidgets();

		foreach(string id in BlockyIds)
		{
			BlockyObject blockyObject = Resources.Load<BlockyObject>("BlockyObjects/" + id);
			string name = blockyObject.blockyData.blockyName;
			Engine.RegisterResource("Blockys/" + name, Engine.MakePrefab(Model(null, name)));
		}

		BuildPoolPrefabs();
	}

	/// <summary>A character model: Blocky beside the model Animator, a weapon child that starts hidden.</summary>
	GameObject Model(GameObject parent, string name)
	{
		// With no parent, the model is an inactive root of its own and becomes a prefab. With a
		// parent, it is an active child, as for enemies and arrows. The _Mesh and _Weapon children
		// start with '_', so the view skips them.
		GameObject go = parent == null ? Root(name) : Child(parent, name);
		Child(go, "_Mesh");
		Blocky blocky = go.AddComponent<Blocky>();
		blocky.weaponGo = Child(go, "_Weapon", false);
		AddAnimator(go, modelController);
		return go;
	}

	#region Widgets
	/// <summary>
	/// Each widget is built as an inactive root with its fields wired to named children, then
	/// registered as "Widgets/" plus the root name. Children made with active false start hidden.
	/// </summary>
	void BuildWidgets()
	{
		// UserWidget: the top bar.
		GameObject go = Root("UserWidget");
		UserWidget user = go.AddComponent<UserWidget>();
		user.coinLabel = Label(go, "coinLabel", "0");
		user.bestScoreGo = Child(go, "bestScoreGo");
		user.scoreLabel = Label(user.bestScoreGo, "scoreLabel", "0");
		RegisterWidget(go);

		// MainMenuWidget: buttons named after the methods they call.
		go = Root("MainMenuWidget");
		MainMenuWidget menu = go.AddComponent<MainMenuWidget>();
		Button(go, "Play");
		Button(go, "CharacterSelect");
		Button(go, "ShowLeaderboard");
		Button(go, "ShowSetting");
		Button(go, "RestoreInApp");
		GameObject showGift = Button(go, "ShowGift");
		menu.giftBoxGo = Child(showGift, "_GiftBox");
		menu.giftTimeLabel1 = Label(showGift, "giftTimeLabel1");
		// The setting panel starts hidden, and each toggle starts with its On child shown and its
		// Off child hidden.
		menu.settingGo = Child(go, "settingGo", false);
		GameObject toggle = Button(menu.settingGo, "ToggleSFX");
		menu.sfxOnGo = Child(toggle, "sfxOnGo");
		menu.sfxOffGo = Child(toggle, "sfxOffGo", false);
		toggle = Button(menu.settingGo, "ToggleBGM");
		menu.bgmOnGo = Child(toggle, "bgmOnGo");
		menu.bgmOffGo = Child(toggle, "bgmOffGo", false);
		Button(menu.settingGo, "HideSetting");
		menu.giftGo = Child(go, "giftGo", false);
		menu.giftTimeLabel2 = Label(menu.giftGo, "giftTimeLabel2");
		menu.getGiftButton = Button(menu.giftGo, "GetGift").GetComponent<UIButton>();
		Button(menu.giftGo, "HideGift");
		RegisterWidget(go);

		// CharacterWidget: the list of characters and the unlock panel of the centred one.
		characterItemPrefab = Root("CharacterItem");
		CharacterItem item = characterItemPrefab.AddComponent<CharacterItem>();
		item.nameLabel = Label(characterItemPrefab, "nameLabel");
		item.lockGo = Child(characterItemPrefab, "lockGo", false);
		Engine.MakePrefab(characterItemPrefab);

		go = Root("CharacterWidget");
		CharacterWidget character = go.AddComponent<CharacterWidget>();
		character.nameLabel = Label(go, "nameLabel");
		GameObject scroll = Child(go, "scrollView");
		character.scrollView = scroll.AddComponent<UIScrollView>();
		GameObject grid = Child(scroll, "grid");
		character.grid = grid.AddComponent<UIGrid>();
		character.centerOnChild = grid.AddComponent<UICenterOnChild>();
		character.prefabCharacterItem = characterItemPrefab;
		character.unlockUseCoinGo = Child(go, "unlockUseCoinGo", false);
		character.unlockCoinLabel = Label(character.unlockUseCoinGo, "unlockCoinLabel");
		character.unlockWatchAdGo = Child(go, "unlockWatchAdGo", false);
		Label(character.unlockWatchAdGo, "text", "Watch an ad to unlock");
		character.unlockKeepItemGo = Child(go, "unlockKeepItemGo", false);
		character.unlockItemLabel = Label(character.unlockKeepItemGo, "unlockItemLabel", "Keep the item to unlock");
		character.unlockKillMonsterGo = Child(go, "unlockKillMonsterGo", false);
		character.unlockMonsterLabel = Label(character.unlockKillMonsterGo, "unlockMonsterLabel");
		character.unlockLikeFBGo = Child(go, "unlockLikeFBGo", false);
		Label(character.unlockLikeFBGo, "text", "Like our page to unlock");
		character.unlockBuyGo = Child(go, "unlockBuyGo", false);
		character.unlockBuyLabel = Label(character.unlockBuyGo, "unlockBuyLabel", "Buy to unlock (no ads too)");
		character.unlockButtonGo = Button(go, "Unlock", false);
		character.unlockedGo = Child(go, "unlockedGo", false);
		Button(go, "Back");
		RegisterWidget(go);

		// GamePlayWidget: score, weapons, key, bonus bar, pause/play and the result panel.
		go = Root("GamePlayWidget");
		GamePlayWidget play = go.AddComponent<GamePlayWidget>();
		play.scoreLabel = Label(go, "scoreLabel", "0");
		play.bestScoreLabel = Label(go, "bestScoreLabel", "0");
		play.weaponLabel = Label(go, "weaponLabel");
		GameObject weapons = Child(go, "weapons");
		play.listWeapon = new List<Weapon>();
		// Three weapon icons, weapon1 to weapon3, each starting with offGo shown and onGo hidden.
		for(int i = 1; i <= 3; i++)
		{
			GameObject icon = Child(weapons, "weapon" + i);
			Weapon weapon = icon.AddComponent<Weapon>();
			weapon.onGo = Child(icon, "onGo", false);
			weapon.offGo = Child(icon, "offGo");
			play.listWeapon.Add(weapon);
		}
		play.keyGo = Child(go, "keyGo", false);
		play.bonusProgressGo = Child(go, "bonusProgressGo");
		play.bonusProgressBar = play.bonusProgressGo.AddComponent<UIProgressBar>();
		play.bonusRoomGo = Child(go, "bonusRoomGo", false);
		Label(play.bonusRoomGo, "text", "BONUS ROOM");
		play.playPauseContainer = Child(go, "playPauseContainer");
		// Pause starts shown and Play hidden. MainMenuWidget also has a Play button, and Press
		// takes the first shown, enabled, uncovered match in open-widget order.
		play.pauseGo = Button(play.playPauseContainer, "Pause");
		play.playGo = Button(play.playPauseContainer, "Play", false);
		play.pauseLabelGo = Child(play.playPauseContainer, "pauseLabelGo", false);
		Label(play.pauseLabelGo, "text", "PAUSED");
		play.resultGo = Child(go, "resultGo", false);
		play.continueTimeGo = Child(play.resultGo, "continueTimeGo");
		play.continueTimeLabel = Label(play.continueTimeGo, "continueTimeLabel");
		play.continueGo = Child(play.resultGo, "continueGo", false);
		// Two buttons here are both named UseCoin, one per continue panel. Each gets a hidden
		// child named by NotEnoughCoin, which IsCovered looks for only among the button's direct
		// children, so it must stay a direct child.
		GameObject useCoin = Button(play.continueGo, "UseCoin");
		play.useCoinLabel1 = Label(useCoin, "useCoinLabel1");
		play.notEnoughCoinGo1 = Child(useCoin, NotEnoughCoin, false);
		play.continueWithAdGo = Child(play.resultGo, "continueWithAdGo", false);
		play.watchAdBtGo = Button(play.continueWithAdGo, "ViewAd");
		play.freeBtGo = Button(play.continueWithAdGo, "FreeContinue", false);
		useCoin = Button(play.continueWithAdGo, "UseCoin");
		play.useCoinLabel2 = Label(useCoin, "useCoinLabel2");
		play.notEnoughCoinGo2 = Child(useCoin, NotEnoughCoin, false);
		play.exitGo = Button(play.resultGo, "Exit", false);
		RegisterWidget(go);

		go = Root("LoadingWidget");
		go.AddComponent<LoadingWidget>();
		Label(go, "text", "Loading...");
		RegisterWidget(go);

		go = Root("MessageWidget");
		go.AddComponent<MessageWidget>().messageLabel = Label(go, "messageLabel");
		RegisterWidget(go);
	}

	static void RegisterWidget(GameObject go)
	{
		Engine.RegisterResource("Widgets/" + go.name, Engine.MakePrefab(go));
	}
	#endregion

	#region Pools
	/// <summary>
	/// Every pool prefab is named exactly as in PoolNames. Plain tiles have only a _Mesh child; the
	/// others carry the component ReadTiles reads their state from (ExitGate, Trap or FallGround).
	/// </summary>
	void BuildPoolPrefabs()
	{
		foreach(string name in new[] { "TileRoom", "TileBridge", "TileWall", "TileEnter", "TilePillar", "TileFirePillar" })
		{
			GameObject plain = Root(name);
			Child(plain, "_Mesh");
			AddPool(plain);
		}

		GameObject go = Root("TileExit");
		go.AddComponent<ExitGate>().animator = AddAnimator(Child(go, "_Model"), simpleController);
		AddPool(go);

		AddPool(MakeTrap<Pricker>("TilePricker"));
		AddPool(MakeTrap<FireGrid>("TileFireGrid"));

		go = Root("TileFallGround");
		FallGround fallGround = go.AddComponent<FallGround>();
		// FallGround has two Animators: the state machine on the root, and the simpleController
		// one on its _Model child.
		fallGround.stateAnimator = AddAnimator(go, fallGroundController);
		fallGround.animator = AddAnimator(Child(go, "_Model"), simpleController);
		AddPool(go);

		AddPool(MakeItem<Coin>("TileCoin"));
		AddPool(MakeItem<Gem>("TileGem"));
		AddPool(MakeItem<Sword>("TileSword"));
		AddPool(MakeItem<Key>("TileKey"));

		// The player: moveTf is the root (the camera follows the root), rotateTf turns,
		// containerGo holds the current character's model (made by PlayerEntity).
		go = Root("Player");
		PlayerEntity player = go.AddComponent<PlayerEntity>();
		WireEntity(player, go);
		player.containerGo = Child(player.rotateTf.gameObject, "containerGo");
		player.collectCoinParticle = Particle();
		player.usePathfinder = false;
		AddPool(go);

		// Enemy0 to Enemy2 are built alike. The entity's animator and weaponGo are the model's own
		// Animator and its Blocky's hidden _Weapon, so each field points at the same object the
		// model uses.
		for(int i = 0; i < 3; i++)
		{
			go = Root("Enemy" + i);
			EnemyEntity enemy = go.AddComponent<EnemyEntity>();
			WireEntity(enemy, go);
			GameObject model = Model(enemy.rotateTf.gameObject, "_Model");
			enemy.animator = model.GetComponent<Animator>();
			enemy.weaponGo = model.GetComponent<Blocky>().weaponGo;
			enemy.usePathfinder = true;
			AddPool(go);
		}

		// Wired like an enemy, but with usePathfinder off.
		go = Root("Arrow");
		ArrowEntity arrow = go.AddComponent<ArrowEntity>();
		WireEntity(arrow, go);
		GameObject arrowModel = Model(arrow.rotateTf.gameObject, "_Model");
		arrow.animator = arrowModel.GetComponent<Animator>();
		arrow.weaponGo = arrowModel.GetComponent<Blocky>().weaponGo;
		arrow.usePathfinder = false;
		AddPool(go);
	}

	/// <summary>
	/// Shared entity wiring: the state machine goes on the root, moveTf is the root itself,
	/// rotateTf is a _Rotate child, and all three particle fields get the same shared component.
	/// </summary>
	void WireEntity(Entity entity, GameObject go)
	{
		entity.stateAnimator = AddAnimator(go, entityController);
		entity.moveTf = go.transform;
		entity.rotateTf = Child(go, "_Rotate").transform;
		entity.deadParticle = Particle();
		entity.birthParticle = Particle();
		entity.hitParticle = Particle();
	}

	/// <summary>
	/// Trap prefab of the given Trap subclass. trapController on the root carries its UnActive and
	/// Active states, and simpleController goes on the _Model child.
	/// </summary>
	GameObject MakeTrap<T>(string name) where T : Trap
	{
		GameObject go = Root(name);
		T trap = go.AddComponent<T>();
		trap.stateAnimator = AddAnimator(go, trapController);
		trap.animator = AddAnimator(Child(go, "_Model"), simpleController);
		return go;
	}

	/// <summary>
	/// Item prefab, built like a trap but with itemController, which has only an Active state.
	/// </summary>
	GameObject MakeItem<T>(string name) where T : Item
	{
		GameObject go = Root(name);
		T item = go.AddComponent<T>();
		item.stateAnimator = AddAnimator(go, itemController);
		item.animator = AddAnimator(Child(go, "_Model"), simpleController);
		return go;
	}

	/// <summary>
	/// Keyed by the prefab's name, so if two prefabs share a name, only the later one is kept.
	/// </summary>
	void AddPool(GameObject go)
	{
		poolPrefabs[go.name] = Engine.MakePrefab(go);
	}

	/// <summary>
	/// Called from BuildMain each time the Main scene is built. Every entry starts with no objects
	/// made ahead and no fixed size.
	/// </summary>
	PoolInfo[] PoolInfos()
	{
		List<PoolInfo> list = new List<PoolInfo>();
		foreach(string name in PoolNames)
		{
			PoolInfo info = new PoolInfo();
			info.poolName = name;
			info.prefab = poolPrefabs[name];
			info.poolSize = 0;
			info.fixedSize = false;
			list.Add(info);
		}
		return list.ToArray();
	}
	#endregion
}

/// <summary>
/// The placeholder of a one-shot particle effect: like an effect whose system destroys itself when
/// it has played, it goes away a second after it appears.
/// </summary>
public class OneShotEffect : MonoBehaviour
{
	/// <summary>
	/// Seconds of scaled time since the effect appeared. Because it adds Time.deltaTime, it stops
	/// growing while the time scale is 0.
	/// </summary>
	float age;

	void Update()
	{
		age += Time.deltaTime;
		if(age >= 1f)
			Destroy(gameObject);
	}
}
