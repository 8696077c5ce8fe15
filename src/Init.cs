/*
 * Changes the size and timing of wandering hordes in the game through two Harmony prefixes, with
 * limits read from an XML file in the mod's folder. InitMod applies every patch in the assembly
 * first and only then loads the config, so the prefixes read the static fields of
 * WanderingHordesPLUS_Config, which hold their built-in defaults until LoadConfig overwrites them.
 * The size prefix replaces the spawner's group setup with a random horde size. The frequency
 * prefix replaces the choice of the next horde or bandit time with a random number of hours. Both
 * prefixes let the original method run instead while a blood moon is visible or when they hit an
 * exception.
 */
using System;
using System.Xml.Linq;
using HarmonyLib;
using UnityEngine;

namespace DrabeRia.WanderingHordesPLUS
{
    /// <summary>
    /// Mod initialization class. Loads configuration and applies Harmony patches.
    /// </summary>
    public class WanderingHordesPLUS_Init : IModApi
    {
        private const string LogPrefix = "<color=#FF69B4>[DrabeRia Wandering Hordes PLUS]</color>";

        /// <summary>
        /// Called when the game loads the mod.
        /// </summary>
        /// <param name="modInstance">Mod instance provided by the game.</param>
        public void InitMod(Mod modInstance)
        {
            Log.Out($"{LogPrefix} Initializing...");

            // Apply Harmony patches.
            new Harmony("com.draberia.wanderinghordesplus").PatchAll();

            // Load configuration from XML.
            WanderingHordesPLUS_Config.LoadConfig(modInstance);
        }
    }

    /// <summary>
    /// Handles loading and generating the mod's XML configuration file.
    /// </summary>
    public static class WanderingHordesPLUS_Config
    {
        private static string ConfigPath;
        private const string LogPrefix = "<color=#FF69B4>[DrabeRia Wandering Hordes PLUS]</color>";

        /// <summary>
        /// These defaults match both the fallback strings in LoadConfig and the generated file, and
        /// they stay in effect if loading fails before a field is assigned.
        /// </summary>
        public static int MinZombies = 5;
        public static int MaxZombies = 15;
        public static int MinHours = 6;
        public static int MaxHours = 12;

        /// <summary>
        /// Loads the config file or creates a default one if it doesn’t exist.
        /// </summary>
        public static void LoadConfig(Mod modInstance)
        {
            try
            {
                ConfigPath = System.IO.Path.Combine(modInstance.Path, "WanderingHordesPLUS.xml");

                if (!System.IO.File.Exists(ConfigPath))
                {
                    Log.Out($"{LogPrefix} <color=#FFD700>Config not found, generating default XML...</color>");
                    // After generating, execution falls through and loads the file just written,
                    // so both paths share the parsing below.
                    GenerateDefault();
                }

                var doc = XDocument.Load(ConfigPath);
                var root = doc.Root;

                // A missing element falls back to its default string, but a non-numeric value
                // makes int.Parse throw into the catch below, leaving the fields parsed before it
                // updated and the later ones unchanged.
                MinZombies = int.Parse(root.Element("MinZombies")?.Value ?? "5");
                MaxZombies = int.Parse(root.Element("MaxZombies")?.Value ?? "15");
                MinHours = int.Parse(root.Element("MinHours")?.Value ?? "6");
                MaxHours = int.Parse(root.Element("MaxHours")?.Value ?? "12");

                // Clamping keeps both ranges at least one wide and non-inverted, with no upper
                // bound; for example MinZombies 0 and MaxZombies -3 become 1 and 1.
                if (MinZombies < 1) MinZombies = 1;
                if (MaxZombies < MinZombies) MaxZombies = MinZombies;
                if (MinHours < 1) MinHours = 1;
                if (MaxHours < MinHours) MaxHours = MinHours;

                Log.Out($"{LogPrefix} Config loaded! Zombies=<color=#00FF00>{MinZombies}-{MaxZombies}</color>, Frequency=<color=#00FF00>{MinHours}-{MaxHours} hours</color>");
            }
            catch (Exception ex)
            {
                Debug.LogError($"{LogPrefix} <color=#FF0000>Failed to load config:</color> {ex}");
            }
        }

        /// <summary>
        /// Generates a default XML config file.
        /// </summary>
        private static void GenerateDefault()
        {
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(ConfigPath));

            var doc = new XDocument(
                new XElement("WanderingHordesPLUS",
                    new XComment("Minimum zombies per wandering horde"),
                    new XElement("MinZombies", "5"),
                    new XComment("Maximum zombies per wandering horde"),
                    new XElement("MaxZombies", "15"),
                    new XComment("Minimum in-game hours between hordes"),
                    new XElement("MinHours", "6"),
                    new XComment("Maximum in-game hours between hordes"),
                    new XElement("MaxHours", "12")
                )
            );

