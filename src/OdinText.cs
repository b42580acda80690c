/*
 * Holds the fixed text for a daily saga written in Odin's voice. Titles maps event keys to title
 * pools, and most activities get a pair of arrays: a "Fact" pool stating what happened and a
 * remark pool commenting on it. Many lines contain brace placeholders such as {name}, {n}, {km},
 * {hp} or {cause}, and nothing in this class fills them in. Titles uses the default case-sensitive
 * string comparer, while CreatureRemarks ignores case. Three "~" keys (fall, drowning, tree)
 * appear both in Titles and in DeathByCause. Every member is static readonly, which fixes only the
 * field references and not the array contents.
 */
using System.Collections.Generic;

namespace OdinsSaga
{
    // Odin's voice.
    internal static class OdinText
    {
        // --- Daily title ---
        internal static readonly Dictionary<string, string[]> Titles = new Dictionary<string, string[]>
        {
            ["kill"] = new[] {
                "The Saga of Too Many {names}", "The Saga of {name}-Bane", "The Saga of the {name} Problem",
                "The Saga of the {name} Grudge", "The Saga of the Short-Lived {names}",
                "The Saga of the Unlucky {names}", "The Saga of {name}-Smiter", "The Saga of Fewer {names}" },
            ["boss"] = new[] {
                "The Saga of {name}'s Last Day", "The Saga of the Fallen {name}", "The Saga of the Big One",
                "The Saga of the Trophy on the Wall", "The Saga of {name}, Briefly" },
            ["firstkill"] = new[] {
                "The Saga of the First {name}", "The Saga of New Acquaintances", "The Saga of the Unfamiliar Foe" },
            ["milestone"] = new[] {
                "The Saga of the Round Number", "The Saga of the Long Tally",
                "The Saga of the Notched Axe" },
            ["death"] = new[] {
                "The Saga of the Short Respawn", "The Saga of Getting Back Up", "The Saga of the Corpse Run",
                "The Saga of the Familiar Tombstone", "The Saga of Valhalla's Waiting Room",
                "The Saga of Almost, Again" },
            ["deathweak"] = new[] {
                "The Saga of the Embarrassing Ending", "The Saga We Will Not Speak Of", "The Saga of the {name} Incident" },
            ["~fall"] = new[] { "The Saga of the Sudden Ground", "The Saga of the Short Way Down", "The Saga of Gravity's Win" },
            ["~drowning"] = new[] { "The Saga of the Wet Ending", "The Saga of the Unswum Sea", "The Saga of Too Much Water" },
            ["~tree"] = new[] { "The Saga of the Tree That Fought Back", "The Saga of Timber!" },
            ["close"] = new[] {
                "The Saga of the Narrow Escape", "The Saga of the Last Sliver", "The Saga of Not Today",
                "The Saga of the Thin Red Bar" },
            ["lowkill"] = new[] { "The Saga of the Last Stand", "The Saga of the Desperate Blow", "The Saga of One Hit Left" },
            ["walk"] = new[] { "The Saga of the Muddy Boots", "The Saga of the Long Road",
                "The Saga of the Sore Feet", "The Saga of the Wandering Viking" },
            ["sail"] = new[] { "The Saga of the Salt Beard", "The Saga of the Open Sea",
                "The Saga of the Creaking Hull", "The Saga of Fair Winds, Mostly" },
            ["swim"] = new[] { "The Saga of the Soggy Beard", "The Saga of the Forgotten Boat", "The Saga of the Wet Viking" },
            ["ride"] = new[] { "The Saga of the Patient Mount", "The Saga of the Borrowed Legs" },
            ["trees"] = new[] { "The Saga of the Thinning Forest", "The Saga of the Busy Axe",
                "The Saga of the Angry Greydwarves", "The Saga of Splinters" },
            ["rocks"] = new[] { "The Saga of the Heavy Pick", "The Saga of the Broken Hill", "The Saga of Gravel" },
            ["haul"] = new[] { "The Saga of the Heavy Pockets", "The Saga of the Overloaded Back",
                "The Saga of the Groaning Cart" },
            ["harvest"] = new[] { "The Saga of the Full Basket", "The Saga of the Patient Farmer" },
            ["fish"] = new[] { "The Saga of the One That Didn't Get Away", "The Saga of the Quiet Line" },
            ["build"] = new[] { "The Saga of the Rising Hall", "The Saga of the Hammer and the Plan",
                "The Saga of One More Wall", "The Saga of the Leaning Roof" },
            ["unbuild"] = new[] { "The Saga of Second Thoughts", "The Saga of the Demolition" },
            ["craft"] = new[] { "The Saga of the Busy Bench", "The Saga of the Glowing Forge",
                "The Saga of Sawdust and Sparks" },
            ["food"] = new[] { "The Saga of the Full Belly", "The Saga of the Second Helping", "The Saga of the Long Table" },
            ["skill"] = new[] { "The Saga of the Sharpening", "The Saga of Practice", "The Saga of Getting Better at Things" },
            ["biome"] = new[] { "The Saga of the Unmapped Lands", "The Saga of the Far Horizon", "The Saga of New Ground" },
            ["oddity"] = new[] { "The Saga of Small Things", "The Saga of an Odd Sort of Day", "The Saga Nobody Asked For" },
            ["quiet"] = new[] { "The Saga of Not Much, Really", "The Saga of the Quiet Day", "The Very Short Saga" },
        };

