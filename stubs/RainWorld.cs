// Stand-in for Rain World's own code (Assembly-CSharp): the game files, world loading, sessions, rooms, menus and Remix,
// with only the members Room Randomizer calls and what the host side needs to drive them. Nothing is rendered or played.
// The members that Room Randomizer hooks run through their On.* hook when one is added (see HookGen.cs).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Menu.Remix.MixedUI;
using UnityEngine;

// Game files
public static class AssetManager
{
    // Set by the host: the mod folders first, then the game folder
    public static List<string> folders = new List<string>();

    public static string GameFolder => folders[folders.Count - 1];

    public static string ResolveFilePath(string path)
    {
        foreach (string folder in folders)
        {
            string full = Path.Combine(folder, path);
            if (File.Exists(full) || Directory.Exists(full)) return full;
        }
        return Path.Combine(GameFolder, path);
    }
}

public class ExtEnum<T> where T : ExtEnum<T>
{
    public readonly string value;

    /// <summary>
    /// register is ignored here. No value is added to a list of known entries or given an index, as
    /// Rain World's ExtEnum does when register is true, so any string makes a usable value.
    /// </summary>
    public ExtEnum(string value, bool register = false)
    {
        this.value = value;
    }

    public override string ToString() => value;
    public override bool Equals(object obj) => obj is T other && other.value == value;
    public override int GetHashCode() => value.GetHashCode();
    public static bool operator ==(ExtEnum<T> a, ExtEnum<T> b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ExtEnum<T> a, ExtEnum<T> b) => !(a == b);
}

public class SlugcatStats
{
    public class Name : ExtEnum<Name>
    {
        public static readonly Name White = new Name("White", true);
        public static readonly Name Yellow = new Name("Yellow", true);
        public static readonly Name Red = new Name("Red", true);

        public Name(string value, bool register = false) : base(value, register) { }
    }
}

public class SoundID : ExtEnum<SoundID>
{
    public static readonly SoundID MENU_Button_Standard_Button_Pressed = new SoundID("MENU_Button_Standard_Button_Pressed", true);

    public SoundID(string value, bool register = false) : base(value, register) { }
}

public class CreatureTemplate
{
    public class Type : ExtEnum<Type>
    {
        public Type(string value, bool register = false) : base(value, register) { }
    }
}

public class InGameTranslator
{
    // English: the text is its own translation
    public string Translate(string s) => s;
}

public class RainWorld
{
    public InGameTranslator inGameTranslator = new InGameTranslator();

    public RainWorld()
    {
        RWCustom.Custom.rainWorld = this;
    }

    public void OnModsInit()
    {
        On.RainWorld.orig_OnModsInit orig = self => { };
        if (On.RainWorld.OnModsInit != null) On.RainWorld.OnModsInit(orig, this);
        else orig(this);
    }
}

namespace RWCustom
{
    public static class Custom
    {
        public static RainWorld rainWorld;
    }
}

// Session
public class ProcessManager
{
    public RainWorld rainWorld;

    public ProcessManager(RainWorld rainWorld)
    {
        this.rainWorld = rainWorld;
    }
}

public class PlayerProgression { }

public class GameSession { }

public class StoryGameSession : GameSession
{
    public SaveState saveState;

    public StoryGameSession(SaveState saveState)
    {
        this.saveState = saveState;
    }
}

public class SaveState
{
    // Each slugcat's starting den, filled by the host
    public static readonly Dictionary<SlugcatStats.Name, string> storyDens = new Dictionary<SlugcatStats.Name, string>();
    private static readonly System.Random seeds = new System.Random();

    public SlugcatStats.Name saveStateNumber;
    public int seed;
    public int cycleNumber;

    public SaveState(SlugcatStats.Name saveStateNumber, PlayerProgression progression)
    {
        On.SaveState.orig_ctor orig = (self, s, p) => self.Init(s, p);
        if (On.SaveState.ctor != null) On.SaveState.ctor(orig, this, saveStateNumber, progression);
        else orig(this, saveStateNumber, progression);
    }

    private void Init(SlugcatStats.Name saveStateNumber, PlayerProgression progression)
    {
        this.saveStateNumber = saveStateNumber;
        seed = seeds.Next(0, 10000);
    }

