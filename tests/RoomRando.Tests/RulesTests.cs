/*
 * Checks which rules stop or allow a room to move: region toggles and sources, the frequent,
 * always and never lists, difficulty flags from the logic files, and exclusions set by options.
 * Most cases run PairSU through RoomsMove. There the only possible change is SU_A01 and SU_B01
 * trading places, so one bool tells whether the rules let SU_A01 move.
 */
using System;
using System.Linq;
using Xunit;

namespace RoomRandoTests;

public class RulesTests
{
    // SU_A01 and SU_B01 are the only rooms that can trade places: when both may move, each ends beside the other's shelter
    private const string PairSU = """
        ROOMS
        SU_S01 : SU_A01 : SHELTER
        SU_S02 : SU_B01 : SHELTER
        SU_A01 : SU_S01
        SU_B01 : SU_S02
        END ROOMS
        """;

    /// <summary>
    /// Base logic goes to the mod folder and custom logic to the game folder. Returns true when
    /// SU_A01's only exit now reaches SU_S02, meaning the pair swapped. Since the swap needs both
    /// rooms, a rule holding SU_A01 alone makes it false.
    /// </summary>
    private static bool RoomsMove(int difficulty, string logic = null, string customLogic = null, Action<RoomRando.RoomRandoOptions> set = null)
    {
        var host = new Host(PairSU);
        if (logic != null) host.WriteMod("roomrando/logic.txt", logic);
        if (customLogic != null) host.Write("roomrando/custom_logic.txt", customLogic);
        host.Start();
        host.Options.shuffleDifficulty.Value = difficulty;
        set?.Invoke(host.Options);
        return Host.Links(host.Load("SU"))["SU_A01"][0] == "SU_S02";
    }

    [Fact]
    public void RegionAndRoomRules()
    {
        var host = new Host();
        var file = host.FileLayout("SU");
        host.Start();
        host.Options.regionsEnabled["SU"].Value = false;
        // With SU disabled, the load must match the world file exactly.
        Assert.Equal(Host.Layout(file), Host.Layout(host.Load("SU")));

        host.Options.regionsEnabled["SU"].Value = true;
        host.Options.anyRegion.Value = 1;
        host.Options.regionsSource["HI"].Value = false;
        // With HI no longer a source, no HI room may appear in SU.
        Assert.DoesNotContain(host.Load("SU").abstractRooms, r => r.name.StartsWith("HI_"));

        var frequent = new Host().Start();
        frequent.Options.anyRegion.Value = 1;
        // The frequent-rooms list is matched regardless of case.
        frequent.Options.userFrequentRooms.Value = "ds_e01";
        // DS_E01 is expected in the slot SU_B02 holds in the file, found by its index in the
        // file's room order.
        Assert.Equal("DS_E01", frequent.Load("SU").abstractRooms[Array.IndexOf(file.Keys.ToArray(), "SU_B02")].name);

        // Blank and padded entries are ignored and case doesn't matter; always-randomize moves
        // SU_A01 even at difficulty 0 with VERYHARD.
        Assert.True(RoomsMove(0, customLogic: "SU_A01 : VERYHARD", set: o => o.userAlwaysRandomize.Value = " , su_a01,, "));
        // Never-randomize holds SU_B01 even at difficulty 4, so the pair can't swap.
        Assert.False(RoomsMove(4, set: o => o.userNeverRandomize.Value = "SU_B01"));
    }