        /// <summary>
        /// The single-kill facts need only {a}, while KillManyFact needs {n} and {names}. Keeping
        /// the two pools apart means no template has to switch between singular and plural wording.
        /// </summary>
        internal static readonly string[] KillOneFact =
            { "Slew {a}.", "Put down {a}.", "Ended {a}." };
        /// <summary>
        /// Every variant uses both {n} and {names}, so both values must be supplied whichever line
        /// is picked; for example {n}=12 gives "Slew 12 {names}." with {names} still to be
        /// replaced.
        /// </summary>
        internal static readonly string[] KillManyFact =
            { "Slew {n} {names}.", "Felled {n} {names}.", "Sent {n} {names} on their way." };
        /// <summary>
        /// These remarks have no placeholders and read as complete sentences on their own.
        /// </summary>
        internal static readonly string[] KillOne =
        {
            "It had it coming.", "Odin saw. Odin nodded.", "One less in the world. The world is fine with it.",
            "Clean work.", "The ravens noted it. Muninn wants it on a tapestry.",
            "It will not be missed. Much.",
        };
        /// <summary>
        /// Nothing in this class sets a count that separates KillOne, KillSome and KillMany, so the
        /// tier boundaries are chosen wherever these pools are read.
        /// </summary>
        internal static readonly string[] KillSome =
        {
            "Their mothers have been notified.", "Word gets around.", "A respectable pile.",
            "Their kind is drafting a strongly worded letter.", "Huginn lost count. Muninn didn't.",
            "The skalds are warming up their voices.", "A good day for you. Less so for them.",
        };
        /// <summary>
        /// Largest kill tier; plain text with no placeholders, like the other two tiers.
        /// </summary>
        internal static readonly string[] KillMany =
        {
            "At this point it's a hobby.", "The survivors are holding a meeting about you.",
            "Odin is starting to feel sorry for them. Starting.", "Their population graph has a dent in it.",
            "This is no longer a fight. It's pest control.", "Some of them had families. Had.",
            "Valhalla's back door is jammed with them.",
        };
        /// <summary>
        /// Remarks about killing many different kinds of creature; they go with KillKindsFact below
        /// rather than with the single-creature pools.
        /// </summary>
        internal static readonly string[] KillKinds =
            { "A varied diet of violence.", "Something for everyone.", "Odin admires the range.",
              "You do not discriminate. Admirable, in a way." };

        /// <summary>
        /// This pool has a single variant and needs two values: {n} for the total and {kinds} for
        /// the number of distinct creature types.
        /// </summary>
        internal static readonly string[] KillKindsFact =
            { "Slew {n} creatures of {kinds} kinds." };