    public static string GetStoryDenPosition(SlugcatStats.Name slugcat, out bool isVanilla)
    {
        isVanilla = true;
        return storyDens.TryGetValue(slugcat, out string den) ? den : "";
    }
}

public class RainWorldGame
{
    public struct SetupValues { }

    public ProcessManager manager;
    public GameSession session;
    public OverWorld overWorld;
    public RoomCamera[] cameras;
    public SetupValues setupValues;

    // A story session for the given save state, or without one a session of another kind (such as arena)
    public RainWorldGame(ProcessManager manager, SaveState storySave)
    {
        this.manager = manager;
        // The save state comes in as an argument and the session is built from it, whereas Rain
        // World's RainWorldGame takes only the ProcessManager and builds its session from the
        // manager.
        session = storySave != null ? new StoryGameSession(storySave) : new GameSession();
        overWorld = new OverWorld();
        cameras = new[] { new RoomCamera(this) };
    }

    public bool IsStorySession => session is StoryGameSession;
    public SlugcatStats.Name StoryCharacter => (session as StoryGameSession)?.saveState.saveStateNumber;
}

public class Region
{
    public string name;

    public Region(string name)
    {
        this.name = name;
    }

    public static string GetRegionFullName(string regionAcro, SlugcatStats.Name slugcatIndex)
    {
        string path = AssetManager.ResolveFilePath("World" + Path.DirectorySeparatorChar + regionAcro + Path.DirectorySeparatorChar + "displayname.txt");
        return File.Exists(path) ? File.ReadAllText(path).Trim() : "Unknown Region";
    }
}

public class OverWorld
{
    public Region[] regions;

    public OverWorld()
    {
        regions = File.ReadAllLines(AssetManager.ResolveFilePath("World" + Path.DirectorySeparatorChar + "regions.txt"))
            .Select(l => l.Trim()).Where(l => l.Length > 0).Select(l => new Region(l)).ToArray();
    }

    public Region GetRegion(string rName) => regions.FirstOrDefault(r => r.name == rName);
}

// World loading
public struct WorldCoordinate
{
    public int room;
    public int x;
    public int y;
    public int abstractNode;

    public WorldCoordinate(int room, int x, int y, int abstractNode)
    {
        this.room = room;
        this.x = x;
        this.y = y;
        this.abstractNode = abstractNode;
    }
}

public class AbstractRoom
{
    public string name;
    public int index;
    public int[] connections;
    public bool shelter;
    public bool isAncientShelter;
    public bool gate;
    public List<AbstractCreature> creatures = new List<AbstractCreature>();
    public List<AbstractCreature> entitiesInDens = new List<AbstractCreature>();

    public AbstractRoom(string name, int[] connections, int index)
    {
        this.name = name;
        this.connections = connections;
        this.index = index;
    }
}

public class AbstractCreature
{
    public World world;
    public string spawnData;
    public WorldCoordinate pos;
    public int timeSpentHere;

    public AbstractCreature(World world, string spawnData, WorldCoordinate pos)
    {
        this.world = world;
        this.spawnData = spawnData;
        this.pos = pos;
    }

    public void Update(int time)
    {
        On.AbstractCreature.orig_Update orig = (self, t) => self.UpdateBody(t);
        if (On.AbstractCreature.Update != null) On.AbstractCreature.Update(orig, this, time);
        else orig(this, time);
    }

    private void UpdateBody(int time)
    {
        // The creature's room is looked up in its world, and is null when missing from it
        timeSpentHere += world.GetAbstractRoom(pos.room).name.Length > 0 ? time : 0;
    }
}

public class World
{
    public Region region;
    public string name;
    public AbstractRoom[] abstractRooms = new AbstractRoom[0];
    public List<string> DisabledMapRooms = new List<string>();
    public int[] swarmRooms = new int[0];
    public int[] shelters = new int[0];
    public int[] gates = new int[0];

    // Every map config line LoadMapConfig read
    public List<string> mapConfigLines = new List<string>();

    public World(RainWorldGame game, Region region, string name, bool singleRoomWorld)
    {
        this.region = region;
        this.name = name;
    }

    public AbstractRoom GetAbstractRoom(int room) => abstractRooms.FirstOrDefault(r => r.index == room);

