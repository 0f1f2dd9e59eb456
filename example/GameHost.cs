// The console host standing in for Unity's scenes, prefabs and input: it builds the three scenes
// in code as Unity would load them, runs the frames, feeds the mouse (swipes) and button presses,
// and draws a plain text view of the open widgets and of the floor around the player.
using UnityEngine;
using UnityEngine.SceneManagement;
using MarchingBytes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using Object = UnityEngine.Object;

public partial class GameHost
{
	public const string NotEnoughCoin = "NotEnoughCoin";
	public const string Usage = "commands: press <Method> | select <n> | swipe up|down|left|right | wait <seconds>";
	/// <summary>Unscaled seconds of frames run after a press, select or swipe, so the game settles.</summary>
	public float settleSeconds = 0.5f;

	static readonly Vector3 screenCentre = new Vector3(360f, 640f, 0f);

	#region Start
	/// <summary>Resets the engine, registers prefabs and scenes, loads PreMain and runs until the main menu is open.</summary>
	public void Start()
	{
		Engine.Reset();
		poolPrefabs.Clear();
		BuildPrefabs();
		Engine.RegisterScene("PreMain", BuildPreMain);
		Engine.RegisterScene("Home", BuildHome);
		Engine.RegisterScene("Main", BuildMain);
		SceneManager.LoadScene("PreMain");
		Engine.Step();
		for(int i = 0; i < 600 && (Widget<MainMenuWidget>() == null || Widget<LoadingWidget>() != null); i++)
			Engine.Step();
	}
	#endregion

	#region Scenes
	void BuildPreMain()
	{
		GameObject managers = Root("Managers");
		UserManager userManager = managers.AddComponent<UserManager>();
		userManager.listBlocky = new List<BlockyObject>();
		foreach(string id in BlockyIds)
			userManager.listBlocky.Add(Resources.Load<BlockyObject>("BlockyObjects/" + id));
		AddAnimator(managers, widgetController);
		managers.AddComponent<WidgetManager>();
		managers.AddComponent<TouchManager>();
		managers.AddComponent<AdManager>();
		managers.AddComponent<GameCenterManager>().leaderboardId = "best_score";

		GameObject controller = Root("PreMainSceneController");
		controller.AddComponent<PreMainSceneController>();

		managers.SetActive(true);
		controller.SetActive(true);
	}

	void BuildHome()
	{
		GameObject home = Root("HomeBlocky");
		home.AddComponent<HomeBlocky>().containerGo = Child(home, "containerGo");
		GameObject controller = Root("HomeSceneController");
		controller.AddComponent<HomeSceneController>();

		home.SetActive(true);
		controller.SetActive(true);
	}

	void BuildMain()
	{
		GameObject dungeonGo = Root("DungeonManager");
		DungeonManager dungeonManager = dungeonGo.AddComponent<DungeonManager>();
		dungeonManager.listDungeonData = new List<DungeonData>();
		for(int i = 0; i < 3; i++)
		{
			DungeonData data = new DungeonData();
			data.dungeonContainer = Child(dungeonGo, "dungeon" + i);
			data.listMeshCombineGo = new List<GameObject>();
			dungeonManager.listDungeonData.Add(data);
		}
		dungeonManager.planeUnderDungeonGo = Child(dungeonGo, "_PlaneUnderDungeon");
		dungeonManager.planeUnderDungeonGo.transform.position = new Vector3(10f, -2f, 12f);
		dungeonManager.tutorialGo = Child(dungeonGo, "_Tutorial");
		dungeonManager.preLoadAudioListener = Child(dungeonGo, "_PreLoadAudioListener").AddComponent<AudioListener>();
		ParticleSystem envi = enviParticlePrefab.GetComponent<ParticleSystem>();
		dungeonManager.listEnviParticle = new List<ParticleSystem> { envi, envi, envi };

		GameObject generatorGo = Root("DungeonGenerator");
		DungeonGenerator generator = generatorGo.AddComponent<DungeonGenerator>();
		generator.dungeonBuilder = generatorGo.AddComponent<DungeonBuilder>();
		generator.meshCombiner = meshCombinerPrefab;
		generator.dungeonMapSet = Resources.Load<DungeonMapSet>("DungeonMapSet");
		dungeonManager.dungeonGenerator = generator;

		GameObject poolGo = Root("ThePool");
		poolGo.AddComponent<ThePool>();
		GameObject easyPoolGo = Root("EasyObjectPool");
		easyPoolGo.AddComponent<EasyObjectPool>().poolInfo = PoolInfos();
		GameObject pathfinderGo = Root("Pathfinder");
		pathfinderGo.AddComponent<Pathfinder>();

		GameObject cameraGo = Root("GameCamera");
		GameCamera gameCamera = cameraGo.AddComponent<GameCamera>();
		gameCamera.gameCamera = cameraGo.AddComponent<Camera>();
		gameCamera.cameraPosFromPlayer = new Vector3(0f, 8f, -6f);
		gameCamera.smoothCamera = 5f;

		GameObject controller = Root("MainSceneController");
		controller.AddComponent<MainSceneController>();

		// Singletons first, so the objects that look them up on enable (pooled entities, traps,
		// items) find the scene's ones.
		foreach(GameObject go in new[] { dungeonGo, generatorGo, poolGo, pathfinderGo, cameraGo, easyPoolGo, controller })
			go.SetActive(true);
	}
	#endregion

