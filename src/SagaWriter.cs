/*
 * Builds a short daily saga from two DeedBook tallies, one for the day and one for the whole life,
 * and renders sagas and lifetime deeds as rich text for the screen or as plain lines for chat.
 * Write calls each enabled theme method. Each theme adds scored Candidate lines through Add, which
 * fills template placeholders from Vars using Fill. The candidates get random jitter and are
 * sorted by score. The best SagaLines of them are kept and then reordered into a fixed telling
 * order. Body and ChatLines turn the resulting SagaRecord into text, and DeedsBody and
 * DeedsChatLines summarise the lifetime book. One shared Random drives every pick and the jitter,
 * and V wraps placeholder values in colour tags, which Plain strips back out for chat.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BepInEx.Configuration;

namespace OdinsSaga
{
    /// <summary>
    /// The saga engine. Draws candidate lines from the day's deeds, scores them, and writes
    /// them verse by verse.
    /// </summary>
    internal static class SagaWriter
    {
        // Numbers are the whole point of this saga, so they alone carry the colour.
        // Everything else keeps the game's own text colour.
        private const string ValueColor = "orange";

        // The authorial voice: a faded slate. One shade for flavour (italic beneath a fact),
        // one for small notes.
        internal const string FlavorColor = "#B9B3A8";
        internal const string NoteColor = "#B0B0B0";

        /// <summary>
        /// One generator serves both Pick and the score jitter in Write, so every random choice in
        /// this class draws from the same sequence.
        /// </summary>
        private static readonly Random Rng = new Random();

        /// <summary>
        /// Returns a finished SagaRecord for one day. A reason of "logout" chooses the logout
        /// closing, and any other value chooses the sleep closing. The lifetime book must already
        /// include today's tallies, because milestone and first-kill checks subtract today's counts
        /// from it to find where the day started.
        /// </summary>
        internal static SagaRecord Write(DeedBook today, DeedBook life, string reason)
        {
            var cands = new List<Candidate>();

            // Each theme runs only when its setting is on. The no-deaths line inside Deaths also
            // requires TrackKills.
            if (Plugin.TrackKills.Value)    Kills(today, life, cands);
            if (Plugin.TrackDeaths.Value)   Deaths(today, life, cands);
            if (Plugin.TrackCloseCalls.Value) CloseCalls(today, cands);
            if (Plugin.TrackTravel.Value)   Travel(today, life, cands);
            if (Plugin.TrackGathering.Value) Gathering(today, life, cands);
            if (Plugin.TrackBuilding.Value) Building(today, life, cands);
            if (Plugin.TrackFood.Value)     Food(today, cands);
            if (Plugin.TrackSkills.Value)   Skills(today, cands);
            if (Plugin.TrackExploration.Value) Exploration(today, cands);
            if (Plugin.TrackOddities.Value) Oddities(today, cands);

            // Jitter: nearly-tied verses swap places from one day to the next,
            // so the same traveller doesn't get the same saga twice running.
            foreach (var c in cands)
                c.Score += Rng.NextDouble() * 8;

            // Sorts by jittered score, highest first. List.Sort is not stable, so the order of
            // exact ties is unspecified.
            cands.Sort((a, b) => b.Score.CompareTo(a.Score));

            // The day is 0 when the environment manager is absent, and Body and ChatLines then
            // leave the day out of the heading.
            var rec = new SagaRecord
            {
                Day = EnvMan.instance != null ? EnvMan.instance.GetDay() : 0,
                Reason = reason,
                Closing = Pick(reason == "logout" ? OdinText.ClosingLogout : OdinText.ClosingSleep)
            };

            // With no candidates, the saga gets a quiet title and a single quiet line with an
            // empty remark. Fill with null returns the template unchanged, so any braces in it
            // stay as written.
            if (cands.Count == 0)
            {
                rec.Title = Fill(Pick(OdinText.Titles["quiet"]), null);
                rec.Lines.Add(new SagaLine
                {
                    Fact = Pick(OdinText.Quiet),
                    Remark = ""
                });
                return rec;
            }

            // The richest theme gives the saga its name.
            var theme = cands[0];
            // The winning candidate's Theme chooses the title pool. Themes without their own pool,
            // such as "milestone" or a death cause key, fall back to the oddity titles.
            var titles = OdinText.Titles.TryGetValue(theme.Theme, out var t) ? t : OdinText.Titles["oddity"];
            rec.Title = Fill(Pick(titles), new Dictionary<string, string>
            {
                ["name"] = theme.ThemeName ?? "",
                ["names"] = Plural(theme.ThemeName ?? "")
            });

            // Saga purists: the biggest lines first, then told in a fixed order.
            var chosen = cands.GetRange(0, Math.Min(Plugin.SagaLines.Value, cands.Count));
            // Picks the highest-scored lines, then tells them in ascending Order, with ties within
            // the same Order going to the higher score. For example, with three lines allowed and
            // the top three being a walk (Order 5), a boss (0) and a kill (1), the saga reads
            // boss, kill, walk.
            chosen.Sort((a, b) => a.Order != b.Order ? a.Order.CompareTo(b.Order) : b.Score.CompareTo(a.Score));
            foreach (var c in chosen) rec.Lines.Add(c.Line);

            return rec;
        }

        // ── Themes ────────────────────────────────────────────────────────

        private static void Kills(DeedBook today, DeedBook life, List<Candidate> c)
        {
            // Bosses first: a boss kill is the day's headline whatever the tally says.
            foreach (var b in today.Ranked("boss"))
            {
                // L turns the stored token into a readable, localised name.
                var name = L(b.Key);
                // Because the lifetime book already contains today's kills, a lifetime count above
                // today's means this boss had fallen on some earlier day too.
                var again = life.Get("boss", b.Key) > b.Value;
                // Score 100 and Order 0 put a boss above most other candidates and at the head of
                // the telling.
                Add(c, 100, 0, "boss", name, Pick(OdinText.BossFact), again ? OdinText.BossAgain : OdinText.BossRemark,
                    Vars(0, name: name));
            }

            // Kills below this point need at least one ordinary kill today. Bosses were handled
            // separately above.
            var ranked = today.Ranked("kill");
            if (ranked.Count == 0) return;

            // First time ever to bring this one down, and life-total milestones.
            int firsts = 0;
            foreach (var k in ranked)
            {
                var name = L(k.Key);
                var total = life.Get("kill", k.Key);
                // before is the lifetime count as it stood at the start of the day. A value of
                // zero or less means today's kills of this kind were the first ever.
                var before = total - k.Value;
                // A milestone crossed today takes priority over a first-kill line for the same
                // creature.
                int mark = Crossed(OdinText.KillMilestones, before, total);
                // The weight rises with the size of the milestone: a mark of 100 scores 55 + 2 × 8
                // = 71, and a mark of 1000 scores 79.
                if (mark > 0)
                    Add(c, 55 + Math.Log10(mark) * 8, 2, "milestone", name,
                        Pick(OdinText.KillMilestoneLines[mark]), null, Vars(0, name: name));
                else if (before <= 0 && firsts++ < 2)
                    Add(c, 38, 2, "firstkill", name, Pick(OdinText.FirstKill), null, Vars(0, name: name));
            }

            // The main kill line.
            var top = ranked[0];
            var topName = L(top.Key);
            // This is today's count for the first entry Ranked returns for kills.
            int n = (int)top.Value;
            // One kill uses the single remarks, 2 to 14 use the "some" remarks, and 15 or more use
            // the "many" remarks.
            var remarks = n == 1 ? OdinText.KillOne : n < 15 ? OdinText.KillSome : OdinText.KillMany;
            // When the creature has curated remarks, a coin flip chooses between them and the
            // count-based ones.
            if (OdinText.CreatureRemarks.TryGetValue(top.Key, out var curated) && Rng.Next(2) == 0)
                remarks = curated;
            // The score grows by 2.5 per kill and is capped at 55. For example, 4 kills score 20,
            // and 18 or more kills reach the cap.
            Add(c,
                Math.Min(10 + n * 2.5, 55), 1, "kill", topName,
                Pick(n == 1 ? OdinText.KillOneFact : OdinText.KillManyFact),
                remarks,
                Vars(n, name: topName));

            double totalKills = today.Total("kill");
            // A variety line is added when four or more kinds fell and at least ten kills were
            // made in total. Each kind adds 2 to a base of 20, so five kinds score 30. The kinds
            // value goes through Vars' extra, so it is coloured like the count.
            if (ranked.Count >= 4 && totalKills >= 10)
                Add(c, 20 + ranked.Count * 2, 1, "kill", topName, Pick(OdinText.KillKindsFact), OdinText.KillKinds,
                    Vars(totalKills, extra: new Dictionary<string, string> { ["kinds"] = ranked.Count.ToString() }));
        }

        private static void Deaths(DeedBook today, DeedBook life, List<Candidate> c)
        {
            var ranked = today.Ranked("death");
            double total = today.Total("death");

            // On a deathless day the code returns early after at most one line.
            if (total <= 0)
            {
                // A saga about never dying is worth one line, but only for a long day.
                if (today.Total("kill") + today.Get("trees", "") / 4 + today.Get("walk", "") / 1000 >= 15
                    && Plugin.TrackKills.Value)
                    Add(c, 14, 4, "oddity", null, Pick(OdinText.NoDeathsFact), OdinText.NoDeaths,
                        Vars(0));
                return;
            }

            // This code relies on Ranked having an entry whenever the total is positive. The first
            // entry supplies the cause.
            string cause = ranked[0].Key;
            string deathCause = Cause(cause);
            // Vars fills {a} and {A} from CauseName. They are then overwritten with the Cause
            // phrase, which already carries its article or stands as a plain phrase such as "the
            // sea".
            var extra = Vars(total, name: CauseName(cause));
            extra["cause"] = deathCause;
            extra["Cause"] = Cap(deathCause);
            extra["a"] = deathCause;
            extra["A"] = Cap(deathCause);

            // Deaths to a weak creature read differently from the rest.
            bool weak = today.Get("deathweak", cause) > 0;
            // The title theme is "deathweak" for a weak-creature death, otherwise the cause key
            // itself when titles exist for it, otherwise "death".
            string theme = weak ? "deathweak" : OdinText.Titles.ContainsKey(cause) ? cause : "death";

            string[] remarks;
            // Cause-specific remarks are used only when there was a single death. Repeated deaths
            // use the generic "many" remarks.
            if (weak)
                remarks = OdinText.DeathWeak;
            else if (OdinText.DeathByCause.TryGetValue(cause, out var causeRemarks) && total == 1)
                remarks = causeRemarks;
            else
                remarks = total == 1 ? OdinText.DeathOnce : OdinText.DeathMany;

            // Each death adds 5 to a base of 70 for a weak creature or 45 otherwise. For example,
            // two ordinary deaths score 55, and two weak deaths score 80.
            Add(c,
                (weak ? 70 : 45) + total * 5,
                4, theme, CauseName(cause),
                Pick(total == 1 ? OdinText.DeathOnceFact : OdinText.DeathManyFact),
                remarks, extra);

            // before here is the lifetime total including today. Subtracting today's deaths gives
            // the start point for the milestone check, and the reached mark becomes {n}.
            double before = life.Total("death");
            int mark = Crossed(OdinText.DeathMilestones, before - total, before);
            if (mark > 0)
                Add(c, 40, 4, "death", null, Pick(OdinText.DeathMilestone), null, Vars(mark));
        }

        private static void CloseCalls(DeedBook today, List<Candidate> c)
        {
            // The lowkill value is the HP held when making the kill. At 10 HP or less the line is
            // weighted 68, otherwise 46.
            if (today.Has("lowkill", ""))
            {
                double hp = today.Get("lowkill", "");
                today.Notes.TryGetValue("lowkill", out var note);
                // A missing note leaves note null, and L turns that into "something".
                string name = L(note);
                Add(c, hp <= 10 ? 68 : 46, 3, "lowkill", name, Pick(OdinText.LowKillFact), OdinText.LowKill,
                    Vars(0, name: name, hp: hp));
            }

            // A close call counts only at 25 HP or below.
            if (today.Has("close", "") && today.Get("close", "") <= 25)
            {
                double lowest = today.Get("close", "");
                today.Notes.TryGetValue("close", out var note);
                string what = Cause(note);
                var extra = Vars(0, hp: lowest);
                extra["cause"] = what;
                // The weight comes in three tiers: 5 HP or less scores 60, 12 HP or less scores
                // 45, and anything up to 25 HP scores 30.
                Add(c, lowest <= 5 ? 60 : lowest <= 12 ? 45 : 30, 3, "close", null,
                    Pick(OdinText.CloseFact), OdinText.Close, extra);
            }
        }

        private static void Travel(DeedBook today, DeedBook life, List<Candidate> c)
        {
            // Distances are stored in metres, and Km formats them for the {km} placeholder.
            double walk = today.Get("walk", ""), sail = today.Get("sail", "");
            double swim = today.Get("swim", ""), ride = today.Get("ride", "");

            if (walk >= 1000)
                Add(c, Math.Min(10 + walk / 250, 40), 5, "walk", null, Pick(OdinText.WalkFact), OdinText.Walk, Vars(0, km: walk));
            if (sail >= 500)
                Add(c, Math.Min(15 + sail / 200, 45), 5, "sail", null, Pick(OdinText.SailFact), OdinText.Sail, Vars(0, km: sail));
            if (swim >= 100)
                Add(c, Math.Min(15 + swim / 40, 40), 5, "swim", null, Pick(OdinText.SwimFact), OdinText.Swim, Vars(0, km: swim));
            if (ride >= 300)
                Add(c, Math.Min(18 + ride / 300, 35), 5, "ride", null, Pick(OdinText.RideFact), OdinText.Ride, Vars(0, km: ride));

            // The lifetime walk is converted to kilometres, so the walk milestones are compared in
            // km, not in metres.
            double total = life.Get("walk", "") / 1000;
            int mark = Crossed(OdinText.WalkMilestonesKm, total - walk / 1000, total);
            if (mark > 0)
                Add(c, 45, 5, "walk", null, Pick(OdinText.WalkMilestone), null, Vars(mark));
        }

        private static void Gathering(DeedBook today, DeedBook life, List<Candidate> c)
        {
            double trees = today.Get("trees", "");
            if (trees >= 5)
                Add(c, Math.Min(10 + trees, 45), 6, "trees", null, Pick(OdinText.TreesFact), OdinText.Trees, Vars(trees));

            // Tree milestones are checked even on days with fewer than five trees. The start point
            // is the lifetime count minus today's.
            int tm = Crossed(OdinText.TreeMilestones, life.Get("trees", "") - trees, life.Get("trees", ""));
            if (tm > 0)
                Add(c, 50, 6, "trees", null, Pick(OdinText.TreeMilestone), null, Vars(tm));

            double rocks = today.Get("rocks", "");
            if (rocks >= 5)
                Add(c, Math.Min(10 + rocks / 2, 35), 6, "rocks", null, Pick(OdinText.RocksFact), OdinText.Rocks, Vars(rocks));

            var hauled = today.Ranked("haul");
            // Only the first hauled entry is considered, and it needs 20 or more.
            if (hauled.Count > 0 && hauled[0].Value >= 20)
            {
                bool ore = IsOre(hauled[0].Key);
                string name = L(hauled[0].Key);
                // Ore or scrap starts from 25 instead of 12, plus one point per 8 hauled, capped
                // at 42. For example, 80 ore scores 35.
                Add(c, Math.Min((ore ? 25 : 12) + hauled[0].Value / 8, 42), 6, "haul", name,
                    Pick(OdinText.HaulFact), ore ? OdinText.HaulOre : OdinText.Haul, Vars(hauled[0].Value, name: name));
            }

            double harvested = today.Get("harvest", "");
            if (harvested >= 10)
                Add(c, Math.Min(12 + harvested / 5, 30), 6, "harvest", null, Pick(OdinText.HarvestFact), OdinText.Harvest, Vars(harvested));

            double fish = today.Get("fish", "");
            if (fish >= 1)
                Add(c, Math.Min(25 + fish * 3, 45), 6, "fish", null, Pick(OdinText.FishFact), OdinText.Fish, Vars(fish));
        }

        private static void Building(DeedBook today, DeedBook life, List<Candidate> c)
        {
            var built = today.Ranked("build");
            double total = today.Total("build");
            // A total of 10 or more means Ranked is read at index 0 to name the most-built piece.
            if (total >= 10)
            {
                string topName = L(built[0].Key);
                var buildVars = Vars(total, name: topName);
                // Num gives the plain rounded count for {top}, without the colour tags V adds.
                buildVars["top"] = Num(built[0].Value);
                Add(c, Math.Min(10 + total / 5, 40), 7, "build", topName, Pick(OdinText.BuildFact), OdinText.Build, buildVars);
            }

            int bm = Crossed(OdinText.BuildMilestones, life.Total("build") - total, life.Total("build"));
            if (bm > 0)
                Add(c, 45, 7, "build", null, Pick(OdinText.BuildMilestone), null, Vars(bm));

            double tornDown = today.Get("unbuild", "");
            // Tearing down outweighs building when more than half as many pieces came down as went
            // up. That case scores 30, otherwise 18.
            if (tornDown >= 10)
                Add(c, tornDown > total / 2 ? 30 : 18, 7, "unbuild", null, Pick(OdinText.UnbuildFact), OdinText.Unbuild, Vars(tornDown));

            var crafted = today.Ranked("craft");
            double made = today.Total("craft");
            // Three crafted items or more add a line named after the first crafted entry. The
            // score is 10 plus the count, capped at 30.
            if (made >= 3)
                Add(c, Math.Min(10 + made, 30), 7, "craft", L(crafted[0].Key), Pick(OdinText.CraftFact), OdinText.Craft,
                    Vars(made, name: L(crafted[0].Key)));

            double burnt = today.Get("burnt", "");
            // Burnt food is filed under the "food" theme, with 3 points per burnt item on a base
            // of 22.
            if (burnt >= 2)
                Add(c, 22 + burnt * 3, 7, "food", null, Pick(OdinText.BurntFact), OdinText.Burnt, Vars(burnt));
        }

        private static void Food(DeedBook today, List<Candidate> c)
        {
            var ranked = today.Ranked("food");
            double total = today.Total("food");
            // Three meals or more add a line naming the first entry Ranked returns. The score is 8
            // plus 1.5 per meal, capped at 25.
            if (total >= 3)
                Add(c, Math.Min(8 + total * 1.5, 25), 8, "food", L(ranked[0].Key), Pick(OdinText.FoodFact), OdinText.Food,
                    Vars(total, name: L(ranked[0].Key)));
        }

        private static void Skills(DeedBook today, List<Candidate> c)
        {
            var ranked = today.Ranked("skill");
            double total = today.Total("skill");
            if (total <= 0) return;

            string name = SkillName(ranked[0].Key);
            // The singular fact is used for exactly one level gained. The score is 10 plus 4 per
            // level, capped at 40.
            Add(c, Math.Min(10 + total * 4, 40), 9, "skill", name, Pick(total == 1 ? OdinText.SkillOneFact : OdinText.SkillFact), OdinText.Skill, Vars(total, name: name));

            // A skill that reached 100, or a round ten worth mentioning.
            foreach (var s in today.Ranked("skillat"))
            {
                // The "skillat" values are skill levels reached today.
                int level = (int)s.Value;
                // Level 100 or above scores 80. Round tens from 10 upward score 22 plus a quarter
                // of the level, so level 50 scores 34.5. Other levels add nothing.
                if (level >= 100)
                    Add(c, 80, 9, "skill", SkillName(s.Key), Pick(OdinText.SkillMax), null, Vars(level, name: SkillName(s.Key)));
                else if (level >= 10 && level % 10 == 0)
                    Add(c, 22 + level / 4.0, 9, "skill", SkillName(s.Key), Pick(OdinText.SkillReached), null, Vars(level, name: SkillName(s.Key)));
            }
        }

        private static void Exploration(DeedBook today, List<Candidate> c)
        {
            var biomes = today.Ranked("biome");
            // Every biome listed today goes into one line. The score is 48 plus 4 per biome, so
            // two biomes score 56.
            if (biomes.Count > 0)
            {
                var names = new List<string>();
                foreach (var b in biomes) names.Add(L(b.Key));
                var extra = Vars(0, name: names[0]);
                // JoinAnd colours each name and joins them, as in "A, B and C".
                extra["list"] = JoinAnd(names);
                Add(c, 48 + biomes.Count * 4, 10, "biome", names[0], Pick(OdinText.BiomeFact), OdinText.Biome, extra);
            }

            double portals = today.Get("portals", "");
            if (portals >= 3)
                Add(c, Math.Min(12 + portals, 28), 10, "oddity", null, Pick(OdinText.PortalFact), OdinText.Portal, Vars(portals));

            double treasure = today.Get("treasure", "");
            if (treasure >= 1)
                Add(c, 25 + treasure * 3, 10, "oddity", null, Pick(OdinText.TreasureFact), OdinText.Treasure, Vars(treasure));
        }

        private static void Oddities(DeedBook today, List<Candidate> c)
        {
            double jumps = today.Get("jumps", "");
            // Only 150 jumps or more count. The score is 12 plus one point per 60 jumps, capped at
            // 32.
            if (jumps >= 150)
                Add(c, Math.Min(12 + jumps / 60, 32), 11, "oddity", null, Pick(OdinText.JumpsFact), OdinText.Jumps, Vars(jumps));

            double doors = today.Get("doors", "");
            double closed = today.Get("doorsclosed", "");
            // Doors qualify only when at least 15 were opened and at least 8 more were opened than
            // closed.
            if (doors >= 15 && doors - closed >= 8)
            {
                var doorVars = Vars(doors);
                doorVars["closed"] = Num(closed);
                Add(c, 30, 11, "oddity", null, Pick(OdinText.DoorsFact), OdinText.Doors, doorVars);
            }

            double pets = today.Get("pets", "");
            if (pets >= 5)
                Add(c, Math.Min(18 + pets, 34), 11, "oddity", null, Pick(OdinText.PetsFact), OdinText.Pets, Vars(pets));

            double tamed = today.Get("tamed", "");
            if (tamed >= 1)
                Add(c, 35, 11, "oddity", null, Pick(OdinText.TamedFact), OdinText.Tamed, Vars(tamed));

            double honey = today.Get("honey", "");
            if (honey >= 1)
                Add(c, 18, 11, "oddity", null, Pick(OdinText.HoneyFact), OdinText.Honey, Vars(honey));

            double arrows = today.Get("arrows", "");
            if (arrows >= 60)
                Add(c, 15, 11, "oddity", null, Pick(OdinText.ArrowsFact), OdinText.Arrows, Vars(arrows));

            double graves = today.Get("graves", "");
            // Graves are filed under the "death" theme, so they can give the saga a death title.
            if (graves >= 1)
                Add(c, 20, 11, "death", null, Pick(OdinText.GravesFact), OdinText.Graves, Vars(graves));

            // The Leviathan line carries no count. Vars(0) only fills {n} with a coloured zero.
            if (today.Get("leviathan", "") >= 1)
                Add(c, 42, 11, "oddity", null, Pick(OdinText.LeviathanFact), OdinText.Leviathan, Vars(0));
        }

        /// <summary>
        /// Adds one candidate whose fact and remark are filled from the same placeholder values.
        /// When remarks is null, the remark is left empty and Body shows no flavour for that line.
        /// </summary>
        private static void Add(List<Candidate> c, double score, int order, string theme, string themeName,
            string fact, string[] remarks, Dictionary<string, string> v)
        {
            c.Add(new Candidate
            {
                Score = score,
                Order = order,
                Theme = theme,
                ThemeName = themeName,
                Line = new SagaLine { Fact = Fill(fact, v), Remark = remarks != null ? Fill(Pick(remarks), v) : "" }
            });
        }

        /// <summary>
        /// Returns the last mark in the array that lies above before and at or below after, or 0
        /// when none does. For example, with marks 10 and 50, a day that moves from 45 to 55
        /// returns 50.
        /// </summary>
        private static int Crossed(int[] marks, double before, double after)
        {
            int hit = 0;
            foreach (int m in marks)
                if (before < m && after >= m) hit = m;
            return hit;
        }

        // ── Rendering ─────────────────────────────────────────────────────

        internal static string Body(SagaRecord s, bool farewell)
        {
            var sb = new StringBuilder();
            sb.Append("<color=").Append(NoteColor).Append('>')
              .Append(s.Day > 0 ? string.Format("Day {0}, as told by Odin", s.Day) : "As told by Odin")
              .Append("</color>\n\n");

            foreach (var line in s.Lines)
            {
                sb.Append("• ").Append(line.Fact);
                if (Plugin.ShowFlavor.Value && !string.IsNullOrEmpty(line.Remark))
                    sb.Append(" <i><color=").Append(FlavorColor).Append('>').Append(line.Remark).Append("</color></i>");
                sb.Append('\n');
            }

            if (Plugin.ShowFlavor.Value && !string.IsNullOrEmpty(s.Closing))
                sb.Append("\n<i><color=").Append(FlavorColor).Append('>').Append(s.Closing).Append("</color></i>");

            if (farewell)
                sb.Append("\n<color=").Append(NoteColor).Append(">Press any key to leave now.</color>");

            return sb.ToString();
        }

        internal static string DeedsBody(DeedBook life)
        {
            var sb = new StringBuilder();
            if (Plugin.ShowFlavor.Value)
                sb.Append("<i><color=").Append(FlavorColor).Append('>').Append(Pick(OdinText.DeedsRemark)).Append("</color></i>\n\n");

            // The length is taken after the flavour remark, so the check at the end only notices
            // whether any deed rows were written.
            int before = sb.Length;

            Row(sb, "Sagas told", life.Get("sagas", ""));

            if (Plugin.TrackKills.Value)
            {
                double kills = life.Total("kill");
                if (kills > 0)
                    Row(sb, "Slain", V(kills) + " of " + V(life.Ranked("kill").Count) + " kinds");

                // The first four kill kinds are printed on an indented line under the Slain row.
                string top = TopList(life.Ranked("kill"), 4);
                if (top != null) sb.Append("  ").Append(top).Append('\n');

                var bosses = life.Ranked("boss");
                // raw drops the "×1" count for bosses felled once, so they appear by name alone.
                if (bosses.Count > 0) Row(sb, "Bosses felled", TopList(bosses, 8, raw: true));
            }

            if (Plugin.TrackDeaths.Value && life.Total("death") > 0)
                Row(sb, "Deaths", V(life.Total("death")) + ", most to " + Cause(life.Ranked("death")[0].Key));

            if (Plugin.TrackCloseCalls.Value && life.Has("close", ""))
            {
                // The close note names what caused the closest call. When it is missing, the empty
                // string makes Cause return "something".
                string low = life.Notes.TryGetValue("close", out var n) ? n : "";
                Row(sb, "Closest call", V(life.Get("close", "")) + " HP, against " + Cause(low));
            }

            if (Plugin.TrackTravel.Value)
            {
                var parts = new List<string>();
                // Each travel kind needs at least 10 m of lifetime distance to be listed.
                if (life.Get("walk", "") >= 10) parts.Add("walked " + V(Km(life.Get("walk", ""))));
                if (life.Get("sail", "") >= 10) parts.Add("sailed " + V(Km(life.Get("sail", ""))));
                if (life.Get("swim", "") >= 10) parts.Add("swum " + V(Km(life.Get("swim", ""))));
                if (life.Get("ride", "") >= 10) parts.Add("ridden " + V(Km(life.Get("ride", ""))));
                if (parts.Count > 0) Row(sb, "Travelled", string.Join(", ", parts.ToArray()));
            }

            if (Plugin.TrackGathering.Value)
            {
                Row(sb, "Trees felled", life.Get("trees", ""));
                Row(sb, "Rocks broken", life.Get("rocks", ""));
                string haul = TopList(life.Ranked("haul"), 3);
                if (haul != null) Row(sb, "Hauled most", haul);
                Row(sb, "Harvested", life.Get("harvest", ""));
                Row(sb, "Fish caught", life.Get("fish", ""));
            }

            if (Plugin.TrackBuilding.Value)
            {
                Row(sb, "Pieces built", life.Total("build"));
                Row(sb, "Torn down", life.Get("unbuild", ""));
                Row(sb, "Items crafted", life.Total("craft"));
            }

            if (Plugin.TrackFood.Value && life.Total("food") > 0)
                Row(sb, "Meals eaten", V(life.Total("food")) + ", favourite " + L(life.Ranked("food")[0].Key));

            if (Plugin.TrackSkills.Value)
                Row(sb, "Skill levels gained", life.Total("skill"));

            if (Plugin.TrackExploration.Value)
            {
                var biomes = life.Ranked("biome");
                if (biomes.Count > 0)
                {
                    var names = new List<string>();
                    foreach (var b in biomes) names.Add(L(b.Key));
                    Row(sb, "Lands discovered", string.Join(", ", names.ToArray()));
                }
                Row(sb, "Portals used", life.Get("portals", ""));
            }

            if (Plugin.TrackOddities.Value)
            {
                Row(sb, "Creatures tamed", life.Get("tamed", ""));
                Row(sb, "Pets given", life.Get("pets", ""));
                Row(sb, "Jumps", life.Get("jumps", ""));
            }

            // When nothing above wrote a row, a placeholder line replaces the empty list.
            if (sb.Length == before)
                sb.Append("<color=").Append(NoteColor).Append(">No deeds yet. Go and do something worth a verse.</color>\n");

            sb.Append("\n<color=").Append(NoteColor).Append('>')
              .Append(KeyName(Plugin.PastSagaKey.Value)).Append(": past sagas. Type /saga in chat to share one.</color>");

            return sb.ToString();
        }

        /// <summary>
        /// Zero and negative counts are skipped, so empty tallies leave no row.
        /// </summary>
        private static void Row(StringBuilder sb, string label, double n)
        {
            if (n > 0) Row(sb, label, V(n));
        }

        private static void Row(StringBuilder sb, string label, string value)
        {
            sb.Append(label).Append(": ").Append(value).Append('\n');
        }

        /// <summary>
        /// Lists up to count entries as "Name ×n", comma-separated, and returns null for an empty
        /// list. With raw set, entries whose value is 1 show the name alone.
        /// </summary>
        private static string TopList(List<KeyValuePair<string, double>> ranked, int count, bool raw = false)
        {
            if (ranked.Count == 0) return null;
            var parts = new List<string>();
            for (int i = 0; i < ranked.Count && i < count; i++)
                parts.Add(raw && ranked[i].Value == 1 ? L(ranked[i].Key) : L(ranked[i].Key) + " ×" + V(ranked[i].Value));
            return string.Join(", ", parts.ToArray());
        }

        // The chat version: plain text only, so nothing looks out of place there.
        internal static List<string> ChatLines(SagaRecord s)
        {
            var lines = new List<string>();
            // The day is omitted from the heading when it is 0.
            lines.Add(s.Day > 0 ? string.Format("~ {0}, day {1} ~", s.Title, s.Day) : "~ " + s.Title + " ~");
            foreach (var line in s.Lines)
                lines.Add(Plain(Plugin.ShowFlavor.Value && !string.IsNullOrEmpty(line.Remark) ? line.Fact + " " + line.Remark : line.Fact));
            return lines;
        }

        internal static List<string> DeedsChatLines(DeedBook life, string who)
        {
            var lines = new List<string>();
            lines.Add("~ The Deeds of " + who + " ~");

            var kills = life.Ranked("kill");
            if (kills.Count > 0)
                lines.Add("Slain: " + Num(life.Total("kill")) + ", most of them " + Plural(L(kills[0].Key)) + " (" + Num(kills[0].Value) + ").");

            var bosses = life.Ranked("boss");
            if (bosses.Count > 0)
                lines.Add("Bosses felled: " + Plain(TopList(bosses, 8, raw: true)) + ".");

            if (life.Total("death") > 0)
                lines.Add("Died " + Num(life.Total("death")) + " times, most to " + Plain(Cause(life.Ranked("death")[0].Key)) + ".");

            if (life.Has("close", ""))
                lines.Add("Closest call: " + Num(life.Get("close", "")) + " HP.");

            if (life.Get("walk", "") >= 1000)
                lines.Add("Walked " + Km(life.Get("walk", "")) + ", sailed " + Km(life.Get("sail", "")) + ".");

            if (life.Get("trees", "") > 0 || life.Total("build") > 0)
                lines.Add("Felled " + Num(life.Get("trees", "")) + " trees and built " + Num(life.Total("build")) + " pieces.");

            return lines;
        }

        internal static string Plain(string s)
        {
            // Removes every run from "<" to the next ">", and turns null into an empty string.
            return System.Text.RegularExpressions.Regex.Replace(s ?? "", "<[^>]*>", "");
        }

        // ── Template values ───────────────────────────────────────────────

        private static Dictionary<string, string> Vars(double n = 0, string name = null, double hp = -1, double km = -1,
            Dictionary<string, string> extra = null)
        {
            // {n} is always present. A negative hp or km, the defaults, leaves that placeholder
            // out. Every value is wrapped by V, including those taken from extra.
            var d = new Dictionary<string, string> { ["n"] = V(n) };
            if (name != null)
            {
                d["name"] = name;
                d["names"] = Plural(name);
                // {a} is the name with its article, and {A} is the same with a capital first
                // letter.
                d["a"] = Article(name) + " " + name;
                d["A"] = Cap(d["a"]);
            }
            if (hp >= 0) d["hp"] = V(hp);
            if (km >= 0) d["km"] = V(Km(km));
            if (extra != null)
                foreach (var kv in extra) d[kv.Key] = V(kv.Value);
            return d;
        }

        private static string V(double n) { return V(Num(n)); }

        private static string V(string s)
        {
            return "<color=" + ValueColor + ">" + s + "</color>";
        }

        private static string Num(double n)
        {
            // Rounds to the nearest whole number and groups thousands with commas. For example,
            // 1234.6 becomes "1,235". Math.Round sends halves to the even neighbour, so 2.5
            // becomes "2".
            return ((long)Math.Round(n)).ToString("N0", CultureInfo.InvariantCulture);
        }

        private static string Km(double metres)
        {
            // At 10 km and above the value is shown in whole km, as in 12345 → "12 km". From 1000
            // m it gets one decimal, as in 2500 → "2.5 km". Below that it is shown in whole
            // metres, as in 750 → "750 m".
            if (metres >= 10000) return string.Format("{0:0} km", metres / 1000);
            if (metres >= 1000) return (metres / 1000).ToString("0.0", CultureInfo.InvariantCulture) + " km";
            return string.Format("{0:0} m", Math.Round(metres));
        }

        internal static string Fill(string template, Dictionary<string, string> v)
        {
            // Replaces each {key} literally. Placeholders with no matching key are left in the
            // text as written.
            if (v == null) return template;
            var sb = new StringBuilder(template);
            foreach (var kv in v) sb.Replace("{" + kv.Key + "}", kv.Value);
            return sb.ToString();
        }

        /// <summary>
        /// The pool must hold at least one entry. An empty array would leave no index to pick.
        /// </summary>
        internal static string Pick(string[] pool) { return pool[Rng.Next(pool.Length)]; }

        internal static string L(string token)
        {
            // Null or empty tokens read as "something".
            if (string.IsNullOrEmpty(token)) return "something";
            string s = Localization.instance != null ? Localization.instance.Localize(token) : token;
            // Strips surrounding brackets and any leading "$" left by localisation.
            if (s.StartsWith("[") && s.EndsWith("]")) s = s.Substring(1, s.Length - 2);
            s = s.TrimStart('$');
            // Any raw token that escaped translation, like $hud_biome_mistland.
            int us = s.IndexOf('_');
            // A spaceless string with an underscore keeps only what follows the first underscore,
            // with the remaining underscores turned into spaces. For example,
            // "$hud_biome_mistland" becomes "biome mistland" and is returned as "Biome mistland".
            if (us >= 0 && s.IndexOf(' ') < 0) s = s.Substring(us + 1).Replace('_', ' ');
            return s.Length > 0 ? char.ToUpperInvariant(s[0]) + s.Substring(1) : s;
        }

        private static string SkillName(string token)
        {
            string s = L(token);
            // A skill whose name comes back as a bare number is told as a secret one.
            return long.TryParse(s, out _) ? "a secret skill" : s;
        }

        // What a death or a blow is credited to: an enemy's name, or a small set of
        // causes the game reports as plain words.
        internal static string Cause(string key)
        {
            // Null or empty keys read as "something".
            if (string.IsNullOrEmpty(key)) return "something";
            // A leading @ marks a name that is told as it stands.
            if (key.StartsWith("@")) return key.Substring(1);
            // Keys without "~" or "@" are localised names given "a" or "an". Keys with "~" come
            // from the fixed table below, and any unknown "~" key reads as "mysterious causes".
            if (!key.StartsWith("~")) return Article(L(key)) + " " + L(key);
            switch (key)
            {
                case "~fall": return "the ground";
                case "~drowning": return "the sea";
                case "~burning": return "fire";
                case "~freezing": return "the cold";
                case "~poisoned": return "poison";
                case "~smoke": return "smoke";
                case "~water": return "the water";
                case "~edgeofworld": return "the edge of the world";
                case "~impact": return "a hard knock";
                case "~cart": return "a cart";
                case "~tree": return "a falling tree";
                case "~self": return "your own hand";
                case "~structural": return "your own roof";
                case "~turret": return "a turret";
                case "~boat": return "a boat";
                case "~stalagtite": return "a stalactite";
                case "~catapult": return "a catapult";
                case "~cinderfire": return "cinder fire";
                case "~ashlandsocean": return "the boiling sea";
                case "~ashlandslava": return "lava";
                case "~incinerator": return "the obliterator";
                case "~drawbridge": return "a drawbridge";
                case "~enemyhit": return "something with teeth";
                default: return "mysterious causes";
            }
        }

        // As a saga name: "Skeleton" rather than "A skeleton".
        private static string CauseName(string key)
        {
            // For "~" and "@" keys this is the same phrase Cause returns. Other keys, including
            // null, go through L with no article.
            if (key != null && (key.StartsWith("~") || key.StartsWith("@"))) return Cause(key);
            return L(key);
        }

        private static bool IsOre(string token)
        {
            string t = token.ToLowerInvariant();
            // The check is a case-insensitive suffix test on the raw token.
            return t.EndsWith("ore") || t.EndsWith("scrap");
        }

        private static string Article(string name)
        {
            if (string.IsNullOrEmpty(name)) return "";
            // Names starting with "The " get no article. Otherwise the choice rests only on
            // whether the first character is a vowel letter, so "Ulv" gets "an".
            if (name.StartsWith("The ", StringComparison.OrdinalIgnoreCase)) return "";
            return "AEIOUaeiou".IndexOf(name[0]) >= 0 ? "an" : "a";
        }

        private static string Cap(string s)
        {
            return string.IsNullOrEmpty(s) ? s : char.ToUpperInvariant(s[0]) + s.Substring(1);
        }

        // "Troll" to "Trolls", "Draugr" to "Draugr". The Norse plurals get the little
        // they deserve.
        private static readonly HashSet<string> SamePlural = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "deer", "lox", "draugr", "dvergr", "fish", "sheep", "bjørn", "unbjørn", "fenring", "gjall", "ulv", "volture"
        };

        // Only where the English plural is right. In any other language the noun is
        // left singular rather than given a made-up English ending.
        internal static string Plural(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            // In any language other than English, the name is returned unchanged.
            if (Localization.instance != null && Localization.instance.GetSelectedLanguage() != "English")
                return name;

            // Only the last word is pluralised, and everything before it is kept as it stands.
            int space = name.LastIndexOf(' ');
            string lead = space >= 0 ? name.Substring(0, space + 1) : "";
            string word = space >= 0 ? name.Substring(space + 1) : name;

            // Words in SamePlural, matched regardless of case, and words already ending in "s"
            // stay as they are.
            if (SamePlural.Contains(word) || word.EndsWith("s")) return name;
            // Words ending in dwarf or wolf take "ves", so "Grey dwarf" becomes "Grey dwarves".
            if (word.EndsWith("dwarf", StringComparison.OrdinalIgnoreCase)
                || word.EndsWith("wolf", StringComparison.OrdinalIgnoreCase))
                return lead + word.Substring(0, word.Length - 1) + "ves";
            // A consonant before a final "y" gives "ies". A vowel before it falls through and just
            // adds "s".
            if (word.EndsWith("y") && word.Length > 1 && "aeiou".IndexOf(word[word.Length - 2]) < 0)
                return lead + word.Substring(0, word.Length - 1) + "ies";
            if (word.EndsWith("x") || word.EndsWith("ch") || word.EndsWith("sh"))
                return lead + word + "es";
            return lead + word + "s";
        }

        private static string JoinAnd(List<string> names)
        {
            // A single name is coloured alone. Longer lists colour every name and put "and" before
            // the last one.
            if (names.Count == 1) return V(names[0]);
            List<string> coloured = names.ConvertAll(n => V(n));
            return string.Join(", ", coloured.GetRange(0, coloured.Count - 1).ToArray())
                + " and " + coloured[coloured.Count - 1];
        }

        internal static string KeyName(KeyboardShortcut key)
        {
            string s = key.ToString();
            // With no key bound, the setting's name is shown in its place. Left-hand modifier
            // names are shortened, as in "LeftShift" to "Shift".
            if (string.IsNullOrEmpty(s) || s == "None") return "PastSagaKey";
            return s.Replace("LeftShift", "Shift").Replace("LeftControl", "Ctrl").Replace("LeftAlt", "Alt");
        }

        /// <summary>
        /// Holds one possible saga line while it is scored. Score includes the jitter and decides
        /// selection. Order fixes where the line is told. Theme chooses the title pool, and
        /// ThemeName fills {name} and {names} in that title.
        /// </summary>
        private class Candidate
        {
            internal double Score;
            internal int Order;
            internal string Theme;
            internal string ThemeName;
            internal SagaLine Line;
        }
    }
}
