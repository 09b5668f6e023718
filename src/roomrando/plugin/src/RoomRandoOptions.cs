/*
 * Builds the options menu for the room randomizer and keeps its saved settings. The constructor
 * binds every Configurable, including a "Randomize" and a "Use Rooms" switch per region, with
 * defaults read from a per-region file under roomrando. Initialize, which relies on the region
 * data the constructor loaded, builds the Options, Regions and Custom Rules tabs and keeps
 * references to the widgets it needs later. Update runs every frame: it reads the widgets' current
 * values to redraw a small layout preview and to show or hide the seed controls. The three button
 * handlers flip a whole column of region checkboxes or store a new random seed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Menu.Remix.MixedUI;
using System.IO;

namespace RoomRando
{
    public class RoomRandoOptions : OptionInterface
    {
        // Options
        public readonly Configurable<int> shuffleDifficulty;
        public readonly Configurable<int> anyRegion;
        public readonly Configurable<int> shuffleAmount;
        public readonly Configurable<string> shuffleFrequency;

        // Not displayed
        public readonly Configurable<int> randomSeed;
        /// <summary>
        /// Starts as the string "0"; the seed text box on the Options tab edits it directly and
        /// shows only when the frequency is "Use Seed".
        /// </summary>
        public readonly Configurable<string> manualSeed;
        public readonly Configurable<bool> revealHiddenPipes;
        public readonly Configurable<bool> connectUnusedPipes;
        public readonly Configurable<bool> trulyRandom;
        public readonly Configurable<bool> relocatePOI;
        public readonly Configurable<bool> relocateShelters;
        public readonly Configurable<bool> relocateGates;
        public readonly Configurable<bool> excludeSwim;
        public readonly Configurable<bool> excludeDark;
        public readonly Configurable<bool> excludePearls;
        public readonly Configurable<bool> excludeVistas;
        public readonly Configurable<bool> assistantEnabled;

        /// <summary>
        /// Keyed by the raw region code read from the World regions file; the value is that
        /// region's "Randomize" checkbox setting.
        /// </summary>
        public readonly Dictionary<string, Configurable<bool>> regionsEnabled;
        /// <summary>
        /// Same keys as regionsEnabled; the value is the "Use Rooms" setting, which lets the
        /// region's rooms be placed in other regions.
        /// </summary>
        public readonly Dictionary<string, Configurable<bool>> regionsSource;

        /// <summary>
        /// Free text typed on the Custom Rules tab, up to 10000 characters, with room names
        /// separated by commas or spaces; no parsing happens in this class.
        /// </summary>
        public readonly Configurable<string> userFrequentRooms;
        public readonly Configurable<string> userAlwaysRandomize;
        public readonly Configurable<string> userNeverRandomize;

        /// <summary>
        /// Region codes in file order, blank lines skipped; Initialize lists them on the Regions
        /// tab in this order from top to bottom.
        /// </summary>
        private readonly List<string> regions;
        /// <summary>
        /// Maps each region code to its display name. A code whose name lookup fails maps to
        /// itself.
        /// </summary>
        private readonly Dictionary<string, string> regionNames;

        /// <summary>
        /// Created once without a seed; only ChangeSeed draws from it.
        /// </summary>
        private readonly System.Random changeLayoutRand;
        /// <summary>
        /// Region code mapped to (difficulty label, randomize by default, rooms usable elsewhere by
        /// default). A region missing from the roomrando file is treated as having no logic.
        /// </summary>
        public readonly Dictionary<string, (string, bool, bool)> regionCfg;
        /// <summary>
        /// Filled by Initialize with every region whose difficulty label is "HIDE". Those regions
        /// get no row on the Regions tab.
        /// </summary>
        public List<string> regionsForceDefault;

        // OpTab 1
        private FSprite sprPrevBase;
        private FSprite sprPrevConn;
        private FSprite sprPrevConnTrueRand;
        private FSprite sprEasy;
        private FSprite sprMedium;
        private FSprite sprHard;
        private FSprite sprVeryHard;
        private FSprite sprMinimalLogic;
        /// <summary>
        /// Holds one dot sprite per entry in Initialize's coordinate table. sprRoomsInactive uses
        /// the same indexes, and Update relies on that pairing.
        /// </summary>
        private List<FSprite> sprRoomsActive;
        private List<FSprite> sprRoomsInactive;
        private OpRadioButtonGroup modeRadioGroup;
        private OpRadioButtonGroup anyRegionRadioGroup;
        private OpSimpleButton changeSeedButton;
        private OpLabel changeSeedText;
        private OpTextBox manualSeedInput;
        private static Color activeColor = new Color(0.6627f, 0.6431f, 0.698f);
        private static Color inactiveColor = new Color(0.2941f, 0.2745f, 0.3254f);
        private static Color prevColorSU = new Color(0.42f, 0.91f, 0.78f);
        private static Color prevColorHI = new Color(0.92f, 0.87f, 0.38f);
        private static Color prevColorGW = new Color(0.13f, 0.87f, 0.00f);
        private static Color prevColorCC = new Color(1f, 0.42f, 0.00f);
        private static Color prevColorSL = new Color(0.00f, 0.58f, 1.00f);
        private static Color prevColorUW = new Color(0.68f, 0.68f, 0.68f);
        private static Color prevColorDS = new Color(0.65f, 0.31f, 0.81f);
        /// <summary>
        /// Update copies this into the alpha of the "Layout has been changed!" label every frame.
        /// In this class only ChangeSeed sets it.
        /// </summary>
        public bool changeSeedTextVisible = false;

        private OpSlider shuffleAmountSlider;
        private OpLabel shuffleAmountText1;
        private OpLabel shuffleAmountText2;
        private OpComboBox shuffleFrequencyBox;
        private OpCheckBox trulyRandomBox;

        // OpTab 2
        private List<OpCheckBox> randomizeCheckBoxes;
        private List<OpCheckBox> useRoomsCheckBoxes;

        /// <summary>
        /// Binds every setting first, then reads two text files: the roomrando regions file, which
        /// gives per-region defaults, and the World regions file, which lists the regions. The
        /// per-region Configurables have to be bound here because the config keys depend on what
        /// those files contain.
        /// </summary>
        public RoomRandoOptions()
		{
            // Every key starts with "fcrr_". The defaults here are the values a fresh config
            // starts with: first radio button, same-region mode, 100% of rooms, and a new layout
            // once per playthrough.
            shuffleDifficulty = config.Bind("fcrr_shuffleDifficulty", 0);
            anyRegion = config.Bind("fcrr_anyRegion", 0);
            shuffleAmount = config.Bind("fcrr_shuffleAmount", 100);
            shuffleFrequency = config.Bind("fcrr_shuffleFrequency", "Once per playthrough");
            randomSeed = config.Bind("fcrr_randomSeed", 0);
            manualSeed = config.Bind("fcrr_manualSeed", "0");
            revealHiddenPipes = config.Bind("fcrr_revealHiddenPipes", true);
            connectUnusedPipes = config.Bind("fcrr_connectUnusedPipes", false);
            trulyRandom = config.Bind("fcrr_trulyRandom", false);
            relocatePOI = config.Bind("fcrr_relocatePOI", false);
            relocateShelters = config.Bind("fcrr_relocateShelters", false);
            relocateGates = config.Bind("fcrr_relocateGates", false);
            excludeSwim = config.Bind("fcrr_excludeSwim", false);
            excludeDark = config.Bind("fcrr_excludeDark", false);
            excludePearls = config.Bind("fcrr_excludePearls", false);
            excludeVistas = config.Bind("fcrr_excludeVistas", false);
            assistantEnabled = config.Bind("fcrr_assistantEnabled", false);

            userFrequentRooms = config.Bind("fcrr_userFrequentRooms", "");
            userAlwaysRandomize = config.Bind("fcrr_userAlwaysRandomize", "");
            userNeverRandomize = config.Bind("fcrr_userNeverRandomize", "");

            changeLayoutRand = new System.Random();

            regionCfg = new Dictionary<string, (string, bool, bool)>();
            regionsForceDefault = new List<string>();
            // The roomrando file has to be parsed before the World file, because the World loop
            // reads regionCfg to choose each region's checkbox defaults.
            if (File.Exists(AssetManager.ResolveFilePath("roomrando" + Path.DirectorySeparatorChar + "regions.txt")))
            {
                foreach (var l in File.ReadAllLines(AssetManager.ResolveFilePath("roomrando" + Path.DirectorySeparatorChar + "regions.txt")))
                {
                    var line = l.Trim();
                    if (line.StartsWith("//")) continue;   // Comment
                    if (line.Length <= 0) continue;        // No text
                    // Each line has the form "region:difficulty:use:source". For example,
                    // "SU:Survivor::" gives ("Survivor", use false, source false), because an
                    // empty third or fourth field turns that flag off.
                    var split = line.Split(':');
                    var region = split[0].Trim();
                    var difficulty = ""; // Default
                    bool source = true;  // If this region's rooms can be used in other regions by default
                    bool use = true;     // If this region's rooms can be randomized by default
                    // A line with no colon, just a region code, is skipped and stores nothing, so
                    // that region behaves as if it were not in the file.
                    if (split.Length >= 2)
                    {
                        difficulty = split[1].Trim();
                        // A third or fourth field that is missing leaves the flag true. Only a
                        // field that is present but empty turns it off.
                        if (split.Length >= 3 && split[2].Trim() == "")
                            use = false;
                        if (split.Length >= 4 && split[3].Trim() == "")
                            source = false;
                        // If a region appears more than once, the last line for it wins, because
                        // this assigns by index.
                        regionCfg[region] = (difficulty, use, source);
                    }
                }
            }

            regions = new List<string>();
            regionNames = new Dictionary<string, string>();
            regionsEnabled = new Dictionary<string, Configurable<bool>>();
            regionsSource = new Dictionary<string, Configurable<bool>>();
            // Lines are not trimmed here, so the code is used exactly as written. A line that
            // holds only spaces is still added as a region.
            var regionfilepath = AssetManager.ResolveFilePath("World" + Path.DirectorySeparatorChar + "regions.txt");
            if (File.Exists(regionfilepath))
            {
                foreach (string region in File.ReadAllLines(regionfilepath))
                {
                    // Only truly empty lines are skipped.
                    if (region.Length <= 0) continue; // No text
                    regions.Add(region);
                    string displayName;
                    try
                    {
                        // First, do the default name lookup as usual.
                        string fullname = Region.GetRegionFullName(region, SlugcatStats.Name.White);
                        // "Unknown Region" is what the lookup returns when it finds no name, so
                        // the raw code is shown instead and that placeholder is never translated.
                        if (fullname == "Unknown Region")
                        {
                            // Fall back to the raw region code instead if no name was found.
                            displayName = region;
                        }
                        else
                        {
                            // Translate the name if we're not using Unknown Region
                            displayName = RWCustom.Custom.rainWorld.inGameTranslator.Translate(fullname);
                        }
                    }
                    catch
                    {
                        // If name lookup fails, fall back to the raw region code.
                        displayName = region;
                    }
                    // Dictionary.Add throws on a key that is already present, so the same code
                    // listed twice in the World file makes this constructor throw.
                    regionNames.Add(region, displayName);
                    bool defaultEnabled = true; // Whether this region will be enabled by default.
                    bool defaultSource = true;  // Whether the rooms in this region will be usable by default.
                    // These defaults are used only when a region has no saved value yet under its
                    // key.
                    if (regionCfg.ContainsKey(region))
                    {
                        defaultEnabled = regionCfg[region].Item2;
                        defaultSource = regionCfg[region].Item3;
                    }
                    // The key includes the region code, so each region has its own saved entry. A
                    // region that is added later starts from the default chosen above.
                    regionsEnabled.Add(region, config.Bind($"fcrr_regionEnabled_{region}", defaultEnabled));
                    regionsSource.Add(region, config.Bind($"fcrr_regionSource_{region}", defaultSource));
                }
            }
        }

        /// <summary>
        /// Builds all the widgets for the three tabs. It reads regions, regionNames and regionCfg,
        /// so the constructor has to have filled them. It also stores the widgets that Update and
        /// the toggle handlers use afterwards, so Update must not run before this method does.
        /// </summary>
        public override void Initialize()
        {
            // Get the click event of simple buttons
            var buttonClickEvent = typeof(OpSimpleButton).GetEvent("OnClick");

            // Create tabs
            OpTab optionsTab = new OpTab(this, "Options");
            OpTab regionsTab = new OpTab(this, "Regions");
            OpTab rulesTab = new OpTab(this, "Custom Rules");
            // The order of this array sets the order of the tabs.
            Tabs = new OpTab[] { optionsTab, regionsTab, rulesTab };

            // ###
            // Options tab
            // ###
       
            modeRadioGroup = new OpRadioButtonGroup(shuffleDifficulty);
            // The buttons below are created in order, and that order matches the saved
            // shuffleDifficulty values 0 to 4 (Easy up to Minimal Logic). Update uses the same
            // numbers to choose the preview image, so reordering the buttons would change both
            // what is saved and what the preview shows.
            optionsTab.AddItems(modeRadioGroup);
            // Difficulty selection radio buttons
            modeRadioGroup.SetButtons(new OpRadioButton[]
            {
                new OpRadioButton(25f, 520f){description = "Easy rooms are fairly accessible and don't require much effort to navigate. All other rooms are left in their usual locations."},
                new OpRadioButton(25f, 490f){description = "Average rooms take a little extra time to navigate, and may require sticking spears in walls."},
                new OpRadioButton(25f, 460f){description = "Hard rooms may require advanced movement techniques, and might expect you to deal with dangerous room hazards and underwater leeches."},
                new OpRadioButton(25f, 430f){description = "Very hard rooms may not be traversable in every situation. This includes scavenger tolls and rooms that require a Grappling Worm or Bubble Weed."},
                new OpRadioButton(25f, 400f){description = "With minimal logic, almost every room is changed without considering difficulty. This can cause dead-ends or get you stuck."},
            });

            // Button 0 means rooms stay in the same region and button 1 means rooms may come from
            // any region. Update checks for the value 1 to highlight the "Use Rooms" checkboxes
            // and recolor the preview dots.
            anyRegionRadioGroup = new OpRadioButtonGroup(anyRegion);
            optionsTab.AddItems(anyRegionRadioGroup);
            // Options for where rooms can come from
            anyRegionRadioGroup.SetButtons(new OpRadioButton[]
            {
                new OpRadioButton(225f, 430f){description = "The randomizer shuffles the rooms in the current region. This is the most stable option."},
                new OpRadioButton(225f, 400f){description = "The randomizer places rooms from any region. Using a fresh save is recommended. This mode can occasionally freeze the game. Use at your own risk!"},
            });

            // The slider runs from 0 to 100 with its own label hidden. Update writes the
            // percentage and a description into the two labels that follow.
            shuffleAmountSlider = new OpSlider(shuffleAmount, new Vector2(165, 347), 150, false) { max = 100, hideLabel = true, description = "How many rooms in each region will be randomized. Any rooms that aren't randomized will keep the original region layout." };
            // These labels start empty and get their text only from Update.
            shuffleAmountText1 = new OpLabel(330, 353, "", false);
            shuffleAmountText2 = new OpLabel(370, 353, "", false);

            changeSeedButton = new OpSimpleButton(new Vector2(315f, 320f), new Vector2(100f, 24f), "Change Layout") { description = "If you get stuck or you don't like the current layout, press this button to change it to something different." };
            // The OnClick event was found by reflection, so the handler is added through
            // EventInfo. AddEventHandler throws if the delegate type does not match the event's
            // handler type.
            buttonClickEvent.AddEventHandler(changeSeedButton, new OnSignalHandler(ChangeSeed));
            // The label starts at alpha 0. Its visibility comes from changeSeedTextVisible and
            // from the frequency checks in Update.
            changeSeedText = new OpLabel(425f, 323f, "Layout has been changed!", false) { alpha = 0f, color = new Color(1f, 0.847f, 0f) };

            // This text box sits at the same position as the Change Layout button. Update makes
            // sure only one of the two is shown at a time, and it starts hidden because the
            // default frequency shows the button.
            manualSeedInput = new OpTextBox(manualSeed, new Vector2(315f, 320f), 200f) { description = "Click to focus and use your keyboard to type a seed. Press Enter to confirm.", allowSpace = true };
            manualSeedInput.Hide();

            // The combo box saves the item name as a string, and Update compares against these
            // exact names. Renaming an item means changing those comparisons and the default in
            // the constructor's Bind as well.
            shuffleFrequencyBox = new OpComboBox(shuffleFrequency, new Vector2(125f, 320f), 175f, new List<ListItem>
            {
                new ListItem("Use Seed", 0){desc = "Enter a seed resulting in a consistent layout. The seeded layout may still vary depending on your character, installed region mods, and current Room Randomizer options."},
                new ListItem("Once per playthrough", 1){desc = "Each playthrough has its own unique and unchanging layout."},
                new ListItem("Every successful cycle", 2){desc = "The layout will change for each new cycle, but remains the same after dying."},
                new ListItem("Every cycle + death", 3){desc = "The layout will change as frequently as possible."},
             }) { description = "Choose how frequently the randomized region layout should be changed." };

            // Kept in a field because Update reads its value to swap between the solid-line and
            // dashed-line preview images.
            trulyRandomBox = new OpCheckBox(trulyRandom, 275f, 185f) { description = "Change room connections more randomly. This is more varied, but impossible layouts are likely." };

            // A single container holds every preview sprite, so each sprite position below is
            // relative to it.
            OpContainer layoutPreview;

            // Add elements of OpTab1
            var tab1 = new UIelement[]
            {
                new OpLabel(25f, 550f, "Room Randomizer Mode", true),
                new OpLabel(55f, 523f, "Easy", false),
                new OpLabel(55f, 493f, "Average", false),
                new OpLabel(55f, 463f, "Hard", false),
                new OpLabel(55f, 433f, "Very Hard", false),
                new OpLabel(55f, 403f, "Minimal Logic", false),
                new OpLabel(255f, 433f, "Use rooms from the same region", false),
                new OpLabel(255f, 403f, "Use rooms from any region", false),
                new OpLabel(25f, 353f, "Rooms to randomize:", false),
                shuffleAmountSlider,
                shuffleAmountText1,
                shuffleAmountText2,

                new OpLabel(25f, 323f, "Change layout:", false),
                changeSeedButton,
                changeSeedText,
                manualSeedInput,

                // Extra options
                new OpLabel(25f, 260f, "More Options", true),

                new OpCheckBox(relocatePOI, 25f, 230f){description = "Allow points of interest to be placed at different locations. (Echoes, iterators, ending rooms, etc.)"},
                new OpLabel(55f, 233f, "Relocate points of interest", false),

                new OpCheckBox(relocateShelters, 25f, 200f){description = "Allow shelters to be placed at different locations in the original region."},
                new OpLabel(55f, 203f, "Relocate shelters", false),

                new OpCheckBox(relocateGates, 25f, 170f){description = "Allow gate rooms to be placed at different locations in the original region."},
                new OpLabel(55f, 173f, "Relocate gate rooms", false),

                new OpCheckBox(excludeDark, 25f, 120f){description = "Don't randomize rooms that are very dark. This will keep dark rooms in their expected places."},
                new OpLabel(55f, 123f, "Don't randomize rooms that are very dark", false),

                new OpCheckBox(excludeSwim, 25f, 90f){description = "Don't randomize rooms that require underwater swimming. Useful for characters that can't swim well, like Artificer."},
                new OpLabel(55f, 93f, "Don't randomize rooms with underwater swimming", false),

                new OpCheckBox(excludePearls, 25f, 60f){description = "Don't randomize rooms that contain a unique colored pearl. This ensures all colored pearls can be retrieved in their original regions."},
                new OpLabel(55f, 63f, "Don't randomize rooms with a colored pearl", false),

                new OpCheckBox(excludeVistas, 25f, 30f){description = "Don't randomize rooms that contain a Vista in Expedition mode. This ensures all vistas can be reached in their original regions."},
                new OpLabel(55f, 33f, "Don't randomize rooms with a Vista (Expedition mode)", false),

                new OpCheckBox(revealHiddenPipes, 275f, 245f){description = "Some rooms have hidden pipe connections. Enable this to reveal all hidden pipes."},
                new OpLabel(305f, 248f, "Reveal hidden pipes", false),

                new OpCheckBox(connectUnusedPipes, 275f, 215f){description = "Some rooms have unused pipe connections. Enable this to randomly link them together for extra shortcuts between rooms."},
                new OpLabel(305f, 218f, "Connect unused pipes", false),

                trulyRandomBox,
                new OpLabel(305f, 188f, "Truly random connections", false),

                new OpCheckBox(assistantEnabled, 275f, 155f) { description = "Allows you to choose a location from the pause menu. Pipes will be highlighted green when they lead toward the destination. Might not be compatible with mods that modify the pause menu." },
                new OpLabel(305f, 158f, "Add Room Locator to pause menu", false),

                shuffleFrequencyBox,
            };
            
            // The preview container and the region rows are added separately, after this batch.
            optionsTab.AddItems(tab1);

            // Load individual sprites for room layout preview on OpTab1
            sprPrevBase = new FSprite("atlases/roomrando/preview_base", true);
            sprPrevConn = new FSprite("atlases/roomrando/preview_conn", true);
            sprPrevConnTrueRand = new FSprite("atlases/roomrando/preview_conn_truerand", true);
            // All three connection and base images sit at the container's origin. Update decides
            // which connection image is visible.
            var spritePreviewList = new List<FSprite> { sprPrevBase, sprPrevConn, sprPrevConnTrueRand };
            foreach (var s in spritePreviewList)
            {
                // Anchoring at (0, 0) makes each position the sprite's bottom-left corner, not its
                // centre.
                s.SetAnchor(new Vector2(0, 0));
            }
            // Load active and inactive image for each room dot
            (float, float, int)[] spriteCoords = new (float, float, int)[]
            {
                // x, y, color
                ( 7, 21, 0 ),
                ( 31, 26, 0 ),
                ( 53, 36, 0 ),
                ( 78, 36, 1 ),
                ( 96, 60, 1 ),
                ( 104, 40, 1 ),
                ( 130, 34, 1 ),
                ( 156, 30, 1 ),
                ( 181, 30, 2 ),
                ( 203, 26, 2 ),
                ( 225, 30, 2 ),
                ( 239, 7, 2 ),
                ( 247, 29, 2 ),
            };
            // Each coordinate entry gives a dot's x, y and color group (0, 1 or 2). Its index in
            // the table is the index Update uses for thresholds and colors, so reordering entries
            // changes which dot each rule controls. For example, index 9 is the dot at (203, 26),
            // which is shown active only at 100%.
            sprRoomsActive = new List<FSprite>();
            sprRoomsInactive = new List<FSprite>();
            foreach (var coords in spriteCoords)
            {
                FSprite sprActive = new FSprite("atlases/roomrando/room_active", true);
                FSprite sprInactive = new FSprite("atlases/roomrando/room_inactive", true);
                sprActive.SetPosition(new Vector2(coords.Item1, coords.Item2));
                sprInactive.SetPosition(new Vector2(coords.Item1, coords.Item2));
                sprActive.SetAnchor(new Vector2(0, 0));
                sprInactive.SetAnchor(new Vector2(0, 0));
                // Only the inactive dot gets its group color here. Update later sets the active
                // dot to either the same color or a different one.
                if (coords.Item3 == 0)
                {
                    sprInactive.color = prevColorSU;
                }
                else if (coords.Item3 == 1)
                {
                    sprInactive.color = prevColorHI;
                }
                else if (coords.Item3 == 2)
                {
                    sprInactive.color = prevColorGW;
                }
                // Both sprites are added at the same time, so index i in either list always refers
                // to the same dot.
                sprRoomsActive.Add(sprActive);
                sprRoomsInactive.Add(sprInactive);
            }
            // Load sprite for logical difficulty display
            sprEasy = new FSprite("atlases/roomrando/easy", true);
            // Easy starts visible and the other four start transparent. From then on Update shows
            // exactly the one that matches the selected mode.
            sprMedium = new FSprite("atlases/roomrando/medium", true){alpha = 0f};
            sprHard = new FSprite("atlases/roomrando/hard", true){alpha = 0f};
            sprVeryHard = new FSprite("atlases/roomrando/very_hard", true){alpha = 0f};
            sprMinimalLogic = new FSprite("atlases/roomrando/minimal_logic", true){alpha = 0f};
            var sprList = new List<FSprite> { sprEasy, sprMedium, sprHard, sprVeryHard, sprMinimalLogic };
            foreach (var s in sprList)
            {
                // All five difficulty images share one spot and sit on top of each other, so
                // changing alpha is all it takes to switch between them.
                s.SetPosition(new Vector2(5f, 61f));
                s.SetAnchor(new Vector2(0.0f, 0.0f));
            }


            // At (225, 460) the preview sits beside the mode radio buttons on the Options tab.
            layoutPreview = new OpContainer(new Vector2(225f, 460f));
            optionsTab.AddItems(layoutPreview);

            // Add each image to the container
            List<FSprite> allSprites = new List<FSprite>();
            allSprites.Add(sprPrevBase);
            allSprites.Add(sprPrevConn);
            allSprites.Add(sprPrevConnTrueRand);
            allSprites.Add(sprEasy);
            allSprites.Add(sprMedium);
            allSprites.Add(sprHard);
            allSprites.Add(sprVeryHard);
            allSprites.Add(sprMinimalLogic);
            // Base, connections and difficulty images are added first. The room dots go in after
            // them.
            foreach (var b in allSprites)
            {
                layoutPreview.container.AddChild(b);
            }
            // Active and inactive dots share positions. Update keeps their alphas complementary,
            // so only one of each pair shows.
            foreach (var r in sprRoomsActive)
            {
                layoutPreview.container.AddChild(r);
            }
            foreach (var r in sprRoomsInactive)
            {
                layoutPreview.container.AddChild(r);
            }


            // ###
            // Region Selection tab (OpTab 2)
            // ###

            int forceDefaultRegions = 0;
            // Hidden regions get no row, so they are counted first to size the scroll area
            // correctly.
            for (int i = 0; i < regions.Count; i++)
            {
                string region = regions[i];
                if (regionCfg.ContainsKey(region) && regionCfg[region].Item1 == "HIDE")
                {
                    forceDefaultRegions++;
                }
            }

            randomizeCheckBoxes = new List<OpCheckBox>();
            useRoomsCheckBoxes = new List<OpCheckBox>();
            // Each visible row takes 30 units, plus 20 extra. For example, 10 regions with 2
            // hidden give 10*30 + 20 - 2*30 = 260.
            var sizeScroll = (regions.Count * 30) + 20 - (forceDefaultRegions * 30);
            var regionsScrollBox = new OpScrollBox(new Vector2(0f, 0f), new Vector2(600, 510), sizeScroll, false, true, true);
            regionsTab.AddItems(regionsScrollBox);
            // Goes up by 30 for each hidden region passed so far, so the rows above it move down
            // and close the gap.
            float offsetY = 0;
            for (int i = 0; i < regions.Count; i++)
            {
                // The loop runs from the last region to the first. In this menu a larger y is
                // higher on screen, so with y growing as i grows the first region in the file ends
                // up at the top.
                string region = regions[regions.Count - i - 1];
                var s = regionNames[region];
                string diff; // Difficulty of rooms in this region
                string diffDesc; // Description of difficulty
                Color diffColor;
                // A region with a roomrando entry shows its difficulty label in the active color.
                // Any other region shows "No Logic" in the darker inactive color.
                if (regionCfg.ContainsKey(region))
                {
                    diff = regionCfg[region].Item1;
                    diffDesc = $"Rooms from {s} have logical difficulty based on this character: {diff}";
                    diffColor = activeColor;
                }
                else
                {
                    diff = "No Logic";
                    diffDesc = $"No logic. Rooms from {s} won't follow your difficulty settings. May cause issues when randomized.";
                    diffColor = inactiveColor;
                }
                // "HIDE" is checked against the label, so it only works through a roomrando entry.
                // These regions keep their bound settings but get no checkboxes, which means the
                // Toggle All buttons never change them.
                if (diff == "HIDE")
                {
                    regionsForceDefault.Add(region);
                    offsetY += 30;
                    continue;
                }
                // For example, with nothing hidden, i = 0 gives y = 15 and i = 1 gives y = 45. If
                // the region at i = 1 is hidden, i = 2 gives 75 - 30 = 45 and takes the empty
                // slot.
                float cursorY = (30 * i) + 15 - offsetY;
                // The checkboxes are bound to the Configurables from the constructor, so ticking
                // one edits that region's saved setting.
                var thisCheckBox1 = new OpCheckBox(regionsEnabled[region], new Vector2(400, cursorY)){description = $"Allow rooms to be randomized while in {s}."};
                randomizeCheckBoxes.Add(thisCheckBox1);
                var thisCheckBox2 = new OpCheckBox(regionsSource[region], new Vector2(500, cursorY)){description = $"Allow the randomizer to use rooms from {s} in other regions. (Only when \"Use rooms from any region\" is enabled)"};
                useRoomsCheckBoxes.Add(thisCheckBox2);
                // The two checkboxes sit at x 400 and 500, under the column headers added with
                // tab2, and the labels are raised by 3 to line up with the boxes.
                regionsScrollBox.AddItems(new UIelement[]
                {
                    thisCheckBox2,
                    thisCheckBox1,
                    new OpLabel(250, cursorY + 3, diff, false){description = diffDesc, color = diffColor},
                    new OpLabel(25, cursorY + 3, s, false){description = $"{s} ({region})"},
                });
            }

            // This button's position matches the "Randomize" column, so it calls RandomizeToggle.
            // The button below matches "Use Rooms" and calls UseRoomsToggle.
            OpSimpleButton useRoomsToggle = new OpSimpleButton(new Vector2(400, 550f), new Vector2(75f, 30f), "Toggle All")
            {
                description = "Toggle all checkboxes in the \"Randomize\" category."
            };
            buttonClickEvent.AddEventHandler(useRoomsToggle, new OnSignalHandler(this.RandomizeToggle));

            OpSimpleButton sourceToggle = new OpSimpleButton(new Vector2(500, 550f), new Vector2(75f, 30f), "Toggle All")
            {
                description = "Toggle all checkboxes in the \"Use Rooms\" category."
            };
            buttonClickEvent.AddEventHandler(sourceToggle, new OnSignalHandler(this.UseRoomsToggle));

            // The column headers sit at a fixed y of 520 above the scroll box, so they stay in
            // place while the region rows scroll.
            var tab2 = new UIelement[]
            {
                new OpLabel(25f, 550f, "Regions", true),
                new OpLabel(500, 520, "Use Rooms", false){description = "Choose which rooms can be used in other regions. (Only when \"Use rooms from any region\" is enabled)"},
                new OpLabel(400, 520, "Randomize", false){description = "Choose which regions have their rooms randomized."},
                new OpLabel(250, 520, "Logic", false){description = "The regions in this list have logic mapped out for specific characters. Playing as a character with lesser abilities may result in rooms that can't be traversed."},
                new OpLabel(25f, 520f, "Region Name", false),
                useRoomsToggle,
                sourceToggle,
            };
            regionsTab.AddItems(tab2);

            // ###
            // Custom Rules tab (OpTab 3)
            // ###

            string userInputDesc = "Click to focus and use your keyboard to type. Separate multiple room names with commas or spaces. Press Enter to confirm.";

            // The three text boxes are bound straight to the user room list Configurables. Each
            // one accepts spaces and up to 10000 characters, and no checking happens here.
            var tab3 = new UIelement[]
            {
                new OpLabel(25, 550, "Custom Rules", true),
                new OpLabel(25, 526, "On this page, you can enter room names, separated by commas or spaces.", false),
                new OpLabel(25, 506, "If you need more space to type, you can copy and paste from a text document.", false),
                new OpLabel(25, 476, "To find a room name, enable Dev Tools and press O to display the current room name.", false),
                new OpLabel(25, 456, "Or use the Rain World Interactive Map:   rain-world-map.github.io", false),

                new OpLabel(25, 400, "Frequent Rooms", true),
                new OpLabel(25, 376, "The randomizer will try to include these rooms in every region, prioritizing from left to right.", false),
                new OpLabel(25, 356, "Only when \"Use rooms from any region\" is enabled.", false),
                new OpTextBox(userFrequentRooms, new Vector2(25, 320), 500){ description = userInputDesc, allowSpace = true, maxLength = 10000 },

                new OpLabel(25, 270, "Always Randomize", true),
                new OpLabel(25, 246, "These rooms will always be randomized, ignoring your difficulty settings.", false),
                new OpTextBox(userAlwaysRandomize, new Vector2(25, 210), 500){ description = userInputDesc, allowSpace = true, maxLength = 10000 },

                new OpLabel(25, 160, "Never Randomize", true),
                new OpLabel(25, 136, "These rooms will never be randomized.", false),
                new OpTextBox(userNeverRandomize, new Vector2(25, 100), 500){ description = userInputDesc, allowSpace = true, maxLength = 10000 },
            };
            rulesTab.AddItems(tab3);
		}

		/// <summary>
		/// Runs every frame while the menu is open. It reads the widgets' current values rather
		/// than the bound Configurables, so the preview and the visible controls follow a change as
		/// soon as it is made.
		/// </summary>
		public override void Update()
        {
            // Runs the base update first, so the widgets' state is current before any of it is
            // read below.
            base.Update();
            // Handle visibility and active state
            // Set highlighted state of OpCheckBoxes
            if (anyRegionRadioGroup.GetValueInt() == 1)
            {
                // When rooms are taken from other regions, highlight the "Use Rooms" checkboxes
                for (int i = 0; i < useRoomsCheckBoxes.Count; i++)
                {
                    useRoomsCheckBoxes[i].colorEdge = activeColor;
                }
            }
            else
            {
                // When rooms are only taken from the same region, darken the "Use Rooms" checkboxes
                for (int i = 0; i < useRoomsCheckBoxes.Count; i++)
                {
                    useRoomsCheckBoxes[i].colorEdge = inactiveColor;
                }
            }
            // Set active sprites for difficulty preview
            int shuffl = shuffleAmountSlider.GetValueInt();
            sprRoomsActive[5].alpha =  shuffl >= 1 ? 1 : 0;
            sprRoomsActive[8].alpha =  shuffl >= 1 ? 1 : 0;
            sprRoomsActive[0].alpha =  shuffl >= 1 ? 1 : 0;

            sprRoomsActive[10].alpha = shuffl >= 16 ? 1 : 0;

            sprRoomsActive[4].alpha =  shuffl >= 26 ? 1 : 0;

            sprRoomsActive[12].alpha = shuffl >= 36 ? 1 : 0;

            sprRoomsActive[2].alpha =  shuffl >= 46 ? 1 : 0;

            sprRoomsActive[3].alpha =  shuffl >= 66 ? 1 : 0;

            sprRoomsActive[6].alpha =  shuffl >= 77 ? 1 : 0;

            sprRoomsActive[11].alpha = shuffl >= 89 ? 1 : 0;

            // These three dots turn active only at exactly 100, because the slider's maximum is
            // 100.
            sprRoomsActive[9].alpha =  shuffl == 100 ? 1 : 0;
            sprRoomsActive[7].alpha =  shuffl == 100 ? 1 : 0;
            sprRoomsActive[1].alpha =  shuffl == 100 ? 1 : 0;

            // Some rooms change color if set to come from other regions
            bool anyRegionRadioValue = anyRegionRadioGroup.GetValueInt() == 1;
            // In any-region mode each active dot takes a color from another color group, showing
            // rooms brought in from elsewhere. In same-region mode it copies its inactive dot's
            // group color.
            sprRoomsActive[0].color  = anyRegionRadioValue ? prevColorHI : sprRoomsInactive[0].color;  // Hard: Shelter (UGWARF_SHELTER)
            sprRoomsActive[1].color  = anyRegionRadioValue ? prevColorDS : sprRoomsInactive[1].color;  // Very Hard: Dead End (UG_T20, DS_LAB_END)
            sprRoomsActive[2].color  = anyRegionRadioValue ? prevColorGW : sprRoomsInactive[2].color;  // Very Hard: Gate (UGWARF_GATE_SB_N)
            sprRoomsActive[3].color  = anyRegionRadioValue ? prevColorCC : sprRoomsInactive[3].color;  // Very Hard: Shortcut (AUG_CAMPFIRE) (UGWARF_CAMPFIRE)
            sprRoomsActive[4].color  = anyRegionRadioValue ? prevColorSU : sprRoomsInactive[4].color;  // Hard: Unlikely room (UG_O06_06)
            sprRoomsActive[5].color  = anyRegionRadioValue ? prevColorGW : sprRoomsInactive[5].color;  // Easy: Gate (UGWARF_GATE_ACUD_AUG)
            sprRoomsActive[6].color  = anyRegionRadioValue ? prevColorSL : sprRoomsInactive[6].color;  // Average: Radio room (UG_C21)
            sprRoomsActive[7].color  = anyRegionRadioValue ? prevColorDS : sprRoomsInactive[7].color;  // Very Hard: Dead End (AUG_C20)
            sprRoomsActive[8].color  = anyRegionRadioValue ? prevColorCC : sprRoomsInactive[8].color;  // Very Hard: Shortcut (AUG_B06)
            sprRoomsActive[9].color  = anyRegionRadioValue ? prevColorUW : sprRoomsInactive[9].color;  // Any: Whack-A-Mole room (UG_O10)
            sprRoomsActive[10].color = anyRegionRadioValue ? prevColorSL : sprRoomsInactive[10].color; // Average: Radio room (AUG_O23)
            sprRoomsActive[11].color = anyRegionRadioValue ? prevColorSU : sprRoomsInactive[11].color; // Hard: Unlikely room (UG_C03)
            sprRoomsActive[12].color = anyRegionRadioValue ? prevColorHI : sprRoomsInactive[12].color; // Hard: Shelter (AUGARF_SHELTER)
            // Display the inactive sprite wherever the active sprite is hidden
            for (int i = 0; i < sprRoomsActive.Count; i++)
            {
                // Since the active alpha is always 0 or 1, exactly one sprite of each pair is
                // visible.
                sprRoomsInactive[i].alpha = 1 - sprRoomsActive[i].alpha;
            }
            // Switch between dashed and solid lines
            if (trulyRandomBox.GetValueBool())
            {
                // Only one of the two connection images is visible at any time.
                sprPrevConn.alpha = 0f;
                sprPrevConnTrueRand.alpha = 1f;
            }
            else
            {
                sprPrevConn.alpha = 1f;
                sprPrevConnTrueRand.alpha = 0f;
            }
            // Image for corresponding mode type
            int modeRadioValue = modeRadioGroup.GetValueInt();
            // The values 0 to 4 follow the order in which the mode radio buttons were created.
            sprEasy.alpha =        modeRadioValue == 0 ? 1 : 0;
            sprMedium.alpha =      modeRadioValue == 1 ? 1 : 0;
            sprHard.alpha =        modeRadioValue == 2 ? 1 : 0;
            sprVeryHard.alpha =    modeRadioValue == 3 ? 1 : 0;
            sprMinimalLogic.alpha =modeRadioValue == 4 ? 1 : 0;
            // Description of shuffle amount
            int shuffleAmtValue = shuffleAmountSlider.GetValueInt();
            // The slider's integer value is shown as a percentage, for example "50%".
            shuffleAmountText1.text = $"{shuffleAmtValue}%";
            // The bands are 0 is Off, 1 to 15, 16 to 35, 36 to 65, 66 to 99, and 100. For example,
            // 35 shows "Gentle" and 36 shows "Moderately Random".
            if (shuffleAmtValue == 0)
                shuffleAmountText2.text = "Off";
            else if (shuffleAmtValue <= 15)
                shuffleAmountText2.text = "Rarely Random";
            else if (shuffleAmtValue <= 35)
                shuffleAmountText2.text = "Gentle";
            else if (shuffleAmtValue <= 65)
                shuffleAmountText2.text = "Moderately Random";
            else if (shuffleAmtValue <= 99)
                shuffleAmountText2.text = "Very Random";
            else
                shuffleAmountText2.text = "Completely Random";
            // Manage visibility of options that depend on shuffle frequency
            if (shuffleFrequencyBox.value == "Use Seed")
            {
                // With a seed, the seed text box takes the shared spot and the Change Layout
                // controls are hidden. Each call is guarded so that Hide or Show runs only when
                // the state actually changes.
                if (!changeSeedButton.Hidden)
                    changeSeedButton.Hide();
                if (!changeSeedText.Hidden)
                    changeSeedText.Hide();
                if (manualSeedInput.Hidden)
                    manualSeedInput.Show();
            }
            else if (shuffleFrequencyBox.value == "Once per playthrough" || shuffleFrequencyBox.value == "Every successful cycle")
            {
                // These two frequencies keep one layout for a while, so the Change Layout button
                // is shown to let the player pick a new one.
                if (changeSeedButton.Hidden)
                    changeSeedButton.Show();
                if (changeSeedText.Hidden)
                    changeSeedText.Show();
                if (!manualSeedInput.Hidden)
                    manualSeedInput.Hide();
            }
            else if (shuffleFrequencyBox.value == "Every cycle + death")
            {
                // This mode changes the layout as often as it can, so no seed controls are shown.
                // A value that matches none of the names leaves visibility as it was.
                if (!changeSeedButton.Hidden)
                    changeSeedButton.Hide();
                if (!changeSeedText.Hidden)
                    changeSeedText.Hide();
                if (!manualSeedInput.Hidden)
                    manualSeedInput.Hide();
            }
            // Show text that indicates the layout has changed
            if (changeSeedTextVisible)
            {
                // This only sets alpha. Whether the label is drawn at all also depends on the Hide
                // and Show calls above.
                changeSeedText.alpha = 1f;
            }
            else
            {
                changeSeedText.alpha = 0f;
            }
        }

        /// <summary>
        /// If every visible Randomize checkbox is ticked, all of them are cleared; otherwise all of
        /// them are ticked. For example, 9 ticked out of 10 results in all 10 ticked. Hidden
        /// regions have no checkbox here and keep their values.
        /// </summary>
        private void RandomizeToggle(UIfocusable trigger)
        {
            // Toggle all checkboxes in randomizeCheckBoxes
            bool allEnabled = true;
            // The scan stops at the first unticked box, because one is enough to choose "tick
            // all". An empty list counts as all ticked, and the loop below then does nothing.
            for (int i = 0; i < randomizeCheckBoxes.Count; i++)
            {
                if (!randomizeCheckBoxes[i].GetValueBool())
                {
                    allEnabled = false;
                    break;
                }
            }
            // SetValueBool changes the widget's value only; it is stored with the rest of the
            // config when the menu saves.
            for (int i = 0; i < randomizeCheckBoxes.Count; i++)
            {
                if (allEnabled)
                {
                    randomizeCheckBoxes[i].SetValueBool(false);
                }
                else
                {
                    randomizeCheckBoxes[i].SetValueBool(true);
                }
            }
        }

        /// <summary>
        /// Works exactly like RandomizeToggle, applied to the "Use Rooms" column.
        /// </summary>
        private void UseRoomsToggle(UIfocusable trigger)
        {
            bool allEnabled = true;
            for (int i = 0; i < useRoomsCheckBoxes.Count; i++)
            {
                if (!useRoomsCheckBoxes[i].GetValueBool())
                {
                    allEnabled = false;
                    break;
                }
            }
            for (int i = 0; i < useRoomsCheckBoxes.Count; i++)
            {
                if (allEnabled)
                {
                    useRoomsCheckBoxes[i].SetValueBool(false);
                }
                else
                {
                    useRoomsCheckBoxes[i].SetValueBool(true);
                }
            }
        }

        /// <summary>
        /// Handles a click on Change Layout. It stores a new random seed, saves it straight away
        /// and turns on the confirmation label.
        /// </summary>
        private void ChangeSeed(UIfocusable trigger)
        {
            // Next with an exclusive upper bound gives a seed from 0 to 19999. The draw can repeat
            // the current seed, in which case the layout stays the same.
            randomSeed.Value = changeLayoutRand.Next(0, 20_000);
            // Saving the config file right away stores the new seed without waiting for the menu's
            // normal save.
            base._SaveConfigFile();
            // Update reads this flag on the next frame and shows the label, as long as the label
            // is not hidden for the current frequency.
            changeSeedTextVisible = true;
        }
    }
}
