/*
 * Drives a running game session end to end through a test host: each fact calls Play, then uses
 * swipes, button presses, timed waits and direct grid writes, and checks positions, tile and
 * mod-tile ids, occupancy ids, score, inventory and widgets. Dungeon grid accessors take the row
 * before the column, while world positions put the column on x and the row on z, so the helpers
 * convert between the two. Facts that loop over cases call Restart at the start of each pass,
 * before Play.
 */
using System;
using System.IO;
using System.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class PlayTests : GameTest
{
	/// <summary>
	/// Transform of the first floor's container, used as the parent when pooled tile objects are
	/// placed on that floor.
	/// </summary>
	Transform FirstFloor { get { return Dungeon.listDungeonData[0].dungeonContainer.transform; } }

	/// <summary>
	/// Checks both the snapped position and the occupancy grid. Column and row map to x and z,
	/// while GetIdTiles takes the row first: AssertAt(5, 16, Player) expects (5, 0, 16) and the
	/// player's id at row 16, column 5.
	/// </summary>
	void AssertAt(int col, int row, Entity entity)
	{
		Assert.Equal(new Vector3(col, 0, row), entity.correctPos);
		Assert.Equal(entity.entityId, Dungeon.GetIdTiles(row, col));
	}

	/// <summary>
	/// Simulates the player stepping onto an item without moving it. The player's id goes into the
	/// item's cell, one engine step runs, and the cell is then reset to 0 so no stale occupant is
	/// left there.
	/// </summary>
	void Loot(Item item)
	{
		int row = (int)item.correctPos.z, col = (int)item.correctPos.x;
		Dungeon.SetIdTiles(row, col, Player.entityId);
		Engine.Step();
		Dungeon.SetIdTiles(row, col, 0);
	}

	[Fact]
	public void PlayBuildsFirstFloorAndSpawnsPlayerAtEnter()
	{
		Play();
		// Three floors are built, starting at rows 0, 24 and 48, so the first floor covers rows 0
		// to 23.
		Assert.Equal(new[] { 0, 24, 48 }, Dungeon.listDungeonData.Select(d => d.startRow));
		Assert.All(Dungeon.listDungeonData, d => { Assert.NotNull(d.enter); Assert.NotNull(d.exit); Assert.NotNull(d.exitGate); });
		// Row 12 is walled across columns 0 through 10.
		for(int col = 0; col <= 10; col++)
			Assert.Equal(Tile.TILE_WALL, Dungeon.GetTileId(12, col));
		Assert.Equal(Tile.TILE_EXIT, Dungeon.GetTileId(23, 2));
		Assert.Equal(ModTile.MODTILE_EXIT, Dungeon.GetModTilesId(23, 2));
		Assert.Equal(Tile.TILE_ENTER, Dungeon.GetTileId(16, 5));
		// host.Cell is called as (column, row) here, the reverse of the Dungeon accessors, so this
		// reads the exit at row 23, column 2.
		Assert.Equal('X', host.Cell(2, 23));
		AssertAt(5, 16, Player);
		Assert.Equal(ModTile.MODTILE_PLAYER, Dungeon.GetModTilesId(16, 5));
		Assert.Same(Player, GameCamera.Instance.playerEntity);
		Assert.Null(host.Widget<LoadingWidget>());
		Assert.NotNull(host.Widget<GamePlayWidget>());
	}

	[Fact]
	public void FirstFloorMapWithBlankLinesAndLastNewlineBuildsTheSameFloor()
	{
		string map = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "TextAssets", "0_Map.txt"));
		// Every newline is doubled and one more is appended. The map must still yield the same
		// exit, enter and spawn cells as the unmodified file.
		Engine.RegisterResource("TextAssets/0_Map", new TextAsset(map.Replace("\n", "\n\n") + "\n"));
		Play();
		Assert.Equal(Tile.TILE_EXIT, Dungeon.GetTileId(23, 2));
		Assert.Equal(Tile.TILE_ENTER, Dungeon.GetTileId(16, 5));
		AssertAt(5, 16, Player);
	}

	[Fact]
	public void SwipeWalksUntilBlockedAndHoleKills()
	{
		Play();
		// From (5, 16) the player slides until blocked and stops at row 22. Its start cell is
		// cleared, and the score stays 0 on the first floor.
		host.Swipe("up");
		host.Wait(2f);
		AssertAt(5, 22, Player);
		Assert.Equal(0, Dungeon.GetIdTiles(16, 5));
		Assert.Equal(0, User.GetScore());
		host.Swipe("left");
		host.Wait(1f);
		AssertAt(2, 22, Player);
		Assert.True(Vector3.Distance(Vector3.left, Player.rotateTf.forward) < 0.01f);
		// Sliding right from column 2 ends over a hole at column 10. The player dies with a fall
		// motion, and neither column 9 nor column 10 keeps its id.
		host.Swipe("right");
		host.Wait(2.5f);
		Assert.True(Player.isDead);
		Assert.Equal(MotionState.FALL, Player.motionState);
		Assert.Equal(new Vector3(10, 0, 22), Player.correctPos);
		Assert.Equal(0, Dungeon.GetIdTiles(22, 10));
		Assert.Equal(0, Dungeon.GetIdTiles(22, 9));
	}

	[Fact]
	public void ScoreCountsNewRowsFromSecondFloorOnly()
	{
		Play();
		// The player walks down to row 13 and NextDungeon is called. The climb back to row 22 then
		// scores 8, which is mirrored in bonus points and the score label.
		host.Swipe("down");
		host.Wait(1.5f);
		AssertAt(5, 13, Player);
		Dungeon.NextDungeon();
		host.Swipe("up");
		host.Wait(3f);
		AssertAt(5, 22, Player);
		Assert.Equal(8, User.GetScore());
		Assert.Equal(8, User.GetBonusPoint());
		Assert.Equal("8", host.Widget<GamePlayWidget>().scoreLabel.text);
		host.Swipe("down");
		host.Wait(1f);
		// Revisiting rows already reached leaves the score at 8.
		host.Swipe("up");
		host.Wait(1f);
		Assert.Equal(8, User.GetScore());
	}

	[Fact]
	public void ItemsAreLootedAndReturnToPool()
	{
		Play();
		GamePlayWidget widget = host.Widget<GamePlayWidget>();
		// Only items with z below 24 are kept, which limits the search to the first floor's rows.
		Coin[] coins = Object.FindObjectsOfType<Coin>().Where(i => i.correctPos.z < 24).ToArray();
		Sword sword = Object.FindObjectsOfType<Sword>().Single(i => i.correctPos.z < 24);
		Key key = Object.FindObjectsOfType<Key>().Single(i => i.correctPos.z < 24);
		Assert.Equal(2, coins.Length);
		Loot(coins[0]);
		Assert.Equal(1, User.GetCoin());
		Assert.False(coins[0].gameObject.activeSelf);
		Assert.False(Player.hasWeapon);
		Loot(sword);
		Assert.True(Player.hasWeapon);
		Assert.True(Player.weaponGo.activeSelf);
		// One sword shows as "1 / 3", and only the first weapon indicator is lit.
		Assert.Equal("1 / 3", widget.weaponLabel.text);
		Assert.True(widget.listWeapon[0].onGo.activeSelf);
		Assert.False(widget.listWeapon[1].onGo.activeSelf);
		Assert.False(sword.gameObject.activeSelf);
		Assert.False(widget.keyGo.activeSelf);
		Loot(key);
		Assert.True(Player.hasKey);
		Assert.True(widget.keyGo.activeSelf);
		Assert.False(key.gameObject.activeSelf);
		// A gem spawned on the player's own cell is looted within a 0.1 s wait, without the Loot
		// helper. The coin count stays at 1.
		Item gem = ThePool.CreateTileObject("TileGem", 16, 5, FirstFloor).GetComponent<Item>();
		gem.Init(new Vector3(5, 0, 16));
		host.Wait(0.1f);
		Assert.True(gem.isLooted);
		Assert.False(gem.gameObject.activeSelf);
		Assert.Equal(1, User.GetCoin());
	}

	[Fact]
	public void ActiveTrapsKillWhoStandsOnThem()
	{
		foreach(string name in new[] { "TilePricker", "TileFireGrid" })
		{
			Restart();
			Play();
			// The trap sits under the player. It is still UNACTIVE at 0.8 s and has killed by 4 s,
			// and the player's occupancy cell is cleared.
			Trap trap = ThePool.CreateTileObject(name, 16, 5, FirstFloor).GetComponent<Trap>();
			trap.Init(new Vector3(5, 0, 16));
			host.Wait(0.8f);
			Assert.False(Player.isDead);
			Assert.Equal(TrapState.UNACTIVE, trap.trapState);
			host.Wait(3.2f);
			Assert.True(Player.isDead, name);
			Assert.Equal(MotionState.DEAD, Player.motionState);
			Assert.Equal(0, Dungeon.GetIdTiles(16, 5));
		}
	}

	[Fact]
	public void FallGroundGivesWayFiveSecondsAfterStep()
	{
		Play();
		// The ground is placed under the player. It is still ACTIVE at 4 s and fallen by 5.5 s,
		// leaving tile and mod-tile ids of 0 and a player who died falling.
		FallGround ground = ThePool.CreateTileObject("TileFallGround", 16, 5, FirstFloor).GetComponent<FallGround>();
		ground.Init(new Vector3(5, 0, 16));
		host.Wait(4f);
		Assert.Equal(FallGroundState.ACTIVE, ground.state);
		Assert.False(Player.isDead);
		host.Wait(1.5f);
		Assert.Equal(FallGroundState.FALL, ground.state);
		Assert.True(Player.isDead);
		Assert.Equal(MotionState.FALL, Player.motionState);
		Assert.Equal(0, Dungeon.GetTileId(16, 5));
		Assert.Equal(0, Dungeon.GetModTilesId(16, 5));
	}

	[Fact]
	public void PauseStopsTimeAndMutesPlayRestoresSettings()
	{
		// Runs once with sound effects on and once with them switched off through the settings
		// buttons first. Each Press is expected to return null.
		foreach(bool sfxOff in new[] { false, true })
		{
			Restart();
			if(sfxOff)
				foreach(string button in new[] { "ShowSetting", "ToggleSFX", "HideSetting" })
					Assert.Null(host.Press(button));
			Play();
			Assert.Null(host.Press("Pause"));
			Assert.Equal(0f, Time.timeScale);
			Assert.True(MasterAudio.GrabBusByName("SFX").isMuted);
			Assert.True(MasterAudio.PlaylistsMuted);
			// With time scale 0 a swipe does not move the player. Play must restore the SFX mute
			// to the chosen setting rather than simply unmuting.
			host.Swipe("up");
			host.Wait(1f);
			Assert.Equal(new Vector3(5, 0, 16), Player.moveTf.position);
			Assert.Null(host.Press("Play"));
			Assert.Equal(1f, Time.timeScale);
			Assert.Equal(sfxOff, MasterAudio.GrabBusByName("SFX").isMuted);
			Assert.False(MasterAudio.PlaylistsMuted);
			host.Swipe("up");
			host.Wait(2f);
			AssertAt(5, 22, Player);
		}
	}

	[Fact]
	public void ArrowGoesStraightUntilBlocked()
	{
		Play();
		// An arrow launched right from column 1 on row 18 is mid-flight at 0.5 s and stops at
		// column 9. It marks that cell with the arrow mod tile and frees its start cell.
		Dungeon.CreateEntity("Arrow", new Vector3(1, 0, 18), Vector3.right);
		ArrowEntity arrow = Object.FindObjectsOfType<ArrowEntity>().Single();
		host.Wait(0.5f);
		Assert.True(arrow.correctPos.x > 1 && arrow.correctPos.x < 9);
		host.Wait(2f);
		AssertAt(9, 18, arrow);
		Assert.Equal(ModTile.MODTILE_ARROW, Dungeon.GetModTilesId(18, 9));
		Assert.Equal(0, Dungeon.GetIdTiles(18, 1));
	}

	[Fact]
	public void IsPassableAndExitGateRules()
	{
		Play();
		// The cell's mod id is saved so that probe values can be restored. The first list must be
		// passable and the second list, including negatives, must block when the flag is false.
		int saved = Dungeon.GetModTilesId(20, 3);
		foreach(int id in new[] { 0, 1, 3, 4, 6, 7, 10, 11 })
		{
			Dungeon.SetModTilesId(20, 3, id);
			Assert.True(Dungeon.IsPassable(20, 3, false), "mod " + id);
		}
		foreach(int id in new[] { 2, 5, 8, 9, -1, -2, -3 })
		{
			Dungeon.SetModTilesId(20, 3, id);
			Assert.False(Dungeon.IsPassable(20, 3, false), "mod " + id);
		}
		Dungeon.SetModTilesId(20, 3, saved);
		// With the key held, a check with the flag false keeps the gate shut, and a fake exit at
		// row 0 does nothing. The check with the flag true at the real exit returns false but
		// opens the gate and hides the key indicator, and after that the exit is passable.
		Player.hasKey = true;
		User.SetKey(true);
		GamePlayWidget widget = host.Widget<GamePlayWidget>();
		ExitGate gate = Dungeon.GetExitGate();
		Assert.False(Dungeon.IsPassable(23, 2, false));
		Assert.False(gate.isOpen);
		Assert.True(widget.keyGo.activeSelf);
		saved = Dungeon.GetModTilesId(0, 3);
		Dungeon.SetModTilesId(0, 3, ModTile.MODTILE_EXIT);
		Assert.False(Dungeon.IsPassable(0, 3, true));
		Dungeon.SetModTilesId(0, 3, saved);
		Assert.False(gate.isOpen);
		Assert.True(widget.keyGo.activeSelf);
		Assert.False(Dungeon.IsPassable(23, 2, true));
		Assert.True(gate.isOpen);
		Assert.False(widget.keyGo.activeSelf);
		Assert.True(Dungeon.IsPassable(23, 2, false));
	}

	[Fact]
	public void OriginalModTileIdTable()
	{
		Play();
		// Each tile id from 0 to 16 is probed on a cleared mod tile. Then, for each listed pair,
		// the stored mod id is returned as it is, while any other stored value (2 or 3) gives 1.
		// The cell is restored at the end.
		int row = 20, col = 3;
		int tile = Dungeon.GetTileId(row, col), mod = Dungeon.GetModTilesId(row, col);
		int[] expected = { 0, 1, 8, 1, 4, 5, 1, 1, 9, 1, 1, 1, 1, 1, 9, 0, 1 };
		for(int id = 0; id < expected.Length; id++)
		{
			Dungeon.SetTileId(row, col, id);
			Dungeon.SetModTilesId(row, col, 0);
			Assert.Equal(expected[id], Dungeon.GetOriginalModTileId(row, col));
		}
		foreach((int t, int m) in new[] { (6, 2), (7, 3), (9, 6), (10, 7), (11, 10), (12, 11) })
		{
			Dungeon.SetTileId(row, col, t);
			Dungeon.SetModTilesId(row, col, m);
			Assert.Equal(m, Dungeon.GetOriginalModTileId(row, col));
			Dungeon.SetModTilesId(row, col, m == 2 ? 3 : 2);
			Assert.Equal(1, Dungeon.GetOriginalModTileId(row, col));
		}
		Dungeon.SetTileId(row, col, tile);
		Dungeon.SetModTilesId(row, col, mod);
	}
}
