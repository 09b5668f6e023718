/*
 * Drives Room Randomizer through whole game scenarios and checks what the player would meet. It
 * covers which placed objects and pipe symbols a room keeps, whether the seed survives sleep and a
 * passage, what the pause menu's room locator shows, and how the labyrinth burden shields game
 * code. Each test builds its own Host and writes any extra game or mod files first. It then calls
 * Start, sets options (the options object exists only once Start has run), and only after that
 * loads a region and enters rooms.
 */
using System;
using System.Linq;
using ExpeditionEnhanced;
using Menu;
using UnityEngine;
using Xunit;

namespace RoomRandoTests;

public class GameTests
{
    [Fact]
    public void PipeSymbolsFollowOptions()
    {
        var host = new Host();
        // Hidden and shelter exit symbols sit next to an unrelated LightSource, so the assertions
        // can tell which symbol types the mod strips.
        host.Write("World/SU-rooms/SU_A03_settings.txt", "PlacedObjects: ExitSymbolHidden><1><2><, LightSource><3><4><");
        host.Write("World/SU-rooms/GATE_SU_HI_settings.txt", "PlacedObjects: ExitSymbolShelter><1><2><, ExitSymbolHidden><3><4><");
        host.Start();
        // With relocateShelters on and revealHiddenPipes untouched, the test expects SU_A03 to
        // lose its hidden-exit symbol, and the gate to lose its shelter symbol but keep the hidden
        // one.
        host.Options.relocateShelters.Value = true;
        World world = host.Load("SU");

        Assert.Equal(new[] { "LightSource" }, host.Enter(world, "SU_A03").roomSettings.placedObjects.Select(o => o.type.value));
        Room gate = host.Enter(world, "GATE_SU_HI");
        Assert.Equal(new[] { "ExitSymbolHidden" }, gate.roomSettings.placedObjects.Select(o => o.type.value));
        // Keep the array reference: NotSame below shows the gate rebuilt the camera's entrance
        // sprites once the new world loaded, while Same further down shows it left them alone.
        var sprites = host.Game.cameras[0].shortcutGraphics.entranceSprites;
        new RegionGate(gate).NewWorldLoaded();
        Assert.NotSame(sprites, host.Game.cameras[0].shortcutGraphics.entranceSprites);

        // With both options off every placed object stays: SU_A03's two and the gate's two.
        host.Options.relocateShelters.Value = false;
        host.Options.revealHiddenPipes.Value = false;
        Assert.Equal(new[] { "ExitSymbolHidden", "LightSource" }, host.Enter(world, "SU_A03").roomSettings.placedObjects.Select(o => o.type.value));
        gate = host.Enter(world, "GATE_SU_HI");
        Assert.Equal(2, gate.roomSettings.placedObjects.Count);
        sprites = host.Game.cameras[0].shortcutGraphics.entranceSprites;
        new RegionGate(gate).NewWorldLoaded();
        Assert.Same(sprites, host.Game.cameras[0].shortcutGraphics.entranceSprites);
    }

    [Fact]
    public void SleepKeepsSeedAndPassageLeavesWorldAsIs()
    {
        var host = new Host();
        var file = host.FileLayout("SU");
        host.Start();
        SaveState before = host.NewSave(1234);
        string layout = Host.Layout(host.Load("SU", before));

        // The sleep screen's CONTINUE signal is expected to carry seed 1234 into the next
        // SaveState, and reloading with it must give the very same layout.
        new KarmaLadderScreen(new ProcessManager(host.RainWorld), before).Singal(null, "CONTINUE");
        var after = new SaveState(SlugcatStats.Name.White, new PlayerProgression());
        Assert.Equal(1234, after.seed);
        Assert.Equal(layout, Host.Layout(host.Load("SU", after)));

        // The loader is built before the PASSAGE signal and read after it, so the last assertion
        // checks that this world comes out exactly as its world file lays it out.
        var loader = new WorldLoader(host.Game, SlugcatStats.Name.White, false, "SU", new Region("SU"), host.Game.setupValues);
        new KarmaLadderScreen(new ProcessManager(host.RainWorld), after).Singal(null, "PASSAGE");
        Assert.Equal(Host.Layout(file), Host.Layout(loader.ReturnWorld(true)));
    }