        // Kills of one sort, worth a line of their own.
        // Keys are creature name tokens.
        internal static readonly Dictionary<string, string[]> CreatureRemarks =
            new Dictionary<string, string[]>( System.StringComparer.OrdinalIgnoreCase )
        {
            ["$enemy_greydwarf"]     = new[] { "There are always more. There are always, always more.",
                                               "The forest keeps sending them. You keep sending them back." },
            ["$enemy_neck"]          = new[] { "All neck, no chance.", "The Necks have stopped coming to the lake." },
            ["$enemy_troll"]         = new[] { "The skalds will need a bigger song.", "Odin had a file on that Troll. Closed now." },
            ["$enemy_deer"]          = new[] { "Dinner, several times over.", "The deer have started grazing in pairs, for safety." },
            ["$enemy_boar"]          = new[] { "Bacon, with fewer opinions now.", "The smell of cooking pork follows you around." },
            ["$enemy_greyling"]      = new[] { "It was rude. Now it's quiet.", "Not a threat. Not anymore." },
            ["$enemy_draugr"]        = new[] { "They were dead already. Now they're more dead.", "Bonemass is short a few employees." },
            ["$enemy_leech"]         = new[] { "They wanted a drink. They got a lesson.", "The swamp is slightly less itchy." },
            ["$enemy_wolf"]          = new[] { "Not your good boys.", "The howling has gone a bit quieter." },
            ["$enemy_drake"]         = new[] { "Fewer things spitting ice at you. Good.", "The mountain is a little less shouty." },
            ["$enemy_goblin"]        = new[] { "Small, loud, gone.", "The Fuling villages are posting your likeness on trees." },
            ["$enemy_deathsquito"]   = new[] { "Odin regrets that one. You fixed it.", "Every one swatted is a gift to the Plains." },
            ["$enemy_seeker"]        = new[] { "Too many legs. Now none.", "The Mistlands buzz a little less." },
            ["$enemy_serpent"]       = new[] { "The sea is a little safer and a lot more confused.", "Fish for a week." },
            ["$enemy_blob"]          = new[] { "Hope you didn't lick it.", "Squelched." },
            ["$enemy_skeleton"]      = new[] { "Rattled. Permanently.", "Bones go back in the ground. That's where they live." },
            ["$enemy_ghost"]         = new[] { "Boo yourself.", "It was already a ghost. Odin isn't sure what it is now." },
            ["$enemy_surtling"]      = new[] { "Free cores. Mind the beard.", "Put out, in a manner of speaking." },
            ["$enemy_abomination"]   = new[] { "That was not a tree.", "The swamp has one fewer surprise." },
            ["$enemy_lox"]           = new[] { "Gentle giant, briefly not.", "That is a lot of meat to carry home." },
            ["$enemy_tick"]          = new[] { "Small, thirsty, finished.", "You will be checking your armour for a week." },
        };

        // Kill counts that earn their own line.
        internal static readonly int[] KillMilestones = { 10, 25, 50, 100, 250, 500, 1000, 2500, 5000, 10000 };

        /// <summary>
        /// The keys here are exactly the ten values in KillMilestones (10 up to 10000), so each
        /// threshold has two lines. A count that is not a threshold, such as 15, has no entry: the
        /// indexer throws KeyNotFoundException and TryGetValue returns false. Some lines use {name}
        /// and {names} together, for example the 250, 500 and 5000 entries, so both forms must be
        /// supplied.
        /// </summary>
        internal static readonly Dictionary<int, string[]> KillMilestoneLines = new Dictionary<int, string[]>
        {
            [10]    = new[] { "Your 10th {name}. Word is getting around.", "{name} number 10. That's a habit forming." },
            [25]    = new[] { "Your 25th {name}. You could start a collection. You have.", "25 {names} so far. The tally stick needs a second side." },
            [50]    = new[] { "Your 50th {name}. Fifty. The skalds had to buy more parchment.", "50 {names}. Their elders now use you to scare the young." },
            [100]   = new[] { "Your 100th {name}. Their kind now tells stories about you.", "100 {names}. Odin had a horn of mead in your honour." },
            [250]   = new[] { "Your 250th {name}. The {names} have a word for you. It's not polite.", "250 {names}. A quarter of a thousand. Odin did the maths twice." },
            [500]   = new[] { "Your 500th {name}. Half a thousand. The ravens needed a nap.", "500 {names}. There may be a {name} shortage." },
            [1000]  = new[] { "Your 1000th {name}. This is no longer a hunt. It's a career.", "1000 {names}. Odin has commissioned a runestone. It's a big one." },
            [2500]  = new[] { "Your 2500th {name}. Odin is genuinely concerned now.", "2500 {names}. Is everything all right at home?" },
            [5000]  = new[] { "Your 5000th {name}. The {names} have filed for extinction.", "5000 {names}. The tally stick is now a tally tree." },
            [10000] = new[] { "Your 10,000th {name}. Even Odin doesn't know what to say. He's saying it anyway.", "10,000 {names}. Ragnarök is jealous." },
        };

        /// <summary>
        /// Uses only {name}, always in the singular, since each line describes a single first
        /// encounter.
        /// </summary>
        internal static readonly string[] FirstKill =
        {
            "Met your first {name}. It went better for you.", "Your first {name}. Many more to come, Odin suspects.",
            "First {name} down. Now you know what it drops.", "A first {name}. Odin opened a new page for it.",
        };

        /// <summary>
        /// The boss fact pool takes {name} and no count; each variant states a single defeat.
        /// </summary>
        internal static readonly string[] BossFact = { "Felled {name}.", "Brought down {name}.", "Defeated {name}." };

