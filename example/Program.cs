// Does the game's part on the stand-in of stubs/: loads the mod from a folder as the game does, then
// calls the two methods that it patches and prints what they set.
using System;
using DrabeRia.WanderingHordesPLUS;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- <mod folder> <world time> [spawn group name]");
    return 1;
}

IModApi mod = new WanderingHordesPLUS_Init();
mod.InitMod(new Mod { Path = args[0] });

GameManager.Instance = new GameManager { World = new World { worldTime = ulong.Parse(args[1]) } };
var stage = new GameStageDefinition.Stage();
stage.spawnGroups.Add(new GameStageDefinition.SpawnGroup { groupName = args.Length > 2 ? args[2] : "WanderingHorde", spawnCount = 50, interval = 2.5, duration = 3 });
var spawner = new AIDirectorGameStagePartySpawner { stage = stage, world = GameManager.Instance.World };
spawner.SetupGroup();
Console.WriteLine($"numToSpawn={spawner.numToSpawn} interval={spawner.interval} nextStageTime={spawner.nextStageTime}");

var director = new AIDirectorWanderingHordeComponent();
director.ChooseNextTime(AIWanderingHordeSpawner.SpawnType.Walkers);
director.ChooseNextTime(AIWanderingHordeSpawner.SpawnType.Bandits);
Console.WriteLine($"HordeNextTime={director.HordeNextTime} BanditNextTime={director.BanditNextTime}");
return 0;