            // Any IO error here is not handled locally and reaches the catch in LoadConfig.
            doc.Save(ConfigPath);
        }
    }

    // Patch 1: Horde Size
    [HarmonyPatch(typeof(AIDirectorGameStagePartySpawner))]
    [HarmonyPatch("SetupGroup")]
    public class WanderingHordesPLUS_SizePatch
    {
        private const string LogPrefix = "<color=#FF69B4>[DrabeRia Wandering Hordes PLUS]</color>";

        /// <summary>
        /// Triple-underscore parameters are Harmony injections of the spawner's private fields, and
        /// ref writes go straight back to the instance; returning false skips the original
        /// SetupGroup.
        /// </summary>
        private static bool Prefix(
            AIDirectorGameStagePartySpawner __instance,
            ref GameStageDefinition.SpawnGroup ___spawnGroup,
            ref GameStageDefinition.Stage ___stage,
            ref double ___interval,
            ref ulong ___nextStageTime,
            ref World ___world,
            ref int ___numToSpawn,
            ref int ___spawnCount)
        {
            try
            {
                // A null stage yields a null group, which makes the method skip the original below
                // without touching the other fields.
                ___spawnGroup = ___stage?.GetSpawnGroup(__instance.groupIndex);

                // Skip while a blood moon is visible or for the BloodMoonHorde group.
                if (SkyManager.IsBloodMoonVisible() || (___spawnGroup != null && ___spawnGroup.groupName == "BloodMoonHorde"))
                {
                    Log.Out($"{LogPrefix} <color=#FF0000>BloodMoon detected – skipping size adjustments.</color>");
                    return true;
                }

                int min = WanderingHordesPLUS_Config.MinZombies;
                int max = WanderingHordesPLUS_Config.MaxZombies;
                // The upper bound is MaxZombies + 1; with the defaults the call is RandomRange(5,
                // 16).
                int hordeSize = GameManager.Instance.World.GetGameRandom().RandomRange(min, max + 1);

                if (___spawnGroup != null)
                {
                    ___interval = ___spawnGroup.interval;
                    // Treats 1000 world-time units as one hour, as the frequency patch also does;
                    // duration 2 gives worldTime + 2000, and a duration of 0 clears the stage end
                    // time to 0.
                    ___nextStageTime = (___spawnGroup.duration > 0UL)
                        ? ___world.worldTime + (___spawnGroup.duration * 1000UL)
                        : 0UL;
                    ___numToSpawn = hordeSize;
                    ___spawnCount = 0;

                    Log.Out($"{LogPrefix} Horde spawning with <color=#00FF00>{hordeSize}</color> zombies!");
                }

                // This runs even when the group is null, so the original setup is skipped in that
                // case too.
                return false;
            }
            catch (Exception ex)
            {
                Debug.LogError($"{LogPrefix} <color=#FF0000>Error overriding horde size:</color> {ex}");
                return true; // fallback to vanilla
            }
        }
    }

    // Patch 2: Horde Frequency
    [HarmonyPatch(typeof(AIDirectorWanderingHordeComponent))]
    [HarmonyPatch("ChooseNextTime")]
    public class WanderingHordesPLUS_FrequencyPatch
    {
        private const string LogPrefix = "<color=#FF69B4>[DrabeRia Wandering Hordes PLUS]</color>";

        private static bool Prefix(
            AIDirectorWanderingHordeComponent __instance,
            AIWanderingHordeSpawner.SpawnType _spawnType,
            ref ulong ___HordeNextTime,
            ref ulong ___BanditNextTime)
        {
            if (__instance == null)
            {
                // The throw comes before the try, so the fallback catch below never handles it.
                throw new ArgumentNullException(nameof(__instance));
            }

            try
            {
                if (SkyManager.IsBloodMoonVisible())
                {
                    Log.Out($"{LogPrefix} <color=#FF0000>BloodMoon active – skipping frequency adjustments.</color>");
                    return true;
                }

                int hoursMin = WanderingHordesPLUS_Config.MinHours;
                int hoursMax = WanderingHordesPLUS_Config.MaxHours;
                int nextHours = GameManager.Instance.World.GetGameRandom().RandomRange(hoursMin, hoursMax + 1);
                // For example, 8 hours becomes 8000 units added to the current world time.
                ulong nextTime = (ulong)nextHours * 1000UL;

                // For a spawn type other than Walkers or Bandits, neither time is set, yet the
                // original is still skipped.
                if (_spawnType == AIWanderingHordeSpawner.SpawnType.Walkers)
                {
                    ___HordeNextTime = GameManager.Instance.World.worldTime + nextTime;
                    Log.Out($"{LogPrefix} Next wandering horde in <color=#00FF00>{nextHours}</color> in-game hours.");
                }
                else if (_spawnType == AIWanderingHordeSpawner.SpawnType.Bandits)
                {
                    ___BanditNextTime = GameManager.Instance.World.worldTime + nextTime;
                    Log.Out($"{LogPrefix} Next bandit group in <color=#00FF00>{nextHours}</color> in-game hours.");
                }

                return false;
            }
            catch (Exception ex)
            {
                Debug.LogError($"{LogPrefix} <color=#FF0000>Error overriding horde frequency:</color> {ex}");
                return true;
            }
        }
    }
}