    public void LoadWorld(SlugcatStats.Name slugcatNumber, List<AbstractRoom> abstractRoomsList, int[] swarmRooms, int[] shelters, int[] gates)
    {
        On.World.orig_LoadWorld orig = (self, s, r, sw, sh, g) => self.LoadWorldBody(s, r, sw, sh, g);
        if (On.World.LoadWorld != null) On.World.LoadWorld(orig, this, slugcatNumber, abstractRoomsList, swarmRooms, shelters, gates);
        else orig(this, slugcatNumber, abstractRoomsList, swarmRooms, shelters, gates);
    }

    private void LoadWorldBody(SlugcatStats.Name slugcatNumber, List<AbstractRoom> abstractRoomsList, int[] swarmRooms, int[] shelters, int[] gates)
    {
        abstractRooms = abstractRoomsList.ToArray();
        this.swarmRooms = swarmRooms;
        this.shelters = shelters;
        this.gates = gates;
        LoadMapConfig(slugcatNumber);
    }

    public void LoadMapConfig(SlugcatStats.Name slugcatNumber)
    {
        On.World.orig_LoadMapConfig orig = (self, s) => self.LoadMapConfigBody();
        if (On.World.LoadMapConfig != null) On.World.LoadMapConfig(orig, this, slugcatNumber);
        else orig(this, slugcatNumber);
    }

    private void LoadMapConfigBody()
    {
        // Only the file's lines are kept here, whereas Rain World's LoadMapConfig parses them into
        // each room's map position.
        string path = AssetManager.ResolveFilePath("World" + Path.DirectorySeparatorChar + name + Path.DirectorySeparatorChar + "map_" + name + ".txt");
        if (File.Exists(path)) mapConfigLines.AddRange(File.ReadAllLines(path));
    }
}

public class WorldLoader
{
    public SlugcatStats.Name playerCharacter;
    public string worldName;
    public World world;
    public List<string> lines;
    public List<AbstractRoom> abstractRooms = new List<AbstractRoom>();

    public WorldLoader(RainWorldGame game, SlugcatStats.Name playerCharacter, bool singleRoomWorld, string worldName, Region region, RainWorldGame.SetupValues setupValues)
    {
        On.WorldLoader.orig_ctor_RainWorldGame_Name_bool_string_Region_SetupValues orig = (self, g, p, s, w, r, v) => self.Init(g, p, s, w, r);
        if (On.WorldLoader.ctor_RainWorldGame_Name_bool_string_Region_SetupValues != null) On.WorldLoader.ctor_RainWorldGame_Name_bool_string_Region_SetupValues(orig, this, game, playerCharacter, singleRoomWorld, worldName, region, setupValues);
        else orig(this, game, playerCharacter, singleRoomWorld, worldName, region, setupValues);
    }

    private void Init(RainWorldGame game, SlugcatStats.Name playerCharacter, bool singleRoomWorld, string worldName, Region region)
    {
        this.playerCharacter = playerCharacter;
        this.worldName = worldName;
        lines = File.ReadAllLines(AssetManager.ResolveFilePath("World" + Path.DirectorySeparatorChar + worldName + Path.DirectorySeparatorChar + "world_" + worldName + ".txt")).ToList();
        world = new World(game, region, worldName, singleRoomWorld);
    }

    // Host side: finishes the load as the game does, from the ROOMS section of lines as they stand now
    public World ReturnWorld(bool fresh)
    {
        var exitNames = new List<string[]>();
        List<int> swarmRooms = new List<int>(), shelters = new List<int>(), gates = new List<int>();
        bool roomsSection = false;
        foreach (string raw in lines)
        {
            string line = raw.Trim();
            // Only the ROOMS section is read. The CONDITIONAL LINKS section, which Rain World
            // applies per slugcat to change or remove connections, has no effect here.
            if (line == "ROOMS") roomsSection = true;
            else if (line == "END ROOMS") roomsSection = false;
            else if (roomsSection && !line.StartsWith("//") && line.Contains(":"))
            {
                string[] split = line.Split(':');
                string[] exits = split[1].Split(',').Select(e => e.Trim()).ToArray();
                // Indices start at zero for each region here, whereas Rain World numbers a
                // region's rooms from the world's firstRoomIndex. For example, the third room
                // listed gets index 2, and connections hold these same indices.
                var room = new AbstractRoom(split[0].Trim(), new int[exits.Length], abstractRooms.Count);
                string[] flags = split.Length > 2 ? split[2].Split(',').Select(f => f.Trim()).ToArray() : new string[0];
                room.shelter = flags.Contains("SHELTER");
                room.isAncientShelter = flags.Contains("ANCIENTSHELTER");
                room.gate = flags.Contains("GATE");
                if (room.shelter || room.isAncientShelter) shelters.Add(room.index);
                if (room.gate) gates.Add(room.index);
                if (flags.Contains("SWARMROOM")) swarmRooms.Add(room.index);
                abstractRooms.Add(room);
                exitNames.Add(exits);
            }
        }
        for (int i = 0; i < abstractRooms.Count; i++)
        {
            for (int j = 0; j < exitNames[i].Length; j++)
            {
                abstractRooms[i].connections[j] = abstractRooms.FindIndex(r => r.name == exitNames[i][j]);
            }
        }

        world.LoadWorld(playerCharacter, abstractRooms, swarmRooms.ToArray(), shelters.ToArray(), gates.ToArray());
        GeneratePopulation(fresh);
        return world;
    }

