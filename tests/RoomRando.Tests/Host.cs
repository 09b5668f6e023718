/*
 * Recreates, inside one test process, the start of a modded Rain World run over a fresh temporary
 * game folder. It writes the world files the tests rely on and clears the process-wide static
 * state that BepInEx and the game would hold. It then enables Room Randomizer and loads regions
 * into new game sessions. Order matters: write files and take FileLayout before Start, since Reset
 * inside both wipes every hook and registration; set options after Start; then Load. This shared
 * static state is why the assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using ExpeditionEnhanced;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RoomRandoTests;

// Starts Room Randomizer as BepInEx and the game do, over a game folder of the test's own
internal sealed class Host
{
    // SU_H01 is the only room with five exits, so it never moves; the den, shelters and gate hang off it
    public const string WorldSU = """
        ROOMS
        SU_H01 : SU_S01, SU_S02, GATE_SU_HI, SU_D01, SU_A01
        SU_A01 : SU_H01, SU_A02, SU_B01, DISCONNECTED
        SU_A02 : SU_A01, SU_A03, SU_B01
        SU_A03 : SU_A02, SU_B01, SU_B02
        SU_B01 : SU_A01, SU_A02, SU_A03
        SU_B02 : SU_A03, DISCONNECTED
        SU_D01 : SU_H01
        SU_S01 : SU_H01 : SHELTER
        SU_S02 : SU_H01 : SHELTER
        GATE_SU_HI : SU_H01, DISCONNECTED : GATE
        END ROOMS

        CREATURES
        SU_H01 : 3-Pink Lizard
        SU_A02 : 2-Green Lizard
        SU_B02 : 1-Fly
        END CREATURES
        """;

    /// <summary>
    /// HI's gate room lists SU's side first as DISCONNECTED. HI_A02 is a swarm room, and its
    /// creature line is what any-region tests look for when HI rooms move into SU.
    /// </summary>
    public const string WorldHI = """
        ROOMS
        GATE_SU_HI : DISCONNECTED, HI_A01 : GATE
        HI_A01 : GATE_SU_HI, HI_A02, HI_A03
        HI_A02 : HI_A01, HI_A03, HI_B01 : SWARMROOM
        HI_A03 : HI_A01, HI_A02, HI_E01
        HI_B01 : HI_A02, HI_S01
        HI_E01 : HI_A03, DISCONNECTED
        HI_S01 : HI_B01 : SHELTER
        END ROOMS

        CREATURES
        HI_A02 : 2-Yellow Lizard
        HI_E01 : 1-Vulture
        END CREATURES
        """;

    /// <summary>
    /// DS is a hub with two one-exit rooms: small dead ends that other-region tests can pull into
    /// SU.
    /// </summary>
    public const string WorldDS = """
        ROOMS
        DS_A01 : DS_E01, DS_E02
        DS_E01 : DS_A01
        DS_E02 : DS_A01
        END ROOMS
        """;

    /// <summary>
    /// Searched first by the asset manager, ahead of Room Randomizer's own mod folder, so files
    /// written with WriteMod take precedence.
    /// </summary>
    public readonly string ModFolder;
    /// <summary>
    /// Searched last; world files and ModConfigs live here.
    /// </summary>
    public readonly string GameFolder;
    /// <summary>
    /// Start redirects console output here, so tests can search the mod's log lines.
    /// </summary>
    public readonly StringWriter Log = new();
    public RoomRando.RoomRando Plugin;
    public RainWorld RainWorld;
    /// <summary>
    /// Game and Loader are replaced by each Load, so they describe the latest region loaded.
    /// </summary>
    public RainWorldGame Game;
    public WorldLoader Loader;

    /// <summary>
    /// Valid only after Start: Reset empties the registry, and a missing key throws before the cast
    /// is tried.
    /// </summary>
    public RoomRando.RoomRandoOptions Options => (RoomRando.RoomRandoOptions)MachineConnector.registeredOIs["solvolia.roomrando"];

    /// <summary>
    /// A new GUID under the temp folder gives each Host its own game and mod folders, so one test's
    /// files never reach another. The worldSU argument lets a test swap in its own SU layout.
    /// </summary>
    public Host(string worldSU = WorldSU)
    {
        string root = Path.Combine(Path.GetTempPath(), "roomrando-tests", Guid.NewGuid().ToString("N"));
        ModFolder = Path.Combine(root, "othermod");
        GameFolder = Path.Combine(root, "game");
        Write("World/regions.txt", "SU\nHI\nDS\n");
        Write("World/SU/world_SU.txt", worldSU);
        Write("World/HI/world_HI.txt", WorldHI);
        Write("World/DS/world_DS.txt", WorldDS);
        Write("World/SU/displayname.txt", "Outskirts");
        Write("World/HI/displayname.txt", "Industrial Complex");
        foreach (string region in new[] { "SU", "HI", "DS" })
        {
            // Each region gets one map line, for example SU_MAP: 1><2, which the any-region test
            // expects to find merged.
            Write($"World/{region}/map_{region}.txt", $"{region}_MAP: 1><2");
        }
    }

    public void Write(string path, string text) => WriteIn(GameFolder, path, text);

    // A file of another mod, found before Room Randomizer's own
    public void WriteMod(string path, string text) => WriteIn(ModFolder, path, text);

    /// <summary>
    /// Creates any missing folders, so tests can write deep paths such as World/SU-rooms at once;
    /// an existing file is overwritten.
    /// </summary>
    private static void WriteIn(string folder, string path, string text)
    {
        string full = Path.Combine(folder, path);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllText(full, text);
    }

    // A fresh game process: no hooks and nothing loaded
    private void Reset()
    {
        // Hooks and the registries below are static and outlive a Host, so each must be emptied to
        // stand for a fresh process.
        On.HookEndpoints.Clear();
        // Search order: the other mod, then Room Randomizer's own files beside the test binaries,
        // then the game.
        AssetManager.folders = new List<string> { ModFolder, Path.Combine(AppContext.BaseDirectory, "mod"), GameFolder };
        // A fresh atlas manager, so atlas checks see only what this Start loaded.
        Futile.atlasManager = new FAtlasManager();
        Chainloader.PluginInfos.Clear();
        MachineConnector.registeredOIs.Clear();
        ExpeditionsEnhanced.registeredContent.Clear();
        ExpeditionsEnhanced.chosenContent.Clear();
        SaveState.storyDens.Clear();
        // White starts in SU_D01, the den that WorldSU hangs off SU_H01.
        SaveState.storyDens[SlugcatStats.Name.White] = "SU_D01";
    }

    // The region as its world file lays it out, loaded with no mod
    public Dictionary<string, string[]> FileLayout(string region)
    {
        Reset();
        // Loads with no game and, after Reset, with no hooks, so the result is the plain layout of
        // the world file. Calling this after Start would also wipe the mod's hooks.
        var loader = new WorldLoader(null, SlugcatStats.Name.White, false, region, new Region(region), new RainWorldGame.SetupValues());
        return Links(loader.ReturnWorld(false));
    }

    public Host Start(bool expeditionsEnhanced = false)
    {
        Reset();
        // From here on, anything written with Console goes into Log.
        Console.SetOut(Log);
        // The plugin is listed in PluginInfos before OnEnable, as for a plugin BepInEx has loaded;
        // the Expeditions Enhanced entry only marks that mod as present.
        Chainloader.PluginInfos["solvolia.roomrando"] = new PluginInfo();
        if (expeditionsEnhanced) Chainloader.PluginInfos["nacu.expeditionenhanced"] = new PluginInfo();
        Plugin = new RoomRando.RoomRando();
        Plugin.OnEnable();
        RainWorld = new RainWorld();
        // After OnEnable and OnModsInit the options object is registered, so Options can be read.
        RainWorld.OnModsInit();
        return this;
    }

    /// <summary>
    /// Seed and cycle number are the two save values the shuffle-frequency tests vary.
    /// </summary>
    public SaveState NewSave(int seed = 1, int cycle = 0)
    {
        var save = new SaveState(SlugcatStats.Name.White, new PlayerProgression());
        save.seed = seed;
        save.cycleNumber = cycle;
        return save;
    }

    // Starts a story session (or another kind without a save) and loads the region in it, whose population the save already holds
    public World Load(string region, SaveState save = null, bool story = true)
    {
        // Only story sessions get a default save; with story false the game is built with a null
        // save.
        if (story) save ??= NewSave();
        Game = new RainWorldGame(new ProcessManager(RainWorld), save);
        Loader = new WorldLoader(Game, SlugcatStats.Name.White, false, region, Game.overWorld.GetRegion(region), Game.setupValues);
        return Loader.ReturnWorld(false);
    }

    public Room Enter(World world, string room)
    {
        // First throws if the world has no room of that name; moving the camera makes its shortcut
        // graphics follow the entered room.
        var entered = new Room(Game, world, world.abstractRooms.First(r => r.name == room));
        Game.cameras[0].MoveCamera(entered);
        return entered;
    }

    public static Dictionary<string, string[]> Links(World world)
    {
        // Maps each room name to its exits in order. An exit whose room the world can't return
        // comes out as DISCONNECTED, and a duplicate room name makes ToDictionary throw.
        return world.abstractRooms.ToDictionary(r => r.name, r => r.connections.Select(c => world.GetAbstractRoom(c)?.name ?? "DISCONNECTED").ToArray());
    }

    /// <summary>
    /// Renders one line per room in dictionary order, for example SU_D01 : SU_H01, so two layouts
    /// are equal only when the room order and every exit match.
    /// </summary>
    public static string Layout(Dictionary<string, string[]> links) => string.Join("\n", links.Select(l => l.Key + " : " + string.Join(", ", l.Value)));

    public static string Layout(World world) => Layout(Links(world));

    /// <summary>
    /// Each exit with a non-negative index must be answered: the room it leads to has to list this
    /// room's index among its own connections. Disconnected exits are skipped.
    /// </summary>
    public static void AssertTwoWay(World world)
    {
        foreach (AbstractRoom room in world.abstractRooms)
        {
            foreach (int exit in room.connections.Where(c => c >= 0))
            {
                Assert.Contains(room.index, world.GetAbstractRoom(exit).connections);
            }
        }
    }
}
