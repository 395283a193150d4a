/*
 * Caches references to the world manager's player, time, system config and sub-managers, plus the
 * logic manager, so other code can reach them through static properties. The copies are taken only
 * in init, so the properties hold default values before it runs and do not follow later
 * reassignments on the managers.
 */
using UnityEngine;

public static class GameWorld
{
	private static GameWorldManager _world;

	private static Player _player;

	private static GameWorldManager.GameTime _time;

	private static GameWorldManager.SystemConfig _system;

	private static GameSceneManager _sceneManager;

	private static GameCharacterManager _characterManager;

	private static GameEventManager _eventManager;

	private static GameLogic.LogicManager _logic;

	public static Player Player
	{
		get
		{
			return GameWorld._player;
		}
	}

	public static GameWorldManager.GameTime Time
	{
		get
		{
			return GameWorld._time;
		}
	}

	public static GameWorldManager.SystemConfig System
	{
		get
		{
			return GameWorld._system;
		}
	}

	public static GameLogic.LogicManager Logic
	{
		get
		{
			return GameWorld._logic;
		}
	}

	/// <summary>
	/// Call once both singleton instances exist, because a null GameWorldManager.instance makes the
	/// read of its player throw.
	/// </summary>
	public static void init()
	{
		GameWorld._world = GameWorldManager.instance;
		GameWorld._player = GameWorld._world.player;
		GameWorld._time = GameWorld._world.gameTime;
		GameWorld._system = GameWorld._world.system;
		GameWorld._characterManager = GameWorld._world.characterManager;
		GameWorld._sceneManager = GameWorld._world.sceneManager;
		GameWorld._eventManager = GameWorld._world.eventManager;
		GameWorld._logic = GameLogic.LogicManager.instance;
	}
}
