/*
 * Randomizes how the rooms of a story-mode region connect, through BepInEx hooks registered in
 * OnEnable. When a world loader is built with a game, the code loads room logic and tables for all
 * regions (only on the first load or when the character changes) and reseeds a shared
 * System.Random. In all-regions mode it also rewrites the loader's world file lines, so rooms from
 * other regions replace rooms of this one, and widens map loading, room construction and
 * population generation to match. After World.LoadWorld, ShuffleMain swaps rooms that have equal
 * exit counts, can rewire links at random, and ends with an integrity check. A room locator turns
 * per-room distances to a chosen goal into pause menu buttons and green pipe highlights. The order
 * of calls matters: rand, swapMap and earlySwap are set in the world loader hook and are read
 * later in LoadWorldHook.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

using MoreSlugcats;
using Kittehface.Framework20;
using Menu;
using RWCustom;
using Expedition;
using BepInEx;

using ExpeditionEnhanced;

namespace RoomRando;

/// <summary>
/// Registers the plugin with BepInEx. Both dependencies are soft, so the plugin loads without them,
/// and Expeditions Enhanced is only called after OnModsInitHook has detected it.
/// </summary>
[BepInPlugin("solvolia.roomrando", "Room Randomizer", "1.3.3")]
[BepInDependency("com.rainworldgame.garrakx.crs.mod", BepInDependency.DependencyFlags.SoftDependency)]
[BepInDependency("nacu.expeditionenhanced", BepInDependency.DependencyFlags.SoftDependency)]
public class RoomRando : BaseUnityPlugin
{
    /// <summary>
    /// Guards the one-time part of OnModsInitHook (burden registration and atlas loading). A
    /// repeated OnModsInit call then only recreates the options and rechecks the dependency.
    /// </summary>
    private bool hasInit = false;
    /// <summary>
    /// True once the Expeditions Enhanced plugin is found among the chainloader's plugins.
    /// BurdenEnabled tests this first, so the labyrinth burden counts as off whenever the plugin is
    /// absent.
    /// </summary>
    private bool expeditionsEnhanced = false;

    // Options
    private RoomRandoOptions options;

    // Save-dependant
    private RainWorldGame? game;
    /// <summary>
    /// Den room of the current character, refreshed on each story world load. RoomIsTarget never
    /// lets it be replaced, and RoomIsDifficult ranks it at least EXCLUDE.
    /// </summary>
    private string slugcatStartRoomName = "";
    /// <summary>
    /// Created anew by SetSeed on every story world load. All shuffle steps draw from it in a fixed
    /// order, so the same seed with the same options and world files gives the same layout.
    /// </summary>
    private System.Random? rand;

    // Loaded values used in GeneratePopulation hook
    private static readonly List<string> difficultyPriority = new() { "AVERAGE", "HARD", "VERYHARD", "EXCLUDE", "NEVER", "INCLUDE" };
    /// <summary>
    /// Difficulty ranks compared against the shuffleDifficulty option. A room's rank is the index
    /// here of its first logic flag, from INCLUDE at 0 to NEVER at 5. A room with no logic entry,
    /// or whose first flag is not listed here, has rank 0.
    /// </summary>
    private static readonly List<string> difficultyOrder = new() { "INCLUDE", "AVERAGE", "HARD", "VERYHARD", "EXCLUDE", "NEVER" };
    /// <summary>
    /// Extra locator distance per room, indexed like difficultyOrder. A HARD room adds 7 and an
    /// EXCLUDE room adds 20, while a room without a difficulty flag adds the default 2 from
    /// AssistantCalculateDistance.
    /// </summary>
    private static readonly List<int> difficultyWeight = new() { 2, 4, 7, 10, 20, 2 };
    /// <summary>
    /// Character whose logic is cached. Together with loaded, it decides in LoadAll whether the
    /// slow reload of every region is needed.
    /// </summary>
    private SlugcatStats.Name? logicCharacter;
    private bool loaded = false;
    /// <summary>
    /// Maps a room name to its flags. It is filled first with SHELTER and GATE from the world
    /// files, then merged with the logic file. After LoadLogic, a room's difficulty flag, if it has
    /// one, sits at index 0.
    /// </summary>
    private Dictionary<string, List<string>>? logic = null;
    /// <summary>
    /// Room names grouped by connected-exit count: index n holds every room with n exits that are
    /// not DISCONNECTED. A room listed as "A, DISCONNECTED, B" lands in index 2. Cross-region swaps
    /// only pair rooms from the same group.
    /// </summary>
    private List<List<string>>? allRegionRooms = null;
    /// <summary>
    /// Every room name of every region, in the order regions and rooms were read.
    /// ShuffleFromAllRegions walks it to find targets and candidates.
    /// </summary>
    private List<string>? flatAllRegionRooms = null;
    /// <summary>
    /// Each room's exits by position, with "DISCONNECTED" where a position has no link.
    /// ShuffleFromAllRegions uses it to lay the old links into a swapped-in room's own exit layout.
    /// </summary>
    private Dictionary<string, List<string>>? allRegionConnections = null;
    /// <summary>
    /// Rooms named in a conditional link whose third field is a number or whose fourth field is
    /// DISCONNECTED. RoomIsTarget never picks them for replacement.
    /// </summary>
    private List<string>? allRegionCondVaryingRooms = null;
    /// <summary>
    /// Raw flags from the third field of each room line. They are copied back into the rewritten
    /// room line when that room is swapped in.
    /// </summary>
    private Dictionary<string, List<string>>? allRegionRoomFlags = null;
    /// <summary>
    /// Creature spawn lines keyed by room name; band spawns are stored under the room named after
    /// LINEAGE. One line per swapped-in room is later written into the current world file.
    /// </summary>
    private Dictionary<string, List<string>>? allRegionCreatures = null;
    /// <summary>
    /// Pairs of (room of this region, room placed in its stead). In all-regions mode the second
    /// name comes from another region, or equals the first when no candidate fitted. Otherwise
    /// ShuffleInnerSwap fills it with identical pairs. Later steps read only the second name, as
    /// the set of rooms they may shuffle.
    /// </summary>
    private List<(string, string)>? swapMap = null;
    /// <summary>
    /// Set when ShuffleFromAllRegions has rewritten this load's world file. ShuffleInnerSwap then
    /// shuffles only rooms in swapMap instead of drawing its own percentage.
    /// </summary>
    private bool earlySwap = false;

    // Loaded values used in WorldLoad hook
    private List<AbstractRoom>? abstractRooms = null;
    /// <summary>
    /// Uppercased names from the frequent-rooms option. These rooms skip difficulty checks, count
    /// as sources and are never targets.
    /// </summary>
    private List<string>? userFrequentRooms;
    /// <summary>
    /// Working copy of the frequent rooms. ShuffleFromAllRegions removes each one as it places it,
    /// so each is brought in at most once per world load.
    /// </summary>
    private List<string>? roomPriorityList;
    /// <summary>
    /// Uppercased names to randomize regardless of difficulty and region settings. The percentage
    /// draws put these rooms back, so they are always shuffled.
    /// </summary>
    private List<string>? userAlwaysRandomize;
    /// <summary>
    /// Uppercased names never moved and never replaced. RoomIsDifficult marks them difficult, which
    /// also excludes them.
    /// </summary>
    private List<string>? userNeverRandomize;

    /// <summary>
    /// Set by KarmaLadderScreenSingalHook on a normal sleep. The next SaveState constructor copies
    /// lastSeed into the new state and clears this flag.
    /// </summary>
    private bool sleepContinue = false;
    /// <summary>
    /// Save seed captured at the sleep screen for SaveStateCtorHook.
    /// </summary>
    private int lastSeed = 0;

    // Room Locator - Goal Buttons on Pause Menu
    private SimpleButton? assistantToggleButton;
    /// <summary>
    /// One button per distinct goal name, keyed by that name, so PauseMenuUpdateHook can colour the
    /// active one.
    /// </summary>
    private Dictionary<string, SimpleButton>? assistantGoalButtons;
    /// <summary>
    /// Status line drawn under the locator title. PauseMenuUpdateHook copies assistantStatusString
    /// into it whenever they differ.
    /// </summary>
    private MenuLabel? assistantStatusLabel;
    /// <summary>
    /// Grey marks idle or unselected controls, white the available Off button, green the active
    /// goal, and red a failed search.
    /// </summary>
    private static HSLColor HSLgrey = Menu.Menu.MenuColor(Menu.Menu.MenuColors.MediumGrey);
    private static HSLColor HSLwhite = Menu.Menu.MenuColor(Menu.Menu.MenuColors.White);
    private static HSLColor HSLgreen = new HSLColor(0.3333f, 1f, 0.5f);
    private static HSLColor HSLred = new HSLColor(0f, 1f, 0.5f);
    /// <summary>
    /// Multiplied into an entrance sprite's colour when that pipe leads to a room nearer the goal.
    /// </summary>
    private static readonly Color assistantHighlightColor = HSLgreen.rgb;
    /// <summary>
    /// Status text and colour set by the signal hook. They live on the plugin, not the menu, so a
    /// reopened pause menu shows the last state.
    /// </summary>
    private string assistantStatusString;
    private HSLColor assistantStatusColor;
    /// <summary>
    /// Room name to goal name, read from locator.txt once per logic load; the first line for a room
    /// wins.
    /// </summary>
    private Dictionary<string, string>? assistantAllGoals;
    /// <summary>
    /// Goals whose rooms lie in the current region, rebuilt after each randomized world load.
    /// Several rooms can share one goal name.
    /// </summary>
    private Dictionary<string, string>? assistantGoalsList;
    /// <summary>
    /// Distance from each reachable room to the chosen goal. An empty dictionary means nothing is
    /// being located, and the pipe highlighting then does nothing.
    /// </summary>
    private Dictionary<string, int> assistantRoomDistances;
    /// <summary>
    /// Display name of the active goal, or empty when none is active.
    /// </summary>
    private string assistantCurrentGoal;

    /// <summary>
    /// Registers every hook once when the plugin is enabled. Each hook checks game, the session and
    /// the options itself, so registering needs no loaded game.
    /// </summary>
    public void OnEnable()
    {
        On.RainWorld.OnModsInit += OnModsInitHook;
        // Entry point for randomizing. It runs as each region's world loader is built, before
        // population, map config and world loading.
        On.WorldLoader.ctor_RainWorldGame_Name_bool_string_Region_SetupValues += WorldLoaderCtorHook;
        On.WorldLoader.GeneratePopulation += GeneratePopulationHook;
        On.World.LoadMapConfig += LoadMapConfigHook;
        On.DevInterface.MapPage.LoadMapConfig += DevLoadMapConfigHook;
        // Connection shuffling happens here, after the region's abstract rooms exist.
        On.World.LoadWorld += LoadWorldHook;
        On.Room.ctor += RoomCtorHook;
        // Rebuilds pipe symbols after a gate loads the next region.
        On.RegionGate.NewWorldLoaded += RegionGateNewWorldLoadedHook;
        // Works together with the SaveState constructor hook to carry the save seed across a
        // normal sleep.
        On.Menu.KarmaLadderScreen.Singal += KarmaLadderScreenSingalHook;
        On.SaveState.ctor += SaveStateCtorHook;
        // Draws the locator's green highlight on pipe entrances.
        On.ShortcutGraphics.Draw += ShortcutGraphicsDrawHook;

        // Room Locator
        On.Menu.PauseMenu.ctor += PauseMenuCtorHook;
        // The Singal and Update hooks handle the locator buttons that the constructor hook adds.
        On.Menu.PauseMenu.Singal += PauseMenuSingalHook;
        On.Menu.PauseMenu.Update += PauseMenuUpdateHook;

        // Expeditions Enhanced Burden - things to ignore if the player is not in a real world

        // AbstractCreature.Update may throw outside of a real world
        On.AbstractCreature.Update += AbstractCreatureUpdateHook;

        // FliesWorldAI requires other stuff in the FliesAI class
        On.FliesWorldAI.ctor += FliesWorldAICtorHook;

        // This one calls a method of FliesWorldAI - so we need to hook it to manually ignore exceptions
        On.FliesWorldAI.GetSwarmRoomDistance += GetSwarmRoomDistanceHook;

        // GhostWorldPresence.AttractionValueForCreature may throw outside of a real world
        On.GhostWorldPresence.AttractionValueForCreature += AttractionValueForCreatureHook;

        // Wrapped like the hooks above for story sessions.
        On.AboveCloudsView.OEshiftView += OEshiftViewHook;
    }

    /// <summary>
    /// Runs after the game's own mod init. Options are recreated and registered and the soft
    /// dependency is checked on every call. Burden registration and atlas loading happen only on
    /// the first call.
    /// </summary>
    private void OnModsInitHook(On.RainWorld.orig_OnModsInit orig, RainWorld self)
    {
        orig.Invoke(self);

        // Options
        try
        {
            options = new RoomRandoOptions();
            // Registers the options interface under the plugin's own id.
            MachineConnector.SetRegisteredOI("solvolia.roomrando", options);
        }
        catch (Exception e)
        {
            Logger.LogError(string.Format("Error creating options: {0}", e));
        }

        // Soft dependency check
        try { if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("nacu.expeditionenhanced")) expeditionsEnhanced = true; }
        catch { }

        // Once-per-session init stuff
        if (hasInit) return;
        // Set before the work below runs, so a failure there is not retried on a later call.
        hasInit = true;

        if (expeditionsEnhanced)
        {
            Logger.LogDebug("Expeditions Enhanced detected, adding Labyrinth burden");
            // A failure while registering the burden is logged, and the rest of the mod keeps
            // working.
            try { SetupExpeditionsEnhanced(); }
            catch (Exception e) { Logger.LogError(string.Format("Expeditions Enhanced integration: Error adding Labyrinth burden: {0}", e)); }
        }

        // Loads these images into Futile's atlas manager once per session, so they can be looked
        // up by these paths.
        Futile.atlasManager.LoadImage("atlases/roomrando/preview_base");
        Futile.atlasManager.LoadImage("atlases/roomrando/preview_conn");
        Futile.atlasManager.LoadImage("atlases/roomrando/preview_conn_truerand");
        Futile.atlasManager.LoadImage("atlases/roomrando/room_active");
        Futile.atlasManager.LoadImage("atlases/roomrando/room_inactive");
        Futile.atlasManager.LoadImage("atlases/roomrando/easy");
        Futile.atlasManager.LoadImage("atlases/roomrando/medium");
        Futile.atlasManager.LoadImage("atlases/roomrando/hard");
        Futile.atlasManager.LoadImage("atlases/roomrando/very_hard");
        Futile.atlasManager.LoadImage("atlases/roomrando/minimal_logic");
    }

    /// <summary>
    /// Runs for every world loader built. Once orig returns, the loader's lines hold the region's
    /// world file for this character, and ShuffleFromAllRegions rewrites them in place. Loaders
    /// built by GetAllRegionInfo pass a null game, so they skip all of this and cannot recurse into
    /// it.
    /// </summary>
    private void WorldLoaderCtorHook(On.WorldLoader.orig_ctor_RainWorldGame_Name_bool_string_Region_SetupValues orig, WorldLoader self, RainWorldGame game, SlugcatStats.Name playerCharacter, bool singleRoomWorld, string worldName, Region region, RainWorldGame.SetupValues setupValues)
    {
        // orig runs first so worldLoader.lines exists before any edit.
        orig.Invoke(self, game, playerCharacter, singleRoomWorld, worldName, region, setupValues);

        // Loads without a game, such as the internal loaders of GetAllRegionInfo, only run orig.
        if (game != null) // Basically if we're in a world - not the main menu etc
        {
            // Stored for the later hooks, which test game to decide whether to act.
            this.game = game;
            // Reset on every load, so a region loaded without cross-region swaps does not reuse
            // the previous region's swapMap as a filter.
            earlySwap = false;

            if (game.IsStorySession)
            {
                options.changeSeedTextVisible = false;

                // Locator state is cleared each load because the old distances name rooms of the
                // previous world.
                assistantRoomDistances = new Dictionary<string, int>();
                assistantCurrentGoal = "";
                assistantStatusString = "Not locating anything";
                assistantStatusColor = HSLgrey;

                // Logic must be loaded before the shuffle, because the RoomIs* checks read logic
                // and the user lists. SetSeed must run before it, because every random choice uses
                // rand.
                LoadAll(playerCharacter, region, setupValues);
                SetSeed();

                // Read on every load, since the den can change with the save. RoomIsTarget and
                // RoomIsDifficult compare names against it.
                slugcatStartRoomName = SaveState.GetStoryDenPosition(playerCharacter, out _);
                Logger.LogDebug(string.Format("Character starting room \"{0}\" will not be randomized", slugcatStartRoomName));

                // anyRegion 1 is the all-regions mode. It is off while the labyrinth burden is
                // active, which keeps swaps inside the region.
                if (options.anyRegion.Value == 1 && !BurdenEnabled())
                {
                    // A region in regionsForceDefault whose regionCfg second item is false is left
                    // unchanged. Otherwise the user's per-region toggle decides.
                    if (options.regionsForceDefault.Contains(worldName) && options.regionCfg.ContainsKey(worldName) && !options.regionCfg[worldName].Item2)
                    {
                        Logger.LogDebug("Region is excluded from randomization by logic. Not randomizing");
                    }
                    else if (options.regionsEnabled.ContainsKey(worldName) && !options.regionsEnabled[worldName].Value)
                    {
                        Logger.LogDebug("Region is excluded from randomization by user. Not randomizing");
                    }
                    else
                    {
                        Logger.LogDebug("Replacing rooms with rooms from all regions...");
                        ShuffleFromAllRegions(self);
                        // Tells ShuffleInnerSwap that swapMap already lists the rooms to shuffle.
                        earlySwap = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// In all-regions mode, the CREATURES section of the world file has been rewritten. So every
    /// non-shelter room drops the creatures and den entities it still holds, and fresh is forced
    /// true before orig generates population. Shelters and ancient shelters are left untouched, so
    /// whatever they hold survives.
    /// </summary>
    private void GeneratePopulationHook(On.WorldLoader.orig_GeneratePopulation orig, WorldLoader self, bool fresh)
    {
        // All regions mode - request fresh creature spawns since the creature spawn part of the world file has changed
        if (game != null && game.IsStorySession && options.anyRegion.Value == 1 && !BurdenEnabled())
        {
            Logger.LogDebug("Creature spawns have likely changed. Requesting fresh creature spawns");
            for (int i = 0; i < self.abstractRooms.Count; i++)
            {
                AbstractRoom room = self.abstractRooms[i];
                if (!room.shelter && !room.isAncientShelter)
                {
                    room.creatures.Clear();
                    room.entitiesInDens.Clear();
                }
            }
            fresh = true;
        }

        orig.Invoke(self, fresh);
    }

    /// <summary>
    /// In all-regions mode, each other region's map config is loaded into this world by renaming
    /// the world to that region and calling orig once. The final orig call then loads the current
    /// region under its real name. Rooms brought in from other regions thus get their map entries.
    /// </summary>
    private void LoadMapConfigHook(On.World.orig_LoadMapConfig orig, World self, SlugcatStats.Name slugcatNumber)
    {
        if (game != null && game.IsStorySession && options.anyRegion.Value == 1 && !BurdenEnabled())
        {
            Logger.LogDebug("All regions mode enabled. Loading map config for all regions");

            // Remember the world's name so the current region is not loaded twice
            string currentRegion = self.name;

            // Loop through all regions
            var regionLines = File.ReadAllLines(AssetManager.ResolveFilePath("World" + Path.DirectorySeparatorChar + "regions.txt"));
            // Region codes come from regions.txt; blank lines are skipped, and the current region
            // is skipped so it loads only once.
            foreach (string regionName in regionLines)
            {
                string loadingRegion = regionName.Trim();
                if (loadingRegion.Length > 0)
                {
                    // The name is changed before the comparison, which is why it must be restored
                    // after the loop. Without that, the final call would load the last listed
                    // region.
                    self.name = loadingRegion;
                    if (self.name != currentRegion)
                    {
                        orig.Invoke(self, slugcatNumber);
                    }
                }
            }

            // Reset world's name
            self.name = currentRegion;
        }

        // Always runs, so the current region's config is applied last. Outside all-regions mode it
        // is the only call.
        orig.Invoke(self, slugcatNumber);
    }

    /// <summary>
    /// Same approach for the dev tools map page. filePath points at each other region's map file
    /// for one orig call and is then restored, and the final call loads the current region's map.
    /// </summary>
    private void DevLoadMapConfigHook(On.DevInterface.MapPage.orig_LoadMapConfig orig, DevInterface.MapPage self)
    {
        if (game != null && game.IsStorySession && options.anyRegion.Value == 1 && !BurdenEnabled())
        {
            Logger.LogDebug("All regions mode enabled. Loading dev minimap config for all regions");
            string currentRegion = self.world.name;
            string minimapPath = self.filePath;
            var regionLines = File.ReadAllLines(AssetManager.ResolveFilePath("World" + Path.DirectorySeparatorChar + "regions.txt"));
            foreach (var regionName in regionLines)
            {
                string loadingRegion = regionName.Trim();
                if (loadingRegion.Length > 0 && loadingRegion != currentRegion)
                {
                    // Builds World/<code>/map_<code>.txt and resolves it through the asset
                    // manager, so mod overrides of that file apply.
                    self.filePath = AssetManager.ResolveFilePath("World" + Path.DirectorySeparatorChar + loadingRegion + Path.DirectorySeparatorChar + "map_" + loadingRegion + ".txt");
                    orig.Invoke(self);
                    self.filePath = minimapPath;
                }
            }
        }

        orig.Invoke(self);
    }

    /// <summary>
    /// After orig, the world's abstract rooms exist with their connection arrays. This hook copies
    /// the enabled ones into abstractRooms, lets ShuffleMain rewrite their connections in place
    /// and, when enabled, builds the locator goals. Regions excluded by logic or by the user return
    /// before any change.
    /// </summary>
    private void LoadWorldHook(On.World.orig_LoadWorld orig, World self, SlugcatStats.Name slugcatNumber, List<AbstractRoom> abstractRoomsList, int[] swarmRooms, int[] shelters, int[] gates)
    {
        orig.Invoke(self, slugcatNumber, abstractRoomsList, swarmRooms, shelters, gates);

        // Randomize room connections
        if (game != null && game.IsStorySession)
        {
            // With the burden on, the user's region toggles are ignored, and only the logic
            // exclusion (regionCfg second item false) can stop randomizing. Without the burden,
            // that exclusion applies only to regions listed in regionsForceDefault.
            if (BurdenEnabled() || options.regionsForceDefault.Contains(self.name))
            {
                if (options.regionCfg.ContainsKey(self.name) && !options.regionCfg[self.name].Item2)
                {
                    Logger.LogDebug("Region is excluded from randomization by logic. Not randomizing");
                    return;
                }
            }
            if (!BurdenEnabled() && options.regionsEnabled.ContainsKey(self.name) && !options.regionsEnabled[self.name].Value)
            {
                Logger.LogDebug("Region is excluded from randomization by user. Not randomizing");
                return;
            }

            Logger.LogDebug("Region finished loading. Randomizing room connections...");
            // Rebuilt on every randomized load. Every shuffle step, IntegrityCheck and the locator
            // work only on rooms in this list.
            abstractRooms = new List<AbstractRoom>();

            int disabledRooms = 0;
            for (int i = 0; i < self.abstractRooms.Length; i++)
            {
                // Ignore disabled rooms
                if (self.DisabledMapRooms.Contains(self.abstractRooms[i].name))
                {
                    // Rooms listed in DisabledMapRooms are left out, so no shuffle step moves
                    // them.
                    disabledRooms++;
                    continue;
                }

                // Rest are valid for randomization
                abstractRooms.Add(self.abstractRooms[i]);
            }

            // The first number is the total, rebuilt from the kept and skipped counts.
            if (disabledRooms > 0) Logger.LogDebug(string.Format("{0} rooms found in region, {1} are disabled. {2} can be randomized", abstractRooms.Count + disabledRooms, disabledRooms, abstractRooms.Count));
            else Logger.LogDebug(string.Format("{0} rooms found in region", abstractRooms.Count));

            // Changes the connection arrays of the listed rooms in place, before the game uses
            // them.
            ShuffleMain();
            Logger.LogDebug("Finished randomizing room connections");

            // Room Locator
            if (options.assistantEnabled.Value)
            {
                AssistantPopulateGoals(self);
            }
        }
    }

    /// <summary>
    /// Chooses the seed from the shuffle frequency option and the save state, so layouts repeat or
    /// change as that option says.
    /// </summary>
    private void SetSeed()
    {
        string setting = options.shuffleFrequency.Value;
        // Called only for story sessions, so the session is a StoryGameSession with a save state.
        SaveState state = (game!.session as StoryGameSession)!.saveState!;
        int seed;

        if (setting == "Once per playthrough")
        {
            // Same seed for the whole playthrough: save seed 1234 with the random seed option at 5
            // gives 1239 every cycle.
            seed = state.seed + options.randomSeed.Value;
        }
        else if (setting == "Every successful cycle")
        {
            // Changes by one per cycle. Save seed 1234, cycle 3 and option 5 give 1234*250 + 3 +
            // 10000 + 5 = 318508, and cycle 4 gives 318509. In the default unchecked context, a
            // large product wraps around instead of throwing.
            seed = (state.seed * 250) + state.cycleNumber + 10000 + options.randomSeed.Value;
        }
        else if (setting == "Every cycle + death")
        {
            // Adds the low 16 bits of the current clock ticks (0 to 65535), so each load,
            // including one after a death, gets a different seed.
            seed = state.seed + ((int)System.DateTime.Now.Ticks & 0xffff) + options.randomSeed.Value;
        }
        else if (options.manualSeed.Value.Length > 0)
        {
            // Any other setting uses the manual seed when its text is not empty. The text's UTF-8
            // bytes are hashed with MD5 and the first four hash bytes are read as an int, so the
            // same text always gives the same layout.
            try
            {
                seed = BitConverter.ToInt32(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(options.manualSeed.Value)), 0);
            }
            catch (Exception e)
            {
                Logger.LogError(string.Format("Failed to convert string \"{0}\" into integer seed: {1}", options.manualSeed.Value, e));
                // A failure falls back to seed 0, so rand is always created.
                seed = 0;
            }
        }
        else
        {
            // Manual mode with empty seed text uses seed 0.
            seed = 0;
        }

        // A new generator per load restarts the sequence, which is what lets a seeded layout
        // repeat.
        rand = new System.Random(seed);
        Logger.LogDebug(string.Format("RNG seed set to {0}", seed));
    }

    /// <summary>
    /// Loads the user lists on every load, since options can change between cycles. The per-region
    /// tables and logic are rebuilt only on the first load or when the character changes.
    /// </summary>
    private void LoadAll(SlugcatStats.Name playerCharacter, Region region, RainWorldGame.SetupValues setupValues)
    {
        LoadCustomRules();

        if (!loaded || playerCharacter != logicCharacter)
        {
            Logger.LogDebug(string.Format("Loading logic for character {0}", playerCharacter));
            loaded = true;
            logicCharacter = playerCharacter;
            // Cleared before GetAllRegionInfo adds SHELTER and GATE flags; LoadLogic then merges
            // the logic file into the same dictionary.
            logic = new Dictionary<string, List<string>>();

            GetAllRegionInfo(playerCharacter, region, setupValues);
            LoadLogic();
            // Locator goals come only from a file, so they are reloaded together with the logic.
            AssistantLoadGoals();
        }

        Logger.LogDebug(string.Format("Logic for character {0} is loaded", playerCharacter));
    }

    /// <summary>
    /// Builds the cross-region tables. For each region in regions.txt, a world loader for this
    /// character supplies the world lines, which are scanned for conditional links, rooms and
    /// creatures. A second pass over the raw world file adds spawns for rooms the first pass gave
    /// none. Each region has its own try, so a region that fails is logged and skipped while the
    /// others still load.
    /// </summary>
    private void GetAllRegionInfo(SlugcatStats.Name playerCharacter, Region region, RainWorldGame.SetupValues setupValues)
    {
        List<string> allRegions = new();
        var regionLines = File.ReadAllLines(AssetManager.ResolveFilePath("World" + Path.DirectorySeparatorChar + "regions.txt"));
        foreach (string regionName in regionLines)
        {
            string region1 = regionName.Trim();
            if (region1.Length > 0)
            {
                allRegions.Add(region1);
            }
        }

        allRegionRooms = new();
        flatAllRegionRooms = new();
        allRegionCreatures = new();
        allRegionConnections = new();
        allRegionCondVaryingRooms = new();
        allRegionRoomFlags = new();

        for (int i = 0; i < allRegions.Count; i++)
        {
            string loadingRegion = allRegions[i];
            Logger.LogDebug(string.Format("Loading region {0} to retrieve room info for logic", loadingRegion));

            try
            {
                // Use world loader to load the world
                WorldLoader worldLoader = new WorldLoader(null, playerCharacter, false, loadingRegion, region, setupValues);
                // The first parsing pass reads the world file lines as this loader kept them for
                // the character.
                var lines = worldLoader.lines;

                // Logic stuff - get room names + connected rooms
                List<string> loadedCreatures = new();
                // Section flags, set and cleared by the header and END lines, decide how each
                // following line is read.
                bool roomConditions = false;
                bool roomsSection = false;
                bool creaturesSection = false;
                for (int j = 0; j < lines.Count; j++)
                {
                    string current = lines[j].Trim();
                    // Comments and blank lines are skipped before section headers are checked.
                    if (current.StartsWith("//") || current.Length == 0) continue;

                    if (current == "CONDITIONAL LINKS") roomConditions = true;
                    else if (current == "END CONDITIONAL LINKS") roomConditions = false;
                    else if (current == "ROOMS") roomsSection = true;
                    else if (current == "END ROOMS") roomsSection = false;
                    else if (current == "CREATURES") creaturesSection = true;
                    else if (current == "END CREATURES") creaturesSection = false;
                    else if (roomConditions)
                    {
                        // Conditional links room detection
                        var splitCondLine = current.Split(':');

                        // Needs at least four colon fields; the second names the room. A numeric
                        // third field or a DISCONNECTED fourth marks the room as changing by
                        // condition.
                        if (splitCondLine.Length >= 4)
                        {
                            var condRoomName = splitCondLine[1].Trim();
                            var condChase = splitCondLine[2].Trim();
                            var condActivity = splitCondLine[3].Trim();

                            // The Contains check keeps each room in the list once.
                            if ((int.TryParse(condChase, out _) || condActivity == "DISCONNECTED") && !allRegionCondVaryingRooms.Contains(condRoomName)) allRegionCondVaryingRooms.Add(condRoomName);
                        }
                    }
                    else if (roomsSection)
                    {
                        // Room detection
                        var splitLine = current.Split(':');

                        // Room lines have the form "NAME : exits : flags"; lines with fewer than
                        // two fields are ignored.
                        if (splitLine.Length >= 2)
                        {
                            // Get the name of the room and its connections
                            var roomName = splitLine[0].Trim();
                            var roomConnections = splitLine[1].Split(',');

                            // Count how many of the room's exits are valid connections
                            int countConnected = 0;

                            // Map exit names by connection index
                            allRegionConnections[roomName] = new();
                            while (allRegionConnections[roomName].Count < roomConnections.Length) allRegionConnections[roomName].Add("DISCONNECTED");
                            // Exits keep their position, so "A, DISCONNECTED, B" is stored as [A,
                            // DISCONNECTED, B] and counts 2 connected exits.
                            for (int k = 0; k < roomConnections.Length; k++)
                            {
                                string connName = roomConnections[k].Trim();
                                if (connName != "DISCONNECTED")
                                {
                                    allRegionConnections[roomName][k] = connName;
                                    countConnected += 1;
                                }
                            }

                            // Check room flags for shelters and gates
                            bool hasShelter = false;
                            bool hasGate = false;
                            if (splitLine.Length > 2)
                            {
                                string[] roomFlags = splitLine[2].Split(',');
                                foreach (string flag in roomFlags)
                                {
                                    string cleanFlag = flag.Trim();
                                    // The flag list is created on the room's first flag only, so
                                    // rooms without flags get no entry.
                                    if (!allRegionRoomFlags.ContainsKey(roomName)) allRegionRoomFlags.Add(roomName, new());
                                    allRegionRoomFlags[roomName].Add(cleanFlag);

                                    // Ordinary and ancient shelters are both treated as SHELTER in
                                    // logic.
                                    if (cleanFlag == "SHELTER" || cleanFlag == "ANCIENTSHELTER") hasShelter = true;
                                    if (cleanFlag == "GATE") hasGate = true;
                                }
                            }

                            flatAllRegionRooms.Add(roomName);

                            // Add list by number of connections
                            while (allRegionRooms.Count < countConnected + 1) allRegionRooms.Add(new());
                            // The group list grows as needed. A room with 3 connected exits grows
                            // it to at least four groups and is filed in group 3.
                            allRegionRooms[countConnected].Add(roomName);

                            // Populate logic flags for shelters and gates.
                            // Setting these values in the logic dictionary means filtering is already handled.
                            if (hasShelter || hasGate)
                            {
                                // Putting SHELTER and GATE into logic lets RoomIsSource,
                                // RoomIsTarget, RoomCanMove and the locator test them like flags
                                // from the logic file.
                                if (!logic.ContainsKey(roomName)) logic[roomName] = new();
                                if (hasShelter && !logic[roomName].Contains("SHELTER")) logic[roomName].Add("SHELTER");
                                if (hasGate && !logic[roomName].Contains("GATE")) logic[roomName].Add("GATE");
                            }
                        }
                    }
                    else if (creaturesSection)
                    {
                        // Splits the untrimmed line on " : "; the first field is the spawn's room.
                        var splitCreatureLine = System.Text.RegularExpressions.Regex.Split(lines[j], " : ");
                        var creatureRoomName = splitCreatureLine[0];

                        // If this is a band spawn (i.e. "LINEAGE : ROOM...")
                        if (creatureRoomName == "LINEAGE" && splitCreatureLine.Length > 1)
                        {
                            // For a band spawn the room is the second field.
                            creatureRoomName = splitCreatureLine[1];
                        }

                        if (!allRegionCreatures.ContainsKey(creatureRoomName)) allRegionCreatures.Add(creatureRoomName, new());
                        allRegionCreatures[creatureRoomName].Add(lines[j]);
                        // Records the room, so the raw-file pass below adds no second set of
                        // spawns for it.
                        loadedCreatures.Add(creatureRoomName);
                    }
                }

                // Load the region's world file and add in creatures of rooms not covered above
                var worldFile = File.ReadAllLines(AssetManager.ResolveFilePath("World" + Path.DirectorySeparatorChar + loadingRegion + Path.DirectorySeparatorChar + "world_" + loadingRegion + ".txt"));

                // Second pass over the raw world file; creaturesSection carries over from the
                // first pass and is reset by the headers.
                for (int j = 0; j < worldFile.Length; j++)
                {
                    string current = worldFile[j].Trim();
                    if (current.StartsWith("//") || current.Length == 0) continue;

                    if (current == "CREATURES") creaturesSection = true;
                    else if (current == "END CREATURES") creaturesSection = false;
                    else if (creaturesSection)
                    {
                        // Strip character filter prefix
                        if (worldFile[j].Length > 0 && worldFile[j][0] == '(')
                        {
                            // Drops a leading "(...)" prefix, turning "(X)ROOM : ..." into "ROOM :
                            // ...". The prefix is removed, not checked, so the line is kept
                            // whatever it lists.
                            worldFile[j] = worldFile[j][(worldFile[j].IndexOf(")") + 1)..].Trim();
                        }

                        // Ignore character-specific spawns
                        if (worldFile[j].Length > 0 && worldFile[j][0] == '{') continue;

                        // Load spawn normally
                        var splitCreatureLine = System.Text.RegularExpressions.Regex.Split(worldFile[j], " : ");
                        // Split and LINEAGE handling match the first pass, so both passes key
                        // spawns the same way.
                        var creatureRoomName = splitCreatureLine[0];

                        // If this is a band spawn (i.e. "LINEAGE : ROOM...")
                        if (creatureRoomName == "LINEAGE" && splitCreatureLine.Length > 1)
                        {
                            creatureRoomName = splitCreatureLine[1];
                        }

                        // Only rooms that got no spawns in the first pass take lines from the raw
                        // file.
                        if (!loadedCreatures.Contains(creatureRoomName))
                        {
                            if (!allRegionCreatures.ContainsKey(creatureRoomName)) allRegionCreatures.Add(creatureRoomName, new());
                            allRegionCreatures[creatureRoomName].Add(worldFile[j]);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failed region leaves partial entries from the lines read before the error.
                Logger.LogError(string.Format("Failed to load logic for region {0}: {1}", loadingRegion, e));
            }
        }
    }

    /// <summary>
    /// Reads the logic file into logic, then reduces every room's difficulty flags to one at index
    /// 0 and drops entries that add nothing.
    /// </summary>
    private void LoadLogic()
    {
        // Load custom or default logic file
        string resourcePath = "roomrando" + Path.DirectorySeparatorChar + "custom_logic.txt";
        // custom_logic.txt fully replaces logic.txt when it exists.
        if (!File.Exists(AssetManager.ResolveFilePath(resourcePath)))
        {
            resourcePath = "roomrando" + Path.DirectorySeparatorChar + "logic.txt";
        }
        if (File.Exists(AssetManager.ResolveFilePath(resourcePath)))
        {
            foreach (string line in File.ReadAllLines(AssetManager.ResolveFilePath(resourcePath)))
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith("//") || trimmed.Length == 0) continue;

                // Lines have the form "ROOM : FLAG, FLAG". A line with no colon marks the room
                // EXCLUDE.
                var lineSplit = trimmed.Split(':');

                string roomName = lineSplit[0].Trim();
                if (!logic.ContainsKey(roomName)) logic[roomName] = new();

                if (lineSplit.Length >= 2)
                {
                    var lineArgs = lineSplit[1].Split(',');
                    foreach (var arg in lineArgs)
                    {
                        string flag = arg.Trim();
                        // Repeated flags, also across several lines for the same room, are kept
                        // once.
                        if (!logic[roomName].Contains(flag)) logic[roomName].Add(flag);
                    }
                }
                else if (!logic[roomName].Contains("EXCLUDE")) logic[roomName].Add("EXCLUDE");
            }
            // The count also includes the shelters and gates added from the world files.
            Logger.LogDebug(string.Format("{0} defines {1} rooms with custom logic flags", resourcePath, logic.Count));
        }
        else
        {
            Logger.LogWarning(string.Format("No logic file detected", resourcePath));
        }

        // Resolve difficulty conflicts
        foreach (string roomName in logic.Keys)
        {
            // Every flag from difficultyPriority (AVERAGE, HARD, VERYHARD, EXCLUDE, NEVER,
            // INCLUDE) found on the room is removed, and the one with the highest index there is
            // put back at index 0. For [SWIM, HARD, NEVER], HARD has index 1 and NEVER index 4, so
            // the result is [NEVER, SWIM]. INCLUDE comes last in that list, so it wins over all
            // the others.
            var roomLogic = logic[roomName];
            int mostDifficult = -1;
            for (int i = 0; i < difficultyPriority.Count; i++)
            {
                if (roomLogic.Contains(difficultyPriority[i]))
                {
                    if (i > mostDifficult) mostDifficult = i;
                    roomLogic.Remove(difficultyPriority[i]);
                }
            }
            if (mostDifficult >= 0)
            {
                roomLogic.Insert(0, difficultyPriority[mostDifficult]);
            }
        }

        // Remove logic entries that don't add anything
        List<string> removeRooms = new();
        // An entry left as only INCLUDE is dropped. A missing entry already has rank 0, the same
        // as INCLUDE, and carries no other flags.
        foreach (string roomName in logic.Keys)
        {
            if (logic[roomName].Count == 1 && logic[roomName][0] == "INCLUDE")
            {
                removeRooms.Add(roomName);
            }
        }
        // Keys are removed after the loop, because removing them while enumerating would throw.
        for (int i = 0; i < removeRooms.Count; i++)
        {
            logic.Remove(removeRooms[i]);
        }
    }

    /// <summary>
    /// Rebuilds the user lists on every load. They stay empty while the burden is active, so user
    /// settings then have no effect.
    /// </summary>
    private void LoadCustomRules()
    {
        userFrequentRooms = new();
        roomPriorityList = new();
        userAlwaysRandomize = new();
        userNeverRandomize = new();

        // Load lists if burden is disabled
        if (!BurdenEnabled())
        {
            // User specified frequent rooms
            foreach (var room in options.userFrequentRooms.Value.Split(new char[] { ' ', ',' }))
            {
                // Splits on spaces and commas, so "A, B" yields an empty piece that the length
                // check skips. Names are uppercased to match the helpers below.
                string trimmed = room.Trim().ToUpper();
                if (trimmed.Length > 0)
                {
                    userFrequentRooms.Add(trimmed);
                    // Frequent rooms also seed the priority list that ShuffleFromAllRegions
                    // consumes.
                    roomPriorityList.Add(trimmed);
                }
            }
            Logger.LogDebug(string.Format("{0} frequent rooms specified by user", userFrequentRooms.Count));

            // User specified rooms that will be randomized regardless of region
            foreach (var room in options.userAlwaysRandomize.Value.Split(new char[] { ' ', ',' }))
            {
                string trimmed = room.Trim().ToUpper();
                if (trimmed.Length > 0)
                {
                    userAlwaysRandomize.Add(trimmed);
                }
            }
            Logger.LogDebug(string.Format("{0} always randomized rooms specified by user", userAlwaysRandomize.Count));

            // User specified rooms that will never be randomized, either as source or destination
            foreach (var room in options.userNeverRandomize.Value.Split(new char[] { ' ', ',' }))
            {
                string trimmed = room.Trim().ToUpper();
                if (trimmed.Length > 0)
                {
                    userNeverRandomize.Add(trimmed);
                }
            }
            Logger.LogDebug(string.Format("{0} never randomized rooms specified by user", userNeverRandomize.Count));
        }
    }

    private bool RoomUserFrequent(string roomName)
    {
        // Each helper uppercases the name, so user lists match regardless of case.
        return userFrequentRooms.Contains(roomName.ToUpper());
    }

    private bool RoomUserAllowed(string roomName)
    {
        return userAlwaysRandomize.Contains(roomName.ToUpper());
    }

    private bool RoomUserDisallowed(string roomName)
    {
        return userNeverRandomize.Contains(roomName.ToUpper());
    }

    private bool RoomIsDifficult(string roomName)
    {
        // User-allowed and frequent rooms are never difficult; user-disallowed rooms always are.
        if (RoomUserAllowed(roomName) || RoomUserFrequent(roomName)) return false;
        if (RoomUserDisallowed(roomName)) return true;

        int difficultyValue = 0;
        // Without a logic entry, or with a first flag outside difficultyOrder, the rank stays 0.
        if (logic.ContainsKey(roomName) && difficultyOrder.Contains(logic[roomName][0]))
        {
            difficultyValue = difficultyOrder.IndexOf(logic[roomName][0]);
        }

        // Raises the den room to rank 4, so it counts as difficult unless the setting is 4 or
        // higher.
        if (roomName == slugcatStartRoomName && difficultyValue < 4) difficultyValue = 4;
        // With shuffleDifficulty at 1, an AVERAGE room (rank 1) is allowed and a HARD room (rank
        // 2) is difficult.
        return difficultyValue > options.shuffleDifficulty.Value;
    }

    private bool RoomIsExcluded(string roomName)
    {
        // Excluded means difficult, or flagged SWIM or DARK while the matching option is on.
        if (RoomIsDifficult(roomName)) return true;
        // User-allowed rooms are never difficult, so returning here also exempts them from the
        // SWIM and DARK options.
        if (RoomUserAllowed(roomName)) return false;

        if (logic.ContainsKey(roomName))
        {
            var roomLogic = logic[roomName];
            if (options.excludeSwim.Value && roomLogic.Contains("SWIM")) return true;
            if (options.excludeDark.Value && roomLogic.Contains("DARK")) return true;
        }

        return false;
    }

    /// <summary>
    /// Decides whether a room from another region may be brought into the current one. Exclusion
    /// and the NO_OTHER_REGIONS, SHELTER and GATE flags reject even user-listed rooms. User-allowed
    /// and frequent rooms do skip the region settings below.
    /// </summary>
    private bool RoomIsSource(string roomName)
    {
        if (RoomIsExcluded(roomName)) return false;

        // The region code is taken as the first two characters of the room name.
        string regionName = roomName[..2];

        if (logic.ContainsKey(roomName))
        {
            var roomLogic = logic[roomName];
            if (roomLogic.Contains("NO_OTHER_REGIONS")) return false;
            if (roomLogic.Contains("SHELTER")) return false;
            if (roomLogic.Contains("GATE")) return false;
            // A point of interest can be a source only with relocatePOI on, or when the user lists
            // it.
            if (roomLogic.Contains("POINT_OF_INTEREST") && !options.relocatePOI.Value && !RoomUserAllowed(roomName) && !RoomUserFrequent(roomName)) return false;
        }

        if (RoomUserAllowed(roomName) || RoomUserFrequent(roomName)) return true;

        // Region has its own settings
        if (options.regionsForceDefault.Contains(regionName) && options.regionCfg.ContainsKey(regionName) && !options.regionCfg[regionName].Item3) return false;
        // In all-regions mode without the burden, a region whose source toggle is off supplies no
        // rooms.
        if (options.anyRegion.Value == 1 && !BurdenEnabled() && options.regionsSource.ContainsKey(regionName) && !options.regionsSource[regionName].Value) return false;

        return true;
    }

    /// <summary>
    /// Decides whether a room of the current region may be replaced. The den, rooms that change by
    /// condition, rooms the user lists as never or frequent, and rooms flagged KEEP,
    /// POINT_OF_INTEREST, SHELTER or GATE always stay.
    /// </summary>
    private bool RoomIsTarget(string roomName)
    {
        if (roomName == slugcatStartRoomName) return false;
        if (allRegionCondVaryingRooms!.Contains(roomName)) return false;

        if (RoomUserDisallowed(roomName) || RoomUserFrequent(roomName)) return false;

        if (logic.ContainsKey(roomName))
        {
            var roomLogic = logic[roomName];
            if (roomLogic.Contains("KEEP")) return false;
            if (roomLogic.Contains("POINT_OF_INTEREST")) return false;
            if (roomLogic.Contains("SHELTER")) return false;
            if (roomLogic.Contains("GATE")) return false;
            // Pearl and vista rooms stay only while their exclude options are on.
            if (roomLogic.Contains("PEARL") && options.excludePearls.Value) return false;
            if (roomLogic.Contains("VISTA") && options.excludeVistas.Value) return false;
            // For a room with logic, being excluded still makes it a target unless it is tagged
            // NEVER or user-disallowed. A HARD room above the difficulty setting is therefore
            // swapped out of the region rather than kept.
            if (RoomIsExcluded(roomName)) return !roomLogic.Contains("NEVER") && !RoomUserDisallowed(roomName);
        }
        else if (RoomIsExcluded(roomName)) return false;

        return true;
    }

    /// <summary>
    /// Decides whether ShuffleInnerSwap may move a room within its region. Excluded rooms never
    /// move; points of interest, shelters and gates move only when their relocate options are on.
    /// </summary>
    private bool RoomCanMove(string roomName)
    {
        if (RoomIsExcluded(roomName)) return false;

        if (logic.ContainsKey(roomName))
        {
            var roomLogic = logic[roomName];
            if (roomLogic.Contains("POINT_OF_INTEREST") && !options.relocatePOI.Value) return false;
            if (roomLogic.Contains("SHELTER") && !options.relocateShelters.Value) return false;
            if (roomLogic.Contains("GATE") && !options.relocateGates.Value) return false;
            if (roomLogic.Contains("PEARL") && options.excludePearls.Value) return false;
            if (roomLogic.Contains("VISTA") && options.excludeVistas.Value) return false;
        }

        return true;
    }

    private void ShuffleFromAllRegions(WorldLoader worldLoader)
    {
        // This function stores "old" room names (room not part of the world to be loaded) and replaces them with "new" rooms which should be part of the world to be loaded
        // It also edits the world files in memory to ensure connections and creatures are set up properly.

        // Burden - always 100% randomize
        int swapAmount = options.shuffleAmount.Value;
        // The burden forces every target to be replaced.
        if (BurdenEnabled()) swapAmount = 100;

        // Identify targets
        List<string> targets = new();
        for (int i = 0; i < flatAllRegionRooms!.Count; i++)
        {
            // Targets are rooms whose names start with the region code and an underscore and that
            // pass RoomIsTarget.
            if (flatAllRegionRooms[i].StartsWith(worldLoader.worldName + "_") && RoomIsTarget(flatAllRegionRooms[i]))
            {
                targets.Add(flatAllRegionRooms[i]);
            }
        }

        // Identify candidates from source rooms
        List<List<string>> candidateListByCount = new();
        List<string> fullCandidateList = new();
        while (candidateListByCount.Count < allRegionRooms!.Count)
        {
            candidateListByCount.Add(new List<string>());
        }
        for (int i = 0; i < flatAllRegionRooms.Count; i++)
        {
            string roomName = flatAllRegionRooms[i];
            // Candidates come only from other regions, so no candidate carries the current prefix.
            // The renaming below therefore never matches a name it has just written.
            if (RoomIsSource(roomName) && !roomName.StartsWith(worldLoader.worldName + "_"))
            {
                fullCandidateList.Add(roomName);

                // Each candidate is also filed under its connected-exit count, mirroring
                // allRegionRooms.
                for (int j = 0; j < allRegionRooms!.Count; j++)
                {
                    if (allRegionRooms[j].Contains(roomName))
                    {
                        candidateListByCount[j].Add(roomName);
                    }
                }
            }
        }

        Logger.LogDebug(string.Format("{0} rooms in the current region that can be replaced", targets.Count));
        Logger.LogDebug(string.Format("{0} rooms found across all regions that we can use", fullCandidateList.Count));

        // Pick specific targets to not replace
        int replaceCount = (int)Math.Ceiling(targets.Count * (100 - swapAmount) * 0.01);
        // Despite its name, replaceCount is the number of targets held back. 40 targets at 75%
        // give ceil(40 * 25 * 0.01) = 10, drawn at random and removed, which leaves 30 to replace.
        // A drawn user-allowed room is added back, so it is still replaced.
        List<string> keepSpecialTargets = new();
        for (int i = 0; i < replaceCount; i++)
        {
            int rnd = rand!.Next(0, targets.Count);
            if (RoomUserAllowed(targets[rnd])) keepSpecialTargets.Add(targets[rnd]);
            targets.RemoveAt(rnd);
            // Stops early once targets run out, as happens at 0%.
            if (targets.Count == 0) break;
        }
        targets.AddRange(keepSpecialTargets);
        Logger.LogDebug(string.Format("{0}% of rooms will be swapped ({1} rooms)", swapAmount, targets.Count));

        // Pick swaps
        swapMap = new();
        List<string> resumeCreatureSpawns = new();
        for (int i = 0; i < targets.Count; i++)
        {
            string target = targets[i];

            int targetDifficulty = 0;
            // The target's connected-exit group, found by first match; a room not found in any
            // group stays at 0.
            for (int j = 0; j < allRegionRooms.Count; j++)
            {
                if (allRegionRooms[j].Contains(target))
                {
                    targetDifficulty = j;
                    break;
                }
            }

            // Special swaps mode
            if (targetDifficulty > 0 && candidateListByCount[targetDifficulty].Count > 0)
            {
                // Only targets with at least one connected exit and a remaining candidate of the
                // same count get a new room.
                bool specialSuccess = false;
                // Frequent rooms are tried in the order the user listed them. One counts only if
                // it is in the target's exit-count group, passes RoomIsSource and comes from
                // another region.
                for (int j = 0; j < roomPriorityList!.Count; j++)
                {
                    string cand = roomPriorityList[j];
                    bool targetRegionHasRoom = false;
                    for (int k = 0; k < allRegionRooms[targetDifficulty].Count; k++)
                    {
                        if (allRegionRooms[targetDifficulty][k].ToUpper() == cand)
                        {
                            targetRegionHasRoom = true;
                            // The world file needs the room's own casing, so the uppercased user
                            // entry is replaced with the stored name.
                            cand = allRegionRooms[targetDifficulty][k]; // need to use correct casing
                            break;
                        }
                    }
                    if (targetRegionHasRoom && RoomIsSource(cand) && !cand.StartsWith(worldLoader.worldName + "_"))
                    {
                        specialSuccess = true;
                        swapMap.Add((target, cand));
                        resumeCreatureSpawns.Add(target);
                        // A placed frequent room is used up: it is removed from the priority list
                        // and from both candidate pools.
                        roomPriorityList.Remove(cand.ToUpper());
                        // Remove any removed candidates, so they don't get reused
                        if (fullCandidateList.Contains(cand))
                        {
                            fullCandidateList.Remove(cand);
                        }
                        for (int k = 0; k < candidateListByCount.Count; k++)
                        {
                            if (candidateListByCount[k].Contains(cand))
                            {
                                candidateListByCount[k].Remove(cand);
                            }
                        }
                        break;
                    }
                }

                // Defaults to normal random mode
                if (!specialSuccess)
                {
                    // Otherwise a random candidate from the same exit-count group is taken.
                    int rnd = rand!.Next(0, candidateListByCount[targetDifficulty].Count);
                    string candName = candidateListByCount[targetDifficulty][rnd];
                    // Removed from both pools, so no room is placed twice.
                    candidateListByCount[targetDifficulty].RemoveAt(rnd);
                    fullCandidateList.Remove(candName);
                    swapMap.Add((target, candName));
                    resumeCreatureSpawns.Add(target);
                }
            }
            // Disconnected room
            else if (candidateListByCount[targetDifficulty].Count == 0)
            {
                // When no candidate of that count is left, the target maps to itself. It is not
                // added to resumeCreatureSpawns, so it keeps its spawns. A target with no
                // connected exits gets no pair at all.
                swapMap.Add((target, target));
            }
        }

        Logger.LogDebug(string.Format("Modifying world file in memory (rooms, conditional links)"));

        // Modify world file in memory
        var lines = worldLoader.lines;
        bool roomsSection = false;
        bool creaturesSection = false;
        // Walks the in-memory world file. Creature lines are not renamed here, so they still name
        // the old rooms for the removal pass.
        for (int i = 0; i < lines.Count; i++)
        {
            if (lines[i] == "ROOMS")
            {
                roomsSection = true;
            }
            else if (lines[i] == "END ROOMS")
            {
                roomsSection = false;
            }
            else if (lines[i] == "CREATURES")
            {
                creaturesSection = true;
            }
            else if (lines[i] == "END CREATURES")
            {
                creaturesSection = false;
            }

            if (!creaturesSection)
            {
                for (int j = 0; j < swapMap.Count; j++)
                {
                    var map = swapMap[j];
                    // The pairs are applied one after another to the same line, covering room
                    // lines, links in other rooms' lines and conditional links.
                    if (lines[i].Contains(map.Item1))
                    {
                        // Swap room name - whole word
                        lines[i] = System.Text.RegularExpressions.Regex.Replace(lines[i], string.Format(@"\b{0}\b", map.Item1), map.Item2);

                        // Rebuild connections to fit the destination room's exits
                        if (roomsSection && lines[i].StartsWith(map.Item2 + " :"))
                        {
                            // In the ROOMS section, the renamed room's own line "NEW : links :
                            // flags" is rebuilt.
                            string[] splitLine = lines[i].Split(':');
                            if (splitLine.Length >= 2)
                            {
                                // Get filtered list of destination room
                                var destConns = new List<string>();
                                // The old room's links, in order, with DISCONNECTED dropped.
                                foreach (var conn in splitLine[1].Split(','))
                                {
                                    string name = conn.Trim();
                                    if (name != "DISCONNECTED") destConns.Add(name);
                                }

                                // Construct new line by destination room's connection length
                                var newConns = new List<string>();
                                // The new room's exit layout is filled slot by slot. With layout
                                // [C, DISCONNECTED, D] and old links X, Y, the line becomes "NEW :
                                // X, DISCONNECTED, Y". Both rooms of a pair have the same
                                // connected count, so the links run out exactly at the last
                                // connected slot.
                                for (int k = 0; k < allRegionConnections![map.Item2].Count; k++)
                                {
                                    if (allRegionConnections[map.Item2][k] == "DISCONNECTED")
                                    {
                                        newConns.Add("DISCONNECTED");
                                    }
                                    else
                                    {
                                        newConns.Add(destConns[0]);
                                        destConns.RemoveAt(0);
                                    }
                                }

                                // Build new line
                                var newLine = new List<string> { map.Item2, string.Join(", ", newConns) };

                                // Retrieve flags
                                if (allRegionRoomFlags!.ContainsKey(map.Item2))
                                {
                                    // The new room's own flags replace whatever flags the old line
                                    // had.
                                    newLine.Add(string.Join(", ", allRegionRoomFlags[map.Item2]));
                                }

                                lines[i] = string.Join(" : ", newLine).Trim();
                            }
                        }
                    }
                }
            }
        }

        Logger.LogDebug(string.Format("Finished swapping {0} rooms with rooms from other regions", swapMap.Count));

        // Handle creature spawns - remove old ones and add in new ones
        Logger.LogDebug(string.Format("Modifying world file in memory (creatures)"));
        creaturesSection = false;
        for (int i = lines.Count - 1; i >= 0; i--)
        {
            // Going backwards here
            if (lines[i] == "END CREATURES")
            {
                creaturesSection = true;
            }
            else if (lines[i] == "CREATURES")
            {
                creaturesSection = false;
            }

            if (creaturesSection)
            {
                // Remove creature spawns of replaced rooms
                // This can be done ahead of inserting new spawns because we loop backwards
                var splitLine = System.Text.RegularExpressions.Regex.Split(lines[i], " : ");
                // Spawn lines are keyed the same way as in GetAllRegionInfo, including band
                // spawns.
                string creatureRoom = splitLine[0];

                // If this is a band spawn (i.e. "LINEAGE : ROOM...")
                if (creatureRoom == "LINEAGE" && splitLine.Length > 1)
                {
                    creatureRoom = splitLine[1];
                }

                // Spawn lines of replaced rooms still carry the old name, which is how they match
                // resumeCreatureSpawns.
                if (resumeCreatureSpawns.Contains(creatureRoom))
                {
                    lines.RemoveAt(i);
                }
            }
        }
        Logger.LogDebug(string.Format("Removed creature spawns for rooms that were replaced"));

        // Re-insert creature spawns by iterating forwards again
        // This gives predictable behaviour for seeded randomization
        int creatureLine = lines.IndexOf("CREATURES") + 1;
        // Each line is inserted right after the CREATURES header at the same index, so later pairs
        // end up above earlier ones. Only rooms that replaced a target and have known spawns get a
        // line. The stored line already names the new room, matching the renamed room line.
        for (int i = 0; i < swapMap.Count; i++)
        {
            string roomName = swapMap[i].Item2;
            if (resumeCreatureSpawns.Contains(swapMap[i].Item1) && allRegionCreatures!.ContainsKey(roomName))
            {
                // Spawn one random creature
                int rnd = rand!.Next(0, allRegionCreatures[roomName].Count);
                // One spawn line is picked at random from all lines stored for that room.
                lines.Insert(creatureLine, allRegionCreatures[roomName][rnd]);
            }
        }
        Logger.LogDebug(string.Format("Added creature spawns to new rooms"));
    }

    /// <summary>
    /// Order of the in-region steps: the room swap always runs, then optional random rewiring of
    /// the swapped rooms' links, then optional pairing of unused pipes. IntegrityCheck comes last
    /// and cuts any one-way or dangling link the earlier steps left.
    /// </summary>
    private void ShuffleMain()
    {
        Logger.LogDebug(string.Format("Randomizing rooms within current region"));
        ShuffleInnerSwap();

        if (options.trulyRandom.Value)
        {
            Logger.LogDebug(string.Format("Further randomizing connections (Truly random connections)"));
            ShuffleTrueRandom();
        }

        if (options.connectUnusedPipes.Value)
        {
            Logger.LogDebug(string.Format("Connecting unused pipes"));
            // Pairs exits that are already -1, in addition to the rewiring above.
            ShuffleTrueRandom(true);
        }

        Logger.LogDebug(string.Format("Running final integrity check"));
        IntegrityCheck();
    }

    /// <summary>
    /// Groups movable rooms by connected-exit count, picks the share of rooms to shuffle, and swaps
    /// rooms within each group. Rooms only trade places with rooms of the same count, so every exit
    /// gets a link.
    /// </summary>
    private void ShuffleInnerSwap()
    {
        int swapAmount = options.shuffleAmount.Value;
        if (BurdenEnabled()) swapAmount = 100;

        // Source swapping
        List<List<AbstractRoom>> sortedRooms = new();
        List<AbstractRoom> validRooms = new();
        for (int i = 0; i < abstractRooms!.Count; i++)
        {
            var room = abstractRooms[i];
            int countConnections = 0;
            for (int j = 0; j < room.connections.Length; j++)
            {
                // Negative entries are unlinked exits and are not counted.
                if (room.connections[j] >= 0)
                {
                    countConnections += 1;
                }
            }
            // Groups are created even for counts that end up unused, so a group's index always
            // equals its exit count.
            while (sortedRooms.Count < countConnections + 1)
            {
                sortedRooms.Add(new List<AbstractRoom>());
            }
            // Rooms with no linked exit never move.
            if (countConnections >= 1 && RoomCanMove(room.name))
            {
                // Rooms with 0 doors cause issues and should never be moved
                sortedRooms[countConnections].Add(room);
                validRooms.Add(room);
            }
        }
        Logger.LogDebug(string.Format("{0} rooms can be randomized", validRooms.Count));

        // Rooms were already swapped in from all regions - only keep rooms that are part of the swap map
        if (earlySwap)
        {
            // Walks backwards so RemoveAt does not skip an element.
            for (int i = validRooms.Count - 1; i >= 0; i--)
            {
                var room = validRooms[i];

                bool foundMatch = false;
                for (int j = 0; j < swapMap!.Count; j++)
                {
                    // Keeps a room only if it is the second name of a pair, meaning a room swapped
                    // in from another region or a target that found no match.
                    if (swapMap[j].Item2 == room.name)
                    {
                        foundMatch = true;
                        break;
                    }
                }
                if (!foundMatch)
                {
                    validRooms.RemoveAt(i);
                    for (int j = 0; j < sortedRooms.Count; j++)
                    {
                        if (sortedRooms[j].Contains(room))
                        {
                            sortedRooms[j].Remove(room);
                            break;
                        }
                    }
                }
            }
        }
        // Normal random selection - allows choosing swap percentage
        else
        {
            // Same percentage rule as for targets. 40 movable rooms at 75% hold back ceil(40 * 25
            // * 0.01) = 10 rooms at random. A held-back room leaves its group, unless it is
            // user-allowed: then it stays in its group and is added back.
            int inactiveRooms = (int)Math.Ceiling(validRooms.Count * (100 - swapAmount) * 0.01);
            var keepSpecialRooms = new List<AbstractRoom>();
            for (int i = 0; i < inactiveRooms; i++)
            {
                int rnd = rand!.Next(0, validRooms.Count);
                var room = validRooms[rnd];
                if (RoomUserAllowed(room.name)) keepSpecialRooms.Add(room);
                else
                {
                    for (int j = 0; j < sortedRooms.Count; j++)
                    {
                        if (sortedRooms[j].Contains(room))
                        {
                            sortedRooms[j].Remove(room);
                            break;
                        }
                    }
                }
                validRooms.RemoveAt(rnd);
                if (validRooms.Count == 0) break;
            }

            // Moved out here so that we keep special rooms swapped no matter what.
            validRooms.AddRange(keepSpecialRooms);

            // Map of rooms that are being randomized
            swapMap = new();
            // Identity pairs, so ShuffleTrueRandom filters on the same set of rooms.
            for (int i = 0; i < validRooms.Count; i++)
            {
                var room = validRooms[i].name;
                swapMap.Add((room, room));
            }
        }

        // The count includes any user-allowed rooms that were added back.
        Logger.LogDebug(string.Format("{0}% of rooms will be randomized ({1} rooms)", swapAmount, validRooms.Count));

        // Randomization
        for (int i = 0; i < sortedRooms.Count; i++)
        {
            // Within one exit-count group, two rooms are drawn, and only the first is removed. The
            // second stays and can be drawn again, so a group of three gives two swaps. A group of
            // one only has its exits reordered.
            while (sortedRooms[i].Count >= 2)
            {
                int randomOne = rand!.Next(0, sortedRooms[i].Count);
                AbstractRoom rand1 = sortedRooms[i][randomOne];
                sortedRooms[i].RemoveAt(randomOne);
                int randomTwo = rand!.Next(0, sortedRooms[i].Count);
                AbstractRoom rand2 = sortedRooms[i][randomTwo];
                // After the swap, each room's exits are also reordered, so which pipe leads where
                // changes too.
                SwapRooms(rand1, rand2);
                ShuffleRoomConnections(rand1);
                ShuffleRoomConnections(rand2);
            }
            if (sortedRooms[i].Count == 1)
            {
                ShuffleRoomConnections(sortedRooms[i][0]);
            }
        }
    }

    /// <summary>
    /// In normal mode, cuts every two-way link between rooms in swapMap and pairs the freed exits
    /// at random. In disconnected mode, pairs exits that are already -1 in any room not tagged GATE
    /// or NEVER.
    /// </summary>
    private void ShuffleTrueRandom(bool disconnected = false)
    {
        // Burden
        int swapAmount = options.shuffleAmount.Value;
        // The burden forces 100%, although only the log line below reads swapAmount.
        if (BurdenEnabled()) swapAmount = 100;

        List<(AbstractRoom, int)> shuffledConnections = new();
        for (int i = 0; i < abstractRooms!.Count; i++)
        {
            AbstractRoom room = abstractRooms[i];

            bool validRoom = false;
            if (disconnected)
            {
                // Ignore gate rooms at all times for disconnected pipes
                validRoom = true;
                if (logic!.ContainsKey(room.name))
                {
                    var roomLogic = logic[room.name];
                    // Gates and NEVER rooms keep their unused pipes.
                    if (roomLogic.Contains("GATE") || roomLogic.Contains("NEVER"))
                    {
                        validRoom = false;
                    }
                }
            }
            else
            {
                // For connected-to-connected swaps, just look at swapMap as a simple filter
                for (int j = 0; j < swapMap!.Count; j++)
                {
                    if (swapMap[j].Item2 == room.name)
                    {
                        validRoom = true;
                        break;
                    }
                }
            }
            if (validRoom)
            {
                // Add possible connections - insert at random index
                for (int j = 0; j < room.connections.Length; j++)
                {
                    // Normal mode collects linked exits; disconnected mode collects exits equal to
                    // -1.
                    if ((!disconnected && room.connections[j] >= 0) || (disconnected && room.connections[j] == -1))
                    {
                        // Inserting each exit at a random position builds a shuffled list as it
                        // grows.
                        shuffledConnections.Insert(rand!.Next(0, shuffledConnections.Count), (room, j));
                    }
                }
            }
        }
        Logger.LogDebug(string.Format("{0} room connections can be randomized", shuffledConnections.Count));

        // Separate possible connections into valid and invalid depending on pipe type
        if (disconnected)
        {
            Logger.LogDebug(string.Format("Connecting {0} unused pipes together", shuffledConnections.Count));
        }
        else
        {
            // First remove rooms we aren't going to swap as available connections
            for (int i = shuffledConnections.Count - 1; i >= 0; i--)
            {
                // Keeps only exits of rooms whose name is a second name in swapMap.
                var pair = shuffledConnections[i];
                var room = pair.Item1;

                bool foundMatch = false;
                for (int j = 0; j < swapMap!.Count; j++)
                {
                    if (swapMap[j].Item2 == room.name)
                    {
                        foundMatch = true;
                        break;
                    }
                }
                if (!foundMatch)
                {
                    shuffledConnections.RemoveAt(i);
                }
            }

            // Second remove one-way connections
            // Remove rooms that have a connection to a room, but the other room doesn't have the connection back
            for (int i = shuffledConnections.Count - 1; i >= 0; i--)
            {
                // Keeps an exit only if the room it points to has a listed exit pointing back.
                // Kept exits therefore come in linked pairs, and cutting them leaves no one-way
                // link.
                var pair = shuffledConnections[i];
                AbstractRoom room = pair.Item1;
                int exit = pair.Item2;

                bool foundMatch = false;
                for (int j = 0; j < shuffledConnections.Count; j++)
                {
                    AbstractRoom room2 = shuffledConnections[j].Item1;
                    int exit2 = shuffledConnections[j].Item2;

                    if (room2.index == room.connections[exit] && room2.connections[exit2] == room.index)
                    {
                        foundMatch = true;
                        break;
                    }
                }
                if (!foundMatch)
                {
                    shuffledConnections.RemoveAt(i);
                }
            }

            Logger.LogDebug(string.Format("{0}% of connections will be randomized ({1} connections)", swapAmount, shuffledConnections.Count));

            // Disconnect existing connections
            for (int i = 0; i < shuffledConnections.Count; i++)
            {
                // Every kept exit is set to -1 before re-pairing.
                shuffledConnections[i].Item1.connections[shuffledConnections[i].Item2] = -1;
            }
        }

        // Randomly-pick-next algorithm for truly random connections
        int tryCount = 0;
        // One exit is taken at random, and the first remaining exit of another room not already
        // linked to it is joined in both directions. The taken exit leaves the list either way, so
        // without a partner it stays -1. For A:0 with the list [A:1, B:2], A:1 is skipped as the
        // same room, and B:2 is joined unless B already links to A.
        while (shuffledConnections.Count > 0 && tryCount < 1000)
        {
            // Take random exit off stack
            int randIndex = rand!.Next(0, shuffledConnections.Count);
            (AbstractRoom room, int exit) = shuffledConnections[randIndex];
            shuffledConnections.RemoveAt(randIndex);

            // Iterate the stack to try to randomly find a result
            for (int i = 0; i < shuffledConnections.Count; i++)
            {
                (AbstractRoom room2, int exit2) = shuffledConnections[i];
                if (room2.index != room.index)
                {
                    // Don't connect to something we're already connected to
                    bool matchAlreadyExists = false;
                    for (int j = 0; j < room2.connections.Length; j++)
                    {
                        if (room2.connections[j] == room.index)
                        {
                            matchAlreadyExists = true;
                            break;
                        }
                    }
                    if (matchAlreadyExists)
                    {
                        // Try another of this room's exits
                        tryCount++;
                        continue;
                    }

                    room2.connections[exit2] = room.index;
                    room.connections[exit] = room2.index;
                    shuffledConnections.RemoveAt(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Every exit that is not -1 must point to a room in abstractRooms that links back through some
    /// exit; any other exit is set to -1. Rooms left out of abstractRooms, such as disabled ones,
    /// count as missing, so links into them are cut. Cuts happen during the scan, so a later check
    /// sees links already removed.
    /// </summary>
    private void IntegrityCheck()
    {
        // This function fails gracefully, disconnecting any pipes that are invalid or one-way
        int removedConnections = 0;
        for (int i = 0; i < abstractRooms!.Count; i++)
        {
            AbstractRoom room = abstractRooms[i];
            int roomIndex = room.index;

            for (int j = 0; j < room.connections.Length; j++)
            {
                int exitIndex = room.connections[j];
                if (exitIndex != -1)
                {
                    bool validConnection = false;
                    for (int k = 0; k < abstractRooms.Count; k++)
                    {
                        // Several rooms could share an index; each match is checked for a link
                        // back.
                        if (abstractRooms[k].index == exitIndex)
                        {
                            validConnection = true;

                            // Disconnect one-way connections
                            var otherRoom = abstractRooms[k];
                            bool otherRoomHasConnection = false;
                            for (int l = 0; l < otherRoom.connections.Length; l++)
                            {
                                if (otherRoom.connections[l] == roomIndex)
                                {
                                    otherRoomHasConnection = true;
                                    break;
                                }
                            }
                            if (!otherRoomHasConnection)
                            {
                                removedConnections += 1;
                                // Disconnect
                                room.connections[j] = -1;
                            }
                        }
                    }
                    if (!validConnection)
                    {
                        removedConnections += 1;
                        // Disconnect
                        room.connections[j] = -1;
                    }
                }
            }
        }
        if (removedConnections > 0) Logger.LogWarning(string.Format("{0} invalid connections were found and have been disconnected to prevent errors", removedConnections));
        else Logger.LogDebug(string.Format("Integrity check found no issues"));
    }

    /// <summary>
    /// Reorders this room's linked exits among its own slots: [5, -1, 7] can become [7, -1, 5]
    /// while the -1 stays. Neighbours still point at this room, so the set of linked rooms is
    /// unchanged; only which pipe leads to which neighbour changes. With swapDisconnected, the -1
    /// slots are shuffled in too.
    /// </summary>
    private void ShuffleRoomConnections(AbstractRoom room, bool swapDisconnected = false)
    {
        // Make stack of existing connections
        var exitOptions = new List<int>();
        for (int i = 0; i < room.connections.Length; i++)
        {
            if (room.connections[i] >= 0 | swapDisconnected)
            {
                exitOptions.Add(room.connections[i]);
            }
        }

        // Randomly pick from them to decide the new connections
        for (int i = 0; i < room.connections.Length; i++)
        {
            if (room.connections[i] >= 0 | swapDisconnected)
            {
                // Draws without replacement, so each linked room keeps exactly one slot.
                int random = rand!.Next(0, exitOptions.Count);
                room.connections[i] = exitOptions[random];
                exitOptions.RemoveAt(random);
            }
        }
    }

    /// <summary>
    /// Exchanges the neighbour lists of two rooms with the same connected count, then swaps every
    /// reference between the two indexes in all rooms, so each neighbour points at the room now in
    /// its old partner's place. Room 10 with [20, 4] and room 20 with [10, 6] first become 20 [20,
    /// 4] and 10 [10, 6]. The remap then gives 20 [10, 4] and 10 [20, 6], so the two stay linked.
    /// Each slot takes the next entry of the other list, which requires equal counts.
    /// </summary>
    private void SwapRooms(AbstractRoom room1, AbstractRoom room2)
    {
        // Make stacks of exits
        var room1Exits = new List<int>();
        var room2Exits = new List<int>();
        for (int i = 0; i < room1.connections.Length; i++)
        {
            if (room1.connections[i] >= 0)
            {
                room1Exits.Add(room1.connections[i]);
            }
        }
        for (int i = 0; i < room2.connections.Length; i++)
        {
            if (room2.connections[i] >= 0)
            {
                room2Exits.Add(room2.connections[i]);
                room2.connections[i] = room1Exits[0];
                room1Exits.RemoveAt(0);
            }
        }

        // Pop from stacks to keep the pairings the same
        for (int i = 0; i < room1.connections.Length; i++)
        {
            if (room1.connections[i] >= 0)
            {
                room1.connections[i] = room2Exits[0];
                room2Exits.RemoveAt(0);
            }
        }

        // Update references in other rooms
        for (int i = 0; i < abstractRooms!.Count; i++)
        {
            AbstractRoom otherRoom = abstractRooms[i];
            for (int j = 0; j < otherRoom.connections.Length; j++)
            {
                if (otherRoom.connections[j] == room1.index)
                {
                    otherRoom.connections[j] = room2.index;
                }
                else if (otherRoom.connections[j] == room2.index)
                {
                    otherRoom.connections[j] = room1.index;
                }
            }
        }
    }

    // Room locator
    private void AssistantLoadGoals()
    {
        // Reads "ROOM : Goal name" lines from locator.txt. A room listed twice keeps its first
        // name, and a missing file leaves the dictionary empty.
        assistantAllGoals = new();

        // Map of room names to goal names defined in config
        string path = "roomrando" + Path.DirectorySeparatorChar + "locator.txt";
        if (File.Exists(AssetManager.ResolveFilePath(path)))
        {
            foreach (string line in File.ReadAllLines(AssetManager.ResolveFilePath(path)))
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith("//") || trimmed.Length == 0) continue;

                var lineSplit = trimmed.Split(':');
                if (lineSplit.Length >= 2)
                {
                    string room = lineSplit[0].Trim();
                    string name = lineSplit[1].Trim();

                    if (!assistantAllGoals.ContainsKey(room))
                    {
                        assistantAllGoals[room] = name;
                    }
                }
            }
        }

        Logger.LogDebug(string.Format("Loaded {0} room locator goals from file", assistantAllGoals.Count));
    }

    /// <summary>
    /// Labels the rooms of the loaded region: goals from the file first, then shelters as "Nearest
    /// Shelter", then gates, each only when the room has no label yet. Rooms with the same label
    /// become one pause menu button.
    /// </summary>
    private void AssistantPopulateGoals(World world)
    {
        // Create list of goals for this region
        // Text needs to be hardcoded because when generating button labels this function is too early in the load sequence
        string textShelter = "Nearest Shelter";
        string textGate = "Gate to {0}";
        string textGate2 = "Gate to {0} / {1}";
        assistantGoalsList = new();
        for (int i = 0; i < abstractRooms!.Count; i++)
        {
            string roomName = abstractRooms[i].name;

            if (assistantAllGoals!.ContainsKey(roomName))
            {
                string goalName = assistantAllGoals[roomName];
                assistantGoalsList.Add(roomName, goalName);
            }

            if (logic!.ContainsKey(roomName) && logic[roomName].Contains("SHELTER") && !assistantGoalsList.ContainsKey(roomName))
            {
                assistantGoalsList.Add(roomName, textShelter);
            }

            if (logic!.ContainsKey(roomName) && logic[roomName].Contains("GATE"))
            {
                string regionHere = world.name;
                // When reading gate names, the region codes LM and RM are matched as SL and SS.
                if (regionHere == "LM") regionHere = "SL";
                if (regionHere == "RM") regionHere = "SS";

                string destination = "";
                string destinationResolved = "Unknown Region";
                string[] splitRoom = roomName.Split('_');
                string multi = "";

                // Gate names split into three parts, such as GATE_XX_YY. In XX the destination is
                // YY, in YY it is XX, and the name is translated through the game's translator.
                if (splitRoom.Length == 3)
                {
                    if (splitRoom[1] == regionHere)
                    {
                        destination = splitRoom[2];
                    }
                    else if (splitRoom[2] == regionHere)
                    {
                        destination = splitRoom[1];
                    }
                    else
                    {
                        // Some gate rooms don't include the current region
                        // Note: this gets the region full name for the CURRENT player, not the one that unlocks the gate
                        string full1 = Region.GetRegionFullName(splitRoom[1], game!.StoryCharacter);
                        // If neither part is the current region, both full names are shown.
                        string full2 = Region.GetRegionFullName(splitRoom[2], game!.StoryCharacter);

                        string full1translated = Custom.rainWorld.inGameTranslator.Translate(full1);
                        string full2translated = Custom.rainWorld.inGameTranslator.Translate(full2);
                        multi = string.Format(textGate2, full1translated, full2translated);
                    }
                    if (destination.Length > 0)
                    {
                        string full = Region.GetRegionFullName(destination, game!.StoryCharacter);
                        destinationResolved = Custom.rainWorld.inGameTranslator.Translate(full);
                    }
                }

                // Default if destination is not set
                if (multi.Length == 0) multi = string.Format(textGate, destinationResolved);

                // Falls back to "Gate to Unknown Region" when the name does not split into three
                // parts.
                if (!assistantGoalsList.ContainsKey(roomName)) assistantGoalsList.Add(roomName, multi);
            }
        }
        Logger.LogDebug(string.Format("{0} room locator goals are valid in this region", assistantGoalsList.Count));
    }

    /// <summary>
    /// Builds distances to one goal room, level by level. The goal has 0, and each newly reached
    /// room gets its lowest known neighbour's value plus its own weight. A room absent from
    /// abstractRooms gives an empty dictionary.
    /// </summary>
    private Dictionary<string, int> AssistantCalculateDistance(string roomName)
    {
        // Get the room in this region
        Dictionary<string, int> currentDistances = new();
        for (int i = 0; i < abstractRooms!.Count; i++)
        {
            if (abstractRooms[i].name == roomName)
            {
                AbstractRoom startRoom = abstractRooms[i];
                currentDistances[startRoom.name] = 0;

                List<AbstractRoom> level;
                List<AbstractRoom> nextLevel = new();

                // The first level is every room the goal links to.
                for (int j = 0; j < abstractRooms.Count; j++)
                {
                    if (startRoom.connections.Contains(abstractRooms[j].index))
                    {
                        nextLevel.Add(abstractRooms[j]);
                    }
                }

                // Each round fills in the current level and gathers the next from rooms with no
                // distance yet. The loop ends when a round finds no new room, so rooms not
                // reachable by links have no entry.
                do
                {
                    level = nextLevel;
                    nextLevel = new();

                    for (int j = 0; j < level.Count; j++)
                    {
                        string lName = level[j].name;
                        int lowestNeighbour = int.MaxValue;

                        for (int k = 0; k < abstractRooms.Count; k++)
                        {
                            if (level[j].connections.Contains(abstractRooms[k].index))
                            {
                                AbstractRoom r = abstractRooms[k];
                                if (currentDistances.ContainsKey(r.name))
                                {
                                    if (currentDistances[r.name] < lowestNeighbour)
                                        lowestNeighbour = currentDistances[r.name];
                                }
                                else if (!nextLevel.Contains(r) && !level.Contains(r))
                                {
                                    nextLevel.Add(r);
                                }
                            }
                        }
                        if (lowestNeighbour < int.MaxValue)
                        {
                            // Add additional distance for difficult logic
                            int extraDist = 2;
                            // Weights come from the difficulty flag. Goal G is 0, a neighbour A
                            // tagged HARD gets 0 + 7 = 7, and A's untagged neighbour B gets 7 + 2
                            // = 9.
                            if (logic!.ContainsKey(lName) && logic[lName].Count > 0 && difficultyOrder.Contains(logic[lName][0]))
                            {
                                extraDist = difficultyWeight[difficultyOrder.IndexOf(logic[lName][0])];
                            }
                            currentDistances.Add(lName, lowestNeighbour + extraDist);
                        }
                    }
                }
                while (nextLevel.Count != 0);

                break;
            }
        }
        return currentDistances;
    }

    /// <summary>
    /// Computes a distance map for every room with the given goal name, then keeps the map where
    /// the camera's current room scores lowest, so the nearest such room is chosen. If no map
    /// reaches the current room, the distances are cleared, which the signal hook reports as no
    /// path.
    /// </summary>
    private void AssistantSetGoal(string goalName)
    {
        // Get list of rooms to find the distance to
        var rooms = new List<string>();
        var allGoals = assistantGoalsList!.Keys;
        for (int i = 0; i < allGoals.Count; i++)
        {
            var roomName = allGoals.ElementAt(i);
            if (assistantGoalsList[roomName] == goalName)
            {
                rooms.Add(roomName);
            }
        }

        // Get full distance table
        var allDistances = new List<Dictionary<string, int>>();
        for (int i = 0; i < rooms.Count; i++)
        {
            allDistances.Add(AssistantCalculateDistance(rooms[i]));
        }

        // Get distance from current room to goal
        string currentRoomName = "";
        // Uses the first camera's room as the player's position.
        if (game!.cameras.Length > 0 && game!.cameras[0].room != null)
        {
            currentRoomName = game!.cameras[0].room.abstractRoom.name;
        }

        // Get closest room to current position
        if (currentRoomName.Length > 0)
        {
            int lowestDist = int.MaxValue;
            int lowestIndex = -1;

            for (int i = 0; i < allDistances.Count; i++)
            {
                if (allDistances[i].ContainsKey(currentRoomName) && allDistances[i][currentRoomName] < lowestDist)
                {
                    lowestDist = allDistances[i][currentRoomName];
                    lowestIndex = i;
                }
            }

            if (lowestIndex > -1)
            {
                Logger.LogDebug(string.Format("Room Locator: Pointing toward room {0}", rooms[lowestIndex]));
                assistantRoomDistances = allDistances[lowestIndex];
                return;
            }
            else
            {
                Logger.LogWarning(string.Format("Room Locator: Room is inaccessible from current location"));
                assistantRoomDistances = new();
                return;
            }
        }
        else if (allDistances.Count > 0)
        {
            Logger.LogWarning(string.Format("Room Locator: Couldn't detect current room, picking first goal instead of closest"));
            // Without a known current room, the first matching goal room is used; with no rooms at
            // all, the previous distances stay.
            assistantRoomDistances = allDistances[0];
        }
    }

    /// <summary>
    /// In all-regions mode, a room is built with world.region set to the region named by its
    /// two-letter prefix, and the region is restored afterwards. Gate rooms and prefixes that are
    /// not a known region use the current region. After construction, placed exit symbols are
    /// filtered for every story room.
    /// </summary>
    private void RoomCtorHook(On.Room.orig_ctor orig, Room self, RainWorldGame game, World world, AbstractRoom abstractRoom)
    {
        if (game != null && world != null)
        {
            if (game.IsStorySession && options.anyRegion.Value == 1 && !abstractRoom.name.StartsWith("GATE_") && !BurdenEnabled())
            {
                // Load the room with the world's region temporarily set to the room's own region
                Region currentRegion = world.region;
                Region? destinationRegion = game!.overWorld.GetRegion(abstractRoom.name[..2]);

                if (destinationRegion != null)
                {
                    world.region = destinationRegion;
                }

                orig.Invoke(self, game, world, abstractRoom);

                world.region = currentRegion;
            }
            else
            {
                orig.Invoke(self, game, world, abstractRoom);
            }
        }
        else
        {
            orig.Invoke(self, game, world, abstractRoom);
        }

        if (game != null
        && game.IsStorySession
        && self.roomSettings != null)
        {
            var roomSettings = self.roomSettings;

            // Looping backwards so removing an object doesn't skip the next one
            for (int i = roomSettings.placedObjects.Count - 1; i >= 0; i--)
            {
                var placedObject = roomSettings.placedObjects[i];

                // Hidden pipe
                if (options.revealHiddenPipes.Value && placedObject.type == PlacedObject.Type.ExitSymbolHidden && !self.IsGateRoom())
                {
                    // Hidden pipe symbols are removed outside gate rooms when revealHiddenPipes is
                    // on.
                    roomSettings.placedObjects.RemoveAt(i);
                }

                // Shelter entrance being put into gate
                if (options.relocateShelters.Value && placedObject.type == PlacedObject.Type.ExitSymbolShelter && self.IsGateRoom())
                {
                    // Shelter symbols are removed from gate rooms while shelters can relocate. The
                    // two checks need opposite gate states, so one object is never removed twice.
                    roomSettings.placedObjects.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Once a gate has loaded the next region, each camera's pipe symbols are rebuilt while
    /// shelters can relocate.
    /// </summary>
    private void RegionGateNewWorldLoadedHook(On.RegionGate.orig_NewWorldLoaded orig, RegionGate self)
    {
        orig.Invoke(self);

        // Clear pipe symbol cache to add symbols based on new world
        if (game != null && game.IsStorySession && options.relocateShelters.Value)
        {
            for (int i = 0; i < game.cameras.Length; i++)
            {
                RoomCamera camera = game.cameras[i];
                if (camera != null)
                {
                    Logger.LogDebug(string.Format("New region loaded, refreshing pipe symbols in current room"));
                    camera.shortcutGraphics.NewRoom();
                }
            }
        }
    }

    private void KarmaLadderScreenSingalHook(On.Menu.KarmaLadderScreen.orig_Singal orig, KarmaLadderScreen self, MenuObject sender, string message)
    {
        // If we're detecting that a regular sleep is happening (Not passage and not die-then-sleep)
        // Then set this flag that causes SaveStateCtorHook to pass through the original seed
        if (message == "CONTINUE")
        {
            sleepContinue = true;
            lastSeed = self.saveState.seed;
        }
        if (message == "PASSAGE")
        {
            Logger.LogDebug(string.Format("Attempting to make things a little more normal for passage region select"));
            // Clearing game makes every hook that tests game != null pass through until the next
            // world loader with a game sets it again.
            game = null;
        }

        orig.Invoke(self, sender, message);
    }

    /// <summary>
    /// Copies the stored seed only into the first SaveState built after a CONTINUE, then clears the
    /// flag. The next SetSeed therefore starts from the save's seed.
    /// </summary>
    private void SaveStateCtorHook(On.SaveState.orig_ctor orig, SaveState self, SlugcatStats.Name saveStateNumber, PlayerProgression progression)
    {
        orig.Invoke(self, saveStateNumber, progression);
        if (sleepContinue)
        {
            sleepContinue = false;
            self.seed = lastSeed;
        }
    }

    private void ShortcutGraphicsDrawHook(On.ShortcutGraphics.orig_Draw orig, ShortcutGraphics self, float timeStacker, Vector2 camPos)
    {
        orig.Invoke(self, timeStacker, camPos);

        // Room Locator - highlight exits that take you closer to goal
        if (game != null
        && game.IsStorySession
        && options.assistantEnabled.Value)
        {
            for (int i = 0; i < self.entranceSprites.GetLength(0); i++)
            {
                FSprite s = self.entranceSprites[i, 0];
                // Only sprites mapped to an exit index are checked.
                if (s != null && self.entraceSpriteToRoomExitIndex[i] > -1)
                {
                    AbstractRoom destination = self.room.world.GetAbstractRoom(self.room.abstractRoom.connections[self.entraceSpriteToRoomExitIndex[i]]);
                    if (destination != null && assistantRoomDistances.ContainsKey(self.room.abstractRoom.name) && assistantRoomDistances.ContainsKey(destination.name))
                    {
                        int currentDistance = assistantRoomDistances[self.room.abstractRoom.name];
                        int otherDistance = assistantRoomDistances[destination.name];
                        // Tints a pipe only when its destination is nearer the goal: current room
                        // 9, destination 7 gets tinted. Rooms without a distance entry get no
                        // tint.
                        if (otherDistance < currentDistance)
                        {
                            s.color *= assistantHighlightColor;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Adds the locator controls to the first page when the current region has goals: an Off
    /// button, one button per distinct goal name, a status label and a title. Failures are logged
    /// and the menu opens without them.
    /// </summary>
    private void PauseMenuCtorHook(On.Menu.PauseMenu.orig_ctor orig, PauseMenu self, ProcessManager manager, RainWorldGame game)
    {
        orig.Invoke(self, manager, game);

        // Room Locator
        if (game.IsStorySession && options.assistantEnabled.Value && assistantGoalsList.Count > 0)
        {
            try
            {
                Vector2 basePos = self.pages[0].pos;
                // The Off button sends "fcrrAssistantOff" to PauseMenuSingalHook.
                assistantToggleButton = new SimpleButton(self, self.pages[0], "Off", "fcrrAssistantOff", basePos + new Vector2(50f, 175f), new Vector2(250f, 30f));
                self.pages[0].subObjects.Add(assistantToggleButton);
                List<string> allGoals = new();
                var goalValues = assistantGoalsList.Values;
                for (int i = 0; i < goalValues.Count; i++)
                {
                    string goal = goalValues.ElementAt(i);
                    if (!allGoals.Contains(goal))
                    {
                        allGoals.Add(goal);
                    }
                }
                // Goal names appear once each, in alphabetical order.
                allGoals.Sort();
                assistantGoalButtons = new Dictionary<string, SimpleButton>();
                int startOffset = 180;
                // Built from the last name to the first, adding 35 each time. With three goals,
                // the last sits at 215, the middle at 250 and the first at 285, topmost. The
                // status label then goes 30 and the title 50 above the top button.
                for (int i = allGoals.Count - 1; i >= 0; i--)
                {
                    startOffset += 35;
                    string goalDisplay = allGoals[i];
                    // Each button sends "fcrrGoal_" followed by its name, which the signal hook
                    // strips off again.
                    var button = new SimpleButton(self, self.pages[0], goalDisplay, string.Format("fcrrGoal_{0}", goalDisplay), basePos + new Vector2(50f, startOffset), new Vector2(250f, 25f));
                    self.pages[0].subObjects.Add(button);
                    assistantGoalButtons.Add(goalDisplay, button);
                }
                var label = new MenuLabel(self, self.pages[0], "Room Locator", basePos + new Vector2(50f, startOffset + 50), new Vector2(250f, 25f), false);
                self.pages[0].subObjects.Add(label);
                // Shows the status saved from earlier openings.
                assistantStatusLabel = new MenuLabel(self, self.pages[0], assistantStatusString, basePos + new Vector2(50f, startOffset + 30), new Vector2(250f, 25f), false);
                assistantStatusLabel.label.color = assistantStatusColor.rgb;
                self.pages[0].subObjects.Add(assistantStatusLabel);
            }
            catch (Exception e)
            {
                Logger.LogError(string.Format("Error adding Room Locator to pause menu: {0}", e));
            }
        }
    }

    private void PauseMenuSingalHook(On.Menu.PauseMenu.orig_Singal orig, PauseMenu self, MenuObject sender, string message)
    {
        // orig runs first, so the pause menu's own handling of the signal comes first.
        orig.Invoke(self, sender, message);

        // Room Locator
        if (game.IsStorySession && options.assistantEnabled.Value && assistantGoalsList.Count > 0)
        {
            if (message == "fcrrAssistantOff")
            {
                self.PlaySound(SoundID.MENU_Button_Standard_Button_Pressed);
                // Turning the locator off empties the distances, which stops all highlighting.
                assistantRoomDistances = new();
                assistantCurrentGoal = "";
                assistantStatusString = "Not locating anything";
                assistantStatusColor = HSLgrey;
            }
            else if (message.StartsWith("fcrrGoal_"))
            {
                self.PlaySound(SoundID.MENU_Button_Standard_Button_Pressed);
                // Drops the 9-character "fcrrGoal_" prefix to get the goal name.
                assistantCurrentGoal = message[9..];
                AssistantSetGoal(assistantCurrentGoal);
                // Empty distances after AssistantSetGoal mean the current room cannot reach any
                // room with that goal.
                if (assistantRoomDistances.Count > 0)
                {
                    assistantStatusString = string.Format("Locating {0}", assistantCurrentGoal);
                    assistantStatusColor = HSLgreen;
                }
                else
                {
                    assistantStatusString = "Can't find path to destination";
                    assistantCurrentGoal = "";
                    assistantStatusColor = HSLred;
                }
            }
        }
    }

    private void PauseMenuUpdateHook(On.Menu.PauseMenu.orig_Update orig, PauseMenu self)
    {
        orig.Invoke(self);

        // Copies the status into the label only when it changed. The Off button is white while
        // nothing is being located and grey otherwise, and the current goal's button is green
        // while all others are grey. Any exception here is caught and ignored.
        if (game.IsStorySession && options.assistantEnabled.Value && assistantGoalsList.Count > 0)
        {
            try
            {
                // Keep the status label and button colours in sync with the current goal
                if (assistantStatusLabel.text != assistantStatusString)
                {
                    assistantStatusLabel.text = assistantStatusString;
                    assistantStatusLabel.label.color = assistantStatusColor.rgb;
                }

                if (assistantRoomDistances.Count == 0)
                {
                    assistantToggleButton.rectColor = HSLwhite;
                    assistantToggleButton.labelColor = HSLwhite;
                }
                else
                {
                    assistantToggleButton.rectColor = HSLgrey;
                    assistantToggleButton.labelColor = HSLgrey;
                }
                var goalKeys = assistantGoalButtons.Keys;
                for (int i = 0; i < goalKeys.Count; i++)
                {
                    string newGoal = goalKeys.ElementAt(i);

                    if (assistantCurrentGoal == newGoal)
                    {
                        assistantGoalButtons[newGoal].rectColor = HSLgreen;
                        assistantGoalButtons[newGoal].labelColor = HSLgreen;
                    }
                    else
                    {
                        assistantGoalButtons[newGoal].rectColor = HSLgrey;
                        assistantGoalButtons[newGoal].labelColor = HSLgrey;
                    }
                }
            }
            catch
            {
            }
        }
    }

    // Expedition Enhanced
    private void SetupExpeditionsEnhanced()
    {
        // Registers the labyrinth burden. BurdenEnabled later asks Expeditions Enhanced whether
        // content "bur-labyrinth" is active.
        var labyrinthBurden = new LabyrinthBurden();
        ExpeditionsEnhanced.RegisterExpeditionContent(new CustomContent[] { labyrinthBurden });
    }

    // Wrap call to Expeditions Enhanced
    // This wrapper prevents the mod from crashing if it is not installed and BurdenEnabled is called
    private bool BurdenEnabled()
    {
        // && short-circuits, so BurdenEnabledUnsafe runs only after the plugin was detected.
        return expeditionsEnhanced && BurdenEnabledUnsafe();
    }
    private bool BurdenEnabledUnsafe()
    {
        return ExpeditionsEnhanced.ActiveContent("bur-labyrinth");
    }

    // - Expedition Enhanced Burden Fixes -
    // These hooks ignore exceptions thrown during story sessions
    private void AbstractCreatureUpdateHook(On.AbstractCreature.orig_Update orig, AbstractCreature self, int time)
    {
        // Each hook from here on runs orig inside a try during story sessions and ignores what it
        // throws; otherwise it calls orig directly.
        if (game.IsStorySession)
        {
            try
            {
                orig.Invoke(self, time);
            }
            catch
            {
            }
        }
        else
        {
            orig.Invoke(self, time);
        }
    }

    private void FliesWorldAICtorHook(On.FliesWorldAI.orig_ctor orig, FliesWorldAI self, World world)
    {
        if (game.IsStorySession)
        {
            try
            {
                orig.Invoke(self, world);
            }
            catch
            {
            }
        }
        else
        {
            orig.Invoke(self, world);
        }
    }

    private float GetSwarmRoomDistanceHook(On.FliesWorldAI.orig_GetSwarmRoomDistance orig, FliesWorldAI self, WorldCoordinate coord, int swarmRoomIndex)
    {
        if (game.IsStorySession)
        {
            try
            {
                return orig.Invoke(self, coord, swarmRoomIndex);
            }
            catch
            {
                // A failed distance lookup returns 0.
                return 0f;
            }
        }
        else
        {
            return orig.Invoke(self, coord, swarmRoomIndex);
        }
    }

    private float AttractionValueForCreatureHook(On.GhostWorldPresence.orig_AttractionValueForCreature orig, GhostWorldPresence self, AbstractRoom room, CreatureTemplate.Type tp, float defValue)
    {
        if (game.IsStorySession)
        {
            try
            {
                return orig.Invoke(self, room, tp, defValue);
            }
            catch
            {
                // A failed attraction lookup returns 0.
                return 0f;
            }
        }
        else
        {
            return orig.Invoke(self, room, tp, defValue);
        }
    }

    private void OEshiftViewHook(On.AboveCloudsView.orig_OEshiftView orig, AboveCloudsView self)
    {
        if (game.IsStorySession)
        {
            try
            {
                orig.Invoke(self);
            }
            catch
            {
                // On failure, the view's yShift is set to this fixed value instead.
                self.yShift = -18135f;
            }
        }
        else
        {
            orig.Invoke(self);
        }
    }
}
