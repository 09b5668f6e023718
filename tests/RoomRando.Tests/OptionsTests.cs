/*
 * Checks Room Randomizer's Remix options: the values read from the game's ModConfigs file at
 * start, the atlases it loads, and the tabs and region list built by Initialize. It also checks
 * how labels, buttons and the seed box react to option changes. The screen reflects a change only
 * after Update, so each test sets values and then calls Update before asserting.
 */
using System.IO;
using System.Linq;
using Menu.Remix.MixedUI;
using Xunit;

namespace RoomRandoTests;

public class OptionsTests
{
    [Fact]
    public void StartRegistersOptionsAndLoadsAtlases()
    {
        var host = new Host();
        // Config keys carry the fcrr_ prefix, and the file must exist before Start registers the
        // options.
        host.Write("ModConfigs/solvolia.roomrando.txt", "fcrr_assistantEnabled=True\nfcrr_shuffleAmount=40");
        host.Start();

        Assert.True(host.Options.assistantEnabled.Value);
        Assert.Equal(40, host.Options.shuffleAmount.Value);
        foreach (string image in new[] { "preview_base", "preview_conn", "preview_conn_truerand", "room_active", "room_inactive", "easy", "medium", "hard", "very_hard", "minimal_logic" })
        {
            // Each image must be registered under atlases/roomrando/; its name doubles as the
            // failure message.
            Assert.True(Futile.atlasManager.DoesContainElementWithName("atlases/roomrando/" + image), image);
        }
    }

    [Fact]
    public void OptionsScreenListsRegionsAndFollowsSettings()
    {
        var host = new Host();
        // XX is listed but has no world file.
        host.Write("World/regions.txt", "SU\nHI\nDS\nXX\n");
        // A mod-folder regions.txt hides DS and marks HI as HARD; DS then turns up in
        // regionsForceDefault instead of the list.
        host.WriteMod("roomrando/regions.txt", "// comment\nDS : HIDE\nHI : HARD");
        host.Start();
        var options = host.Options;
        options.Initialize();

        Assert.Equal(new[] { "Options", "Regions", "Custom Rules" }, options.Tabs.Select(t => t.name));
        var regionLabels = options.Tabs[1].items.OfType<OpScrollBox>().Single().items.OfType<OpLabel>().Select(l => l.text).ToList();
        // Each listed region adds a difficulty label and then its name: No Logic for XX, which has
        // no display name; HARD for HI; and No Logic for SU.
        Assert.Equal(new[] { "No Logic", "XX", "HARD", "Industrial Complex", "No Logic", "Outskirts" }, regionLabels);
        Assert.Equal(new[] { "DS" }, options.regionsForceDefault);

        var items = options.Tabs[0].items;
        var changeLayout = items.OfType<OpSimpleButton>().Single(b => b.text == "Change Layout");
        var seedBox = items.OfType<OpTextBox>().Single(b => b.cfgEntry == options.manualSeed);
        options.shuffleAmount.Value = 50;
        options.shuffleFrequency.Value = "Use Seed";
        options.Update();
        // At 50 the amount label reads 50% with the Moderately Random description, and Use Seed
        // hides Change Layout but shows the seed box.
        Assert.Contains(items.OfType<OpLabel>(), l => l.text == "50%");
        Assert.Contains(items.OfType<OpLabel>(), l => l.text == "Moderately Random");
        Assert.True(changeLayout.Hidden);
        Assert.False(seedBox.Hidden);

        options.shuffleAmount.Value = 0;
        options.shuffleFrequency.Value = "Every successful cycle";
        options.Update();
        // At 0 the amount reads Off, and a per-cycle frequency swaps which of the two controls is
        // shown.
        Assert.Contains(items.OfType<OpLabel>(), l => l.text == "Off");
        Assert.False(changeLayout.Hidden);
        Assert.True(seedBox.Hidden);

        options.shuffleFrequency.Value = "Every cycle + death";
        options.Update();
        // With Every cycle + death neither control is shown.
        Assert.True(changeLayout.Hidden);
        Assert.True(seedBox.Hidden);
    }

    [Fact]
    public void ToggleAllAndChangeLayoutButtons()
    {
        var host = new Host().Start();
        var options = host.Options;
        options.Initialize();
        // By their order, the first Toggle All on the Regions tab drives regionsEnabled and the
        // second drives regionsSource.
        var toggles = options.Tabs[1].items.OfType<OpSimpleButton>().Where(b => b.text == "Toggle All").ToList();

        toggles[0].Click();
        Assert.All(options.regionsEnabled.Values, c => Assert.False(c.Value));
        toggles[0].Click();
        Assert.All(options.regionsEnabled.Values, c => Assert.True(c.Value));
        options.regionsSource["HI"].Value = false;
        // With one source off, the toggle turns every source on rather than flipping each one.
        toggles[1].Click();
        Assert.All(options.regionsSource.Values, c => Assert.True(c.Value));

        // Found before the click; its alpha tells whether the notice is showing.
        var notice = options.Tabs[0].items.OfType<OpLabel>().Single(l => l.text == "Layout has been changed!");
        options.Tabs[0].items.OfType<OpSimpleButton>().Single(b => b.text == "Change Layout").Click();
        options.Update();
        // The click must save the new random seed to the game folder's config file at once.
        Assert.Contains("fcrr_randomSeed=" + options.randomSeed.Value, File.ReadAllLines(Path.Combine(host.GameFolder, "ModConfigs", "solvolia.roomrando.txt")));
        Assert.Equal(1f, notice.alpha);

        host.Load("SU");
        options.Update();
        // Loading a region hides the notice again at the next Update.
        Assert.Equal(0f, notice.alpha);
    }
}