        /// <summary>
        /// Plain remarks for a boss defeat; there are no placeholders to fill.
        /// </summary>
        internal static readonly string[] BossRemark =
        {
            "The skalds are already arguing about the details.",
            "Hang the trophy somewhere everyone can see it. Odin will.",
            "Another of the Forsaken returns to the dark. Odin approves.",
            "That one will be sung about. Loudly. Badly. For years.",
            "The ravens flew straight home to tell Odin. He knew. He wanted to hear it anyway.",
        };

        /// <summary>
        /// A separate pool of two lines for repeat boss kills, kept apart from BossRemark.
        /// </summary>
        internal static readonly string[] BossAgain =
            { "Again. Some people collect stamps.", "Again? It's starting to feel personal." };

        /// <summary>
        /// Single variant, filled with one {cause}.
        /// </summary>
        internal static readonly string[] DeathOnceFact = { "Died once, to {cause}." };
        /// <summary>
        /// The first variant uses {cause} in mid-sentence and the second uses {Cause} at the start
        /// of a sentence. Both keys need values, or the unfilled one stays as raw text.
        /// </summary>
        internal static readonly string[] DeathManyFact = { "Died {n} times, mostly to {cause}.", "Died {n} times. {Cause} did most of it." };

        /// <summary>
        /// Remarks for dying once; no placeholders.
        /// </summary>
        internal static readonly string[] DeathOnce = new[] {
            "Valhalla had the bench warm. Not yet.", "Happens to the best of us. Happened to you.",
            "Odin has seen worse. Not often.", "Your tombstone is getting a lot of visitors.",
            "The Valkyries said you were 'adorable'. Not a compliment.",
        };
        /// <summary>
        /// Remarks for dying many times; no placeholders, so the count appears only through
        /// DeathManyFact.
        /// </summary>
        internal static readonly string[] DeathMany = new[] {
            "Valhalla is holding your seat, but it's getting awkward.", "The Valkyries have stopped coming. They just wave now.",
            "Hel asked if you're doing this on purpose.", "Your tombstones are forming a village.",
            "Odin has started a separate scroll for this.",
        };
        /// <summary>
        /// Uses {A} at the start of a sentence and {name} inside an &lt;i&gt;…&lt;/i&gt; italics
        /// tag. This is the only markup anywhere in this class, so whatever shows these lines must
        /// handle that tag.
        /// </summary>
        internal static readonly string[] DeathWeak = new[] {
            "{A}. A <i>{name}</i>. Odin has questions.", "Of all things. {A}.",
            "Odin is not angry. Odin is disappointed.", "The skalds have agreed to leave this one out. For a price.",
            "The {name} is telling everyone. Everyone.",
        };

        // What ended you, as the game names it.
        internal static readonly Dictionary<string, string[]> DeathByCause = new Dictionary<string, string[]>
        {
            ["~fall"]        = new[] { "Discovered that the ground is, in fact, hard.", "The fall was fine. It was the stopping.", "Vikings can't fly. Now you know." },
            ["~drowning"]    = new[] { "Vikings sink. Write that down.", "Forgot the boat. The sea didn't.", "Ran out of breath, and then of everything else." },
            ["~burning"]     = new[] { "Well done. Not the good kind.", "Fire: warm, bright, and as it turns out, fatal." },
            ["~freezing"]    = new[] { "Should have packed the cape.", "Frozen solid. A very short ice sculpture." },
            ["~poisoned"]    = new[] { "That was not a healthy colour.", "Poison. Odin suggests the mead next time." },
            ["~tree"]        = new[] { "Felled by a tree you were felling. The forest calls it even.", "Timber! Too late." },
            ["~self"]        = new[] { "Killed by your own hand. Impressive, in a way.", "Odin is still working out how you did that." },
            ["~structural"]  = new[] { "Your own building did this. Check the supports.", "Death by architecture." },
            ["~smoke"]       = new[] { "A chimney would have helped.", "Smoked like a herring." },
            ["~cart"]        = new[] { "Killed by a cart. Odin has no further comment.", "Run down by your own luggage." },
            ["~edgeofworld"] = new[] { "Found the edge of the world. It found you back." },
            ["~ashlandslava"]= new[] { "That was lava. The orange stuff. Yes, that.", "Briefly very warm." },
            ["~ashlandsocean"]= new[] { "The sea there boils. You found out." },
        };

