// A plain stand-in for the host game, not the game: only the types and members that the mod uses,
// and what the two vanilla methods that it patches need, so that the mod runs without the game.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

/// <summary>
/// The game's entry point into a mod.
/// </summary>
public interface IModApi
{
    void InitMod(Mod _modInstance);
}

/// <summary>
/// A loaded mod; Path is its folder.
/// </summary>
public class Mod
{
    public string Path;
}

/// <summary>
/// The game's log: a line on standard output.
/// </summary>
public static class Log
{
    public static void Out(string _txt)
    {
        Console.WriteLine(_txt);
    }
}

/// <summary>
/// The running game.
/// </summary>
public class GameManager
{
    public static GameManager Instance;
    public World World;
}

/// <summary>
/// The world: 1000 units of worldTime an in-game hour, 24000 a day, day 1 starting at 0.
/// </summary>
public class World
{
    public ulong worldTime;
    private readonly GameRandom random = new GameRandom();

    public GameRandom GetGameRandom()
    {
        return random;
    }
}

/// <summary>
/// The world's random numbers.
/// </summary>
public class GameRandom
{
    private readonly Random random = new Random();

    /// <summary>
    /// A number from _min up to, but not including, _maxExclusive.
    /// </summary>
    public int RandomRange(int _min, int _maxExclusive)
    {
        return random.Next(_min, _maxExclusive);
    }
}

/// <summary>
/// The sky: a blood moon every 7th day, visible from 22:00 until 04:00 the next morning.
/// </summary>
public static class SkyManager
{
    public static bool IsBloodMoonVisible()
    {
        ulong time = GameManager.Instance.World.worldTime;
        ulong day = time / 24000 + 1;
        ulong hour = time % 24000 / 1000;
        return (hour >= 22 && day % 7 == 0) || (hour < 4 && day > 1 && (day - 1) % 7 == 0);
    }
}

/// <summary>
/// Game stages and the spawn groups in each.
/// </summary>
public class GameStageDefinition
{
    /// <summary>
    /// A group of a stage: spawnCount is its size, duration is in hours.
    /// </summary>
    public class SpawnGroup
    {
        public string groupName;
        public double interval;
        public ulong duration;
        public int spawnCount;
    }

    /// <summary>
    /// A stage and its groups in order.
    /// </summary>
    public class Stage
    {
        public List<SpawnGroup> spawnGroups = new List<SpawnGroup>();

        public SpawnGroup GetSpawnGroup(int _index)
        {
            return _index < spawnGroups.Count ? spawnGroups[_index] : null;
        }
    }
}

/// <summary>
/// Spawns the groups of a game stage one after the other.
/// </summary>
public class AIDirectorGameStagePartySpawner
{
    public GameStageDefinition.SpawnGroup spawnGroup;
    public GameStageDefinition.Stage stage;
    public double interval;
    public ulong nextStageTime;
    public World world;
    public int numToSpawn;
    public int spawnCount;
    public int groupIndex;

    /// <summary>
    /// Vanilla: sets up the current group with the size that the group itself gives.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupGroup()
    {
        spawnGroup = stage.GetSpawnGroup(groupIndex);
        if (spawnGroup != null)
        {
            interval = spawnGroup.interval;
            nextStageTime = spawnGroup.duration > 0UL ? world.worldTime + spawnGroup.duration * 1000UL : 0UL;
            numToSpawn = spawnGroup.spawnCount;
            spawnCount = 0;
        }
    }
}

/// <summary>
/// The wandering spawner.
/// </summary>
public class AIWanderingHordeSpawner
{
    public enum SpawnType
    {
        Walkers,
        Bandits
    }
}

/// <summary>
/// Chooses when the next wandering horde and the next bandit group come.
/// </summary>
public class AIDirectorWanderingHordeComponent
{
    public ulong HordeNextTime;
    public ulong BanditNextTime;

    /// <summary>
    /// Vanilla: that type's next time is one day on.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ChooseNextTime(AIWanderingHordeSpawner.SpawnType _spawnType)
    {
        ulong next = GameManager.Instance.World.worldTime + 24000UL;
        if (_spawnType == AIWanderingHordeSpawner.SpawnType.Walkers)
        {
            HordeNextTime = next;
        }
        else
        {
            BanditNextTime = next;
        }
    }
}