    public void GeneratePopulation(bool fresh)
    {
        On.WorldLoader.orig_GeneratePopulation orig = (self, f) => self.GeneratePopulationBody(f);
        if (On.WorldLoader.GeneratePopulation != null) On.WorldLoader.GeneratePopulation(orig, this, fresh);
        else orig(this, fresh);
    }

    private void GeneratePopulationBody(bool fresh)
    {
        if (!fresh) return;
        bool creaturesSection = false;
        foreach (string line in lines)
        {
            if (line.Trim() == "CREATURES") creaturesSection = true;
            else if (line.Trim() == "END CREATURES") creaturesSection = false;
            else if (creaturesSection && line.Trim().Length > 0 && !line.StartsWith("//"))
            {
                // Each line becomes one creature that keeps the whole line as spawnData, in the
                // room's creatures list. Rain World splits a line into one spawner per den entry
                // and places those creatures in the room's dens. A line with a leading slugcat
                // filter in parentheses, such as (White)SU_C04, matches no room name here, so it
                // is dropped.
                string[] split = System.Text.RegularExpressions.Regex.Split(line, " : ");
                string roomName = split[0] == "LINEAGE" && split.Length > 1 ? split[1] : split[0];
                AbstractRoom room = abstractRooms.FirstOrDefault(r => r.name == roomName);
                room?.creatures.Add(new AbstractCreature(world, line, new WorldCoordinate(room.index, -1, -1, 0)));
            }
        }
    }
}

namespace DevInterface
{
    public class MapPage
    {
        public World world;
        public string filePath;
        public List<string> mapConfigLines = new List<string>();

        public MapPage(World world)
        {
            this.world = world;
            filePath = AssetManager.ResolveFilePath("World" + Path.DirectorySeparatorChar + world.name + Path.DirectorySeparatorChar + "map_" + world.name + ".txt");
        }

        public void LoadMapConfig()
        {
            On.DevInterface.MapPage.orig_LoadMapConfig orig = self => self.LoadMapConfigBody();
            if (On.DevInterface.MapPage.LoadMapConfig != null) On.DevInterface.MapPage.LoadMapConfig(orig, this);
            else orig(this);
        }

        private void LoadMapConfigBody()
        {
            if (File.Exists(filePath)) mapConfigLines.AddRange(File.ReadAllLines(filePath));
        }
    }
}

// Rooms
public class PlacedObject
{
    public class Type : ExtEnum<Type>
    {
        public static readonly Type ExitSymbolShelter = new Type("ExitSymbolShelter", true);
        public static readonly Type ExitSymbolHidden = new Type("ExitSymbolHidden", true);

        public Type(string value, bool register = false) : base(value, register) { }
    }

    public Type type;

    public PlacedObject(Type type)
    {
        this.type = type;
    }
}

public class RoomSettings
{
    public List<PlacedObject> placedObjects = new List<PlacedObject>();

