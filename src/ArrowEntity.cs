/*
 * A straight-line mover: enabling it resets speed to 6, direction to zero and turns its weapon on,
 * and starting idle copies beginMoveDirection into moveDirection. Every other hook does nothing.
 */
using UnityEngine;

/// <summary>
/// Line entity.
/// สำหรับ entity ใดๆ ที่เคลื่อนที่เป็นเส้นตรง และเคลื่อนที่ไปเรื่อยๆ
/// เช่น ลูกศร
/// </summary>
public class ArrowEntity : Entity {

	public ArrowEntity () : base(){
	}
		
	public override void OnEnableProcess ()
	{
		moveSpeed = 6f;
		moveDirection = Vector3.zero;
		entityModTileType = (int)EntityModTileType.ArrowEntity;
		hasWeapon = true;
	}
	public override void OnInitProcess ()
	{			
	}
	public override void OnStartIdleProcess ()
	{
		// DungeonManager.CreateEntity assigns beginMoveDirection after calling Init; until this
		// copy runs, the direction stays as OnEnableProcess left it.
		moveDirection = beginMoveDirection;
	}
	public override void OnUpdateIdleProcess ()
	{			
	}
	public override void OnMoved (int movedModTileId)
	{			
	}
	public override void OnTakeDamage (Vector3 damagePos)
	{
	}	
	public override void OnTrapped (Trap trap)
	{
	}
	public override void DestroyEntity ()
	{
	}
	public override void ReviveEntity ()
	{
	}
}
