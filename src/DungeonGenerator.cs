/*
 * Builds one tile-grid section of the dungeon inside a DungeonData and then hands it to
 * DungeonBuilder. Each Start method takes over the grid, containers and exit gate of the given
 * DungeonData. It lays out floor, records the enter and exit, carves a road from the enter down to
 * row 0 when a previous exit is given and a road from the exit up to the top row, then scatters
 * the key, obstacles and pickups. The floor comes from a quad tree of rooms and corridors, from a
 * text map in Resources, or from a fixed bonus strip. Placement draws from listTileData, the room
 * and corridor cells captured by CreateTileDataList, so that list must be rebuilt after the layout
 * and before any placement. BuildGameObject and GenerateGameObjects then turn tile ids into pooled
 * objects, offset by startRow along world z.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Generate the dungeon.
/// - create a QuadTree,
/// - generate rooms at the leaf nodes of the QuadTree,
/// - carve out corridors; connect the rooms together with corridors,
/// - populate the rooms.
/// </summary>
public class DungeonGenerator : Singleton<DungeonGenerator>
{
    /// <summary>
    /// Tile ids stored in Tile.id. Text maps use the same integers, because StringToTileArray's
    /// values are copied straight into tiles.
    /// </summary>
    private const int TILE_EMPTY = 0;
    private const int TILE_ROOM = 1;
    private const int TILE_WALL = 2;
    private const int TILE_CORRIDOR = 3;
    private const int TILE_ENTER = 4;
    private const int TILE_EXIT = 5;
    private const int TILE_PRICKER = 6;
    private const int TILE_FIRE_GRID = 7;
    private const int TILE_PILLAR = 8;
    private const int TILE_COIN = 9;
    private const int TILE_SWORD = 10;
    private const int TILE_KEY = 11;
    private const int TILE_GEM = 12;
    private const int TILE_FALL_GROUND = 13;
    private const int TILE_FIRE_PILLAR = 14;
    private const int TILE_FALL_COIN = 16;

    // Inspector
    public DungeonBuilder dungeonBuilder;
    /// <summary>
    /// tiles is indexed [row, col], with MAP_HEIGHT rows and MAP_WIDTH columns. The quad tree root
    /// box is centred at half the map size, with half extents of half the map size.
    /// </summary>
    public int MAP_WIDTH = 128;
    public int MAP_HEIGHT = 128;
    /// <summary>
    /// Full room sizes in tiles. GenerateRoom halves them to bound the half extents it draws, and
    /// keeps ROOM_WALL_BORDER tiles between a room and the edge of its leaf.
    /// </summary>
    public int ROOM_MAX_SIZE = 24;
    public int ROOM_MIN_SIZE = 4;
    public int ROOM_WALL_BORDER = 1;
    /// <summary>
    /// When false, GenerateRoom redraws any room whose width-to-height ratio lies outside
    /// 1/ROOM_MAX_RATIO to ROOM_MAX_RATIO.
    /// </summary>
    public bool ROOM_UGLY_ENABLED = true;
    public float ROOM_MAX_RATIO = 5;
    public int MAX_DEPTH = 10;
    public int CHANCE_STOP = 5;
    public int SLICE_TRIES = 10;
    /// <summary>
    /// Thickness of each leg carved by DigCorridor(int, int, int, int), growing toward higher
    /// columns on the vertical leg and toward higher rows on the horizontal leg.
    /// </summary>
    public int CORRIDOR_WIDTH = 2;
    /// <summary>
    /// Offset of this section along world z. Spawned traps and items are initialised at z = row +
    /// startRow, and containerRooms is moved to z = startRow after building.
    /// </summary>
    public int startRow = 0;
    /// <summary>
    /// Replaced by a time-based value in StartGenerateFirstDungeon, StartGenerateBonusDungeon and
    /// StartGenerateDungeon, and passed to QuadTree.GenerateQuadTree.
    /// </summary>
    public int seed = -1;
    /// <summary>
    /// Parent of the section. Traps, items and fall grounds are parented directly here, while
    /// static pieces go into a child container.
    /// </summary>
    public GameObject containerRooms;
    /// <summary>
    /// Prefab instantiated as the parent of each container of static tile pieces.
    /// </summary>
    public GameObject meshCombiner;

    // Public
    public Tile[,] tiles;
    /// <summary>
    /// Cell positions with x as column and y as row. The road to the previous section starts at
    /// enter, and the road to the next section starts just above exit.
    /// </summary>
    public XY enter;
    public XY exit;
    /// <summary>
    /// Exit of the previous section. When null, no road to the previous section is carved. Only its
    /// x is read, because that road always ends at row 0.
    /// </summary>
    public XY lastExit;
    /// <summary>
    /// First existing floor or wall cell that the road to the previous section runs into. It is
    /// copied to DungeonData.bottomPoint.
    /// </summary>
    public XY bottomPoint;
    /// <summary>
    /// Replaced by the list from DungeonData in each Start method, so containers added by
    /// BuildGameObject and GenerateGameObjects end up in that DungeonData.
    /// </summary>
    public List<GameObject> listMeshCombineGo = new List<GameObject>();

    // Privates
    DungeonData _dungeonData;
    /// <summary>
    /// Candidate cells for placement. CreateTileDataList refills it with every room and corridor
    /// cell. Each placement removes the entry it uses so that the entry is not drawn again.
    /// </summary>
    private List<TileData> listTileData = new List<TileData>();

    // World
    public QuadTree quadTree;
    /// <summary>
    /// Filled in depth-first leaf order by GenerateRooms. GenerateEnter uses the last room and
    /// GenerateExit uses the first.
    /// </summary>
    public List<Room> rooms;

    // Test
    Texture2D dungeonTexture;

    /// <summary>
    /// Taken from DungeonData in each Start method. The build methods store the spawned exit's
    /// ExitGate on DungeonData rather than here.
    /// </summary>
    public ExitGate exitGate;

    /// <summary>
    /// Level used by GetMaxOfObstacle to scale obstacle and pickup counts. It is 0 for the first
    /// section and 10 for text-map sections; otherwise it comes from the caller.
    /// </summary>
    int currentLv = 0;

    /// <summary>
    /// Source of map names for StartGenerateDungeonFromText, each loaded from Resources/TextAssets.
    /// </summary>
    public DungeonMapSet dungeonMapSet;

    public DungeonGenerator()
    {
        
    }

    /// <summary>
    /// Allocates a fresh MAP_HEIGHT by MAP_WIDTH grid of empty tiles, plus an empty quad tree and
    /// room list. The Start methods take their grid from the DungeonData they receive instead.
    /// </summary>
    public void InitDungeon()
    {
        tiles = new Tile[MAP_HEIGHT, MAP_WIDTH];
        for (int row = 0; row < MAP_HEIGHT; row++)
        {
            for (int col = 0; col < MAP_WIDTH; col++)
            {
                tiles[row, col] = new Tile(TILE_EMPTY);
            }
        }

        quadTree = new QuadTree(new AABB(new XY((float)MAP_WIDTH / 2, (float)MAP_HEIGHT / 2), new XY((float)MAP_WIDTH / 2 , (float)MAP_HEIGHT / 2)));
        rooms = new List<Room>();
    }

    /// <summary>
    /// Builds the opening section. Columns 0 to 10 from row 12 upward come from the "0_Map" text
    /// map, the enter and exit are fixed, and exactly two coins and one sword are placed when draws
    /// allow.
    /// </summary>
    public void StartGenerateFirstDungeon(DungeonData dungeonData, int startRow, XY lastExit = null)
    {
        // _dungeonData must be set before the road and build steps, because they write bottomPoint
        // and exitGate into it.
        this._dungeonData = dungeonData;
        dungeonData.ResetTiles(MAP_HEIGHT, MAP_WIDTH);
        currentLv = 0;
        this.lastExit = lastExit;

        quadTree = new QuadTree(new AABB(new XY((float)MAP_WIDTH / 2, (float)MAP_HEIGHT / 2), new XY((float)MAP_WIDTH / 2, (float)MAP_HEIGHT / 2)));
        rooms = new List<Room>();

        this.containerRooms = dungeonData.dungeonContainer;
        // tiles is the DungeonData's own grid after ResetTiles, so every later write lands in the
        // data that BuildDungeon receives.
        this.tiles = dungeonData.tiles;
        dungeonData.startRow = startRow;
        this.startRow = dungeonData.startRow;
        this.listMeshCombineGo = dungeonData.listMeshCombineGo;
        this.exitGate = dungeonData.exitGate;
        // Seed the random number generator.
        seed = System.DateTime.Now.Millisecond * 1000 +
               System.DateTime.Now.Minute * 100;
        // Millisecond is 0 to 999 and Minute is 0 to 59. For example, 250 ms at minute 7 gives
        // 250000 + 700 = 250700, so two runs in the same millisecond of the same minute share a
        // seed.
        UnityEngine.Random.seed = seed;

        
        // Needs MAP_HEIGHT above 12 and MAP_WIDTH of at least 11. Each cell set to room here is
        // replaced by the map id in the next loop.
        for (int row = 12; row < MAP_HEIGHT; row++)
        {
            for (int col = 0; col < 11; col++)
            {
                tiles[row, col] = new Tile(TILE_ROOM);
            }
        }

        // The map must have at least MAP_HEIGHT rows and 11 columns, or indexing arrayTile throws.
        // Map rows below 12 are never read.
        string textMap = LoadTextFile("0_Map");
        int[,] arrayTile = StringToTileArray(textMap);
        for (int row = 12; row < MAP_HEIGHT; row++)
        {
            for (int col = 0; col < 11; col++)
            {
                int tileId = arrayTile[row, col];
                tiles[row, col] = new Tile(tileId);
            }
        }

        // Taken before the enter and exit are written, so those cells stay listed if they were
        // floor. That is one reason each placement rechecks the live id before using an entry.
        CreateTileDataList();

        // Enter, Exit
        enter = new XY(5, 16);
        dungeonData.enter = enter;
        // The grid is indexed [row, col], so the enter at x 5, y 16 is tiles[16, 5].
        tiles[16, 5].id = TILE_ENTER;

        // The exit sits at column 2, row 23, between walls at columns 1 and 3. The row above is
        // cleared here, but GenerateRoadToNextDungeon later repaints columns 1 to 3 of that row as
        // corridor and column 4 as empty.
        exit = new XY(2, 23);
        dungeonData.exit = exit;
        tiles[(int)exit.y, (int)exit.x].id = TILE_EXIT;
        tiles[(int)exit.y, (int)exit.x - 1].id = TILE_WALL;
        tiles[(int)exit.y, (int)exit.x + 1].id = TILE_WALL;
        if (exit.y + 1 < MAP_HEIGHT)
        {
            tiles[(int)exit.y + 1, (int)exit.x - 1].id = TILE_EMPTY;
            tiles[(int)exit.y + 1, (int)exit.x].id = TILE_EMPTY;
            tiles[(int)exit.y + 1, (int)exit.x + 1].id = TILE_EMPTY;
        }

        // Reads enter, so the enter must be set first. It carves only when lastExit is non-null.
        GenerateRoadToPreviousDungeon();
        
        // Reads exit, so it must follow the exit placement. It overwrites everything in its three
        // columns from row 24 upward.
        GenerateRoadToNextDungeon();

        // The key runs before the coins and swords, which turn room cells into items and would
        // otherwise shrink the key's choices.
        GenerateKey();

        // Fixed count of two. A run of ten draws in a row that land on non-floor cells ends it
        // early.
        GenerateFirstDungeonCoins();

        GenerateFirstDungeonSwords();

        // Build Dungeon
        dungeonBuilder.BuildDungeon(dungeonData);

    }

    /// <summary>
    /// Builds a section from a map chosen at random from dungeonMapSet.listMapSet. The enter and
    /// exit are read from the ids 4 and 5 in that map. currentLv is fixed at 10 and the seed is not
    /// reset, while the quad tree and rooms are left as they were.
    /// </summary>
    public void StartGenerateDungeonFromText(DungeonData dungeonData, int startRow, XY lastExit = null)
    {
        this._dungeonData = dungeonData;
        dungeonData.ResetTiles(MAP_HEIGHT, MAP_WIDTH);
        currentLv = 10;
        this.lastExit = lastExit;

        this.containerRooms = dungeonData.dungeonContainer;
        this.tiles = dungeonData.tiles;
        dungeonData.startRow = startRow;
        this.startRow = dungeonData.startRow;
        this.listMeshCombineGo = dungeonData.listMeshCombineGo;
        this.exitGate = dungeonData.exitGate;
        this.bottomPoint = null;

        // The integer Random.Range excludes its maximum, so every index from 0 to Count-1 can be
        // picked.
        string mapName = dungeonMapSet.listMapSet[UnityEngine.Random.Range(0, dungeonMapSet.listMapSet.Count)];
        string textMap = LoadTextFile(mapName);
        int[,] arrayTile = StringToTileArray(textMap);
        // Copies the whole map, which must be at least MAP_HEIGHT by MAP_WIDTH. If id 4 or 5
        // occurs more than once, the last one in row-then-column order sets enter or exit.
        for (int row = 0; row < MAP_HEIGHT; row++)
        {
            for (int col = 0; col < MAP_WIDTH; col++)
            {
                int tileId = arrayTile[row, col];
                if (tileId == TILE_ENTER)
                {
                    enter = new XY(col, row);
                    dungeonData.enter = enter;
                }else if (tileId == TILE_EXIT)
                {
                    exit = new XY(col, row);
                    dungeonData.exit = exit;
                }
                tiles[row, col] = new Tile(tileId);
            }
        }


        CreateTileDataList();

        // Enter, Exit
        tiles[(int)exit.y, (int)exit.x].id = TILE_EXIT;
        // The exit must not be in column 0 or in the last column, because both of its neighbours
        // are written.
        tiles[(int)exit.y, (int)exit.x-1].id = TILE_WALL;
        tiles[(int)exit.y, (int)exit.x+1].id = TILE_WALL;
        if (exit.y+1 < MAP_HEIGHT)
        {
            tiles[(int)exit.y + 1, (int)exit.x - 1].id = TILE_EMPTY;
            tiles[(int)exit.y + 1, (int)exit.x].id = TILE_EMPTY;
            tiles[(int)exit.y + 1, (int)exit.x + 1].id = TILE_EMPTY;
        }

        GenerateRoadToPreviousDungeon();

        GenerateRoadToNextDungeon();

        GenerateKey();

        GenerateFirstDungeonCoins();

        GenerateFirstDungeonSwords();

        // Build Dungeon
        dungeonBuilder.BuildDungeon(dungeonData);
    }

    /// <summary>
    /// Parses a map whose first line is the width, whose second line is the height, and where each
    /// following line is a row of space-separated ids. For example, "3\n2\n1 1 2\n0 3 1" gives a 2
    /// by 3 array with arrayTile[1, 1] = 3.
    /// </summary>
    private int[,] StringToTileArray(string input)
    {
        int mapWidth = 0;
        int mapHeight = 0;
        // Splitting on both \n and \r and dropping empty entries also handles \r\n endings. Each
        // character splits, and the empty piece between them is removed.
        string[] splitArray = input.Split(new string[] { "\n", "\r", "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        // With fewer than two lines, indexing splitArray[1] throws. A header value that is not an
        // integer is left at 0 by TryParse, giving an array with no room for rows.
        if (splitArray[0].Length > 0 && splitArray[1].Length > 0)
        {
            int.TryParse(splitArray[0], out mapWidth);
            int.TryParse(splitArray[1], out mapHeight);
        }

        int[,] arrayTile = new int[mapHeight, mapWidth];

        int row = 0;
        int col = 0;
        int startIndex = 2;
        // The same non-empty lines as the header read, so a blank or last empty line is no row. The
        // first two lines, which are the header, are skipped.
        foreach (string item in splitArray)
        {
            if (startIndex > 0)
            {
                startIndex--;
                continue;
            }

            col = 0;
            // Values must be separated by single spaces. An extra space yields an empty piece,
            // which int.Parse rejects with a FormatException. More values or rows than the header
            // states throw IndexOutOfRangeException.
            foreach (string tileStr in item.Trim().Split(' '))
            {
                arrayTile[row, col] = int.Parse(tileStr.Trim());
                col++;
            }

            row++;
        }

        return arrayTile;
    }

    /// <summary>
    /// Loads Resources/TextAssets/&lt;mapName&gt; as a TextAsset. If no such asset exists,
    /// Resources.Load returns null and reading text throws.
    /// </summary>
    private string LoadTextFile(string mapName)
    {
        TextAsset text = Resources.Load("TextAssets/" + mapName, typeof(TextAsset)) as TextAsset;

        return text.text;
    }

    /// <summary>
    /// Builds a five-column bonus strip. Rows 1 and MAP_HEIGHT-2 are solid floor and all other rows
    /// are fall ground. Walls run along columns 0 and 4 and across rows 0 and 23, and falling coins
    /// scale with currentLv.
    /// </summary>
    public void StartGenerateBonusDungeon(DungeonData dungeonData, int currentLv, int startRow, XY lastExit = null)
    {
        this._dungeonData = dungeonData;
        dungeonData.ResetTiles(MAP_HEIGHT, MAP_WIDTH);
        this.currentLv = currentLv;
        this.lastExit = lastExit;

        quadTree = new QuadTree(new AABB(new XY((float)MAP_WIDTH / 2, (float)MAP_HEIGHT / 2), new XY((float)MAP_WIDTH / 2, (float)MAP_HEIGHT / 2)));
        rooms = new List<Room>();

        this.containerRooms = dungeonData.dungeonContainer;
        this.tiles = dungeonData.tiles;
        dungeonData.startRow = startRow;
        this.startRow = dungeonData.startRow;
        this.listMeshCombineGo = dungeonData.listMeshCombineGo;
        this.exitGate = dungeonData.exitGate;
        this.bottomPoint = null;
        // Seed the random number generator.
        seed = System.DateTime.Now.Millisecond * 1000 +
               System.DateTime.Now.Minute * 100;
        UnityEngine.Random.seed = seed;

        // Only columns 0 to 4 are written here.
        for (int row = 0; row < MAP_HEIGHT; row++)
        {
            for (int col = 0; col < 5; col++)
            {
                if (row == 1 || row == MAP_HEIGHT - 2)
                {
                    tiles[row, col] = new Tile(TILE_ROOM);
                }
                else
                {
                    tiles[row, col] = new Tile(TILE_FALL_GROUND);
                }
            }
        }

        // The exit later replaces column 2 of the row 23 wall, leaving the gate between walls at
        // columns 1 and 3.
        for (int i = 0; i < 5; i++)
        {
            tiles[0, i] = new Tile(TILE_WALL);
            tiles[23, i] = new Tile(TILE_WALL);
        }

        // The column walls run the full height and override the floor rows at columns 0 and 4, so
        // only columns 1 to 3 of rows 1 and MAP_HEIGHT-2 remain room.
        for (int j = 0; j < MAP_HEIGHT; j++)
        {
            tiles[j, 0] = new Tile(TILE_WALL);
            tiles[j, 4] = new Tile(TILE_WALL);
        }

        // Only room and corridor cells are listed, which here are columns 1 to 3 of the two floor
        // rows. GenerateKey draws from this list, while GenerateBonusDungeonCoins samples the grid
        // directly.
        CreateTileDataList();

        // Enter, Exit
        enter = new XY(2, 2);
        dungeonData.enter = enter;
        // The enter replaces a fall-ground cell at row 2, column 2.
        tiles[2, 2].id = TILE_ENTER;

        exit = new XY(2, 23);
        dungeonData.exit = exit;
        tiles[(int)exit.y, (int)exit.x].id = TILE_EXIT;
        tiles[(int)exit.y, (int)exit.x - 1].id = TILE_WALL;
        tiles[(int)exit.y, (int)exit.x + 1].id = TILE_WALL;
        if (exit.y + 1 < MAP_HEIGHT)
        {
            tiles[(int)exit.y + 1, (int)exit.x - 1].id = TILE_EMPTY;
            tiles[(int)exit.y + 1, (int)exit.x].id = TILE_EMPTY;
            tiles[(int)exit.y + 1, (int)exit.x + 1].id = TILE_EMPTY;
        }

        GenerateRoadToPreviousDungeon();

        GenerateRoadToNextDungeon();

        GenerateKey();

        // Count is currentLv + 10, capped at 40, for any currentLv above 0, and zero at level 0.
        // For example, level 3 allows 13 coins.
        GenerateBonusDungeonCoins();

        

        // Build Dungeon
        dungeonBuilder.BuildDungeon(dungeonData);
    }

    /// <summary>
    /// Procedural section built in this order: quad tree, rooms at its leaves, corridors, walls,
    /// tile snapshot, enter and exit, obstacles, roads, key, fall grounds, then pickups. Obstacle
    /// and pickup counts come from GetMaxOfObstacle with this currentLv.
    /// </summary>
    public void StartGenerateDungeon(DungeonData dungeonData, int currentLv, int startRow, XY lastExit = null)
    {
        this._dungeonData = dungeonData;
        dungeonData.ResetTiles(MAP_HEIGHT, MAP_WIDTH);
        this.currentLv = currentLv;
        this.lastExit = lastExit;

        quadTree = new QuadTree(new AABB(new XY((float)MAP_WIDTH / 2, (float)MAP_HEIGHT / 2), new XY((float)MAP_WIDTH / 2, (float)MAP_HEIGHT / 2)));
        rooms = new List<Room>();

        this.containerRooms = dungeonData.dungeonContainer;
        this.tiles = dungeonData.tiles;
        dungeonData.startRow = startRow;
        this.startRow = dungeonData.startRow;
        this.listMeshCombineGo = dungeonData.listMeshCombineGo;
        this.exitGate = dungeonData.exitGate;
        this.bottomPoint = null;

        // Seed the random number generator.
        seed = System.DateTime.Now.Millisecond * 1000 +
               System.DateTime.Now.Minute * 100;
        UnityEngine.Random.seed = seed;

        // The quad tree receives the same time-based seed that was just given to
        // UnityEngine.Random.
        GenerateQuadTree(ref this.quadTree);

        // Rooms must exist before the quad tree carves corridors. Walls come after both, so they
        // wrap all the floor.
        GenerateRooms(ref this.rooms, this.quadTree);

        GenerateCorridors();

        GenerateWalls();

        // Taken after the walls, so only room and corridor cells are candidates. GenerateExit then
        // writes walls and empties over some listed cells, which is why every placement rechecks
        // the live id.
        CreateTileDataList();

        // Enter, Exit
        GenerateEnter(ref dungeonData.enter);

        // rooms[0] is the first leaf visited and receives the exit, while the enter came from the
        // last leaf.
        GenerateExit(ref dungeonData.exit);

        GeneratePrickers();

        GenerateFireGrid();

        // Pillars, fire pillars, holes and fall grounds each require HasBlockTileAdjunction to be
        // false. Each of them is itself a blocking id, so every one placed later stays at least a
        // tile away from those placed earlier and from empty space.
        GeneratePillar();

        GenerateFirePillar();

        GenerateHoles();

        // Both roads run after the obstacles and set corridor over every cell they cross,
        // including any obstacle already on their path.
        GenerateRoadToPreviousDungeon();

        GenerateRoadToNextDungeon();

        GenerateKey();

        GenerateFallGrounds();

        GenerateCoins();

        GenerateSwords();

        // Build Dungeon
        dungeonBuilder.BuildDungeon(dungeonData);
    }

    /// <summary>
    /// Subdivision is done by the quad tree itself, seeded with the current seed.
    /// </summary>
    private void GenerateQuadTree(ref QuadTree _quadTree)
    {
        _quadTree.GenerateQuadTree(seed);
    }

    /// <summary>
    /// Visits the tree depth first in north-west, north-east, south-west, south-east order and adds
    /// one room for each leaf. The rooms list therefore follows that leaf order.
    /// </summary>
    public void GenerateRooms(ref List<Room> _rooms, QuadTree _quadTree)
    {

        if (_quadTree.northWest == null &&
            _quadTree.northEast == null &&
            _quadTree.southWest == null &&
            _quadTree.southEast == null)
        {
            _rooms.Add(GenerateRoom(_quadTree));
        }
        else
        {
            if (_quadTree.northWest != null)
            {
                GenerateRooms(ref _rooms, _quadTree.northWest);
            }
            if (_quadTree.northEast != null)
            {
                GenerateRooms(ref _rooms, _quadTree.northEast);
            }
            if (_quadTree.southWest != null)
            {
                GenerateRooms(ref _rooms, _quadTree.southWest);
            }
            if (_quadTree.southEast != null)
            {
                GenerateRooms(ref _rooms, _quadTree.southEast);
            }
        }
    }

    public Room GenerateRoom(QuadTree _quadTree)
    {
        // Find the room's center.
        XY point = new XY();
        // The centre keeps half the minimum size plus the border clear of each leaf edge. For
        // example, a leaf spanning 0 to 32 with border 1 and minimum size 4 allows x from 3 to 29.
        point.x = UnityEngine.Random.Range(ROOM_WALL_BORDER + _quadTree.boundary.Left() + (float)ROOM_MIN_SIZE / 2,
                                           _quadTree.boundary.Right() - (float)ROOM_MIN_SIZE / 2 - ROOM_WALL_BORDER);
        point.y = UnityEngine.Random.Range(ROOM_WALL_BORDER + _quadTree.boundary.Bottom() + (float)ROOM_MIN_SIZE / 2,
                                           _quadTree.boundary.Top() - (float)ROOM_MIN_SIZE / 2 - ROOM_WALL_BORDER);

        // Find the half size.
        XY size = new XY();
        // Each half extent is limited by the nearer leaf edge less the border, then by half of
        // ROOM_MAX_SIZE. For example, x = 10 in a 0 to 32 leaf gives right 21 and left 9, so 9;
        // with ROOM_MAX_SIZE 24 the cap of 12 does not apply.
        float halfWidth = _quadTree.boundary.Right() - point.x - ROOM_WALL_BORDER;
        float left = point.x - _quadTree.boundary.Left() - ROOM_WALL_BORDER;
        if (left < halfWidth) halfWidth = left;
        if (halfWidth > (float)ROOM_MAX_SIZE / 2) halfWidth = (float)ROOM_MAX_SIZE / 2;

        float halfHeight = _quadTree.boundary.Top() - point.y - ROOM_WALL_BORDER;
        float bottom = point.y - _quadTree.boundary.Bottom() - ROOM_WALL_BORDER;
        if (bottom < halfHeight) halfHeight = bottom;
        if (halfHeight > (float)ROOM_MAX_SIZE / 2) halfHeight = (float)ROOM_MAX_SIZE / 2;

        // Each half extent is drawn between half the minimum size and that limit. For example,
        // halfWidth 9 with ROOM_MIN_SIZE 4 gives size.x from 2 to 9.
        size.x = UnityEngine.Random.Range((float)ROOM_MIN_SIZE / 2, halfWidth);
        size.y = UnityEngine.Random.Range((float)ROOM_MIN_SIZE / 2, halfHeight);

        if (!ROOM_UGLY_ENABLED)
        {
            // Check if the room is hideous.
            float ratio = size.x / size.y;

            // With ROOM_MAX_RATIO 5, half extents of 10 by 1.5 give a ratio of 6.67 and cause a
            // redraw. The redraw starts again from a new centre and recurses until a shape passes.
            if (ratio > ROOM_MAX_RATIO || ratio < 1 / ROOM_MAX_RATIO)
            {
                return GenerateRoom(_quadTree);
            }
        }

        AABB boundary = new AABB(point, size);
        // The AABB's tile bounds are used with one taken off the top and right. DigRoom swaps
        // reversed bounds and digs nothing if any bound falls outside the grid.
        DigRoom(boundary.BottomTile(), boundary.LeftTile(), boundary.TopTile() - 1, boundary.RightTile() - 1);

        return new Room(boundary, _quadTree);
    }

    private void GenerateCorridors()
    {
        quadTree.GenerateCorridors();
    }

    /// <summary>
    /// Rebuilds the candidate list from scratch in row-major order from the current grid. Entries
    /// keep the id they had at this moment, but placement code reads the live tile instead.
    /// </summary>
    private void CreateTileDataList()
    {
        listTileData = new List<TileData>();
        for (int row = 0; row < MAP_HEIGHT; row++)
        {
            for (int col = 0; col < MAP_WIDTH; col++)
            {
                if (tiles[row, col].id == TILE_ROOM || tiles[row, col].id == TILE_CORRIDOR)
                {
                    TileData data = new TileData(tiles[row, col].id, row, col);
                    listTileData.Add(data);
                }
            }
        }
    }

    /// <summary>
    /// Truncates the centre of the last room to a cell. For example, a centre of (10.7, 20.2) gives
    /// column 10, row 20. At least one room must exist.
    /// </summary>
    private void GenerateEnter(ref XY aEnter)
    {
        Room room = rooms[rooms.Count - 1];
        enter = new XY((int)room.boundary.center.x, (int)room.boundary.center.y);
        aEnter = enter;
        tiles[(int)aEnter.y, (int)aEnter.x].id = TILE_ENTER;
    }

    /// <summary>
    /// Walks from the enter, first along the row to lastExit's column and then down that column to
    /// row 0, turning each cell it steps on into corridor.
    /// </summary>
    private void GenerateRoadToPreviousDungeon()
    {
        if (lastExit != null)
        {
            int exitRow = 0;
            int exitCol = (int)lastExit.x;
            int nextPathRow = (int)enter.y;
            int nextPathCol = (int)enter.x;

            // For example, enter at column 5, row 16 with lastExit.x 2 steps through columns 4, 3
            // and 2 on row 16, then rows 15 down to 0 in column 2.
            while (nextPathRow != exitRow || nextPathCol != exitCol)
            {
                if (nextPathCol != exitCol)
                {
                    if (nextPathCol > exitCol)
                    {
                        nextPathCol -= 1;
                    }
                    else
                    {
                        nextPathCol += 1;
                    }
                }
                else if (nextPathRow != exitRow)
                {
                    if (nextPathRow > exitRow)
                    {
                        nextPathRow -= 1;
                    }
                    else
                    {
                        nextPathRow += 1;
                    }
                }

                // The first corridor, room or wall cell hit is kept as bottomPoint. Once
                // bottomPoint is set it is not replaced, and StartGenerateFirstDungeon does not
                // clear it beforehand.
                if (tiles[nextPathRow, nextPathCol].id == TILE_CORRIDOR || 
                    tiles[nextPathRow, nextPathCol].id == TILE_ROOM ||
                    tiles[nextPathRow, nextPathCol].id == TILE_WALL)
                {
                    if (bottomPoint == null)
                    {
                        bottomPoint = new XY(nextPathCol, nextPathRow);
                    }
                }

                // Each step moves before writing, so the enter cell itself keeps its id. Every
                // later cell, including row 0 in lastExit's column, becomes corridor regardless of
                // what it was.
                tiles[nextPathRow, nextPathCol].id = TILE_CORRIDOR;
            }
            _dungeonData.bottomPoint = bottomPoint;
        }
    }

    private void GenerateExit(ref XY aExit)
    {
        Room room = rooms[0];
        // Places the exit two columns right of the first room's top-left corner, on that corner's
        // row. Walls go on both sides, and the cells of the row above are cleared until the road
        // to the next section repaints them.
        exit = new XY((int)room.boundary.TopLeft().x + 2, (int)room.boundary.TopLeft().y);
        aExit = exit;
        tiles[(int)exit.y, (int)exit.x].id = TILE_EXIT;
        tiles[(int)exit.y, (int)exit.x - 1].id = TILE_WALL;
        tiles[(int)exit.y, (int)exit.x + 1].id = TILE_WALL;
        if (exit.y + 1 < MAP_HEIGHT)
        {
            tiles[(int)exit.y + 1, (int)exit.x - 1].id = TILE_EMPTY;
            tiles[(int)exit.y + 1, (int)exit.x].id = TILE_EMPTY;
            tiles[(int)exit.y + 1, (int)exit.x + 1].id = TILE_EMPTY;
        }
    }

    /// <summary>
    /// Paints a three-wide corridor from the row above the exit to the top row at columns exit.x-1
    /// to exit.x+1, and clears column exit.x+2 beside it. exit.x must lie between 1 and
    /// MAP_WIDTH-3.
    /// </summary>
    private void GenerateRoadToNextDungeon()
    {
        for (int path = (int)exit.y + 1; path < MAP_HEIGHT; path++)
        {
            tiles[path, (int)exit.x - 1].id = TILE_CORRIDOR;
            tiles[path, (int)exit.x].id = TILE_CORRIDOR;
            tiles[path, (int)exit.x + 1].id = TILE_CORRIDOR;
            tiles[path, (int)exit.x + 2].id = TILE_EMPTY;
        }
    }

    /// <summary>
    /// Returns 0 until currentLv reaches requireLv. After that it returns the levels past
    /// requireLv-1 plus maxAtFirstLv, capped at maxThatNeverOver. For example, requireLv 4,
    /// maxAtFirstLv 2, cap 6 and currentLv 5 gives 2 + 2 = 4.
    /// </summary>
    private int GetMaxOfObstacle(int requireLv, int maxAtFirstLv, int maxThatNeverOver)
    {
        int addLevel = Mathf.Max(0, currentLv - (requireLv-1));
        int maxOfObstacle = 0;
        if (addLevel > 0)
        {
            maxOfObstacle = addLevel + maxAtFirstLv;
        }
        return Mathf.Min(maxOfObstacle, maxThatNeverOver);
    }

    /// <summary>
    /// Shared placement loop. It draws a random listed cell, accepts it only if the live id still
    /// qualifies, and resets the miss counter on success. It stops at the target count or after ten
    /// misses in a row. Level 1 with 3 at first and a cap of 8 gives 4 prickers at currentLv 1.
    /// </summary>
    private void GeneratePrickers()
    {
        int level = 1;
        int maxAtFirstLv = 3;
        int maxThatNeverOver = 8;
        int maxOfObstacle = GetMaxOfObstacle(level, maxAtFirstLv, maxThatNeverOver);

        int generatedObstacle = 0;
        int continueCount = 0;
        int breakCount = 10;
        while (continueCount < breakCount && 
               generatedObstacle < maxOfObstacle)
        {
            // On an empty list, Random.Range(0, 0) returns 0 and the indexing throws.
            int index = UnityEngine.Random.Range(0, listTileData.Count);
            TileData tileData = listTileData[index];
            int row = tileData.row;
            int col = tileData.col;
            if (tiles[row, col].id == TILE_CORRIDOR ||
                tiles[row, col].id == TILE_ROOM)
            {
                // A cell whose next row up holds the exit is rejected, so no trap sits directly in
                // front of the gate.
                if (!HasExitTileAbove(row, col))
                {
                    // Only accepted entries are removed. Rejected entries stay in the list, can be
                    // drawn again, and each rejection counts toward the ten-miss limit.
                    listTileData.RemoveAt(index);
                    tiles[row, col].id = TILE_PRICKER;
                    generatedObstacle++;
                    continueCount = 0;
                    continue;
                }
            }
            continueCount++;
        }
    }

    /// <summary>
    /// Same loop as the prickers but starting at level 4. For example, currentLv 6 gives 3 + 2 = 5
    /// fire grids, under the cap of 6.
    /// </summary>
    private void GenerateFireGrid()
    {
        int level = 4;
        int maxAtFirstLv = 2;
        int maxThatNeverOver = 6;
        int maxOfObstacle = GetMaxOfObstacle(level, maxAtFirstLv, maxThatNeverOver);

        int generatedObstacle = 0;
        int continueCount = 0;
        int breakCount = 10;
        while (continueCount < breakCount &&
               generatedObstacle < maxOfObstacle)
        {
            int index = UnityEngine.Random.Range(0, listTileData.Count);
            TileData tileData = listTileData[index];
            int row = tileData.row;
            int col = tileData.col;
            if (tiles[row, col].id == TILE_CORRIDOR ||
                tiles[row, col].id == TILE_ROOM)
            {
                if (!HasExitTileAbove(row, col))
                {
                    listTileData.RemoveAt(index);
                    tiles[row, col].id = TILE_FIRE_GRID;
                    generatedObstacle++;
                    continueCount = 0;
                    continue;
                }
            }
            continueCount++;
        }
    }

    /// <summary>
    /// Accepts room cells only, and only when HasBlockTileAdjunction is false. Level 1 with 2 at
    /// first and a cap of 4 gives 3 pillars at currentLv 1 and 4 from level 2 on.
    /// </summary>
    private void GeneratePillar()
    {
        int level = 1;
        int maxAtFirstLv = 2;
        int maxThatNeverOver = 4;
        int maxOfObstacle = GetMaxOfObstacle(level, maxAtFirstLv, maxThatNeverOver);

        int generatedObstacle = 0;
        int continueCount = 0;
        int breakCount = 10;
        while (continueCount < breakCount &&
               generatedObstacle < maxOfObstacle)
        {
            int index = UnityEngine.Random.Range(0, listTileData.Count);
            TileData tileData = listTileData[index];
            int row = tileData.row;
            int col = tileData.col;
            if (tiles[row, col].id == TILE_ROOM &&
                !HasBlockTileAdjunction(row, col))
            {
                listTileData.RemoveAt(index);
                tiles[row, col].id = TILE_PILLAR;
                generatedObstacle++;
                continueCount = 0;
                continue;
            }

            continueCount++;
        }
    }

    /// <summary>
    /// Same rule and counts as pillars. Because pillars are already placed and count as blocking,
    /// fire pillars keep clear of them.
    /// </summary>
    private void GenerateFirePillar()
    {
        int level = 1;
        int maxAtFirstLv = 2;
        int maxThatNeverOver = 4;
        int maxOfObstacle = GetMaxOfObstacle(level, maxAtFirstLv, maxThatNeverOver);

        int generatedObstacle = 0;
        int continueCount = 0;
        int breakCount = 10;
        while (continueCount < breakCount &&
               generatedObstacle < maxOfObstacle)
        {
            int index = UnityEngine.Random.Range(0, listTileData.Count);
            TileData tileData = listTileData[index];
            int row = tileData.row;
            int col = tileData.col;
            if (tiles[row, col].id == TILE_ROOM &&
                !HasBlockTileAdjunction(row, col))
            {
                listTileData.RemoveAt(index);
                tiles[row, col].id = TILE_FIRE_PILLAR;
                generatedObstacle++;
                continueCount = 0;
                continue;
            }

            continueCount++;
        }
    }

    /// <summary>
    /// Fixed at two coins, on any room or corridor cell, with no trap or adjacency check.
    /// </summary>
    private void GenerateFirstDungeonCoins()
    {
        int maxOfObstacle = 2;

        int generatedObstacle = 0;
        int continueCount = 0;
        int breakCount = 10;
        while (continueCount < breakCount &&
               generatedObstacle < maxOfObstacle)
        {
            int index = UnityEngine.Random.Range(0, listTileData.Count);
            TileData tileData = listTileData[index];
            int row = tileData.row;
            int col = tileData.col;
            if (tiles[row, col].id == TILE_CORRIDOR ||
                tiles[row, col].id == TILE_ROOM)
            {
                listTileData.RemoveAt(index);
                tiles[row, col].id = TILE_COIN;
                generatedObstacle++;
                continueCount = 0;
                continue;
            }
            continueCount++;
        }
    }

    /// <summary>
    /// Samples the grid directly rather than listTileData. Rows run from 0 to MAP_HEIGHT-3 and
    /// columns from 0 to 4, because the integer maximum is excluded.
    /// </summary>
    private void GenerateBonusDungeonCoins()
    {
        int level = 1;
        int maxAtFirstLv = 10;
        int maxThatNeverOver = 40;
        int maxOfObstacle = GetMaxOfObstacle(level, maxAtFirstLv, maxThatNeverOver);

        int generatedObstacle = 0;
        int continueCount = 0;
        int breakCount = 10;
        while (continueCount < breakCount &&
               generatedObstacle < maxOfObstacle)
        {
            int row = UnityEngine.Random.Range(0, MAP_HEIGHT-2);
            int col = UnityEngine.Random.Range(0, 5);
            if (tiles[row, col].id == TILE_ROOM ||
                tiles[row, col].id == TILE_FALL_GROUND)
            {
                // A converted cell is no longer room or fall ground, so it cannot be chosen twice.
                tiles[row, col].id = TILE_FALL_COIN;
                generatedObstacle++;
                continueCount = 0;
                continue;
            }
            continueCount++;
        }
    }

    /// <summary>
    /// The cap equals the first-level value, so any currentLv of 1 or more gives 5 coins, and level
    /// 0 gives none.
    /// </summary>
    private void GenerateCoins()
    {
        int level = 1;
        int maxAtFirstLv = 5;
        int maxThatNeverOver = 5;
        int maxOfObstacle = GetMaxOfObstacle(level, maxAtFirstLv, maxThatNeverOver);

        int generatedObstacle = 0;
        int continueCount = 0;
        int breakCount = 10;
        while (continueCount < breakCount &&
               generatedObstacle < maxOfObstacle)
        {
            int index = UnityEngine.Random.Range(0, listTileData.Count);
            TileData tileData = listTileData[index];
            int row = tileData.row;
            int col = tileData.col;
            if (tiles[row, col].id == TILE_CORRIDOR ||
                tiles[row, col].id == TILE_ROOM)
            {
                listTileData.RemoveAt(index);
                tiles[row, col].id = TILE_COIN;
                generatedObstacle++;
                continueCount = 0;
                continue;
            }
            continueCount++;
        }
    }

    /// <summary>
    /// At currentLv 1 this gives 2 gems, and from level 2 on it gives 3.
    /// </summary>
    private void GenerateGems()
    {
        int level = 1;
        int maxAtFirstLv = 1;
        int maxThatNeverOver = 3;
        int maxOfObstacle = GetMaxOfObstacle(level, maxAtFirstLv, maxThatNeverOver);

        int generatedObstacle = 0;
        int continueCount = 0;
        int breakCount = 10;
        while (continueCount < breakCount &&
               generatedObstacle < maxOfObstacle)
        {
            int index = UnityEngine.Random.Range(0, listTileData.Count);
            TileData tileData = listTileData[index];
            int row = tileData.row;
            int col = tileData.col;
            if (tiles[row, col].id == TILE_CORRIDOR ||
                tiles[row, col].id == TILE_ROOM)
            {
                listTileData.RemoveAt(index);
                tiles[row, col].id = TILE_GEM;
                generatedObstacle++;
                continueCount = 0;
                continue;
            }
            continueCount++;
        }
    }

    /// <summary>
    /// Fixed at one sword, on any room or corridor cell.
    /// </summary>
    private void GenerateFirstDungeonSwords()
    {
        int maxOfObstacle = 1;

        int generatedObstacle = 0;
        int continueCount = 0;
        int breakCount = 10;
        while (continueCount < breakCount &&
               generatedObstacle < maxOfObstacle)
        {
            int index = UnityEngine.Random.Range(0, listTileData.Count);
            TileData tileData = listTileData[index];
            int row = tileData.row;
            int col = tileData.col;
            if (tiles[row, col].id == TILE_CORRIDOR ||
                tiles[row, col].id == TILE_ROOM)
            {
                listTileData.RemoveAt(index);
                tiles[row, col].id = TILE_SWORD;
                generatedObstacle++;
                continueCount = 0;
                continue;
            }
            continueCount++;
        }
    }

    /// <summary>
    /// At currentLv 1 this gives 3 swords, at level 2 it gives 4, and from level 3 on it gives 5.
    /// </summary>
    private void GenerateSwords()
    {
        int level = 1;
        int maxAtFirstLv = 2;
        int maxThatNeverOver = 5;
        int maxOfObstacle = GetMaxOfObstacle(level, maxAtFirstLv, maxThatNeverOver);

        int generatedObstacle = 0;
        int continueCount = 0;
        int breakCount = 10;
        while (continueCount < breakCount &&
               generatedObstacle < maxOfObstacle)
        {
            int index = UnityEngine.Random.Range(0, listTileData.Count);
            TileData tileData = listTileData[index];
            int row = tileData.row;
            int col = tileData.col;
            if (tiles[row, col].id == TILE_CORRIDOR ||
                tiles[row, col].id == TILE_ROOM)
            {
                listTileData.RemoveAt(index);
                tiles[row, col].id = TILE_SWORD;
                generatedObstacle++;
                continueCount = 0;
                continue;
            }
            continueCount++;
        }
    }

    /// <summary>
    /// Keeps drawing until the drawn cell is still room, with no miss limit. This relies on at
    /// least one listed cell still holding the room id.
    /// </summary>
    private void GenerateKey()
    {
        int index = UnityEngine.Random.Range(0, listTileData.Count);
        TileData tileData = listTileData[index];
        int row = tileData.row;
        int col = tileData.col;
        while (tiles[row, col].id != TILE_ROOM)
        {
            index = UnityEngine.Random.Range(0, listTileData.Count);
            tileData = listTileData[index];
            row = tileData.row;
            col = tileData.col;
        }


        listTileData.RemoveAt(index);
        tiles[row, col].id = TILE_KEY;
    }

    /// <summary>
    /// Turns listed room or corridor cells into empty space. A listed cell already made a wall, for
    /// example by GenerateExit, also qualifies. Nothing is made at currentLv 1; level 2 gives 1 + 2
    /// = 3, up to 8.
    /// </summary>
    private void GenerateHoles()
    {
        int level = 2;
        int maxAtFirstLv = 2;
        int maxThatNeverOver = 8;
        int maxOfObstacle = GetMaxOfObstacle(level, maxAtFirstLv, maxThatNeverOver);

        int generatedObstacle = 0;
        int continueCount = 0;
        int breakCount = 10;
        while (continueCount < breakCount &&
               generatedObstacle < maxOfObstacle)
        {
            int index = UnityEngine.Random.Range(0, listTileData.Count);
            TileData tileData = listTileData[index];
            int row = tileData.row;
            int col = tileData.col;
            if (tiles[row, col].id == TILE_CORRIDOR ||
                tiles[row, col].id == TILE_ROOM ||
                tiles[row, col].id == TILE_WALL)
            {
                if (!HasBlockTileAdjunction(row, col))
                {
                    listTileData.RemoveAt(index);
                    tiles[row, col].id = TILE_EMPTY;
                    generatedObstacle++;
                    continueCount = 0;
                    continue;
                }
            }
            continueCount++;
        }
    }

    /// <summary>
    /// Starts at level 4 with 2 at first and a cap of 8. It runs after the roads and holes, so new
    /// fall grounds keep a tile away from holes already made.
    /// </summary>
    private void GenerateFallGrounds()
    {
        int level = 4;
        int maxAtFirstLv = 2;
        int maxThatNeverOver = 8;
        int maxOfObstacle = GetMaxOfObstacle(level, maxAtFirstLv, maxThatNeverOver);

        int generatedObstacle = 0;
        int continueCount = 0;
        int breakCount = 10;
        while (continueCount < breakCount &&
               generatedObstacle < maxOfObstacle)
        {
            int index = UnityEngine.Random.Range(0, listTileData.Count);
            TileData tileData = listTileData[index];
            int row = tileData.row;
            int col = tileData.col;
            if (tiles[row, col].id == TILE_CORRIDOR ||
                tiles[row, col].id == TILE_ROOM)
            {
                if (!HasBlockTileAdjunction(row, col))
                {
                    listTileData.RemoveAt(index);
                    tiles[row, col].id = TILE_FALL_GROUND;
                    generatedObstacle++;
                    continueCount = 0;
                    continue;
                }
            }
            continueCount++;
        }
    }

    /// <summary>
    /// Higher row numbers count as up here, so the check looks at row + 1 in the same column. The
    /// top row has nothing above it.
    /// </summary>
    private bool HasExitTileAbove(int row, int col)
    {
        int nextRow = row + 1;

        if (nextRow < MAP_HEIGHT && tiles[nextRow, col].id == TILE_EXIT)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when the cell should not take a blocking obstacle. That is the case if it is near the
    /// map edge, if any cell in its 3x3 block has a blocking id, or if one of four corner patterns
    /// pairing a wall with a blocking cell is found.
    /// </summary>
    private bool HasBlockTileAdjunction(int row, int col)
    {
        bool hasTileAdjacency = false;
        int topRow = row + 1;
        int bottomRow = row - 1;
        int rightCol = col + 1;
        int leftCol = col - 1;

        // Because bottomRow <= 0 and leftCol <= 0 are tested, rows 0 and 1 and columns 0 and 1
        // count as blocked. On the high side only the last row and column do.
        if (topRow >= MAP_HEIGHT || bottomRow <= 0 || leftCol <= 0 || rightCol >= MAP_WIDTH)
        {
            hasTileAdjacency = true;
        }
        else
        {
            // Any blocking id anywhere in the 3x3 block, including the cell itself, counts.
            bool hasTileTop = IsBlockTile(topRow, col) || IsBlockTile(topRow, leftCol) || IsBlockTile(topRow, rightCol);

            bool hasTileMid = IsBlockTile(row, col) || IsBlockTile(row, leftCol) || IsBlockTile(row, rightCol);

            bool hasTileBottom = IsBlockTile(bottomRow, col) || IsBlockTile(bottomRow, leftCol) || IsBlockTile(bottomRow, rightCol);

            // Each corner check pairs a wall at one corner of the 3x3 block with a blocking id at
            // another corner of the same block.
            bool hasBottomLeftTShape = IsWallTile(bottomRow, leftCol) && IsBlockTile(bottomRow, rightCol);

            bool hasTopLeftTShape = IsWallTile(topRow, leftCol) && IsBlockTile(topRow, rightCol);

            bool hasBottomRightTShape = IsWallTile(topRow, rightCol) && IsBlockTile(bottomRow, rightCol);

            bool hasTopRightTShape = IsWallTile(topRow, leftCol) && IsBlockTile(bottomRow, leftCol);

            hasTileAdjacency = hasTileTop || hasTileMid || hasTileBottom || hasBottomLeftTShape || hasTopLeftTShape || hasBottomRightTShape || hasTopRightTShape;
        }

        return hasTileAdjacency;
    }

    /// <summary>
    /// Blocking ids are empty, exit, fall ground, pillar and fire pillar. Walls are not included
    /// and are only tested through the corner checks.
    /// </summary>
    private bool IsBlockTile(int row, int col)
    {
        if (tiles[row, col].id == TILE_EMPTY ||
                    tiles[row, col].id == TILE_EXIT ||
                    tiles[row, col].id == TILE_FALL_GROUND ||
                    tiles[row, col].id == TILE_PILLAR ||
            tiles[row, col].id == TILE_FIRE_PILLAR)
        {
            return true;
        }
        return false;
    }

    private bool IsWallTile(int row, int col)
    {
        if (tiles[row, col].id == TILE_WALL)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Every non-floor cell with a room or corridor neighbour directly above, below, left or right
    /// becomes a wall. For example, an empty cell whose left neighbour is a corridor gets a wall,
    /// but one touching floor only diagonally does not.
    /// </summary>
    public void GenerateWalls()
    {
        for (int row = 0; row < MAP_HEIGHT; row++)
        {
            for (int col = 0; col < MAP_WIDTH; col++)
            {
                bool addWall = false;

                // Passable means room or corridor only. Running before the enter, exit and items
                // exist keeps every floor cell counted.
                if (IsPassable(row, col))
                {
                    continue;
                }

                if (row > 0 && IsPassable(row - 1, col))
                {
                    addWall = true;
                }

                if (row < MAP_HEIGHT - 1 && IsPassable(row + 1, col))
                {
                    addWall = true;
                }

                if (col > 0 && IsPassable(row, col - 1))
                {
                    addWall = true;
                }

                if (col < MAP_WIDTH - 1 && IsPassable(row, col + 1))
                {
                    addWall = true;
                }

                if (addWall)
                {
                    SetWall(row, col);
                }
            }
        }
    }

    /// <summary>
    /// Coroutine that spawns a pooled object for each cell of the whole grid. Static pieces go into
    /// one new container, while traps, items and fall grounds go directly under containerRooms and
    /// are initialised at their world position.
    /// </summary>
    public IEnumerator BuildGameObject()
    {
        string corridorPoolName = "TileRoom";
        // Values run from 0 to 99, so 71 to 99, or 29 out of 100 draws, switch corridor floors to
        // the bridge pool.
        int chance = UnityEngine.Random.Range(0, 100);
        if (chance > 70)
        {
            corridorPoolName = "TileBridge";
        }

        // New empty container parented to containerRooms and recorded in listMeshCombineGo. It is
        // moved under a mesh combiner once every cell is done.
        GameObject container = new GameObject();
        container.transform.parent = containerRooms.transform;
        listMeshCombineGo.Add(container);

        string roomPoolName = "TileRoom";
        for (int row = 0; row < MAP_HEIGHT; row++)
        {
            for (int col = 0; col < MAP_WIDTH; col++)
            {
                int tileId = tiles[row, col].id;
                if (tileId == TILE_ROOM)
                {
                    ThePool.CreateTileObject(roomPoolName, row, col, container.transform);
                }
                else if (tileId == TILE_CORRIDOR)
                {
                    ThePool.CreateTileObject(corridorPoolName, row, col, container.transform);
                }
                else if (tileId == TILE_WALL)
                {
                    ThePool.CreateTileObject("TileWall", row, col, container.transform);
                }
                else if (tileId == TILE_ENTER)
                {
                    ThePool.CreateTileObject("TileEnter", row, col, container.transform);
                    // The enter cell gets both its marker and a floor piece from the corridor
                    // pool.
                    ThePool.CreateTileObject(corridorPoolName, row, col, container.transform);
                }
                else if (tileId == TILE_EXIT)
                {
                    GameObject go = ThePool.CreateTileObject("TileExit", row, col, container.transform);
                    // The spawned gate is stored on the DungeonData so that the section's exit can
                    // be reached from it.
                    _dungeonData.exitGate = go.GetComponent<ExitGate>();
                }
                else if (tileId == TILE_PRICKER)
                {
                    GameObject go = ThePool.CreateTileObject("TilePricker", row, col, containerRooms.transform);
                    Trap trap = go.GetComponent<Trap>();
                    // World z adds startRow to the row, matching where containerRooms is moved at
                    // the end.
                    trap.Init(new Vector3(col, 0, row + startRow));
                }
                else if (tileId == TILE_FIRE_GRID)
                {
                    GameObject go = ThePool.CreateTileObject("TileFireGrid", row, col, containerRooms.transform);
                    Trap trap = go.GetComponent<Trap>();
                    trap.Init(new Vector3(col, 0, row + startRow));
                }
                else if (tileId == TILE_PILLAR)
                {
                    ThePool.CreateTileObject("TilePillar", row, col, container.transform);
                }
                else if (tileId == TILE_FIRE_PILLAR)
                {
                    ThePool.CreateTileObject("TileFirePillar", row, col, container.transform);
                }
                else if (tileId == TILE_COIN)
                {
                    ThePool.CreateTileObject(corridorPoolName, row, col, container.transform);
                    GameObject go = ThePool.CreateTileObject("TileCoin", row, col, containerRooms.transform);
                    Item item = go.GetComponent<Item>();
                    item.Init(new Vector3(col, 0, row + startRow));
                }
                else if (tileId == TILE_FALL_COIN)
                {
                    // A falling coin is spawned as both a fall-ground floor and a coin on the same
                    // cell.
                    GameObject floor = ThePool.CreateTileObject("TileFallGround", row, col, containerRooms.transform);
                    FallGround fallGround = floor.GetComponent<FallGround>();
                    fallGround.Init(new Vector3(col, 0, row + startRow));

                    GameObject go = ThePool.CreateTileObject("TileCoin", row, col, containerRooms.transform);
                    Item item = go.GetComponent<Item>();
                    item.Init(new Vector3(col, 0, row + startRow));
                }
                else if (tileId == TILE_GEM)
                {
                    ThePool.CreateTileObject(corridorPoolName, row, col, container.transform);
                    GameObject go = ThePool.CreateTileObject("TileGem", row, col, containerRooms.transform);
                    Item item = go.GetComponent<Item>();
                    item.Init(new Vector3(col, 0, row + startRow));
                }
                else if (tileId == TILE_SWORD)
                {
                    ThePool.CreateTileObject(corridorPoolName, row, col, container.transform);
                    GameObject go = ThePool.CreateTileObject("TileSword", row, col, containerRooms.transform);
                    Item item = go.GetComponent<Item>();
                    item.Init(new Vector3(col, 0, row + startRow));
                }
                else if (tileId == TILE_KEY)
                {
                    ThePool.CreateTileObject(corridorPoolName, row, col, container.transform);
                    GameObject go = ThePool.CreateTileObject("TileKey", row, col, containerRooms.transform);
                    Item item = go.GetComponent<Item>();
                    item.Init(new Vector3(col, 0, row + startRow));
                }
                else if (tileId == TILE_FALL_GROUND)
                {
                    GameObject go = ThePool.CreateTileObject("TileFallGround", row, col, containerRooms.transform);
                    FallGround fallGround = go.GetComponent<FallGround>();
                    fallGround.Init(new Vector3(col, 0, row + startRow));
                }
                // Yields once per cell, including empty ones, so a 128 by 128 grid takes 16384
                // frames.
                yield return null;
            }
        }

        // After every cell is spawned, the container is moved under a fresh combiner instance
        // placed at the origin of containerRooms.
        GameObject combiner = GameObject.Instantiate(meshCombiner);
        combiner.transform.parent = containerRooms.transform;
        combiner.transform.localPosition = Vector3.zero;

        container.transform.parent = combiner.transform;
        container.transform.localPosition = Vector3.zero;

        PostProcessGenerateGameObjects();
        // Moving containerRooms to z = startRow shifts the static pieces into place.
        containerRooms.transform.position = new Vector3(0, 0, startRow);
    }

    /// <summary>
    /// Spawns pieces one quad tree leaf at a time. Each leaf gets its own combiner container and
    /// its own bridge-or-room roll for corridor floors, and covers the leaf's tile bounds with one
    /// taken off the top and right.
    /// </summary>
    private void GenerateGameObjects(QuadTree _quadtree)
    {
        if (!_quadtree.HasChildren())
        {
            string corridorPoolName = "TileRoom";
            int chance = UnityEngine.Random.Range(0, 100);
            if (chance > 70)
            {
                corridorPoolName = "TileBridge";
            }

            GameObject container = GameObject.Instantiate(meshCombiner);
            container.transform.parent = containerRooms.transform;
            container.transform.localPosition = Vector3.zero;
            listMeshCombineGo.Add(container);

            // Créer une pièce
            for (int row = _quadtree.boundary.BottomTile(); row <= _quadtree.boundary.TopTile() - 1; row++)
            {
                for (int col = _quadtree.boundary.LeftTile(); col <= _quadtree.boundary.RightTile() - 1; col++)
                {
                    int tileId = tiles[row, col].id;
                    if (tileId == TILE_ROOM)
                    {
                        ThePool.CreateTileObject("TileRoom", row, col, container.transform);
                    }
                    else if (tileId == TILE_CORRIDOR)
                    {
                        ThePool.CreateTileObject(corridorPoolName, row, col, container.transform);
                    }
                    else if (tileId == TILE_WALL)
                    {
                        ThePool.CreateTileObject("TileWall", row, col, container.transform);
                    }
                    else if (tileId == TILE_ENTER)
                    {
                        ThePool.CreateTileObject("TileEnter", row, col, container.transform);
                        ThePool.CreateTileObject(corridorPoolName, row, col, container.transform);
                    }
                    else if (tileId == TILE_EXIT)
                    {
                        GameObject go = ThePool.CreateTileObject("TileExit", row, col, container.transform);
                        _dungeonData.exitGate = go.GetComponent<ExitGate>();
                    }
                    else if (tileId == TILE_PRICKER)
                    {
                        GameObject go = ThePool.CreateTileObject("TilePricker", row, col, containerRooms.transform);
                        Trap trap = go.GetComponent<Trap>();
                        trap.Init(new Vector3(col, 0, row + startRow));
                    }
                    else if (tileId == TILE_FIRE_GRID)
                    {
                        GameObject go = ThePool.CreateTileObject("TileFireGrid", row, col, containerRooms.transform);
                        Trap trap = go.GetComponent<Trap>();
                        trap.Init(new Vector3(col, 0, row + startRow));
                    }
                    else if (tileId == TILE_PILLAR)
                    {
                        ThePool.CreateTileObject("TilePillar", row, col, container.transform);
                    }
                    else if (tileId == TILE_FIRE_PILLAR)
                    {
                        ThePool.CreateTileObject("TileFirePillar", row, col, container.transform);
                    }
                    else if (tileId == TILE_COIN)
                    {
                        ThePool.CreateTileObject(corridorPoolName, row, col, container.transform);
                        GameObject go = ThePool.CreateTileObject("TileCoin", row, col, containerRooms.transform);
                        Item item = go.GetComponent<Item>();
                        item.Init(new Vector3(col, 0, row + startRow));
                    }
                    else if (tileId == TILE_FALL_COIN)
                    {
                        GameObject floor = ThePool.CreateTileObject("TileFallGround", row, col, containerRooms.transform);
                        FallGround fallGround = floor.GetComponent<FallGround>();
                        fallGround.Init(new Vector3(col, 0, row + startRow));

                        GameObject go = ThePool.CreateTileObject("TileCoin", row, col, containerRooms.transform);
                        Item item = go.GetComponent<Item>();
                        item.Init(new Vector3(col, 0, row + startRow));
                    }
                    else if (tileId == TILE_GEM)
                    {
                        ThePool.CreateTileObject(corridorPoolName, row, col, container.transform);
                        GameObject go = ThePool.CreateTileObject("TileGem", row, col, containerRooms.transform);
                        Item item = go.GetComponent<Item>();
                        item.Init(new Vector3(col, 0, row + startRow));
                    }
                    else if (tileId == TILE_SWORD)
                    {
                        ThePool.CreateTileObject(corridorPoolName, row, col, container.transform);
                        GameObject go = ThePool.CreateTileObject("TileSword", row, col, containerRooms.transform);
                        Item item = go.GetComponent<Item>();
                        item.Init(new Vector3(col, 0, row + startRow));
                    }
                    else if (tileId == TILE_KEY)
                    {
                        ThePool.CreateTileObject(corridorPoolName, row, col, container.transform);
                        GameObject go = ThePool.CreateTileObject("TileKey", row, col, containerRooms.transform);
                        Item item = go.GetComponent<Item>();
                        item.Init(new Vector3(col, 0, row + startRow));
                    }
                    else if (tileId == TILE_FALL_GROUND)
                    {
                        GameObject go = ThePool.CreateTileObject("TileFallGround", row, col, containerRooms.transform);
                        FallGround fallGround = go.GetComponent<FallGround>();
                        fallGround.Init(new Vector3(col, 0, row + startRow));
                    }
                }
            }
        }
        else
        {
            GenerateGameObjects(_quadtree.northWest);
            GenerateGameObjects(_quadtree.northEast);
            GenerateGameObjects(_quadtree.southWest);
            GenerateGameObjects(_quadtree.southEast);
        }
    }

    /// <summary>
    /// Writes walls again on both sides of the exit cell in the grid.
    /// </summary>
    private void PostProcessGenerateGameObjects()
    {
        tiles[(int)exit.y, (int)exit.x - 1].id = TILE_WALL;
        tiles[(int)exit.y, (int)exit.x + 1].id = TILE_WALL;
    }

    /// <summary>
    /// Draw a tile map of the dungeon.
    /// </summary> 
    private void PaintDungeonTexture(ref Texture2D t)
    {
        // Pixel (x, y) is (column, row). Only empty, room, corridor and wall are painted; cells
        // with any other id keep the texture's existing pixel.
        for (int col = 0; col < MAP_WIDTH; col++)
        {
            for (int row = 0; row < MAP_HEIGHT; row++)
            {
                switch (tiles[row, col].id)
                {
                    case TILE_EMPTY:
                        t.SetPixel(col, row, Color.black);
                        break;

                    case TILE_ROOM:
                        t.SetPixel(col, row, Color.white);
                        break;

                    case TILE_CORRIDOR:
                        t.SetPixel(col, row, Color.grey);
                        break;

                    case TILE_WALL:
                        t.SetPixel(col, row, Color.blue);
                        break;
                }
            }
        }
    }

    private Texture2D DungeonToTexture()
    {
        // Point filtering and clamping keep each tile a sharp square. Apply uploads the pixels set
        // by PaintDungeonTexture.
        Texture2D map = new Texture2D(MAP_WIDTH, MAP_HEIGHT, TextureFormat.ARGB32, false);

        PaintDungeonTexture(ref map);

        map.filterMode = FilterMode.Point;
        map.wrapMode = TextureWrapMode.Clamp;
        map.Apply();
        return map;
    }

    public bool IsEmpty(int row, int col)
    {
        return (tiles[row, col].id == TILE_EMPTY);
    }

    /// <summary>
    /// Only room and corridor count as passable. Enter, exit, traps, items and walls do not.
    /// </summary>
    public bool IsPassable(int row, int col)
    {
        return (tiles[row, col].id == TILE_ROOM || tiles[row, col].id == TILE_CORRIDOR);
    }

    /// <summary>
    /// x is the column and y is the row, each truncated toward zero by the int cast.
    /// </summary>
    public bool IsPassable(XY xy)
    {
        return IsPassable((int)xy.y, (int)xy.x);
    }

    public void SetWall(int row, int col)
    {
        tiles[row, col].id = TILE_WALL;
    }

    /// <summary>
    /// Used when generating rooms. 
    /// </summary> 
    public void DigRoom(int row_bottom, int col_left, int row_top, int col_right)
    {
        // Bounds are inclusive. Reversed pairs are swapped first, then the call returns without
        // digging if any bound is outside the grid, so a room partly off the map is not dug at
        // all.
        if (row_top < row_bottom)
        {
            int tempRow = row_top;
            row_top = row_bottom;
            row_bottom = tempRow;
        }
        if (col_right < col_left)
        {
            int tempCol = col_right;
            col_right = col_left;
            col_left = tempCol;
        }
        if (row_top > MAP_HEIGHT - 1) return;
        if (row_bottom < 0) return;
        if (col_right > MAP_WIDTH - 1) return;
        if (col_left < 0) return;

        for (int row = row_bottom; row <= row_top; row++)
        {
            for (int col = col_left; col <= col_right; col++)
            {
                DigRoom(row, col);
            }
        }
    }

    public void DigRoom(int row, int col)
    {
        tiles[row, col].id = TILE_ROOM;
    }

    /// <summary>
    /// Used when creating corridors between two rooms. 
    /// </summary> 
    public void DigCorridor(int row, int col)
    {
        tiles[row, col].id = TILE_ROOM;
    }

    /// <summary>
    /// Rounds both points to the nearest cell, using y for the row and x for the column. For
    /// example, (3.5, 2.4) becomes column 4, row 2.
    /// </summary>
    public void DigCorridor(XY p1, XY p2)
    {
        int row1 = Mathf.RoundToInt(p1.y);
        int row2 = Mathf.RoundToInt(p2.y);
        int col1 = Mathf.RoundToInt(p1.x);
        int col2 = Mathf.RoundToInt(p2.x);
        DigCorridor(row1, col1, row2, col2);
    }

    /// <summary>
    /// Carves an L shape: a vertical leg in columns col1 onward between row1 and row2, then a
    /// horizontal leg in rows row2 onward between col1 and col2. For example, (2, 3) to (6, 9) with
    /// width 2 digs columns 3 and 4 for rows 2 to 6, then rows 6 and 7 for columns 3 to 9.
    /// </summary>
    public void DigCorridor(int row1, int col1, int row2, int col2)
    {
        if (row1 <= row2)
        {
            for (int i = col1; i < col1 + CORRIDOR_WIDTH; i++)
                for (int row = row1; row <= row2; row++)
                    DigCorridor(row, i);
        }
        else
        {
            for (int i = col1; i < col1 + CORRIDOR_WIDTH; i++)
                for (int row = row2; row <= row1; row++)
                    DigCorridor(row, i);
        }
        if (col1 <= col2)
        {
            for (int u = row2; u < row2 + CORRIDOR_WIDTH; u++)
                for (int col = col1; col <= col2; col++)
                    DigCorridor(u, col);
        }
        else
        {
            for (int u = row2; u < row2 + CORRIDOR_WIDTH; u++)
                for (int col = col2; col <= col1; col++)
                    DigCorridor(u, col);
        }
    }

    /// <summary>
    /// Encodes the texture as PNG and writes it to Resources/Generated/&lt;filename&gt;.png under
    /// Application.dataPath, creating the file or replacing an existing one.
    /// </summary>
    public void TextureToFile(Texture2D t, string filename)
    {
        byte[] bytes = t.EncodeToPNG();
        FileStream stream = new FileStream(Application.dataPath + "/Resources/Generated/" + filename + ".png", FileMode.Create, FileAccess.ReadWrite);
        stream.Write(bytes, 0, bytes.Length);
        stream.Close();
    }
}
