using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DrabeRia.WanderingHordesPLUS;
using Xunit;

/// <summary>
/// The mod's four jobs, through InitMod as the game calls it, on the stand-in game. The settings are
/// static and the patches global, so every test is in this one class and they run one at a time.
/// </summary>
public class ModTests
{
    private static string Init(string _xml)
    {
        // A new GUID folder each call keeps tests from seeing each other's files; with null XML
        // the folder is never created.
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        string file = Path.Combine(folder, "WanderingHordesPLUS.xml");
        if (_xml != null)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, _xml);
        }
        IModApi mod = new WanderingHordesPLUS_Init();
        mod.InitMod(new Mod { Path = folder });
        return file;
    }

    private static void Settings(params int[] _values)
    {
        WanderingHordesPLUS_Config.MinZombies = _values[0];
        WanderingHordesPLUS_Config.MaxZombies = _values[1];
        WanderingHordesPLUS_Config.MinHours = _values[2];
        WanderingHordesPLUS_Config.MaxHours = _values[3];
    }

    private static int[] Settings()
    {
        return new[] { WanderingHordesPLUS_Config.MinZombies, WanderingHordesPLUS_Config.MaxZombies, WanderingHordesPLUS_Config.MinHours, WanderingHordesPLUS_Config.MaxHours };
    }

    private static World Game(ulong _worldTime)
    {
        GameManager.Instance = new GameManager { World = new World { worldTime = _worldTime } };
        return GameManager.Instance.World;
    }

    private static AIDirectorGameStagePartySpawner Spawner(ulong _worldTime, string _groupName = "Horde", ulong _duration = 3)
    {
        var stage = new GameStageDefinition.Stage();
        stage.spawnGroups.Add(new GameStageDefinition.SpawnGroup { groupName = _groupName, interval = 2.5, duration = _duration, spawnCount = 50 });
        // numToSpawn, spawnCount and nextStageTime start at 9, 9 and 77, so the asserts show that
        // SetupGroup overwrote them.
        return new AIDirectorGameStagePartySpawner { stage = stage, world = Game(_worldTime), numToSpawn = 9, spawnCount = 9, nextStageTime = 77 };
    }

    private static ulong NextTime(AIWanderingHordeSpawner.SpawnType _spawnType)
    {
        var director = new AIDirectorWanderingHordeComponent();
        director.ChooseNextTime(_spawnType);
        bool horde = _spawnType == AIWanderingHordeSpawner.SpawnType.Walkers;
        // Only the field of the given spawn type may change; the other stays 0 on a new director.
        Assert.Equal(0UL, horde ? director.BanditNextTime : director.HordeNextTime);
        // Returns the delay from now in worldTime units, 1000 an hour, so 6 hours gives 6000.
        return (horde ? director.HordeNextTime : director.BanditNextTime) - GameManager.Instance.World.worldTime;
    }

    [Fact]
    public void ModLoadWritesTheDefaultsAndAppliesBothPatches()
    {
        // These differ from the defaults, so the asserts below show the load replaced them.
        Settings(2, 3, 4, 5);
        string file = Init(null);

        var written = XDocument.Load(file).Root.Elements().Select(e => e.Name + "=" + e.Value);
        Assert.Equal(new[] { "MinZombies=5", "MaxZombies=15", "MinHours=6", "MaxHours=12" }, written);
        Assert.Equal(new[] { 5, 15, 6, 12 }, Settings());
        var spawner = Spawner(1000);
        spawner.SetupGroup();
        Assert.InRange(spawner.numToSpawn, 5, 15);
        // 6 to 12 hours is 6000 to 12000 units from now.
        Assert.InRange(NextTime(AIWanderingHordeSpawner.SpawnType.Walkers), 6000UL, 12000UL);
    }

    [Theory]
    [InlineData("", 5, 15, 6, 12)]
    [InlineData("<MinZombies>0</MinZombies><MaxZombies>-3</MaxZombies><MinHours>-1</MinHours><MaxHours>0</MaxHours>", 1, 1, 1, 1)]
    public void SettingsAreReadDefaultedAndClamped(string _elements, params int[] _expected)
    {
        Settings(2, 3, 4, 5);
        // In the second case every value is 0 or below, and each is expected to be raised to 1.
        Init("<WanderingHordesPLUS>" + _elements + "</WanderingHordesPLUS>");
        Assert.Equal(_expected, Settings());
    }

    [Theory]
    [InlineData("<WanderingHordesPLUS><MinZombies>7</MinZombies><MaxZombies>x</MaxZombies></WanderingHordesPLUS>", 7, 3, 4, 5)]
    [InlineData("<WanderingHordesPLUS><MinZombies>7", 2, 3, 4, 5)]
    public void ABadSettingsFileIsLoggedAndLeftAsItIs(string _xml, params int[] _expected)
    {
        // In the first case MinZombies=7 is kept though the later MaxZombies is bad; the second is
        // unclosed XML, so nothing changes.
        Settings(2, 3, 4, 5);
        TextWriter stderr = Console.Error;
        var errors = new StringWriter();
        // Catches the LogError stub's line on standard error; it is restored before the asserts.
        Console.SetError(errors);
        string file = Init(_xml);
        Console.SetError(stderr);

        Assert.Equal(_expected, Settings());
        // The bad file must not be overwritten with defaults.
        Assert.Equal(_xml, File.ReadAllText(file));
        Assert.Contains("Failed to load config", errors.ToString());
    }

    [Fact]
    public void HordeSizeComesFromTheSettings()
    {
        Init("<WanderingHordesPLUS><MinZombies>8</MinZombies><MaxZombies>8</MaxZombies></WanderingHordesPLUS>");
        var spawner = Spawner(1000);
        spawner.SetupGroup();

        Assert.Equal(8, spawner.numToSpawn);
        Assert.Equal(0, spawner.spawnCount);
        Assert.Equal(2.5, spawner.interval);
        // worldTime 1000 plus a duration of 3 hours times 1000 gives 4000.
        Assert.Equal(4000UL, spawner.nextStageTime);
        spawner = Spawner(1000, "Horde", 0);
        spawner.SetupGroup();
        Assert.Equal(0UL, spawner.nextStageTime);
        // Index 1 is past the only group, so GetSpawnGroup returns null and numToSpawn must stay
        // 9.
        spawner.groupIndex = 1;
        spawner.numToSpawn = 9;
        spawner.SetupGroup();
        Assert.Null(spawner.spawnGroup);
        Assert.Equal(9, spawner.numToSpawn);
    }

    [Theory]
    [InlineData(166000UL, "Horde")]
    [InlineData(1000UL, "BloodMoonHorde")]
    public void HordeSizeStaysVanillaAtABloodMoon(ulong _worldTime, string _groupName)
    {
        Init("<WanderingHordesPLUS><MinZombies>8</MinZombies><MaxZombies>8</MaxZombies></WanderingHordesPLUS>");
        // 166000 is day 7 at 22:00, when the stub shows a blood moon; 1000 is day 1 with a group
        // named BloodMoonHorde. Both expect the group's own 50.
        var spawner = Spawner(_worldTime, _groupName);
        spawner.SetupGroup();

        Assert.Equal(50, spawner.numToSpawn);
    }

    [Fact]
    public void HordeSizeFallsBackToVanillaOnAnError()
    {
        Init("<WanderingHordesPLUS><MinZombies>8</MinZombies><MaxZombies>8</MaxZombies></WanderingHordesPLUS>");
        var spawner = Spawner(1000);
        // Any read of GameManager.Instance.World now throws; the vanilla count of 50 is still
        // expected.
        GameManager.Instance = null;
        spawner.SetupGroup();

        Assert.Equal(50, spawner.numToSpawn);
    }

    [Fact]
    public void HordeFrequencyComesFromTheSettings()
    {
        Init("<WanderingHordesPLUS><MinHours>6</MinHours><MaxHours>6</MaxHours></WanderingHordesPLUS>");
        // 30000 is day 2 at 06:00, with no blood moon.
        Game(30000);

        Assert.Equal(6000UL, NextTime(AIWanderingHordeSpawner.SpawnType.Walkers));
        Assert.Equal(6000UL, NextTime(AIWanderingHordeSpawner.SpawnType.Bandits));
        // At a blood moon the vanilla delay of one day, 24000, is expected.
        Game(166000);
        Assert.Equal(24000UL, NextTime(AIWanderingHordeSpawner.SpawnType.Walkers));
    }

    [Fact]
    public void DrawsReachBothBounds()
    {
        Init("<WanderingHordesPLUS><MinZombies>1</MinZombies><MaxZombies>2</MaxZombies><MinHours>1</MinHours><MaxHours>2</MaxHours></WanderingHordesPLUS>");
        var spawner = Spawner(1000);
        // Select is lazy, so the draws run when Distinct enumerates them at the asserts.
        var sizes = Enumerable.Range(0, 64).Select(i => { spawner.SetupGroup(); return spawner.numToSpawn; });
        var hours = Enumerable.Range(0, 64).Select(i => NextTime(AIWanderingHordeSpawner.SpawnType.Walkers));

        // Both 1 and 2 must come up in 64 draws, so the upper bound is reachable.
        Assert.Equal(new[] { 1, 2 }, sizes.Distinct().OrderBy(n => n));
        Assert.Equal(new[] { 1000UL, 2000UL }, hours.Distinct().OrderBy(n => n));
    }
}
