// Stand-in for the game's own classes (its main assembly), as plain state: GameManager, GameState,
// PlayerController, PlayerRegistry, LightingManager, Loot, Item, Effect, CharacterMovementHandler,
// AudioManager and GameUI. The game itself is not rebuilt: the host sets this state. GameManager's
// Awake and Spawned run through the On.GameManager hooks, as the HookGen patch makes them do.
using System;
using System.Collections.Generic;
using Fusion;
using UnityEngine;

public class GameManager : NetworkBehaviour
{
    public static GameManager Instance;
    public static GameState State;
    public static LightingManager LightingManager;

    public static GameState.EGameState LocalGameState => State != null ? State.Current : GameState.EGameState.Pregame;

    public GameUI gameUI;
    public int _MapID;
    public bool IsFinished;
    public int Score;
    public int MaxScore;
    public TickTimer VoteTimer;
    public List<Item> spawnableItemPrefabs = new List<Item>();

    /// <summary>The game's RPC to all that starts the day/night transition; its animation is not rebuilt.</summary>
    public static void Rpc_Transition(NetworkRunner runner)
    {
    }

    private void Awake()
    {
        On.GameManager.RunAwake(this, self => Instance = self);
    }

    public override void Spawned()
    {
        On.GameManager.RunSpawned(this, self => { });
    }
}

public class GameState
{
    public enum EGameState
    {
        Pregame,
        Setup,
        SelectClassAndRole,
        PreStartRound,
        Playing,
        Meeting,
        VoteEnd,
    }

    public EGameState Current;
}

public class PlayerController : NetworkBehaviour
{
    public enum PlayerRole
    {
        None,
        Wolf,
    }

    public static PlayerController Local;

    public int Index;
    public PlayerRole Role;
    public PlayerRef Ref;
    public GameObject _targetObject;
}

public class PlayerRegistry : NetworkBehaviour
{
    public static PlayerRegistry Instance;

    public readonly List<PlayerController> Players = new List<PlayerController>();

    public static void ForEach(Action<PlayerController> action)
    {
        if (Instance == null) return;
        foreach (PlayerController player in Instance.Players.ToArray()) action(player);
    }
}

public class LightingManager : NetworkBehaviour
{
    public bool IsTransition;
    public bool IsNight;
    public float _localTimeOfDay;
}

public class Loot : NetworkBehaviour
{
    public int ScoreValue;
    public int HungerValue;
}

public class Item : NetworkBehaviour
{
}

public class Effect
{
}

public class CharacterMovementHandler : NetworkBehaviour
{
}

public class SoundBank
{
    public Dictionary<string, AudioClip> dictionary = new Dictionary<string, AudioClip>();
}

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance;

    public SoundBank soundBank;

    /// <summary>The game makes its sound bank here.</summary>
    private void Awake()
    {
        Instance = this;
        soundBank = new SoundBank();
    }
}

public class GameUI : MonoBehaviour
{
    public GameObject fixedMenu;
}