    // Reads the settings file's PlacedObjects line: "PlacedObjects: Type><x><y><data, Type><x><y><data"
    public RoomSettings(string filePath)
    {
        foreach (string line in File.ReadAllLines(filePath).Where(l => l.StartsWith("PlacedObjects:")))
        {
            foreach (string entry in line.Substring("PlacedObjects:".Length).Split(',').Select(e => e.Trim()).Where(e => e.Length > 0))
            {
                // Only the type name before the first '>' is kept here, whereas Rain World's
                // RoomSettings also reads each object's position and data.
                placedObjects.Add(new PlacedObject(new PlacedObject.Type(entry.Split('>')[0].Trim('<'))));
            }
        }
    }
}

public class Room
{
    public RainWorldGame game;
    public World world;
    public AbstractRoom abstractRoom;
    public RoomSettings roomSettings;

    public Room(RainWorldGame game, World world, AbstractRoom abstractRoom)
    {
        On.Room.orig_ctor orig = (self, g, w, a) => self.Init(g, w, a);
        if (On.Room.ctor != null) On.Room.ctor(orig, this, game, world, abstractRoom);
        else orig(this, game, world, abstractRoom);
    }

    private void Init(RainWorldGame game, World world, AbstractRoom abstractRoom)
    {
        this.game = game;
        this.world = world;
        this.abstractRoom = abstractRoom;
        // Every room, gates included, is looked for under the region's -rooms folder here, whereas
        // Rain World keeps gate rooms in World/Gates and gate shelters in World/Gate shelters.
        string path = AssetManager.ResolveFilePath("World" + Path.DirectorySeparatorChar + world.region.name + "-rooms" + Path.DirectorySeparatorChar + abstractRoom.name + "_settings.txt");
        roomSettings = File.Exists(path) ? new RoomSettings(path) : null;
    }

    public bool IsGateRoom() => abstractRoom.gate;
}

public class RoomCamera
{
    public Room room;
    public ShortcutGraphics shortcutGraphics;

    public RoomCamera(RainWorldGame game)
    {
        shortcutGraphics = new ShortcutGraphics(this);
    }

    public void MoveCamera(Room newRoom)
    {
        room = newRoom;
        shortcutGraphics.NewRoom();
    }
}

public class ShortcutGraphics
{
    public RoomCamera camera;
    public Room room;
    public FSprite[,] entranceSprites = new FSprite[0, 1];
    public int[] entraceSpriteToRoomExitIndex = new int[0];

    public ShortcutGraphics(RoomCamera camera)
    {
        this.camera = camera;
    }

    // One entrance sprite for each exit of the camera's room
    public void NewRoom()
    {
        room = camera.room;
        int exits = room.abstractRoom.connections.Length;
        entranceSprites = new FSprite[exits, 1];
        entraceSpriteToRoomExitIndex = new int[exits];
        for (int i = 0; i < exits; i++)
        {
            entranceSprites[i, 0] = new FSprite("Futile_White", true);
            entraceSpriteToRoomExitIndex[i] = i;
        }
    }

    public void Draw(float timeStacker, Vector2 camPos)
    {
        On.ShortcutGraphics.orig_Draw orig = (self, t, c) => self.DrawBody();
        if (On.ShortcutGraphics.Draw != null) On.ShortcutGraphics.Draw(orig, this, timeStacker, camPos);
        else orig(this, timeStacker, camPos);
    }

    private void DrawBody()
    {
        for (int i = 0; i < entranceSprites.GetLength(0); i++)
        {
            entranceSprites[i, 0].color = Color.white;
        }
    }
}

public class RegionGate
{
    public Room room;

    public RegionGate(Room room)
    {
        this.room = room;
    }

    public void NewWorldLoaded()
    {
        // The gate's own work on the new world (opening its doors) is nothing the mod reads
        On.RegionGate.orig_NewWorldLoaded orig = self => { };
        if (On.RegionGate.NewWorldLoaded != null) On.RegionGate.NewWorldLoaded(orig, this);
        else orig(this);
    }
}

// Game code behind the mod's crash guards: each looks up what it needs in its world, and throws when it is missing from it
public class FliesWorldAI
{
    public World world;
    public List<string> swarmRoomNames;

    public FliesWorldAI(World world)
    {
        On.FliesWorldAI.orig_ctor orig = (self, w) => self.Init(w);
        if (On.FliesWorldAI.ctor != null) On.FliesWorldAI.ctor(orig, this, world);
        else orig(this, world);
    }

    private void Init(World world)
    {
        this.world = world;
        swarmRoomNames = world.swarmRooms.Select(i => world.GetAbstractRoom(i).name).ToList();
    }

