/*
 * Builds a 10x10 int grid, indexed [x, z], where 1 marks room or corridor tiles and 0 the rest.
 * CreateDungeon runs fixed steps: it places rooms, slides each toward (1,1) until it would touch
 * another, sorts them by center distance from the origin, carves a corridor between each
 * consecutive pair, and fills the room rectangles. listRoom and dungeonTiles are shared by every
 * step and rebuilt on each call.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class SimpleDungeonGenerator : Singleton<SimpleDungeonGenerator> {

	private List<SimpleRoom> listRoom;
	int[,] dungeonTiles;

	private int dungeonMaxX = 10;
	private int dungeonMaxZ = 10;

	private int roomMaxW = 10;
	private int roomMaxL = 10;
	private int roomMinW = 8;
	private int roomMinL = 8;

	private int corridorMaxX = 3;
	private int corridorMaxZ = 12;

	public int GetDungeonMaxX() {return dungeonMaxX;}
	public int GetDungeonMaxZ() {return dungeonMaxZ;}

	public int[,] CreateDungeon () {
		
		dungeonTiles = new int[dungeonMaxX, dungeonMaxZ];

		for (int i = 0; i < dungeonMaxX; i++) {
			for (int j = 0; j < dungeonMaxZ; j++) {
				dungeonTiles[i,j] = 0;
			}
		}
					
		GenerateRoom();

		SquashRooms();

		SortRooms();

		GenerateCorridors();

		CreateRooms();

		return dungeonTiles;
	}

	private void GenerateRoom () {

		listRoom = new List<SimpleRoom>();

		int count = 0;
		
		// Only one room slot is tried. A colliding candidate retries the same slot up to ten
		// times, but the first candidate never collides because listRoom is still empty.
		for (int i = 0; i < 1; i++) {
			
			int x = Random.Range(1, dungeonMaxX-roomMaxW);
			int z = Random.Range(1, dungeonMaxZ-roomMaxL);
			// Integer Random.Range excludes its max, so w and l come out as 8 or 9 and end up as 7
			// or 8 after the decrement below.
			int w = Random.Range(roomMinW, roomMaxW);
			int l = Random.Range(roomMinL, roomMaxL);
			SimpleRoom newRoom = new SimpleRoom(x,z,w,l);
				
			if (DoesCollide(newRoom)) {
				if(count<10) {count++; i--; }
			}
			else {
				if (count<10) {
					newRoom.w--; 
					newRoom.l--;
					listRoom.Add(newRoom); 
				}
				count = 0;
			}
		}
	}
	
	/// <summary>
	/// Rooms collide when their spans overlap or touch, so they need one empty tile between them.
	/// For example, x=1 with w=3 covers tiles 1 to 3: a room at x=4 collides because 4&gt;=4, while
	/// one at x=5 does not. ignore skips the room's own index.
	/// </summary>
	private bool DoesCollide (SimpleRoom room, int ignore = -1) {
	
		for (int i = 0; i < listRoom.Count; i++) {
			
			if (i == ignore) {continue;}
			
			SimpleRoom checkRoom = listRoom[i];

			if (room.x + room.w >= checkRoom.x && room.x <= checkRoom.x + checkRoom.w
			    &&
				room.z + room.l >= checkRoom.z && room.z <= checkRoom.z + checkRoom.l) {
					return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Each of the 20 passes steps every room diagonally toward (1,1) one tile at a time. A step
	/// that causes a collision is undone and stops that room's slide.
	/// </summary>
	private void SquashRooms () {
		
		for (int i = 0; i < 20; i++) {
			
			for (int j = 0; j < listRoom.Count; j++) {
				
				SimpleRoom room = listRoom[j];
				
				while (true) {
					
					int oldX = room.x;
					int oldZ = room.z;
					
					if (room.x > 1) {room.x--;}
					if (room.z > 1) {room.z--;}
                    
					// Reaching (1,1) ends the slide before the collision test runs.
					if (room.x == 1 && room.z == 1) {break;}
					if (DoesCollide(room, j) == true) {
						
						room.x = oldX;
						room.z = oldZ;
						break;
					}
                        
				}
			}
		}
	}

	/// <summary>
	/// Returns the room whose integer center is nearest by Manhattan distance, or null if there is
	/// no other room. Centers (5,5) and (2,9) are 3+4=7 apart, and on a tie the earlier room is
	/// kept.
	/// </summary>
	private SimpleRoom FindClosestRoom (SimpleRoom room) {
			
		int x = room.x + room.w/2;
		int z = room.z + room.l/2;
			
			
		SimpleRoom result = null;
		int distance = 1000;
			
		for (int k = 0; k < listRoom.Count; k++) {
			SimpleRoom check = listRoom[k];
				
			if (check == room) {continue;}
				
			int checkX = check.x + check.w/2;
			int checkZ = check.z + check.l/2;
				
			int curDistance = Mathf.Abs(x - checkX) + Mathf.Abs(z - checkZ);
				
			if (curDistance < distance) {
				distance = curDistance;
				result = check;
			}
		}
			
		return result;
	}

	private void SortRooms () {
		// Orders rooms by their center's squared distance from the origin, so corridors chain the
		// rooms nearest (0,0) first.
		listRoom = listRoom.OrderBy(room => room.center.sqrMagnitude).ToList();
	}

	private void GenerateCorridors () {

		for (int i = 0; i < listRoom.Count - 1; i++) {
			
			SimpleRoom from = listRoom[i];
			SimpleRoom to = listRoom[i+1];
					
			// Random tiles inside each room, since the max bounds are exclusive.
			int x1 = Random.Range(from.x, from.x + from.w);
			int z1 = Random.Range(from.z, from.z + from.l);
			
			int x2 = Random.Range(to.x, to.x + to.w);
			int z2 = Random.Range(to.z, to.z + to.l);
				
			// Walks from the point in 'to' toward the point in 'from', first along x and then
			// along z, marking each new tile. From (5,1) to (2,3) it marks (4,1), (3,1), (2,1),
			// (2,2), (2,3). The starting tile lies inside a room, and CreateRooms fills it.
			while (x2 != x1 || z2 != z1) {

				if (x2 != x1) {

					if (x2 > x1) {x2--;}
					else {x2++;}

				} else if (z2 != z1) {

					if (z2 > z1) {z2--;}
					else {z2++;}
				}

				dungeonTiles[x2,z2] = 1;
			}
		}
	}

	void CreateRooms () {

		for (int i = 0; i < listRoom.Count; i++) {
			SimpleRoom room = listRoom[i];

			// Fills tiles x to x+w-1 and z to z+l-1. This writes the same 1 as the corridors, so
			// running after them changes no tiles.
			for (int x = room.x; x < room.x + room.w; x++) {
				for (int z = room.z; z < room.z + room.l; z++) {
					dungeonTiles[x,z] = 1;
				}
			}
		}
	}
	
}

/// <summary>
/// center is computed once in the constructor and is not updated when x, z, w or l change later.
/// </summary>
public class SimpleRoom {
	public int x;
	public int z;
	public int w;
	public int l;

	public Vector3 center;
	
	public SimpleRoom(int x, int z, int w, int l) {

		this.x = x;
		this.z = z;
		this.w = w;
		this.l = l;

		int centerX = x + w/2;
		int centerZ = z + l/2;
		center = new Vector3(centerX, 0, centerZ);
	}	
}