    [Fact]
    public void LogicSetsDifficultyAndFlags()
    {
        // A HARD room stays at difficulty 0 but moves at 2.
        Assert.False(RoomsMove(0, logic: "SU_A01 : HARD"));
        Assert.True(RoomsMove(2, logic: "SU_A01 : HARD"));
        // INCLUDE in custom logic lets the HARD room move at 0.
        Assert.True(RoomsMove(0, logic: "SU_A01 : HARD", customLogic: "SU_A01 : INCLUDE"));
        // With AVERAGE and VERYHARD together, the room still stays at 2.
        Assert.False(RoomsMove(2, customLogic: "SU_A01 : AVERAGE, VERYHARD"));
        // A bare room name with no flags keeps the room in place even at difficulty 3.
        Assert.False(RoomsMove(3, customLogic: "// a line without flags excludes its room\nSU_A01"));

        // SWIM and DARK rooms move by default; each is held only when its own exclude option is
        // set.
        Assert.True(RoomsMove(0, customLogic: "SU_A01 : SWIM, DARK"));
        Assert.False(RoomsMove(0, customLogic: "SU_A01 : SWIM", set: o => o.excludeSwim.Value = true));
        Assert.False(RoomsMove(0, customLogic: "SU_A01 : DARK", set: o => o.excludeDark.Value = true));
    }

    [Fact]
    public void PointOfInterestKeepPearlAndVistaRules()
    {
        // POINT_OF_INTEREST rooms stay unless relocatePOI is on.
        Assert.False(RoomsMove(0, customLogic: "SU_A01 : POINT_OF_INTEREST"));
        Assert.True(RoomsMove(0, customLogic: "SU_A01 : POINT_OF_INTEREST", set: o => o.relocatePOI.Value = true));
        // PEARL, VISTA and KEEP alone don't stop a swap; the pearl and vista options do.
        Assert.True(RoomsMove(0, customLogic: "SU_A01 : PEARL, VISTA, KEEP"));
        Assert.False(RoomsMove(0, customLogic: "SU_A01 : PEARL", set: o => o.excludePearls.Value = true));
        Assert.False(RoomsMove(0, customLogic: "SU_A01 : VISTA", set: o => o.excludeVistas.Value = true));

        // In any-region mode a KEEP or POINT_OF_INTEREST room is not replaced, and neither a POINT_OF_INTEREST nor a NO_OTHER_REGIONS room is used elsewhere
        var host = new Host();
        // DS_E01, DS_E02 and HI_E01 are all barred from SU here, and the test expects SU_B02 to
        // stay as well.
        host.Write("roomrando/custom_logic.txt", "SU_A02 : KEEP\nSU_A01 : POINT_OF_INTEREST\nDS_E01 : POINT_OF_INTEREST\nDS_E02 : POINT_OF_INTEREST\nHI_E01 : NO_OTHER_REGIONS");
        host.Start();
        host.Options.anyRegion.Value = 1;
        var rooms = host.Load("SU").abstractRooms.Select(r => r.name).ToList();
        Assert.Contains("SU_A02", rooms);
        Assert.Contains("SU_A01", rooms);
        Assert.Contains("SU_B02", rooms);
    }

    [Fact]
    public void RegionWhoseWorldFileFailsIsLoggedAndSkipped()
    {
        var host = new Host();
        var file = host.FileLayout("SU");
        host.Write("World/regions.txt", "SU\nZZ\nHI\nDS\n");
        host.Start();
        World world = host.Load("SU");

        // A listed region without a world file is logged by name and skipped, while SU still
        // shuffles.
        Assert.Contains("Failed to load logic for region ZZ", host.Log.ToString());
        Assert.NotEqual(Host.Layout(file), Host.Layout(world));
    }

    [Fact]
    public void IntegrityCheckCutsOneWayConnections()
    {
        // SU_B02's second exit now points at SU_D01, which doesn't point back.
        var host = new Host(Host.WorldSU.Replace("SU_B02 : SU_A03, DISCONNECTED", "SU_B02 : SU_A03, SU_D01"));
        host.Start();
        // No shuffling, so the integrity check is the only change.
        host.Options.shuffleAmount.Value = 0;
        var links = Host.Links(host.Load("SU"));

        // The one-way exit is cut back to DISCONNECTED and counted in the log.
        Assert.Equal(new[] { "SU_A03", "DISCONNECTED" }, links["SU_B02"]);
        Assert.Contains("1 invalid connections were found", host.Log.ToString());
    }
}