    public float GetSwarmRoomDistance(WorldCoordinate coord, int swarmRoomIndex)
    {
        On.FliesWorldAI.orig_GetSwarmRoomDistance orig = (self, c, i) => Math.Abs(self.world.GetAbstractRoom(self.world.swarmRooms[i]).index - self.world.GetAbstractRoom(c.room).index);
        return On.FliesWorldAI.GetSwarmRoomDistance != null ? On.FliesWorldAI.GetSwarmRoomDistance(orig, this, coord, swarmRoomIndex) : orig(this, coord, swarmRoomIndex);
    }
}

public class GhostWorldPresence
{
    public World world;

    public GhostWorldPresence(World world)
    {
        this.world = world;
    }

    public float AttractionValueForCreature(AbstractRoom room, CreatureTemplate.Type tp, float defValue)
    {
        On.GhostWorldPresence.orig_AttractionValueForCreature orig = (self, r, t, d) => self.world.GetAbstractRoom(r.index).name == r.name ? d : 0f;
        return On.GhostWorldPresence.AttractionValueForCreature != null ? On.GhostWorldPresence.AttractionValueForCreature(orig, this, room, tp, defValue) : orig(this, room, tp, defValue);
    }
}

public class AboveCloudsView
{
    public Room room;
    public float yShift;

    public AboveCloudsView(Room room)
    {
        this.room = room;
    }

    public void OEshiftView()
    {
        On.AboveCloudsView.orig_OEshiftView orig = self => self.yShift = -self.room.world.GetAbstractRoom(self.room.abstractRoom.index).index;
        if (On.AboveCloudsView.OEshiftView != null) On.AboveCloudsView.OEshiftView(orig, this);
        else orig(this);
    }
}

// Menus
public struct HSLColor
{
    public float hue;
    public float saturation;
    public float lightness;

    public HSLColor(float hue, float saturation, float lightness)
    {
        this.hue = hue;
        this.saturation = saturation;
        this.lightness = lightness;
    }

    public Color rgb
    {
        get
        {
            float c = (1f - Math.Abs(2f * lightness - 1f)) * saturation;
            float h = hue * 6f % 6f;
            float x = c * (1f - Math.Abs(h % 2f - 1f));
            float m = lightness - c / 2f;
            (float r, float g, float b) = h < 1f ? (c, x, 0f) : h < 2f ? (x, c, 0f) : h < 3f ? (0f, c, x) : h < 4f ? (0f, x, c) : h < 5f ? (x, 0f, c) : (c, 0f, x);
            return new Color(r + m, g + m, b + m);
        }
    }
}

namespace Menu
{
    public class MenuObject
    {
        public Menu menu;
        public MenuObject owner;
        public List<MenuObject> subObjects = new List<MenuObject>();

        public MenuObject(Menu menu, MenuObject owner)
        {
            this.menu = menu;
            this.owner = owner;
        }
    }

    public class Page : MenuObject
    {
        public Vector2 pos;

        public Page(Menu menu, MenuObject owner, string name, int index) : base(menu, owner) { }
    }

    public class MenuLabel : MenuObject
    {
        public FLabel label;

        public string text
        {
            get => label.text;
            set => label.text = value;
        }

        public MenuLabel(Menu menu, MenuObject owner, string text, Vector2 pos, Vector2 size, bool bigText) : base(menu, owner)
        {
            label = new FLabel(bigText ? "DisplayFont" : "font", text);
        }
    }

    public class SimpleButton : MenuObject
    {
        public MenuLabel menuLabel;
        public string signalText;
        public HSLColor? rectColor;
        public HSLColor? labelColor;

        public SimpleButton(Menu menu, MenuObject owner, string displayText, string singalText, Vector2 pos, Vector2 size) : base(menu, owner)
        {
            menuLabel = new MenuLabel(menu, this, displayText, pos, size, false);
            signalText = singalText;
        }
    }

    public class Menu
    {
        public enum MenuColors
        {
            White,
            MediumGrey,
        }

        public ProcessManager manager;
        public List<Page> pages = new List<Page>();

        public Menu(ProcessManager manager)
        {
            this.manager = manager;
        }

        public static HSLColor MenuColor(MenuColors color) => color == MenuColors.White ? new HSLColor(0f, 0f, 1f) : new HSLColor(0f, 0f, 0.5f);

