/*
 * Keeps a chain of dungeon floors stacked along one global row axis, each floor mapHeight rows
 * tall, stored in the ring buffer listDungeonData. A global row selects its floor slot by row /
 * mapHeight and its local row by a non-negative modulo, so the tile accessors all take global
 * rows. CreateDungeon fills the slot at createDungeonIndex through DungeonGenerator and derives
 * that floor's mod and id grids. GenerateDungeon builds three floors up front, and
 * OnFirstBuildCompleted, hooked up in Init, spawns the player and pathfinder once the first build
 * finishes. CloseExitGate moves currentDungeonIndex on, rebuilds the pathfinder, respawns enemies
 * and builds one floor ahead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// As a class, each operator returns a new instance and leaves both operands unchanged.
/// </summary>
[System.Serializable]
public class XY {
	public float x;
	public float y;

	public XY(){
		this.x = 0;
		this.y = 0;
	}

	public XY(float _x, float _y){
		this.x = _x;
		this.y = _y;
	}

	/// <summary>
	/// Mathf.RoundToInt rounds halves to the nearest even integer, so (2.5, 3.5) becomes (2, 4).
	/// </summary>
	public static XY Round(XY xy){
		return new XY(Mathf.RoundToInt(xy.x), Mathf.RoundToInt(xy.y));
	}

	public static float Distance(XY a, XY b){
		float dx = b.x - a.x;
		float dy = b.y - a.y;
		return Mathf.Sqrt (dx * dx + dy * dy);
	}

	public static XY operator + (XY a, XY b){
		return new XY (a.x + b.x, a.y + b.y);
	}

	public static XY operator - (XY a, XY b){
		return new XY (a.x - b.x, a.y - b.y);
	}

	public static XY operator/ (XY a, float b){
		return new XY (a.x / b, a.y / b);
	}

	public static XY operator * (XY a, float b){
		return new XY (a.x * b, a.y * b);
	}
}

[System.Serializable]
public class Room {
	/// <summary>
	/// Both fields are left out of serialization, so they must be assigned at runtime, as the
	/// constructors do.
	/// </summary>
	[System.NonSerialized]
	public AABB boundary;
	[System.NonSerialized]
	public QuadTree quadtree;

	public Room(AABB b){
		boundary = b;
	}

	/// <summary>
	/// Also points the quadtree back at this room, so q must not be null.
	/// </summary>
	public Room(AABB b, QuadTree q){
		boundary = b;
		quadtree = q;
		quadtree.room = this;
	}
}

public class DungeonManager : Singleton<DungeonManager> {

	public PlayerEntity playerEntity;
	public int mapHeight;
	public int mapWidth;
	public List<EnemyEntity> listEnemyEntity = new List<EnemyEntity>();
	/// <summary>
	/// Filled by RegisterEntity, emptied entry by entry in the Destroy methods, and read by
	/// SendMessageToEntityId and GetEntityGoFromEntityId.
	/// </summary>
	public Dictionary<int, GameObject> dictMapEntityId = new Dictionary<int, GameObject>();
	private ThePool thePool;
	public DungeonGenerator dungeonGenerator;
	public List<DungeonData> listDungeonData;
	public int createDungeonIndex;
	public int currentDungeonIndex;
	public int passDungeonCount;
	public int lastBonusPoint;
	public int toBonusDungeonCount; 
	public int createDungeonCount;
	/// <summary>
	/// The createDungeonCount of the last bonus floor built. Because passDungeonCount starts at 0,
	/// the value -1 keeps the bonus checks in CloseExitGate from matching until a bonus floor
	/// exists.
	/// </summary>
	public int lastBonusDungeonCount = -1;

	public bool isBonusDungeon;
	public GameObject planeUnderDungeonGo;
	public GameObject tutorialGo;

	public AudioListener preLoadAudioListener;
	private bool isExitGateOpen;
	/// <summary>
	/// GenerateDungeon copies these into mapHeight, mapWidth and the generator; every grid is
	/// allocated as [height, width].
	/// </summary>
	private int _mapHeight = 24;
	private int _mapWidth = 20;
	#region Dungeon Manager
	public void Init(){
		thePool = Singleton<ThePool>.Instance;
		dungeonGenerator = Singleton<DungeonGenerator>.Instance;
		lastBonusPoint = Singleton<UserManager>.Instance.GetBonusPoint ();
		dungeonGenerator.dungeonBuilder.OnBuildCompleted += OnFirstBuildCompleted;
	}
		
	/// <summary>
	/// With mapHeight 24 and three slots, row 80 gives 80 / 24 = 3, and mod(3, 3) = 0 selects slot
	/// 0.
	/// </summary>
	private DungeonData GetDungeonDataFromRow(int row){
		int index = mod(row / mapHeight, listDungeonData.Count);
		return listDungeonData[index];
	}
	/// <summary>
	/// Row 80 becomes local row 8.
	/// </summary>
	private int GetRealRow(int row){
		return mod (row,  mapHeight);
	}
	/// <summary>
	/// Negative columns collapse to 0; other columns pass through unchanged.
	/// </summary>
	private int GetRealCol(int col){
		int returnVal = 0;
		if (col > 0) {
			returnVal =	col;
		}
		return returnVal;
	}
	/// <summary>
	/// Random.Range(0, 3) yields 0, 1 or 2, and that value later indexes listEnviParticle and the
	/// enemy pool.
	/// </summary>
	public void CreateDungeon(int startRow, XY lastExit = null){
		DungeonData dungeonData = listDungeonData[createDungeonIndex];
		dungeonData.dungeonType = (DungeonType)Random.Range(0, 3);

		// The row-0 floor is never a bonus or text floor, but it still increments
		// toBonusDungeonCount below.
		if (startRow == 0) {
			dungeonGenerator.StartGenerateFirstDungeon (dungeonData, startRow, lastExit);
		} else {
			// With mapHeight 24 and lastBonusPoint 0, the threshold is met once the count reaches
			// 5 (5 * 24 = 120). After a bonus, lastBonusPoint is -24 and the count restarts, so
			// the next bonus needs 6 * 24 - 24 = 120.
			if (toBonusDungeonCount * mapHeight + lastBonusPoint >= 120) {
				lastBonusDungeonCount = createDungeonCount;
				toBonusDungeonCount = 0;
				lastBonusPoint = -mapHeight;
				dungeonGenerator.StartGenerateBonusDungeon (dungeonData, createDungeonCount, startRow, lastExit);
			} else {
				// r runs from 0 to 99, so text-based and procedural generation are each chosen
				// half the time.
				int r = Random.Range (0, 100);
				if(r >= 50)
				{
					dungeonGenerator.StartGenerateDungeonFromText (dungeonData, startRow, lastExit);		
				}
				else
				{
					dungeonGenerator.StartGenerateDungeon (dungeonData, createDungeonCount, startRow, lastExit);	
				}
			}
		}
		// This must run before createDungeonIndex advances. CreateModTiles offsets rows through
		// GetLastCreateDungeonStartRow, which reads the slot currently being built.
		CreateModTiles (dungeonData.tiles, out dungeonData.modTiles);
		CreateIdTiles (out dungeonData.idTiles);
		toBonusDungeonCount++;
		createDungeonCount++;
		createDungeonIndex++;
		// Once every slot has been used, the oldest floor is overwritten.
		createDungeonIndex = mod(createDungeonIndex, listDungeonData.Count);
	}
	private DungeonData GetCurrentDungeonData(){
		return listDungeonData [currentDungeonIndex];
	}
	/// <summary>
	/// Returns the slot written by the last CreateDungeon call; mod maps -1 to Count - 1 when the
	/// index has wrapped to 0.
	/// </summary>
	private DungeonData GetPreviousCreateDungeonData(){
		int index = createDungeonIndex - 1;
		index = mod (index, listDungeonData.Count);
		return listDungeonData [index];
	}

	#region IdTiles
	/// <summary>
	/// If a global row's slot has since been overwritten, reads and writes reach the newer floor's
	/// grids.
	/// </summary>
	public void SetIdTiles(int row, int col, int val){
		int[,] idTiles = GetDungeonDataFromRow (row).idTiles;
		int realRow = GetRealRow (row);
		idTiles[realRow, GetRealCol(col)] = val;
	}
	public int GetIdTiles(int row, int col){
		int[,] idTiles = GetDungeonDataFromRow (row).idTiles;
		int realRow = GetRealRow (row);
		return idTiles[realRow, GetRealCol(col)];
	}
	#endregion

	#region ModTiles
	public void SetModTilesId(int row, int col, int val){
		ModTile[,] modTiles = GetDungeonDataFromRow (row).modTiles;
		int realRow = GetRealRow (row);
		modTiles[realRow, GetRealCol(col)].id = val;
	}
	public int GetModTilesId(int row, int col){
		ModTile[,] modTiles = GetDungeonDataFromRow (row).modTiles;
		int realRow = GetRealRow (row);
		return modTiles[realRow, GetRealCol(col)].id;
	}
	#endregion

	#region Tiles
	public int GetTileId(int row, int col){
		Tile[,] tiles = GetDungeonDataFromRow (row).tiles;
		int realRow = GetRealRow (row);
		return tiles[realRow, GetRealCol(col)].id;
	}
	public void SetTileId(int row, int col, int val){
		Tile[,] tiles = GetDungeonDataFromRow (row).tiles;
		int realRow = GetRealRow (row);
		tiles[realRow, GetRealCol(col)].id = val;
	}
	#endregion

	/// <summary>
	/// This is the newest floor only while CreateDungeon is running; after it returns, the index
	/// already points at the next slot.
	/// </summary>
	public int GetLastCreateDungeonStartRow(){
		DungeonData dungeonData = listDungeonData[createDungeonIndex];
		return dungeonData.startRow;
	}
	public int GetCurrentDungeonStartRow(){
		DungeonData dungeonData = listDungeonData[currentDungeonIndex];
		return dungeonData.startRow;
	}
	public XY GetCurrentDungeonBottomPoint(){
		DungeonData dungeonData = listDungeonData[currentDungeonIndex];
		return dungeonData.bottomPoint;
	}
	public ExitGate GetExitGate(){
		DungeonData dungeonData = listDungeonData[currentDungeonIndex];
		return dungeonData.exitGate;
	}


	/// <summary>
	/// The sizes must be set first because the grid builders allocate with them. With the default
	/// height, each floor starts 24 rows after the previous one and takes its exit, giving start
	/// rows 0, 24 and 48.
	/// </summary>
	public void GenerateDungeon(){
		mapWidth = _mapWidth;
		mapHeight = _mapHeight;
		dungeonGenerator.MAP_WIDTH = _mapWidth;
		dungeonGenerator.MAP_HEIGHT = _mapHeight;
		CreateDungeon (0);
		CreateDungeon (GetPreviousCreateDungeonData ().startRow + mapHeight, GetPreviousCreateDungeonData ().exit);
        CreateDungeon (GetPreviousCreateDungeonData ().startRow + mapHeight, GetPreviousCreateDungeonData ().exit);
	}

	/// <summary>
	/// The handler unsubscribes itself first, so only the first completed build sets up the player,
	/// camera, pathfinder and particles.
	/// </summary>
	private void OnFirstBuildCompleted(){
		dungeonGenerator.dungeonBuilder.OnBuildCompleted -= OnFirstBuildCompleted;
		preLoadAudioListener.enabled = false;
		CreatePlayerEntity ();
		Singleton<GameCamera>.Instance.playerEntity = playerEntity;
		Singleton<GameCamera>.Instance.Init ();
		DungeonData dungeonData = listDungeonData[currentDungeonIndex];
		CreatePathfinder (dungeonData.modTiles);
		CreateEnviParticle ();
		Singleton<WidgetManager>.Instance.CloseLoadingWidget ();
	}

	public List<ParticleSystem> listEnviParticle;
	private ParticleSystem enviParticle;
	/// <summary>
	/// A null entry for the current dungeonType leaves no particles. The copy is parented to the
	/// game camera at a fixed local offset, so it moves with the view.
	/// </summary>
	private void CreateEnviParticle(){
		if (enviParticle != null) {
			DestroyObject (enviParticle.gameObject);
		}
		DungeonData dungeonData = listDungeonData[currentDungeonIndex];
		ParticleSystem particle = listEnviParticle [(int)dungeonData.dungeonType];
		if (particle != null) {
			enviParticle = Instantiate (particle, Vector3.zero, Quaternion.identity) as ParticleSystem; 
			enviParticle.transform.parent = Singleton<GameCamera>.Instance.gameCamera.transform;
			enviParticle.transform.localScale = Vector3.one;
			enviParticle.transform.localEulerAngles = Vector3.zero;
			enviParticle.transform.localPosition = new Vector3 (0f, 5.5f, 12.4f);
		}
	}
		
	/// <summary>
	/// Each cell is set to empty, then filled from GetOriginalModTileId using its global row.
	/// </summary>
	private void CreateModTiles(Tile[,] tiles, out ModTile[,] modTiles){
		modTiles = new ModTile[mapHeight, mapWidth];
		for (int i = 0; i < mapHeight; i++) {
			for (int j = 0; j < mapWidth; j++) {
				modTiles[i, j] = new ModTile (ModTile.MODTILE_EMPTY);
				modTiles [i, j].id = GetOriginalModTileId (i + GetLastCreateDungeonStartRow(), j);
			}
		}
	}
	/// <summary>
	/// A trap or item tile keeps its mod id only while the stored mod id still matches it;
	/// otherwise it reads as ground. Tile ids not listed here give the empty id.
	/// </summary>
	public int GetOriginalModTileId(int row, int col){
		int val = ModTile.MODTILE_EMPTY;
		if (GetTileId(row, col) == Tile.TILE_ROOM || GetTileId(row, col) == Tile.TILE_CORRIDOR) {
			val = ModTile.MODTILE_GROUND;
		} else if (GetTileId(row, col) == Tile.TILE_ENTER) {
			val = ModTile.MODTILE_ENTER;
		} else if (GetTileId(row, col) == Tile.TILE_EXIT) {
			val = ModTile.MODTILE_EXIT;
		} else if (GetTileId(row, col) == Tile.TILE_PRICKER) {
			if (GetModTilesId (row, col) == ModTile.MODTILE_TRAP_PRICKER) {
				val = ModTile.MODTILE_TRAP_PRICKER;
			} else {
				val = ModTile.MODTILE_GROUND;
			}
		} else if (GetTileId(row, col) == Tile.TILE_FIREGRID) {
			if (GetModTilesId (row, col) == ModTile.MODTILE_TRAP_FIREGRID) {
				val = ModTile.MODTILE_TRAP_FIREGRID;
			} else {
				val = ModTile.MODTILE_GROUND;
			}
		} else if (GetTileId(row, col) == Tile.TILE_COIN) {
			if (GetModTilesId (row, col) == ModTile.MODTILE_ITEM_COIN) {
				val = ModTile.MODTILE_ITEM_COIN;
			} else {
				val = ModTile.MODTILE_GROUND;
			}
		} else if (GetTileId(row, col) == Tile.TILE_SWORD) {
			if (GetModTilesId (row, col) == ModTile.MODTILE_ITEM_SWORD) {
				val = ModTile.MODTILE_ITEM_SWORD;
			} else {
				val = ModTile.MODTILE_GROUND;
			}
		} else if (GetTileId(row, col) == Tile.TILE_KEY) {
			if (GetModTilesId (row, col) == ModTile.MODTILE_ITEM_KEY) {
				val = ModTile.MODTILE_ITEM_KEY;
			} else {
				val = ModTile.MODTILE_GROUND;
			}
		} else if (GetTileId(row, col) == Tile.TILE_GEM) {
			if (GetModTilesId (row, col) == ModTile.MODTILE_ITEM_GEM) {
				val = ModTile.MODTILE_ITEM_GEM;
			} else {
				val = ModTile.MODTILE_GROUND;
			}
		} else if (GetTileId(row, col) == Tile.TILE_WALL) {
			val = ModTile.MODTILE_WALL;
		} else if (GetTileId(row, col) == Tile.TILE_PILLAR || GetTileId(row, col) == Tile.TILE_FIRE_PILLAR) {
			val = ModTile.MODTILE_PILLAR;
		} else if (GetTileId(row, col) == Tile.TILE_FALL_GROUND) {
			val = ModTile.MODTILE_GROUND;
		} else if (GetTileId(row, col) == Tile.TILE_COIN_ON_FALLGROUND) {
			val = ModTile.MODTILE_GROUND;
		}
		return val;
	}
	private void CreateIdTiles(out int[,] idTiles){
		idTiles = new int[mapHeight, mapWidth];
		for (int i = 0; i < mapHeight; i++) {
			for (int j = 0; j < mapWidth; j++) {
				idTiles [i, j] = 0;
			}
		}
	}	
	/// <summary>
	/// The grid spans (0, 0) to (mapWidth, mapHeight) with one-unit tiles and no diagonal moves, so
	/// the pathfinder works in one floor's local coordinates.
	/// </summary>
	private void CreatePathfinder(ModTile[,] modTiles){
		Pathfinder pathfinder = Pathfinder.Instance;
		pathfinder.Tilesize = 1f;
		pathfinder.MoveDiagonal = false;
		pathfinder.MaxFalldownHeight = 0f;
		pathfinder.ClimbLimit = 1f;
		pathfinder.MapStartPosition = new Vector2 (0f, 0f);
		pathfinder.MapEndPosition = new Vector2 (mapWidth, mapHeight);
		pathfinder.CreateMapWithTiles (modTiles);
	}

	/// <summary>
	/// A duplicate id is ignored, and the first GameObject stays registered.
	/// </summary>
	public void RegisterEntity(Entity entity){
		if(!dictMapEntityId.ContainsKey(entity.entityId))
			dictMapEntityId.Add (entity.entityId, entity.gameObject);
	}
	/// <summary>
	/// pos is local to the current floor: z becomes the row, offset by the start row, and x becomes
	/// the column. With start row 48, pos (3.7, 0, 5.2) gives row 53, column 3.
	/// </summary>
	public void CreateEntity(string entityName, Vector3 pos, Vector3 direction){
		Entity entity = thePool.CreateEntity (entityName);
		entity.Init ((int)pos.z + GetCurrentDungeonStartRow(), (int)pos.x);
		entity.beginMoveDirection= direction;
	}
	public void CreatePlayerEntity(){
		playerEntity = thePool.CreatePlayerEntityFromPool ();
		Vector3 startPoint = GetPlayerEntityStartPoint ();
		playerEntity.Init ((int)startPoint.z + GetCurrentDungeonStartRow(), (int)startPoint.x);
	}
	public Vector3 GetPlayerEntityStartPoint(){
		DungeonData dungeonData = GetCurrentDungeonData ();
		return new Vector3 (dungeonData.enter.x, 0f, dungeonData.enter.y);
	}
	public void DestroyPlayerEntity(){
		if(dictMapEntityId.ContainsKey(playerEntity.entityId))
			dictMapEntityId.Remove (playerEntity.entityId);
		thePool.ReturnPlayerEntityToPool (playerEntity);
	}
	public void CreateEnemyEntity(){
		StartCoroutine (TryToCreateEnemyEntity ());
	}
	/// <summary>
	/// Makes up to 20 attempts, one per frame, on random cells of the current floor. A cell is
	/// accepted only if it is ground and lies before the exit row; if every attempt fails, no enemy
	/// spawns.
	/// </summary>
	IEnumerator TryToCreateEnemyEntity(){
		int exitRow = (int)(GetCurrentDungeonData ().exit.y + GetCurrentDungeonStartRow());
		bool isCreated = false;
		int numTry = 0;
		int maxTries = 20;
		while (!isCreated && numTry < maxTries) {
			int row = Random.Range (0 + GetCurrentDungeonStartRow(), mapHeight + GetCurrentDungeonStartRow());
			int column = Random.Range (0, mapWidth);
			if (GetModTilesId(row, column) == ModTile.MODTILE_GROUND && row < exitRow) {
				EnemyEntity enemy = thePool.CreateEnemyEntityFromPool ((int)GetCurrentDungeonData ().dungeonType);
				enemy.Init (row, column);
				listEnemyEntity.Add (enemy);
				isCreated = true;
			}
			numTry++;
			yield return null;
		}
	}
	public void DestroyEnemyEntity(EnemyEntity enemy){
		if(dictMapEntityId.ContainsKey(enemy.entityId))
			dictMapEntityId.Remove (enemy.entityId);
		listEnemyEntity.Remove (enemy);
		thePool.ReturnEnemyEntityToPool (enemy);
	}
	/// <summary>
	/// An unknown id is ignored, and a null obj sends the message with no argument.
	/// </summary>
	public void SendMessageToEntityId(int recieverId, string funcString, object obj = null){
		if (dictMapEntityId.ContainsKey(recieverId)) {
			GameObject entityGo = dictMapEntityId [recieverId];
			if (obj != null) {
				entityGo.SendMessage (funcString, obj);
			} else {
				entityGo.SendMessage (funcString);
			}
		}
	}
	public GameObject GetEntityGoFromEntityId(int entityId){
		GameObject entityGo = null;
		if (dictMapEntityId.ContainsKey(entityId)) {
			entityGo = dictMapEntityId[entityId];
		}
		return entityGo;
	}

	/// <summary>
	/// Walls, pillars and pricker traps block movement. An exit row past the floor's first row,
	/// reached while holding a key, spends the key and opens the gate, yet this call still returns
	/// false; only a later check passes.
	/// </summary>
	public bool IsPassable(int row, int col, bool hasKey){
		bool isPassable =  GetModTilesId (row, col) == ModTile.MODTILE_GROUND
			|| GetModTilesId (row, col) == ModTile.MODTILE_ENTER
			|| GetModTilesId (row, col) == ModTile.MODTILE_TRAP_FIREGRID
			|| GetModTilesId (row, col) == ModTile.MODTILE_ITEM_COIN
			|| GetModTilesId (row, col) == ModTile.MODTILE_ITEM_SWORD
			|| GetModTilesId (row, col) == ModTile.MODTILE_ITEM_KEY
			|| GetModTilesId (row, col) == ModTile.MODTILE_ITEM_GEM
			|| GetModTilesId (row, col) == ModTile.MODTILE_EMPTY;
		if (GetModTilesId (row, col) == ModTile.MODTILE_EXIT && isExitGateOpen) {
			isPassable = true;
		} else if(GetModTilesId (row, col) == ModTile.MODTILE_EXIT && hasKey && row  > GetCurrentDungeonStartRow ()){
			Singleton<UserManager>.Instance.SetKey (false);
			GetExitGate ().Open ();
			isExitGateOpen = true;
			isPassable = false;
		}
		return isPassable;
	}
		
	/// <summary>
	/// Forcing the flag on makes CloseExitGate advance instead of returning early.
	/// </summary>
	public void NextDungeon(){
		isExitGateOpen = true;
		CloseExitGate ();
		Singleton<UserManager>.Instance.SetKey (false);
	}
	/// <summary>
	/// Clearing the flag limits each opened gate to a single advance.
	/// </summary>
	public void CloseExitGate(){
		if (!isExitGateOpen)
			return;
		isExitGateOpen = false;
		GetExitGate ().Close ();
		// Marks the cell one row before the exit as a wall, which IsPassable treats as blocked, so the
		// finished floor cannot be re-entered.
		SetModTilesId ((int)GetCurrentDungeonData ().exit.y - 1 + GetCurrentDungeonStartRow(), (int)GetCurrentDungeonData ().exit.x, ModTile.MODTILE_WALL);
		// Before the increment, passDungeonCount is the creation index of the floor being left, so
		// a match means the bonus floor is now behind.
		if (passDungeonCount == lastBonusDungeonCount) {
			Singleton<WidgetManager>.Instance.HideBonusRoom ();
		}
		passDungeonCount++;
		currentDungeonIndex++;
		currentDungeonIndex = mod (currentDungeonIndex, listDungeonData.Count);
		DungeonData dungeonData = listDungeonData[currentDungeonIndex];
		CreatePathfinder (dungeonData.modTiles);
		CreateEnviParticle ();

		//resetEnemy
		foreach (EnemyEntity enemy in listEnemyEntity)		
			enemy.Dead (false);
		// The first passed floor gets one enemy, passes 2 to 4 get two, and from 5 onward three.
		if (passDungeonCount >= 5) {
			CreateEnemyEntity ();
			CreateEnemyEntity ();
			CreateEnemyEntity ();
		} else if (passDungeonCount > 1) {
			CreateEnemyEntity ();
			CreateEnemyEntity ();
		} else {
			CreateEnemyEntity ();
		}
		// GenerateDungeon built three floors, so nothing is added after the first pass. From the
		// second pass on, each advance builds one floor ahead and moves the plane forward by
		// mapHeight.
		if (passDungeonCount > 1) {
			CreateDungeon (GetPreviousCreateDungeonData ().startRow + mapHeight, GetPreviousCreateDungeonData ().exit);
			planeUnderDungeonGo.transform.position = new Vector3 (planeUnderDungeonGo.transform.position.x, planeUnderDungeonGo.transform.position.y, planeUnderDungeonGo.transform.position.z + mapHeight);
		}

		// Here a match means the new current floor is the bonus floor.
		if (passDungeonCount == lastBonusDungeonCount) {
			isBonusDungeon = true;
			Singleton<WidgetManager>.Instance.ShowBonusRoom ();
			Singleton<UserManager>.Instance.ResetBonusPoint ();
		} else {
			isBonusDungeon = false;
		}
	}
	#endregion

	/// <summary>
	/// Gives mod(-1, 3) = 2 where -1 % 3 is -1. An m of 0, as with an empty listDungeonData, throws
	/// DivideByZeroException.
	/// </summary>
	private int mod(int x, int m){
		return (x % m + m) % m;
	}
}
