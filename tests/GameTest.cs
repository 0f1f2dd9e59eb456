// Shared test base: each test runs the console host on fresh saved data, one test at a time
// (the engine stand-in is one world per process).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Soomla.Store;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
	protected GameHost host = new GameHost();
	protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

	protected GameTest()
	{
		Directory.CreateDirectory(dataPath);
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath);
		Environment.SetEnvironmentVariable("DATA_PATH", dataPath);
		host.Start();
	}

	protected UserManager User { get { return Singleton<UserManager>.Instance; } }
	protected DungeonManager Dungeon { get { return Singleton<DungeonManager>.Instance; } }
	protected PlayerEntity Player { get { return Dungeon.playerEntity; } }

	/// <summary>The program started again on the same saved data.</summary>
	protected void Restart()
	{
		host = new GameHost();
		host.Start();
	}

	/// <summary>Tests only: the no-ads item owned, written into the store stand-in's private balance table.</summary>
	protected static void OwnNoAds()
	{
		FieldInfo field = typeof(StoreInventory).GetField("balances", BindingFlags.NonPublic | BindingFlags.Static);
		((Dictionary<string, int>)field.GetValue(null))[WonderDungeonIAPAsset.NO_ADS_LTVG.ItemId] = 1;
	}

	/// <summary>Main menu Play, then frames until the first floor has its player.</summary>
	protected void Play()
	{
		Assert.Null(host.Press("Play"));
		for(int i = 0; i < 300 && host.Game() == null; i++)
			Engine.Step();
		Assert.NotNull(host.Game());
	}

	public void Dispose()
	{
		Engine.Reset();
		try { Directory.Delete(dataPath, true); } catch (IOException) { }
	}
}