        public virtual void Singal(MenuObject sender, string message) { }

        public virtual void Update() { }

        // No sound device here
        public void PlaySound(SoundID soundID) { }
    }

    public class PauseMenu : Menu
    {
        public RainWorldGame game;

        public PauseMenu(ProcessManager manager, RainWorldGame game) : base(manager)
        {
            On.Menu.PauseMenu.orig_ctor orig = (self, m, g) => self.Init(g);
            if (On.Menu.PauseMenu.ctor != null) On.Menu.PauseMenu.ctor(orig, this, manager, game);
            else orig(this, manager, game);
        }

        private void Init(RainWorldGame game)
        {
            this.game = game;
            pages.Add(new Page(this, null, "main", 0));
        }

        public override void Singal(MenuObject sender, string message)
        {
            On.Menu.PauseMenu.orig_Singal orig = (self, s, m) => { };
            if (On.Menu.PauseMenu.Singal != null) On.Menu.PauseMenu.Singal(orig, this, sender, message);
            else orig(this, sender, message);
        }

        public override void Update()
        {
            On.Menu.PauseMenu.orig_Update orig = self => { };
            if (On.Menu.PauseMenu.Update != null) On.Menu.PauseMenu.Update(orig, this);
            else orig(this);
        }
    }

    public class KarmaLadderScreen : Menu
    {
        public SaveState saveState;

        public KarmaLadderScreen(ProcessManager manager, SaveState saveState) : base(manager)
        {
            this.saveState = saveState;
        }

        public override void Singal(MenuObject sender, string message)
        {
            On.Menu.KarmaLadderScreen.orig_Singal orig = (self, s, m) => { };
            if (On.Menu.KarmaLadderScreen.Singal != null) On.Menu.KarmaLadderScreen.Singal(orig, this, sender, message);
            else orig(this, sender, message);
        }
    }
}

// Remix
public abstract class ConfigurableBase
{
    public readonly string key;

    protected ConfigurableBase(string key)
    {
        this.key = key;
    }

    public abstract string BoxedValue { get; set; }
}

public class Configurable<T> : ConfigurableBase
{
    public T Value { get; set; }

    public Configurable(string key, T defaultValue) : base(key)
    {
        Value = defaultValue;
    }

    public override string BoxedValue
    {
        get => Convert.ToString(Value, CultureInfo.InvariantCulture);
        set => Value = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
    }
}

public class OptionInterface
{
    public class ConfigHolder
    {
        public readonly List<ConfigurableBase> configurables = new List<ConfigurableBase>();

        public Configurable<T> Bind<T>(string key, T defaultValue)
        {
            var configurable = new Configurable<T>(key, defaultValue);
            configurables.Add(configurable);
            return configurable;
        }
    }

    public ConfigHolder config = new ConfigHolder();
    public OpTab[] Tabs;
    public string modID;

    public virtual void Initialize() { }

    public virtual void Update() { }

    public static string ConfigFilePath(string modID) => Path.Combine(AssetManager.GameFolder, "ModConfigs", modID + ".txt");

    // Writes every bound value, one "key=value" a line
    public void _SaveConfigFile()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath(modID)));
        File.WriteAllLines(ConfigFilePath(modID), config.configurables.Select(c => c.key + "=" + c.BoxedValue));
    }
}

public static class MachineConnector
{
    public static readonly Dictionary<string, OptionInterface> registeredOIs = new Dictionary<string, OptionInterface>();

    // Registers the options and loads their saved values; a missing file leaves the defaults
    public static void SetRegisteredOI(string modID, OptionInterface oi)
    {
        oi.modID = modID;
        registeredOIs[modID] = oi;
        if (!File.Exists(OptionInterface.ConfigFilePath(modID))) return;
        foreach (string line in File.ReadAllLines(OptionInterface.ConfigFilePath(modID)))
        {
            int split = line.IndexOf('=');
            if (split < 0) continue;
            ConfigurableBase configurable = oi.config.configurables.FirstOrDefault(c => c.key == line.Substring(0, split));
            if (configurable != null) configurable.BoxedValue = line.Substring(split + 1);
        }
    }
}

namespace Menu.Remix.MixedUI
{
    public delegate void OnSignalHandler(UIfocusable trigger);