        /// <summary>
        /// Remarks for a day with no deaths, paired with NoDeathsFact.
        /// </summary>
        internal static readonly string[] NoDeaths =
            { "Hel is disappointed. Odin is not.", "Not a scratch that counted.", "The Valkyries had the day off.", "Your tombstone count holds steady." };

        /// <summary>
        /// Fully written out; neither variant takes a value.
        /// </summary>
        internal static readonly string[] NoDeathsFact = { "Didn't die once.", "Died zero times." };

        /// <summary>
        /// Lifetime death thresholds in ascending order, 10 to 500. Unlike kills, there are no
        /// lines for each threshold: every threshold shares the DeathMilestone pool.
        /// </summary>
        internal static readonly int[] DeathMilestones = { 10, 25, 50, 100, 250, 500 };
        /// <summary>
        /// {n} holds the lifetime total that was reached; for example 25 gives "Death number 25.
        /// Hel sends a card."
        /// </summary>
        internal static readonly string[] DeathMilestone = new[] {
            "That makes {n} deaths for life. Valhalla is naming a bench after you.",
            "{n} deaths, all told. Death is starting to recognise your face.",
            "Death number {n}. Hel sends a card.",
        };

        /// <summary>
        /// Both variants need {cause} and {hp}; for example, a {hp} of 3 gives "...with 3 HP left."
        /// </summary>
        internal static readonly string[] CloseFact = { "Survived {cause} with {hp} HP left.", "Walked away from {cause} on {hp} HP." };
        /// <summary>
        /// Near-death remarks with no placeholders.
        /// </summary>
        internal static readonly string[] Close = new[] {
            "Barely counts as left.", "Odin held his breath. Odin doesn't need to breathe.",
            "The Valkyries were already circling.", "A sliver of red and pure stubbornness.",
            "Valhalla had your name on a cup. It's back in the cupboard.",
        };

        /// <summary>
        /// Both variants need {a} and {hp}, matching the pair that LowKillFact's lines describe.
        /// </summary>
        internal static readonly string[] LowKillFact = { "Slew {a} at {hp} HP.", "Finished {a} with {hp} HP to your name." };
        /// <summary>
        /// Remarks for a kill made while almost dead; plain text.
        /// </summary>
        internal static readonly string[] LowKill = new[] {
            "The skalds will exaggerate this, as is tradition.", "That's the kind of thing that gets a song.",
            "Odin stood up for that one.", "Both of you were nearly dead. Only one of you is.",
        };

        /// <summary>
        /// No unit is written after {km}, whereas WalkMilestone writes "km" after {n} itself, so
        /// the two placeholders expect values in different formats.
        /// </summary>
        internal static readonly string[] WalkFact = { "Walked {km}.", "Covered {km} on foot." };
        /// <summary>
        /// Walking remarks; no placeholders.
        /// </summary>
        internal static readonly string[] Walk = new[] {
            "Your boots would like a word.", "The paths know your footsteps now.",
            "Somewhere, a cobbler smiles.", "Most of it uphill. Both ways.",
            "Odin suggests a cart. Or a portal. Or a nap.",
        };
        /// <summary>
        /// Same {km} convention as WalkFact, with no unit text in the template.
        /// </summary>
        internal static readonly string[] SailFact = { "Sailed {km}.", "Put {km} of sea behind you." };
        /// <summary>
        /// Sailing remarks; plain text.
        /// </summary>
        internal static readonly string[] Sail = new[] {
            "The sea let you go. This time.", "Salt in the beard, wind in the sail.",
            "Njord sends his regards.", "The serpents watched. The serpents always watch.",
            "Not one seasick moment. Odin is lying.",
        };
        /// <summary>
        /// Swimming facts, also using {km} with no unit after it.
        /// </summary>
        internal static readonly string[] SwimFact = { "Swam {km}.", "Paddled {km}." };
        /// <summary>
        /// Swimming remarks; plain text.
        /// </summary>
        internal static readonly string[] Swim = new[] {
            "Boats exist, you know.", "Fish think you're very strange.", "Wet. Very wet. Commendably wet.",
        };
        /// <summary>
        /// Single variant, also using {km}.
        /// </summary>
        internal static readonly string[] RideFact = { "Rode {km}." };
        /// <summary>
        /// Riding remarks; plain text.
        /// </summary>
        internal static readonly string[] Ride = new[] { "Your mount did most of the work.", "Saddle sore, but proud." };

