// Stand-in for HookGen's MMHOOK_RainWorld.dll: one On.* member for each hook Room Randomizer adds.
// The hooked stand-in methods run through the hook when one is added, passing their own body as orig.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace On
{
    public static class HookEndpoints
    {
        // Host side: removes every hook, as in a fresh game process
        public static void Clear()
        {
            foreach (var type in typeof(HookEndpoints).Assembly.GetTypes().Where(t => t.Namespace != null && t.Namespace.StartsWith("On")))
            {
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => typeof(Delegate).IsAssignableFrom(f.FieldType)))
                {
                    field.SetValue(null, null);
                }
            }
        }
    }

    public static class RainWorld
    {
        public delegate void orig_OnModsInit(global::RainWorld self);
        public delegate void hook_OnModsInit(orig_OnModsInit orig, global::RainWorld self);
        /// <summary>
        /// This is a plain static field here, where HookGen declares an event whose add installs a
        /// MonoMod hook. Two hooks added with += become one multicast delegate here, and each is
        /// called with the same orig. With HookGen, each hook's orig calls the next hook instead.
        /// </summary>
        public static hook_OnModsInit OnModsInit;
    }

    public static class WorldLoader
    {
        public delegate void orig_ctor_RainWorldGame_Name_bool_string_Region_SetupValues(global::WorldLoader self, RainWorldGame game, SlugcatStats.Name playerCharacter, bool singleRoomWorld, string worldName, Region region, RainWorldGame.SetupValues setupValues);
        public delegate void hook_ctor_RainWorldGame_Name_bool_string_Region_SetupValues(orig_ctor_RainWorldGame_Name_bool_string_Region_SetupValues orig, global::WorldLoader self, RainWorldGame game, SlugcatStats.Name playerCharacter, bool singleRoomWorld, string worldName, Region region, RainWorldGame.SetupValues setupValues);
        public static hook_ctor_RainWorldGame_Name_bool_string_Region_SetupValues ctor_RainWorldGame_Name_bool_string_Region_SetupValues;

        public delegate void orig_GeneratePopulation(global::WorldLoader self, bool fresh);
        public delegate void hook_GeneratePopulation(orig_GeneratePopulation orig, global::WorldLoader self, bool fresh);
        public static hook_GeneratePopulation GeneratePopulation;
    }

    public static class World
    {
        public delegate void orig_LoadMapConfig(global::World self, SlugcatStats.Name slugcatNumber);
        public delegate void hook_LoadMapConfig(orig_LoadMapConfig orig, global::World self, SlugcatStats.Name slugcatNumber);
        public static hook_LoadMapConfig LoadMapConfig;

        public delegate void orig_LoadWorld(global::World self, SlugcatStats.Name slugcatNumber, List<AbstractRoom> abstractRoomsList, int[] swarmRooms, int[] shelters, int[] gates);
        public delegate void hook_LoadWorld(orig_LoadWorld orig, global::World self, SlugcatStats.Name slugcatNumber, List<AbstractRoom> abstractRoomsList, int[] swarmRooms, int[] shelters, int[] gates);
        public static hook_LoadWorld LoadWorld;
    }

    public static class Room
    {
        public delegate void orig_ctor(global::Room self, RainWorldGame game, global::World world, AbstractRoom abstractRoom);
        public delegate void hook_ctor(orig_ctor orig, global::Room self, RainWorldGame game, global::World world, AbstractRoom abstractRoom);
        public static hook_ctor ctor;
    }

    public static class RegionGate
    {
        public delegate void orig_NewWorldLoaded(global::RegionGate self);
        public delegate void hook_NewWorldLoaded(orig_NewWorldLoaded orig, global::RegionGate self);
        public static hook_NewWorldLoaded NewWorldLoaded;
    }

    public static class SaveState
    {
        public delegate void orig_ctor(global::SaveState self, SlugcatStats.Name saveStateNumber, PlayerProgression progression);
        public delegate void hook_ctor(orig_ctor orig, global::SaveState self, SlugcatStats.Name saveStateNumber, PlayerProgression progression);
        public static hook_ctor ctor;
    }

    public static class ShortcutGraphics
    {
        public delegate void orig_Draw(global::ShortcutGraphics self, float timeStacker, Vector2 camPos);
        public delegate void hook_Draw(orig_Draw orig, global::ShortcutGraphics self, float timeStacker, Vector2 camPos);
        public static hook_Draw Draw;
    }

    public static class AbstractCreature
    {
        public delegate void orig_Update(global::AbstractCreature self, int time);
        public delegate void hook_Update(orig_Update orig, global::AbstractCreature self, int time);
        public static hook_Update Update;
    }

    public static class FliesWorldAI
    {
        public delegate void orig_ctor(global::FliesWorldAI self, global::World world);
        public delegate void hook_ctor(orig_ctor orig, global::FliesWorldAI self, global::World world);
        public static hook_ctor ctor;

        public delegate float orig_GetSwarmRoomDistance(global::FliesWorldAI self, WorldCoordinate coord, int swarmRoomIndex);
        /// <summary>
        /// With several hooks added, only the last hook's return value comes back here, because
        /// they run as one multicast delegate and are not chained.
        /// </summary>
        public delegate float hook_GetSwarmRoomDistance(orig_GetSwarmRoomDistance orig, global::FliesWorldAI self, WorldCoordinate coord, int swarmRoomIndex);
        public static hook_GetSwarmRoomDistance GetSwarmRoomDistance;
    }

    public static class GhostWorldPresence
    {
        public delegate float orig_AttractionValueForCreature(global::GhostWorldPresence self, AbstractRoom room, CreatureTemplate.Type tp, float defValue);
        public delegate float hook_AttractionValueForCreature(orig_AttractionValueForCreature orig, global::GhostWorldPresence self, AbstractRoom room, CreatureTemplate.Type tp, float defValue);
        public static hook_AttractionValueForCreature AttractionValueForCreature;
    }

    public static class AboveCloudsView
    {
        public delegate void orig_OEshiftView(global::AboveCloudsView self);
        public delegate void hook_OEshiftView(orig_OEshiftView orig, global::AboveCloudsView self);
        public static hook_OEshiftView OEshiftView;
    }
}