	#region Input
	/// <summary>Runs one typed line and returns the view after it (with a note when nothing happened).</summary>
	public string Do(string line)
	{
		string[] parts = (line ?? "").Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		if(parts.Length == 0)
			return View();
		string note = null;
		string command = parts[0].ToLowerInvariant();
		if(command == "press" && parts.Length == 2)
		{
			note = Press(parts[1]);
		}
		else if(command == "select" && parts.Length == 2 && int.TryParse(parts[1], out int n))
		{
			if(!Select(n))
				note = "nothing happened: no character " + n + " in an open list";
		}
		else if(command == "swipe" && parts.Length == 2 && Direction(parts[1]) != Vector3.zero)
		{
			Swipe(parts[1]);
		}
		else if(command == "wait" && parts.Length == 2
			&& float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) && seconds >= 0f)
		{
			Wait(seconds);
		}
		else
		{
			return Usage;
		}
		return note == null ? View() : note + "\n" + View();
	}

	/// <summary>
	/// Presses the button named <paramref name="method"/> in the open widgets: the widget's public
	/// method of that name runs, then the game settles. Returns null when pressed, else why nothing
	/// happened (no such button shown, button off, or covered by a shown NotEnoughCoin).
	/// </summary>
	public string Press(string method)
	{
		UIButton button = null;
		string why = "nothing happened: no button " + method + " is shown";
		foreach(BaseWidget widget in OpenWidgets())
		{
			foreach(UIButton candidate in widget.GetComponentsInChildren<UIButton>())
			{
				if(candidate.gameObject.name != method || !candidate.gameObject.activeInHierarchy)
					continue;
				if(!candidate.isEnabled)
					why = "nothing happened: " + method + " is off";
				else if(IsCovered(candidate.gameObject))
					why = "nothing happened: " + method + " is covered";
				else if(button == null)
					button = candidate;
			}
		}
		if(button == null)
			return why;
		BaseWidget owner = button.GetComponentInParent<BaseWidget>();
		MethodInfo info = owner.GetType().GetMethod(method, BindingFlags.Public | BindingFlags.Instance, null, Type.EmptyTypes, null);
		if(info == null)
			return "nothing happened: " + owner.GetType().Name + " has no method " + method;
		info.Invoke(owner, null);
		Engine.Run(settleSeconds);
		return null;
	}

	static bool IsCovered(GameObject button)
	{
		foreach(Transform child in button.transform)
			if(child.gameObject.name == NotEnoughCoin && child.gameObject.activeSelf)
				return true;
		return false;
	}

	/// <summary>Clicks the n-th (1-based) character of the open CharacterWidget's list.</summary>
	public bool Select(int n)
	{
		CharacterWidget widget = Widget<CharacterWidget>();
		if(widget == null)
			return false;
		CharacterItem[] items = widget.GetComponentsInChildren<CharacterItem>();
		if(n < 1 || n > items.Length)
			return false;
		items[n - 1].gameObject.SendMessage("OnClick");
		Engine.Run(settleSeconds);
		return true;
	}

	/// <summary>A finger drag of 100 pixels from the screen centre: press, move, release, then settle.</summary>
	public void Swipe(string direction)
	{
		Vector3 end = screenCentre + Direction(direction) * 100f;
		Engine.SetMouse(true, screenCentre);
		Engine.Step();
		Engine.SetMouse(true, end);
		Engine.Step();
		Engine.SetMouse(false, end);
		Engine.Step();
		Engine.Run(settleSeconds);
	}

	public void Wait(float seconds)
	{
		Engine.Run(seconds);
	}

	static Vector3 Direction(string name)
	{
		switch((name ?? "").ToLowerInvariant())
		{
		case "up": return new Vector3(0f, 1f, 0f);
		case "down": return new Vector3(0f, -1f, 0f);
		case "left": return new Vector3(-1f, 0f, 0f);
		case "right": return new Vector3(1f, 0f, 0f);
		}
		return Vector3.zero;
	}
	#endregion

	#region Reading the scene
	/// <summary>The open widgets: active BaseWidget children of the WidgetManager, in child order.</summary>
	public List<BaseWidget> OpenWidgets()
	{
		List<BaseWidget> list = new List<BaseWidget>();
		WidgetManager manager = Object.FindObjectOfType<WidgetManager>();
		if(manager == null)
			return list;
		foreach(Transform child in manager.transform)
		{
			BaseWidget widget = child.GetComponent<BaseWidget>();
			if(widget != null && child.gameObject.activeSelf)
				list.Add(widget);
		}
		return list;
	}

	/// <summary>The open widget of that class, or null.</summary>
	public T Widget<T>() where T : BaseWidget
	{
		foreach(BaseWidget widget in OpenWidgets())
			if(widget is T)
				return (T)widget;
		return null;
	}

	/// <summary>The scene's DungeonManager while a game has a player, else null.</summary>
	public DungeonManager Game()
	{
		DungeonManager manager = Object.FindObjectOfType<DungeonManager>();
		return manager != null && manager.playerEntity != null ? manager : null;
	}

	/// <summary>
	/// What the view draws at a cell (x = column, z = row) from the scene's active objects:
	/// '#' wall, '.' floor, 'X'/'x' exit gate closed/open, '^'/'!' pricker, '~'/'*' fire grid
	/// (idle/active), 'o' pillar, '$' coin, '+' gem, '/' sword, 'k' key, '='/'-' fall ground
	/// (still/giving way), '@' player, 'E' enemy, '>' arrow, ' ' nothing (a hole).
	/// </summary>
	public char Cell(int col, int row)
	{
		return ReadFloor().TryGetValue((col, row), out char c) ? c : ' ';
	}

	/// <summary>Every drawn cell of the game's floors, keyed by (column, row); see <see cref="Cell"/>.</summary>
	public Dictionary<(int col, int row), char> ReadFloor()
	{
		return ReadFloor(Game());
	}

	Dictionary<(int col, int row), char> ReadFloor(DungeonManager manager)
	{
		Dictionary<(int col, int row), char> cells = new Dictionary<(int col, int row), char>();
		Dictionary<(int col, int row), int> layers = new Dictionary<(int col, int row), int>();
		if(manager == null)
			return cells;
		foreach(DungeonData data in manager.listDungeonData)
			if(data != null && data.dungeonContainer != null)
				ReadTiles(data.dungeonContainer.transform, cells, layers);
		foreach(Entity entity in Object.FindObjectsOfType<Entity>())
		{
			char c = entity is PlayerEntity ? '@' : entity is EnemyEntity ? 'E' : entity is ArrowEntity ? '>' : '?';
			Transform tf = entity.moveTf != null ? entity.moveTf : entity.transform;
			Put(cells, layers, tf.position, c, 2);
		}
		return cells;
	}

	void ReadTiles(Transform parent, Dictionary<(int col, int row), char> cells, Dictionary<(int col, int row), int> layers)
	{
		foreach(Transform child in parent)
		{
			GameObject go = child.gameObject;
			if(!go.activeSelf)
				continue;
			string name = go.name.Replace("(Clone)", "").Trim();
			char c = ' ';
			int layer = 0;
			switch(name)
			{
			case "TileRoom": case "TileBridge": case "TileEnter": c = '.'; break;
			case "TileWall": c = '#'; break;
			case "TilePillar": case "TileFirePillar": c = 'o'; break;
			case "TileExit": c = go.GetComponent<ExitGate>().isOpen ? 'x' : 'X'; break;
			case "TilePricker": c = go.GetComponent<Trap>().trapState == TrapState.ACTIVE ? '!' : '^'; break;
			case "TileFireGrid": c = go.GetComponent<Trap>().trapState == TrapState.ACTIVE ? '*' : '~'; break;
			case "TileFallGround":
				FallGroundState state = go.GetComponent<FallGround>().state;
				c = state == FallGroundState.UNACTIVE ? '=' : state == FallGroundState.ACTIVE ? '-' : ' ';
				break;
			case "TileCoin": c = '$'; layer = 1; break;
			case "TileGem": c = '+'; layer = 1; break;
			case "TileSword": c = '/'; layer = 1; break;
			case "TileKey": c = 'k'; layer = 1; break;
			default: ReadTiles(child, cells, layers); continue;
			}
			Put(cells, layers, child.position, c, layer);
		}
	}

	static void Put(Dictionary<(int col, int row), char> cells, Dictionary<(int col, int row), int> layers, Vector3 position, char c, int layer)
	{
		(int col, int row) key = (Mathf.RoundToInt(position.x), Mathf.RoundToInt(position.z));
		if(layers.TryGetValue(key, out int old) && old > layer)
			return;
		layers[key] = layer;
		cells[key] = c;
	}
	#endregion

	#region View
	/// <summary>The open widgets with their shown parts, the home model, and in a game the floor around the player.</summary>
	public string View()
	{
		StringBuilder sb = new StringBuilder();
		foreach(BaseWidget widget in OpenWidgets())
		{
			sb.Append('[').Append(widget.GetType().Name).Append("]\n");
			DescribeChildren(widget.transform, 1, sb);
		}
		HomeBlocky home = Object.FindObjectOfType<HomeBlocky>();
		if(home != null && home.blockyGo != null)
			sb.Append("[Home] model: ").Append(home.blockyGo.name.Replace("(Clone)", "")).Append('\n');
		DungeonManager manager = Game();
		if(manager != null)
			DrawFloor(manager, sb);
		return sb.ToString().TrimEnd('\n');
	}

	static void DescribeChildren(Transform parent, int depth, StringBuilder sb)
	{
		foreach(Transform child in parent)
		{
			GameObject go = child.gameObject;
			if(!go.activeSelf || go.name.StartsWith("_"))
				continue;
			sb.Append(' ', depth * 2).Append(go.name.Replace("(Clone)", ""));
			UILabel label = go.GetComponent<UILabel>();
			UIButton button = go.GetComponent<UIButton>();
			UIProgressBar bar = go.GetComponent<UIProgressBar>();
			if(label != null)
				sb.Append(": \"").Append(label.text).Append('"');
			if(button != null)
				sb.Append(button.isEnabled ? " [button]" : " [button] (off)");
			if(bar != null)
				sb.Append(": ").Append(bar.value.ToString("0.00", CultureInfo.InvariantCulture));
			sb.Append('\n');
			DescribeChildren(child, depth + 1, sb);
		}
	}

	void DrawFloor(DungeonManager manager, StringBuilder sb)
	{
		PlayerEntity player = manager.playerEntity;
		Vector3 position = player.moveTf != null ? player.moveTf.position : player.transform.position;
		int px = Mathf.RoundToInt(position.x);
		int pz = Mathf.RoundToInt(position.z);
		Dictionary<(int col, int row), char> cells = ReadFloor(manager);
		int width = Mathf.Max(manager.mapWidth, 11);
		for(int row = pz + 5; row >= pz - 5; row--)
		{
			sb.Append(row.ToString().PadLeft(4)).Append(' ');
			for(int col = 0; col < width; col++)
				sb.Append(cells.TryGetValue((col, row), out char c) ? c : ' ');
			sb.Append('\n');
		}
		bool dead = player.isDead || !player.gameObject.activeInHierarchy;
		sb.Append("player row ").Append(pz).Append(" col ").Append(px).Append(dead ? " dead" : " alive")
			.Append(", floor ").Append(manager.passDungeonCount + 1).Append('\n');
	}
	#endregion
}
