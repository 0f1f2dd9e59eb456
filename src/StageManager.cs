/*
 * Singleton component with no members of its own.
 */
using UnityEngine;

public class StageManager : Singleton<StageManager> {

}
