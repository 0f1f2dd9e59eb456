/*
 * Plays floors through the console host that GameTest starts on fresh saved data. Items are picked
 * up by writing the player's id onto their tile for one frame, movement is a swipe followed by a
 * wait, and game over is polled frame by frame. Tile rows come from a position's z and columns
 * from its x, so (2, 0, 22) is row 22, column 2.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class FloorTests : GameTest
{
	GamePlayWidget Hud { get { return host.Widget<GamePlayWidget>(); } }

	/// <summary>
	/// Takes the first active item of type T, where First throws when none is active. It marks the
	/// item's tile with the player's id for one frame so the pickup runs, then clears the tile to
	/// 0.
	/// </summary>
	void Loot<T>() where T : Item
	{
		Item item = Object.FindObjectsOfType<T>().First(i => i.gameObject.activeInHierarchy);
		int row = (int)item.correctPos.z, col = (int)item.correctPos.x;
		Dungeon.SetIdTiles(row, col, Player.entityId);
		Engine.Step();
		Dungeon.SetIdTiles(row, col, 0);
	}

	void Walk(string direction, float seconds)
	{
		host.Swipe(direction);
		host.Wait(seconds);
	}

	void WalkUnderGate()
	{
		Walk("up", 2f);
		Walk("left", 1f);
	}

	void PassGate()
	{
		Loot<Key>();
		WalkUnderGate();
		Walk("up", 0.5f);
		Walk("up", 0.5f);
		Assert.Equal(1, Dungeon.passDungeonCount);
	}

	EnemyEntity Spawn(int row, int col)
	{
		EnemyEntity enemy = ThePool.Instance.CreateEnemyEntityFromPool(0);
		enemy.Init(row, col);
		Dungeon.listEnemyEntity.Add(enemy);
		return enemy;
	}

	/// <summary>
	/// Counts enemies at or above the current floor's start row, so enemies on floors above count
	/// too: with start row 24, an enemy at z 25 counts and one at z 10 does not.
	/// </summary>
	int EnemiesOnFloor { get { return Dungeon.listEnemyEntity.Count(e => e.correctPos.z >= Dungeon.GetCurrentDungeonStartRow()); } }

	void Fall()
	{
		Walk("up", 2f);
		Walk("right", 1.5f);
	}

	void WaitForResult()
	{
		for(int i = 0; i < 200 && !Hud.resultGo.activeSelf; i++)
			Engine.Step();
	}

	/// <summary>
	/// Console.Out is restored in finally even when an assertion inside the action throws; callers
	/// search the captured text for ad markers.
	/// </summary>
	string Output(Action action)
	{
		TextWriter old = Console.Out;
		StringWriter writer = new StringWriter();
		Console.SetOut(writer);
		try { action(); } finally { Console.SetOut(old); }
		return writer.ToString();
	}

	[Fact]
	public void KeyOpensExitGateAndNextFloorBringsEnemiesAndNewFloorOnTop()
	{
		Play();
		Loot<Key>();
		Assert.True(Hud.keyGo.activeSelf);
		WalkUnderGate();
		ExitGate gate = Dungeon.GetExitGate();
		Walk("up", 0.5f);
		Assert.True(gate.isOpen);
		Assert.Equal(new Vector3(2, 0, 22), Player.correctPos);
		Assert.False(Hud.keyGo.activeSelf);
		Walk("up", 1f);
		Assert.False(gate.isOpen);
		Assert.Equal(ModTile.MODTILE_WALL, Dungeon.GetModTilesId(22, 2));
		Assert.Equal(1, Dungeon.passDungeonCount);
		Assert.Equal(1, Dungeon.currentDungeonIndex);
		Assert.NotNull(Dungeon.GetCurrentDungeonBottomPoint());
		Assert.InRange(EnemiesOnFloor, 0, 1);
		Assert.Equal(new[] { 0, 24, 48 }, Dungeon.listDungeonData.Select(d => d.startRow));
		// Indexed by pass, with entries 0 and 1 unused, so Skip(2).Take(3) reads passes 2 to 4 and
		// Skip(5) reads passes 5 to 10.
		int[] enemies = new int[11];
		for(int pass = 2; pass <= 10; pass++)
		{
			Dungeon.NextDungeon();
			host.Wait(1f);
			enemies[pass] = EnemiesOnFloor;
			if(pass == 2)
			{
				// Pass 2 moves the bottom slot from row 0 to 72, which is 24 rows above the top
				// floor at 48, and takes its items along.
				Assert.Equal(new[] { 72, 24, 48 }, Dungeon.listDungeonData.Select(d => d.startRow));
				Assert.Equal(36f, Dungeon.planeUnderDungeonGo.transform.position.z);
				Assert.All(Dungeon.listDungeonData[0].dungeonContainer.GetComponentsInChildren<Item>(), i => Assert.True(i.correctPos.z >= 72));
			}
		}
		Assert.Equal(2, enemies.Skip(2).Take(3).Max());
		Assert.Equal(3, enemies.Skip(5).Max());
		// The lowest slot keeps moving to 24 rows above the top one: slot 0 reaches 144 at pass 5
		// and 216 at pass 8, slot 1 reaches 240 at pass 9, and slot 2 reaches 264 at pass 10.
		Assert.Equal(new[] { 216, 240, 264 }, Dungeon.listDungeonData.Select(d => d.startRow));
	}

	[Fact]
	public void BonusShaftComesEvery120BonusPointsWithItsLabel()
	{
		User.AddBonusPoint(120);
		Play();
		Dungeon.NextDungeon();
		Assert.True(Dungeon.isBonusDungeon);
		Assert.True(Hud.bonusRoomGo.activeSelf);
		Assert.False(Hud.bonusProgressGo.activeSelf);
		Assert.Equal(0, User.GetBonusPoint());
		for(int row = 27; row <= 45; row++)
		{
			Assert.Equal(Tile.TILE_WALL, Dungeon.GetTileId(row, 0));
			Assert.Equal(Tile.TILE_WALL, Dungeon.GetTileId(row, 4));
			for(int col = 1; col <= 3; col++)
				Assert.Contains(Dungeon.GetTileId(row, col), new[] { Tile.TILE_FALL_GROUND, Tile.TILE_COIN_ON_FALLGROUND });
		}

		// Restart keeps the saved data, whose bonus points are now 0; over twelve passes the shaft
		// then comes at passes 5 and 11 only.
		Restart();
		Play();
		string passes = "";
		for(int pass = 1; pass <= 12; pass++)
		{
			Dungeon.NextDungeon();
			if(Dungeon.isBonusDungeon)
				passes += pass + " ";
			if(pass == 6)
				Assert.True(Hud.bonusProgressGo.activeSelf && !Hud.bonusRoomGo.activeSelf);
		}
		Assert.Equal("5 11 ", passes);
	}

	[Fact]
	public void EnemyChasesPlayerAlongFreeCellsAndKillsIt()
	{
		User.AddBonusPoint(120);
		Play();
		Loot<Sword>();
		PassGate();
		host.Wait(12f);
		Spawn(25, 1);
		for(int i = 0; i < 20 && !Player.isDead; i++)
			host.Wait(1f);
		Assert.True(Player.isDead);
		Assert.Equal(MotionState.DEAD, Player.motionState);
	}

	[Fact]
	public void ArmedPlayerSpendsSwordOnEnemyItWalksIntoWhichIsSetToComeBack()
	{
		Play();
		Loot<Sword>();
		Assert.True(Player.hasWeapon);
		Assert.Equal(1, User.weaponCurrent);
		Loot<Key>();
		WalkUnderGate();
		Walk("up", 0.5f);
		// With no settle time the swipe returns at once, so the loop below can stop as soon as the
		// player reaches z 24, the next floor's start row.
		host.settleSeconds = 0f;
		host.Swipe("up");
		for(int i = 0; i < 60 && Player.moveTf.position.z < 24f; i++)
			Engine.Step();
		EnemyEntity enemy = Spawn(25, 2);
		for(int i = 0; i < 60 && !enemy.isDead; i++)
			Engine.Step();
		Assert.True(enemy.isDead);
		Assert.Equal(0, User.weaponCurrent);
		Assert.False(Player.hasWeapon);
		Assert.Equal(1, User.GetKillMonster());
		Assert.True(enemy.isRevive);
	}

	[Fact]
	public void GameOverCountsDownContinuesByAdOnceThenExitShowsAdAndMenu()
	{
		Play();
		Fall();
		Assert.True(Player.isDead);
		Assert.False(Hud.resultGo.activeSelf);
		WaitForResult();
		Assert.True(Hud.watchAdBtGo.activeInHierarchy);
		Assert.Contains("[ad] rewardedVideo", Output(() => Assert.Null(host.Press("ViewAd"))));
		Assert.False(Hud.resultGo.activeSelf);
		Assert.False(Player.isDead);
		Assert.Equal(new Vector3(5, 0, 16), Player.correctPos);
		Fall();
		WaitForResult();
		Assert.False(Hud.continueWithAdGo.activeSelf);
		// Sampling 0.5 s in and then every second reads the countdown mid-second, giving 5, 4, 3,
		// 2, 1 while continue shows and exit stays hidden.
		host.Wait(0.5f);
		string labels = "";
		for(int i = 0; i < 5; i++, host.Wait(1f))
		{
			labels += Hud.continueTimeLabel.text;
			Assert.True(Hud.continueGo.activeSelf);
			Assert.False(Hud.exitGo.activeSelf);
		}
		Assert.Equal("54321", labels);
		Assert.False(Hud.continueGo.activeSelf);
		Assert.Contains("[ad] video", Output(() => Assert.Null(host.Press("Exit"))));
		host.Wait(1f);
		Assert.NotNull(host.Widget<MainMenuWidget>());
		Assert.Null(host.Game());
	}

	[Fact]
	public void NoAdsContinuesFreeAndExitsWithoutInterstitial()
	{
		OwnNoAds();
		Play();
		Fall();
		WaitForResult();
		Assert.False(Hud.watchAdBtGo.activeInHierarchy);
		Assert.DoesNotContain("[ad]", Output(() => Assert.Null(host.Press("FreeContinue"))));
		Assert.False(Hud.resultGo.activeSelf);
		Assert.False(Player.isDead);
		Fall();
		WaitForResult();
		host.Wait(5.5f);
		Assert.DoesNotContain("[ad]", Output(() => { Assert.Null(host.Press("Exit")); host.Wait(1f); }));
		Assert.NotNull(host.Widget<MainMenuWidget>());
	}

	[Fact]
	public void ContinuePriceIsThreePerFloorPlusTwoPerContinueSpentAndSaved()
	{
		User.AddCoin(5);
		Play();
		Fall();
		WaitForResult();
		// Floor 0 with no continues yet costs 3 × 0 + 2 × 0 = 0.
		Assert.Equal("0", Hud.useCoinLabel2.text);
		Assert.Null(host.Press("ViewAd"));
		Dungeon.NextDungeon();
		Fall();
		WaitForResult();
		// Floor 1 after one ad continue costs 3 × 1 + 2 × 1 = 5.
		Assert.Equal("5", Hud.useCoinLabel1.text);
		int coins = User.GetCoin() - 5;
		Assert.Null(host.Press("UseCoin"));
		Assert.Equal(coins, User.GetCoin());
		Assert.False(Hud.resultGo.activeSelf);
		// Restart reloads the saved balance. After it is spent to 0, floor 1 of a fresh run costs
		// 3 × 1 + 2 × 0 = 3, which the empty balance cannot pay, so the press returns a message.
		Restart();
		Assert.Equal(coins, User.GetCoin());
		User.UseCoin(coins);
		Play();
		Dungeon.NextDungeon();
		Fall();
		WaitForResult();
		Assert.Equal("3", Hud.useCoinLabel2.text);
		Assert.Contains("covered", host.Press("UseCoin"));
	}

	[Fact]
	public void PathfinderAnswersNextFrameWithPathAroundObstaclesOrEmptyWhenWalledOff()
	{
		Play();
		System.Collections.Generic.List<Vector3> path = null, open = null, none = null;
		Pathfinder.Instance.InsertInQueue(new Vector3(2, 0, 18), new Vector3(2, 0, 20), p => path = p);
		Pathfinder.Instance.InsertInQueue(new Vector3(5, 0, 19), new Vector3(7, 0, 21), p => open = p);
		Pathfinder.Instance.InsertInQueue(new Vector3(2, 0, 18), new Vector3(15, 0, 16), p => none = p);
		Assert.Null(path);
		Engine.Step();
		// From (2, 18) to (2, 20) the path holds 4 one-cell steps that end at the goal and never
		// touch (2, 19), so it detours around that cell instead of taking the 2-step straight
		// line.
		Assert.Equal(4, path.Count);
		Assert.Equal(new Vector3(2, 0, 20), path[3]);
		Vector3 at = new Vector3(2, 0, 18);
		foreach(Vector3 cell in path)
		{
			Assert.Equal(1f, Vector3.Distance(at, cell));
			Assert.NotEqual(new Vector3(2, 0, 19), cell);
			at = cell;
		}
		Assert.Equal(4, open.Count);
		// An unreachable goal gives an empty list, not null.
		Assert.Empty(none);
	}
}