    [Fact]
    public void RoomLocatorPointsTowardGoals()
    {
        // Adds SU_Z01 and SU_Z02, linked only to each other, so a goal placed in them has no route
        // from the rest of SU.
        var host = new Host(Host.WorldSU.Replace("END ROOMS", "SU_Z01 : SU_Z02\nSU_Z02 : SU_Z01\nEND ROOMS"));
        // locator.txt in the mod folder names SU_Z01 as the goal called Island; the line starting
        // with // is the file's own comment.
        host.WriteMod("roomrando/locator.txt", "// goals\nSU_Z01 : Island");
        host.Start();
        host.Options.assistantEnabled.Value = true;
        // No shuffling keeps the file layout, so the expected exit colours can be worked out from
        // WorldSU.
        host.Options.shuffleAmount.Value = 0;
        World world = host.Load("SU");
        host.Enter(world, "SU_A02");
        var menu = new PauseMenu(new ProcessManager(host.RainWorld), host.Game);
        // Buttons are keyed by their label text: Off, the nearest shelter, the Island goal, then
        // the gate named by HI's display name.
        var buttons = menu.pages[0].subObjects.OfType<SimpleButton>().ToDictionary(b => b.menuLabel.text);
        // The test treats the page's last MenuLabel as the locator's status line.
        MenuLabel status = menu.pages[0].subObjects.OfType<MenuLabel>().Last();
        var graphics = host.Game.cameras[0].shortcutGraphics;

        Assert.Equal(new[] { "Off", "Nearest Shelter", "Island", "Gate to Industrial Complex" }, buttons.Keys);
        Press(menu, buttons["Nearest Shelter"]);
        Assert.Equal("Locating Nearest Shelter", status.text);
        // After one Draw, an exit counts as marked when its sprite is green, with r below 0.01 and
        // g exactly 1.
        graphics.Draw(0f, new Vector2());
        // SU_A02's exits lead to SU_A01 (closer to the shelters), SU_A03 and SU_B01
        Assert.Equal(new[] { true, false, false }, Enumerable.Range(0, 3).Select(i => graphics.entranceSprites[i, 0].color.r < 0.01f && graphics.entranceSprites[i, 0].color.g == 1f));

        // Off must bring every one of SU_A02's three entrance sprites back to plain white.
        Press(menu, buttons["Off"]);
        Assert.Equal("Not locating anything", status.text);
        graphics.Draw(0f, new Vector2());
        Assert.All(Enumerable.Range(0, 3), i => Assert.Equal(Color.white, graphics.entranceSprites[i, 0].color));

        Press(menu, buttons["Island"]);
        // Island sits in SU_Z01, which no room in the rest of SU reaches, so the locator reports
        // no path.
        Assert.Equal("Can't find path to destination", status.text);
    }

    private static void Press(PauseMenu menu, SimpleButton button)
    {
        // Mimics a click by signalling the menu with the button's own signal text, then runs one
        // menu Update before the test reads the status label.
        menu.Singal(button, button.signalText);
        menu.Update();
    }

    [Fact]
    public void LabyrinthBurdenRandomizesEveryRegionAndGuardsGameCode()
    {
        var host = new Host();
        var file = host.FileLayout("SU");
        // Starts with the Expeditions Enhanced plugin listed, so Room Randomizer registers its
        // labyrinth burden.
        host.Start(expeditionsEnhanced: true);
        Assert.Contains(ExpeditionsEnhanced.registeredContent, c => c.ID == "bur-labyrinth");
        ExpeditionsEnhanced.chosenContent.Add("bur-labyrinth");
        // Shuffling is off and SU is disabled, yet the layout must still change once the burden is
        // chosen.
        host.Options.shuffleAmount.Value = 0;
        host.Options.regionsEnabled["SU"].Value = false;
        World world = host.Load("SU");
        Assert.NotEqual(Host.Layout(file), Host.Layout(world));

        // Code that looks up what a rearranged world lacks: a room of another region and a swarm room that isn't there
        var elsewhere = new AbstractRoom("HI_A01", new int[0], 99);
        // Room index 99 belongs to no room of this world, so each call below reaches for a room
        // the world lacks.
        var creature = new AbstractCreature(world, "", new WorldCoordinate(99, 0, 0, 0));
        var view = new AboveCloudsView(new Room(host.Game, world, elsewhere));
        world.swarmRooms = new[] { 99 };
        // While this story run is loaded, each lookup must return quietly: zero distance, zero
        // attraction and a fixed yShift.
        creature.Update(1);
        var flies = new FliesWorldAI(world);
        Assert.Equal(0f, flies.GetSwarmRoomDistance(new WorldCoordinate(0, 0, 0, 0), 0));
        Assert.Equal(0f, new GhostWorldPresence(world).AttractionValueForCreature(elsewhere, new CreatureTemplate.Type("Fly"), 1f));
        view.OEshiftView();
        Assert.Equal(-18135f, view.yShift);

        // A load with no save makes the same calls throw again, so the guards hold only in a story
        // session.
        host.Load("SU", story: false);
        Assert.ThrowsAny<Exception>(() => creature.Update(1));
        Assert.ThrowsAny<Exception>(() => new FliesWorldAI(world));
        Assert.ThrowsAny<Exception>(() => flies.GetSwarmRoomDistance(new WorldCoordinate(0, 0, 0, 0), 0));
        Assert.ThrowsAny<Exception>(() => new GhostWorldPresence(world).AttractionValueForCreature(elsewhere, new CreatureTemplate.Type("Fly"), 1f));
        Assert.ThrowsAny<Exception>(() => view.OEshiftView());
    }
}