        /// <summary>
        /// Thresholds in kilometres, ascending from 10 to 1000. The template adds the unit itself,
        /// so {n} takes the bare number.
        /// </summary>
        internal static readonly int[] WalkMilestonesKm = { 10, 50, 100, 250, 500, 1000 };
        /// <summary>
        /// {n} is followed by the literal text "km"; for example 50 gives "That's 50 km walked for
        /// life."
        /// </summary>
        internal static readonly string[] WalkMilestone = new[] {
            "That's {n} km walked for life. Odin's knees hurt just thinking about it.",
            "{n} km on foot, all told. The world is getting smaller.",
        };

        /// <summary>
        /// Tree-felling facts with {n}.
        /// </summary>
        internal static readonly string[] TreesFact = { "Felled {n} trees.", "Brought down {n} trees." };
        /// <summary>
        /// "Timber! (x{n})" is the only remark in this class that has a placeholder, so {n} must
        /// also be filled when this remark is picked, or it shows as raw text.
        /// </summary>
        internal static readonly string[] Trees = new[] {
            "The forest has filed a complaint.", "The Greydwarves have noticed. They are not pleased.",
            "Timber! (x{n})", "Somewhere, an Elder grinds his roots.", "Odin smells the sawdust from here.",
            "Fewer trees. More house.",
        };
        /// <summary>
        /// Tree thresholds start at 100 rather than 10 like the kill and walk thresholds; they are
        /// ascending up to 10000.
        /// </summary>
        internal static readonly int[] TreeMilestones = { 100, 500, 1000, 2500, 5000, 10000 };
        /// <summary>
        /// Lifetime tree lines filled with the threshold reached, for example "That's 500 trees for
        /// life."
        /// </summary>
        internal static readonly string[] TreeMilestone = new[] {
            "That's {n} trees for life. The forest has hired a lawyer.",
            "{n} trees, all told. There is a small desert where a wood used to be.",
        };

        /// <summary>
        /// Mining facts with {n}.
        /// </summary>
        internal static readonly string[] RocksFact = { "Broke {n} rocks and veins.", "Smashed {n} rocks." };
        /// <summary>
        /// Mining remarks; plain text.
        /// </summary>
        internal static readonly string[] Rocks = new[] {
            "The hills are a little lumpier.", "Your pickaxe is tired. So is Odin.",
            "Every swing a small earthquake.",
        };
        /// <summary>
        /// {name} directly follows the count and nothing here makes it plural, so for example
        /// {n}=40 produces "Hauled 40 {name}." with {name} as supplied.
        /// </summary>
        internal static readonly string[] HaulFact = { "Hauled {n} {name}.", "Carried home {n} {name}." };
        /// <summary>
        /// One of two remark pools for HaulFact; this one speaks only of ore, while Haul below is
        /// the general pool.
        /// </summary>
        internal static readonly string[] HaulOre = new[] {
            "The smelter is hungry, and so is your back.", "Heavy. Shiny. Not teleportable. Classic.",
            "Ore, the reason portals have rules.", "Your back has filed a complaint too.",
        };
        /// <summary>
        /// General hauling remarks, with no reference to ore.
        /// </summary>
        internal static readonly string[] Haul = new[] {
            "Your pockets are full and your back is unhappy.", "Odin admires a full inventory.",
            "Every chest has a story. This one is heavy.",
        };
        /// <summary>
        /// Harvest facts with {n}.
        /// </summary>
        internal static readonly string[] HarvestFact = { "Harvested {n} crops and berries.", "Gathered {n} things from the earth." };
        /// <summary>
        /// Harvest remarks; plain text.
        /// </summary>
        internal static readonly string[] Harvest = new[] {
            "Farmer of the year.", "The earth gives, you take. That's the deal.", "Odin likes a well-kept field.",
        };
        /// <summary>
        /// Fishing facts with {n}.
        /// </summary>
        internal static readonly string[] FishFact = { "Caught {n} fish.", "Landed {n} fish." };
        /// <summary>
        /// Fishing remarks; plain text.
        /// </summary>
        internal static readonly string[] Fish = new[] {
            "The fish caught nothing. Fair's fair.", "Patience is a weapon too.", "Smells like victory. And fish.",
        };

