/*
 * Checks how a shuffled SU looks. Rooms keep their exit counts, disconnected exits and two-way
 * links, and fixed rooms keep their exits. It also checks how the seed follows the shuffle
 * frequency, how truly random mode re-pairs exits, and how unused pipes get joined. Any-region
 * mode must bring in rooms, creatures, map lines and room settings from other regions. Layouts are
 * compared as text built by Host.Layout or Shape.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace RoomRandoTests;

public class ShuffleTests
{
    [Fact]
    public void RegionLoadShufflesRoomsWithinRegion()
    {
        var host = new Host();
        var file = host.FileLayout("SU");
        host.Start();
        World world = host.Load("SU");
        var links = Host.Links(world);

        // The default options must change the layout, and every link must still run both ways.
        Assert.NotEqual(Host.Layout(file), Host.Layout(links));
        Host.AssertTwoWay(world);
        foreach (var room in file)
        {
            // Each room keeps as many exits, and as many disconnected ones, as its file gives it.
            Assert.Equal(room.Value.Length, links[room.Key].Length);
            Assert.Equal(room.Value.Count(c => c == "DISCONNECTED"), links[room.Key].Count(c => c == "DISCONNECTED"));
        }
        foreach (string fixedRoom in new[] { "SU_S01", "SU_S02", "GATE_SU_HI", "SU_D01" })
        {
            // Shelters, the gate and the den keep their exits unchanged; WorldSU hangs them all
            // off the fixed SU_H01.
            Assert.Equal(file[fixedRoom], links[fixedRoom]);
        }

        var unshuffled = new Host();
        // A shuffle amount of 0 read from the config file gives back the file layout.
        unshuffled.Write("ModConfigs/solvolia.roomrando.txt", "fcrr_shuffleAmount=0");
        unshuffled.Start();
        Assert.Equal(Host.Layout(file), Host.Layout(unshuffled.Load("SU")));
    }

    [Fact]
    public void SeedFollowsShuffleFrequency()
    {
        var host = new Host().Start();
        var options = host.Options;
        options.shuffleFrequency.Value = "Use Seed";
        options.manualSeed.Value = "abc";
        // Use Seed: saves with seeds 1 and 2 give the same layout, while another manual seed gives
        // another.
        string seeded = Host.Layout(host.Load("SU", host.NewSave(1)));
        Assert.Equal(seeded, Host.Layout(host.Load("SU", host.NewSave(2))));
        options.manualSeed.Value = "xyz";
        Assert.NotEqual(seeded, Host.Layout(host.Load("SU", host.NewSave(1))));

        options.shuffleFrequency.Value = "Once per playthrough";
        // Once per playthrough: the same save seed gives the same layout in cycles 1 and 2.
        Assert.Equal(Host.Layout(host.Load("SU", host.NewSave(7, 1))), Host.Layout(host.Load("SU", host.NewSave(7, 2))));

        options.shuffleFrequency.Value = "Every successful cycle";
        // Every successful cycle: a new cycle number changes the layout.
        Assert.NotEqual(Host.Layout(host.Load("SU", host.NewSave(7, 1))), Host.Layout(host.Load("SU", host.NewSave(7, 2))));
    }

    [Fact]
    public void TrulyRandomConnectionsRepairExitsAcrossRooms()
    {
        var host = new Host();
        var file = host.FileLayout("SU");
        host.Start();
        host.Options.trulyRandom.Value = true;
        World world = host.Load("SU");
        var links = Host.Links(world);

        // Swapping rooms keeps the shape of the map; re-pairing exits changes it
        Assert.NotEqual(Shape(file), Shape(links));
        Host.AssertTwoWay(world);
        // No room may be linked to itself.
        Assert.All(links, room => Assert.DoesNotContain(room.Key, room.Value));
    }

    [Fact]
    public void ConnectUnusedPipesLinksDisconnectedExits()
    {
        var host = new Host().Start();
        host.Options.shuffleAmount.Value = 0;
        host.Options.connectUnusedPipes.Value = true;
        var links = Host.Links(host.Load("SU"));

        // With no shuffling, SU_A01's disconnected exit 3 and SU_B02's disconnected exit 1 are
        // joined to each other.
        Assert.Equal("SU_B02", links["SU_A01"][3]);
        Assert.Equal("SU_A01", links["SU_B02"][1]);
        // The gate's disconnected exit stays as it is.
        Assert.Equal("DISCONNECTED", links["GATE_SU_HI"][1]);
    }

    [Fact]
    public void AnyRegionModeTakesRoomsFromOtherRegions()
    {
        var host = new Host();
        // Settings for HI_A02 sit under HI-rooms, to show that an imported room brings its own
        // placed objects.
        host.Write("World/HI-rooms/HI_A02_settings.txt", "PlacedObjects: LightSource><1><2><");
        host.Start();
        host.Options.anyRegion.Value = 1;
        World world = host.Load("SU");
        var links = Host.Links(world);

        foreach (string room in new[] { "HI_A01", "HI_A02", "HI_A03" })
        {
            // HI_A01, HI_A02 and HI_A03 each keep their three exits inside SU.
            Assert.Equal(3, links[room].Length);
        }
        // Exactly one of DS_E01, DS_E02 and HI_E01 is present, and exactly one SU_A or SU_B room
        // remains.
        Assert.Single(links.Keys, r => r.StartsWith("DS_E") || r == "HI_E01");
        Assert.Single(links.Keys, r => r.StartsWith("SU_A") || r.StartsWith("SU_B"));
        Host.AssertTwoWay(world);

        // The swapped-in room keeps its flags, its creatures replace the old room's, and population is generated fresh
        Assert.Contains(world.abstractRooms.Single(r => r.name == "HI_A02").index, world.swarmRooms);
        // HI_A02's creature line is expected in the loader in place of SU_A02's, and the imported
        // room's only creature carries it as spawn data.
        Assert.Contains("HI_A02 : 2-Yellow Lizard", host.Loader.lines);
        Assert.DoesNotContain("SU_A02 : 2-Green Lizard", host.Loader.lines);
        Assert.Equal("HI_A02 : 2-Yellow Lizard", world.abstractRooms.Single(r => r.name == "HI_A02").creatures.Single().spawnData);

        // Map lines of the regions rooms came from come ahead of SU's own, and MapPage loads the
        // same list.
        Assert.Equal(new[] { "HI_MAP: 1><2", "DS_MAP: 1><2", "SU_MAP: 1><2" }, world.mapConfigLines);
        var mapPage = new DevInterface.MapPage(world);
        mapPage.LoadMapConfig();
        Assert.Equal(new[] { "HI_MAP: 1><2", "DS_MAP: 1><2", "SU_MAP: 1><2" }, mapPage.mapConfigLines);

        Room room2 = host.Enter(world, "HI_A02");
        // Entering HI_A02 reads its settings from HI, while the world still names SU as its
        // region.
        Assert.Equal("LightSource", room2.roomSettings.placedObjects.Single().type.value);
        Assert.Equal("SU", world.region.name);
    }

    // For each room: its exit count, its neighbours' exit counts and the links among its neighbours
    private static string Shape(Dictionary<string, string[]> links)
    {
        // Exits to DISCONNECTED drop out, since only room names are keys.
        var neighbours = links.ToDictionary(l => l.Key, l => l.Value.Where(links.ContainsKey).ToList());
        // The third term counts ordered pairs of neighbours where one lists the other, so a
        // two-way link counts twice. For example, SU_A02 in the file has neighbours SU_A01, SU_A03
        // and SU_B01, with three exits each and four such pairs, giving 3/3,3,3/4. The strings are
        // sorted, so names drop out and only the collection of shapes is compared.
        return string.Join(";", neighbours.Select(n => string.Format("{0}/{1}/{2}",
            n.Value.Count,
            string.Join(",", n.Value.Select(o => neighbours[o].Count).OrderBy(c => c)),
            n.Value.Sum(a => n.Value.Count(b => neighbours[a].Contains(b))))).OrderBy(s => s));
    }
}