namespace On.DevInterface
{
    public static class MapPage
    {
        public delegate void orig_LoadMapConfig(global::DevInterface.MapPage self);
        public delegate void hook_LoadMapConfig(orig_LoadMapConfig orig, global::DevInterface.MapPage self);
        public static hook_LoadMapConfig LoadMapConfig;
    }
}

namespace On.Menu
{
    public static class KarmaLadderScreen
    {
        public delegate void orig_Singal(global::Menu.KarmaLadderScreen self, global::Menu.MenuObject sender, string message);
        public delegate void hook_Singal(orig_Singal orig, global::Menu.KarmaLadderScreen self, global::Menu.MenuObject sender, string message);
        public static hook_Singal Singal;
    }

    public static class PauseMenu
    {
        public delegate void orig_ctor(global::Menu.PauseMenu self, ProcessManager manager, RainWorldGame game);
        public delegate void hook_ctor(orig_ctor orig, global::Menu.PauseMenu self, ProcessManager manager, RainWorldGame game);
        public static hook_ctor ctor;

        public delegate void orig_Singal(global::Menu.PauseMenu self, global::Menu.MenuObject sender, string message);
        public delegate void hook_Singal(orig_Singal orig, global::Menu.PauseMenu self, global::Menu.MenuObject sender, string message);
        public static hook_Singal Singal;

        public delegate void orig_Update(global::Menu.PauseMenu self);
        public delegate void hook_Update(orig_Update orig, global::Menu.PauseMenu self);
        public static hook_Update Update;
    }
}