        /// <summary>
        /// The first variant uses {n}, {top} and {name}; the second uses only {n} and {name}. All
        /// three values must be ready, since either variant may be picked.
        /// </summary>
        internal static readonly string[] BuildFact = { "Built {n} pieces, {top} of them {name}.", "Raised {n} pieces. Favourite: {name}." };
        /// <summary>
        /// Building remarks; plain text.
        /// </summary>
        internal static readonly string[] Build = new[] {
            "Odin respects a wall.", "It will stand. Probably. Check the supports.",
            "A hall worthy of the name. Getting there.", "Huginn perched on it. It held.",
            "The troll that knocks this down will need a run-up.",
        };
        /// <summary>
        /// Demolition facts with {n}.
        /// </summary>
        internal static readonly string[] UnbuildFact = { "Tore down {n} pieces.", "Demolished {n} pieces of your own work." };
        /// <summary>
        /// Demolition remarks; plain text.
        /// </summary>
        internal static readonly string[] Unbuild = new[] {
            "Odin calls that 'iterating'.", "Measure twice, hammer once. Or many times.",
            "The building was fine. You wanted it to be better.",
        };
        /// <summary>
        /// Ascending thresholds from 100 to 10000. There is no 2500 step, unlike TreeMilestones.
        /// </summary>
        internal static readonly int[] BuildMilestones = { 100, 500, 1000, 5000, 10000 };
        /// <summary>
        /// Lifetime building lines filled with the threshold reached.
        /// </summary>
        internal static readonly string[] BuildMilestone = new[] {
            "That's {n} pieces built for life. A town, more or less.",
            "{n} pieces, all told. Odin is drafting a planning permit.",
        };

        /// <summary>
        /// The first variant needs {n} and {a}, while the second uses only {n}, so {a} may go
        /// unused.
        /// </summary>
        internal static readonly string[] CraftFact = { "Crafted {n} things, including {a}.", "Made {n} things at the bench and fire." };
        /// <summary>
        /// Crafting remarks; plain text.
        /// </summary>
        internal static readonly string[] Craft = new[] {
            "The bench is warm and the forge is warmer.", "Fine work. Fine-ish.",
            "Sawdust everywhere. Odin approves.",
        };
        /// <summary>
        /// Single variant with {n}.
        /// </summary>
        internal static readonly string[] BurntFact = { "Burnt {n} things on the grill." };
        /// <summary>
        /// Remarks for burnt food; plain text.
        /// </summary>
        internal static readonly string[] Burnt = new[] {
            "Charcoal is technically food. It is not.", "The smoke alarm hasn't been invented. You'd have set it off.",
        };

        /// <summary>
        /// Both variants need {n} and {name}, where {name} is the favourite meal.
        /// </summary>
        internal static readonly string[] FoodFact = { "Ate {n} meals. Favourite: {name}.", "Put away {n} meals, mostly {name}." };
        /// <summary>
        /// Eating remarks; plain text.
        /// </summary>
        internal static readonly string[] Food = new[] {
            "A Viking marches on the belly.", "Odin would have had seconds too.",
            "The kitchen is a battlefield of its own.", "Belly full, heart fuller.",
        };

        /// <summary>
        /// Used when several levels were gained: {n} is the total and {name} is the skill with the
        /// most gains.
        /// </summary>
        internal static readonly string[] SkillFact = { "Gained {n} skill levels, most in {name}.", "Got better at things {n} times. Mostly {name}." };
        /// <summary>
        /// Used when only one level was gained, so there is no {n}.
        /// </summary>
        internal static readonly string[] SkillOneFact = { "Got better at {name}.", "Grew one level in {name}." };
        /// <summary>
        /// Remarks on skill gains; plain text.
        /// </summary>
        internal static readonly string[] Skill = new[] {
            "Practice, it seems, works.", "The hands remember.", "Odin noticed. Odin always notices.",
            "A little sharper every day.",
        };
        /// <summary>
        /// Both variants need {name} and {n}, for example "Swords is now 50." when {name} is Swords
        /// and {n} is 50.
        /// </summary>
        internal static readonly string[] SkillReached = { "Reached {name} {n}. Well practised.", "{name} is now {n}. The ravens nod." };
        /// <summary>
        /// The level 100 is written into the text and there is no {n}, so this pool fits only that
        /// single level.
        /// </summary>
        internal static readonly string[] SkillMax = { "{name} 100. There is nothing left to teach you. Odin is checking." };

        /// <summary>
        /// {list} takes the newly found areas as one already joined string.
        /// </summary>
        internal static readonly string[] BiomeFact = { "Set foot in {list} for the first time.", "Found {list}." };
        /// <summary>
        /// Remarks for new areas; plain text.
        /// </summary>
        internal static readonly string[] Biome = new[] {
            "It did not roll out a welcome mat.", "New land, new ways to die. Odin is excited.",
            "The map gets bigger. So do the problems.", "Muninn drew it on the map. Badly.",
        };