    public class OpTab
    {
        public string name;
        public List<UIelement> items = new List<UIelement>();

        public OpTab(OptionInterface owner, string name)
        {
            this.name = name;
        }

        public void AddItems(params UIelement[] elements) => items.AddRange(elements);
    }

    public class UIelement
    {
        public Vector2 pos;
        public string description = "";

        public bool Hidden { get; private set; }

        public UIelement(Vector2 pos)
        {
            this.pos = pos;
        }

        public void Hide() => Hidden = true;
        public void Show() => Hidden = false;
    }

    public class UIfocusable : UIelement
    {
        public UIfocusable(Vector2 pos) : base(pos) { }
    }

    // A control that reads and writes its Configurable
    public class UIconfig : UIfocusable
    {
        public readonly ConfigurableBase cfgEntry;

        public UIconfig(ConfigurableBase cfgEntry, Vector2 pos) : base(pos)
        {
            this.cfgEntry = cfgEntry;
        }

        public string value
        {
            get => cfgEntry.BoxedValue;
            set => cfgEntry.BoxedValue = value;
        }

        public int GetValueInt() => int.Parse(value, CultureInfo.InvariantCulture);
        public bool GetValueBool() => bool.Parse(value);
        public void SetValueBool(bool newValue) => value = newValue.ToString();
    }

    public class OpLabel : UIelement
    {
        public string text;
        public float alpha = 1f;
        public Color color = Color.white;

        public OpLabel(float posX, float posY, string text = "TEXT", bool bigText = false) : base(new Vector2(posX, posY))
        {
            this.text = text;
        }
    }

    public class OpCheckBox : UIconfig
    {
        public Color colorEdge = Color.white;

        public OpCheckBox(Configurable<bool> config, Vector2 pos) : base(config, pos) { }

        public OpCheckBox(Configurable<bool> config, float posX, float posY) : base(config, new Vector2(posX, posY)) { }
    }

    public class OpRadioButton : UIfocusable
    {
        public OpRadioButton(float posX, float posY) : base(new Vector2(posX, posY)) { }
    }

    public class OpRadioButtonGroup : UIconfig
    {
        public OpRadioButton[] buttons = new OpRadioButton[0];

        public OpRadioButtonGroup(Configurable<int> config) : base(config, new Vector2()) { }

        public void SetButtons(OpRadioButton[] buttons) => this.buttons = buttons;
    }

    public class OpSlider : UIconfig
    {
        public int max = 100;
        public bool hideLabel;

        public OpSlider(Configurable<int> config, Vector2 pos, int length, bool vertical = false) : base(config, pos) { }
    }

    public class OpSimpleButton : UIfocusable
    {
        public string text;

        public event OnSignalHandler OnClick;

        public OpSimpleButton(Vector2 pos, Vector2 size, string displayText = "") : base(pos)
        {
            text = displayText;
        }

        // Host side: the player clicks the button
        public void Click() => OnClick?.Invoke(this);
    }

    public class OpTextBox : UIconfig
    {
        public bool allowSpace;
        public int maxLength = 100;

        public OpTextBox(Configurable<string> config, Vector2 pos, float sizeX) : base(config, pos) { }
    }

    public struct ListItem
    {
        public string name;
        public int value;
        public string desc;

        public ListItem(string name, int value = 0)
        {
            this.name = name;
            this.value = value;
            desc = "";
        }
    }

    public class OpComboBox : UIconfig
    {
        public OpComboBox(Configurable<string> config, Vector2 pos, float width, List<ListItem> list) : base(config, pos) { }
    }

    public class OpContainer : UIelement
    {
        public FContainer container = new FContainer();

        public OpContainer(Vector2 pos) : base(pos) { }
    }

    public class OpScrollBox : UIelement
    {
        public List<UIelement> items = new List<UIelement>();

        public OpScrollBox(Vector2 pos, Vector2 size, float contentSize, bool horizontal = false, bool hasBack = true, bool hasSlideBar = true) : base(pos) { }

        public void AddItems(params UIelement[] elements) => items.AddRange(elements);
    }
}

// Namespaces Room Randomizer names in usings and calls nothing in
namespace MoreSlugcats
{
    internal static class NamespaceMarker { }
}

namespace Expedition
{
    internal static class NamespaceMarker { }
}
