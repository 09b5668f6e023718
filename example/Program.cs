// The host's part of a run, as BepInEx and Rain World do it: load Room Randomizer, start a story session and load a region.
// Usage: dotnet run --project example -- <game folder> <region> <slugcat>
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;

string gameFolder = args[0];
string regionName = args[1];
var slugcat = new SlugcatStats.Name(args[2]);

// The mod folder first, then the game folder
AssetManager.folders.Add(Path.Combine(AppContext.BaseDirectory, "mod"));
AssetManager.folders.Add(gameFolder);

// The game's starting den for each slugcat
foreach (string line in File.ReadAllLines(Path.Combine(gameFolder, "dens.txt")))
{
    string[] split = line.Split(':');
    SaveState.storyDens[new SlugcatStats.Name(split[0].Trim())] = split[1].Trim();
}

// BepInEx: load the plugin
Chainloader.PluginInfos["solvolia.roomrando"] = new PluginInfo { Metadata = typeof(RoomRando.RoomRando).GetCustomAttribute<BepInPlugin>() };
var plugin = new RoomRando.RoomRando();
plugin.OnEnable();

// Rain World: initialize mods, start a story session and load the region
var rainWorld = new RainWorld();
rainWorld.OnModsInit();
var game = new RainWorldGame(new ProcessManager(rainWorld), new SaveState(slugcat, new PlayerProgression()));
var loader = new WorldLoader(game, slugcat, false, regionName, game.overWorld.GetRegion(regionName), game.setupValues);
World world = loader.ReturnWorld(true);

Console.WriteLine();
Console.WriteLine(string.Format("{0} ({1}) as {2}:", Region.GetRegionFullName(regionName, slugcat), regionName, slugcat));
foreach (AbstractRoom room in world.abstractRooms)
{
    Console.WriteLine(string.Format("{0} : {1}", room.name, string.Join(", ", room.connections.Select(c => world.GetAbstractRoom(c)?.name ?? "DISCONNECTED"))));
}