        /// <summary>
        /// Single variant with {n}.
        /// </summary>
        internal static readonly string[] PortalFact = { "Stepped through {n} portals." };
        /// <summary>
        /// Portal remarks; plain text.
        /// </summary>
        internal static readonly string[] Portal = new[] {
            "Walking is for people without portals.", "Your atoms are slightly confused.",
            "Somewhere, a pile of ore is jealous.",
        };
        /// <summary>
        /// Single variant with {n}.
        /// </summary>
        internal static readonly string[] TreasureFact = { "Dug up or found {n} treasures." };
        internal static readonly string[] Treasure = new[] { "Finders keepers. Odin wrote that rule.", "Someone hid that. Not well enough." };
        /// <summary>
        /// Single variant with {n}.
        /// </summary>
        internal static readonly string[] JumpsFact = { "Jumped {n} times." };
        internal static readonly string[] Jumps = new[] { "The ground was fine, you know.", "Very bouncy. Odin is mildly concerned.", "Frogs are taking notes." };
        /// <summary>
        /// Needs two counts: {n} for doors opened and {closed} for doors closed.
        /// </summary>
        internal static readonly string[] DoorsFact = { "Opened {n} doors and closed {closed}." };
        /// <summary>
        /// Door remarks; plain text.
        /// </summary>
        internal static readonly string[] Doors = new[] { "Were you born in a barn? Don't answer that.", "The heat is escaping. Odin feels it from Asgard." };
        /// <summary>
        /// Single variant with {n}.
        /// </summary>
        internal static readonly string[] PetsFact = { "Petted your animals {n} times." };
        internal static readonly string[] Pets = new[] { "Good. They deserved it.", "The best use of hands yet.", "Odin pets Huginn sometimes. Don't tell Muninn." };
        /// <summary>
        /// Single variant with {n}.
        /// </summary>
        internal static readonly string[] TamedFact = { "Tamed {n} creatures." };
        internal static readonly string[] Tamed = new[] { "Odin calls that diplomacy.", "A friend for life, or until dinner." };
        /// <summary>
        /// Single variant with {n}.
        /// </summary>
        internal static readonly string[] HoneyFact = { "Robbed the bees {n} times." };
        internal static readonly string[] Honey = new[] { "They'll remember.", "Sweet crime." };
        /// <summary>
        /// Single variant with {n}.
        /// </summary>
        internal static readonly string[] ArrowsFact = { "Loosed {n} arrows." };
        internal static readonly string[] Arrows = new[] { "Some of them hit things.", "The fletcher thanks you for your business." };
        /// <summary>
        /// Single variant with {n}.
        /// </summary>
        internal static readonly string[] GravesFact = { "Collected your own belongings from {n} graves." };
        internal static readonly string[] Graves = new[] { "Tidy.", "Nothing left behind. Except dignity." };
        /// <summary>
        /// Fully written out, with no count or placeholder, and a single variant.
        /// </summary>
        internal static readonly string[] LeviathanFact = { "Felt a leviathan sink beneath you." };
        /// <summary>
        /// The only remark for LeviathanFact, so it is always the same line.
        /// </summary>
        internal static readonly string[] Leviathan = new[] { "Should have mined faster." };

        // --- Quiet days and closing lines ---
        internal static readonly string[] Quiet = new[] {
            "Nothing worth a verse today. The skalds are on a break.", "A quiet day. Odin approves of naps.",
            "The ravens came back with nothing to report. They were glad of the rest.",
            "Some days are for living, not for sagas.",
        };

        /// <summary>
        /// One of two closing pools; neither this one nor ClosingLogout has any placeholders.
        /// </summary>
        internal static readonly string[] ClosingSleep = new[] {
            "Sleep well. The ravens keep watch.", "So it is written. Rest now.",
            "Huginn saw it. Muninn will remember it.", "Another day in the saga. Tomorrow, another.",
            "Odin closes the book. Gently. For once.",
        };
        /// <summary>
        /// The other closing pool, kept apart from ClosingSleep.
        /// </summary>
        internal static readonly string[] ClosingLogout = new[] {
            "Go, then. The saga keeps.", "Odin will hold your place.",
            "The ravens will tell no one. They will tell everyone.", "Come back soon. The mead won't drink itself. It will try.",
        };

        /// <summary>
        /// Plain remarks with no placeholders.
        /// </summary>
        internal static readonly string[] DeedsRemark = new[] {
            "Odin keeps a scroll on you. It's getting long.", "Every deed counted. Some of them twice, to be safe.",
            "The ravens have been busy. So have you.", "Read it and feel proud. Or not. Odin won't judge. Much.",
        };
    }
}
