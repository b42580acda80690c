using System.IO;
using System.Text.Json.Nodes;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace OdinsSaga.Tests
{
    // One test a job, numbered as in DESIGN.md.
    public class JobTests : GameTest
    {
        /// <summary>
        /// A relative path, so it resolves against the working directory the tests run in.
        /// </summary>
        private static readonly string ConfigPath = $"BepInEx/config/{Plugin.Guid}.cfg";

        [Fact]
        public void LoadWritesTheConfigAndReadsAChangeBack()
        {
            Assert.Contains("[Info   :Odin's Saga] Odin's Saga 0.1.4 loaded. Huginn and Muninn are taking notes.", Output);
            string config = File.ReadAllText(ConfigPath);
            Assert.Contains("PastSagaKey = LeftShift + J", config);
            Assert.Contains("## How many deeds make it into a saga. Odin picks the most remarkable.", config);
            Assert.Contains("SagaLines = 5", config);

            // Edits the saved file by hand, then destroys every live object and starts again, so
            // the new values can only have come from reading the file back when the entries are
            // bound.
            File.WriteAllText(ConfigPath, config.Replace("SagaLines = 5", "SagaLines = 2").Replace("ShareTo = Shout", "ShareTo = Say"));
            FrameDriver.Quit();
            Start();
            Assert.Equal(2, Plugin.SagaLines.Value);
            Assert.Equal(Plugin.ShareChannel.Say, Plugin.ShareTo.Value);
        }

        [Fact]
        public void StatsOfTheLocalProfileAreRecorded()
        {
            Spawn("Ragnar");
            // The BerriesHarvested stat takes the default amount of 1, so harvest is 1 +
            // CropsHarvested's 2 = 3, and Jumps 0 adds nothing and must not create a counter.
            Run("stat Tree 3", "stat CropsHarvested 2", "stat BerriesHarvested", "stat EnemyKills", "stat Jumps 0",
                "pickup $item_wood 20", "craft $item_axe_bronze", "eat $item_honey 2", "build $piece_woodwall 4");
            // These profiles are not the local player's, so their increments must not reach the
            // chronicle: trees stays at 3 and no stone haul appears.
            new PlayerProfile().IncrementStat(PlayerStatType.Tree, 5f);
            new PlayerProfile().IncrementStatItemPickup("$item_stone", 5f);

            Assert.Equal(3, Chronicle.Today.Get("trees"));
            Assert.Equal(3, Chronicle.Today.Get("harvest"));
            Assert.False(Chronicle.Today.Has("jumps"));
            Assert.Equal(20, Chronicle.Life.Get("haul", "$item_wood"));
            Assert.False(Chronicle.Life.Has("haul", "$item_stone"));
            Assert.Equal(1, Chronicle.Today.Get("craft", "$item_axe_bronze"));
            Assert.Equal(2, Chronicle.Today.Get("food", "$item_honey"));
            Assert.Equal(4, Chronicle.Today.Get("build", "$piece_woodwall"));
            // Exactly these six counters exist, so the EnemyKills and Jumps stats add none. Sorted
            // keeps the check independent of dictionary order.
            Assert.Equal(new[] { "build", "craft", "food", "harvest", "haul", "trees" }, Sorted(Chronicle.Today.Counters.Keys));
        }

        [Fact]
        public void KillsBossesAndAKillAtLowHealth()
        {
            Spawn("Ragnar");
            // From full health of 100, the 74 damage from a fall leaves 26, and the boar killed
            // then is not a low-health kill. The trailing 1 on the jotunn kill files it under
            // boss.
            Run("kill $enemy_boar", "hit 74 Fall", "kill $enemy_boar", "kill $enemy_jotunn 1");
            Assert.Equal(2, Chronicle.Today.Get("kill", "$enemy_boar"));
            Assert.Equal(1, Chronicle.Today.Get("boss", "$enemy_jotunn"));
            Assert.False(Chronicle.Today.Has("lowkill"));

            Run("hit 2 Fall", "kill $enemy_neck");
            // Two more damage leaves 24, so this kill counts: the counter holds the health left
            // and the note holds the victim's name.
            Assert.Equal(24, Chronicle.Today.Get("lowkill"));
            Assert.Equal("$enemy_neck", Chronicle.Today.Notes["lowkill"]);
        }

        [Fact]
        public void DeathsWithTheirCauseAndCloseCalls()
        {
            Spawn("Ragnar");
            // The 90 damage leaves 10, a close call noted with the troll that dealt it. The 1200
            // is the troll's max health.
            Run("hit 90 $enemy_troll 1200");
            Assert.Equal(10, Chronicle.Today.Get("close"));
            Assert.Equal("$enemy_troll", Chronicle.Today.Notes["close"]);

            // The 50 on 10 health is the troll death. Each 200 hit kills, and the player comes
            // back at full health, so the closing 30 from a fall leaves 70. A HitType cause is
            // filed as ~ plus its lower-case name and a player as @ plus the name. The 30-health
            // neck goes under deathweak rather than death, and close stays 10 through all the
            // deaths.
            Run("hit 50 $enemy_troll 1200", "hit 200 $enemy_neck 30", "hit 200 Drowning", "hit 200 @Bjorn", "hit 30 Fall");
            Assert.Equal(70f, Player.m_localPlayer.GetHealth());
            Assert.Equal(1, Chronicle.Today.Get("death", "$enemy_troll"));
            Assert.Equal(1, Chronicle.Today.Get("death", "~drowning"));
            Assert.Equal(1, Chronicle.Today.Get("death", "@Bjorn"));
            Assert.Equal(new[] { "$enemy_neck" }, Sorted(Chronicle.Today.Counters["deathweak"].Keys));
            Assert.Equal(10, Chronicle.Today.Get("close"));
        }

        [Fact]
        public void SkillLevelsAndNewBiomes()
        {
            Spawn("Ragnar");
            // Skill None is ignored, so two level-ups count. skillat keeps the level cut to a
            // whole number, 21.5 to 21, under the skill's $skill_ name. A biome seen twice counts
            // once, and Life holds the two distinct ones.
            Run("skill Swords 20", "skill Swords 21.5", "skill None 30", "biome Meadows", "biome Meadows", "biome Swamp");
            Assert.Equal(2, Chronicle.Today.Total("skill"));
            Assert.Equal(21, Chronicle.Today.Get("skillat", "$skill_swords"));
            Assert.Equal(1, Chronicle.Today.Get("biome", "Meadows"));
            Assert.Equal(2, Chronicle.Life.Total("biome"));
        }

        [Fact]
        public void TravelByEachWayButNotATeleport()
        {
            Spawn("Ragnar");
            // Moving runs at 5, 10, 2 and 8 metres a second in 0.1-second steps, so each total is
            // a sum of small floats, hence the 0.1 tolerance. The 500-metre teleport and the wait
            // after it must add nothing to walk.
            Run("walk 100", "teleport 500", "wait 1", "sail 300", "swim 50", "ride 80");
            Assert.InRange(Chronicle.Today.Get("walk"), 99.9, 100.1);
            Assert.InRange(Chronicle.Today.Get("sail"), 299.9, 300.1);
            Assert.InRange(Chronicle.Today.Get("swim"), 49.9, 50.1);
            Assert.InRange(Chronicle.Today.Get("ride"), 79.9, 80.1);
        }

        [Fact]
        public void WakingInABedShowsTheSagaThreeSecondsLater()
        {
            Spawn("Ragnar");
            // After the sleep, 2.7 seconds show nothing and 3.2 show the saga. The page is at full
            // opacity at 22.7 seconds, partly faded at 25.2 and gone by 28.7.
            Run("stat Tree 12", "sleep", "wait 2.7");
            Assert.Equal("", Drawn);
            Run("wait 0.5");
            Assert.Contains("Day 2, as told by Odin", Drawn);
            Assert.Contains("<color=orange>12</color> trees", Drawn);
            Run("wait 19.5");
            Assert.Equal(1f, Opacity);
            Run("wait 2.5");
            Assert.InRange(Opacity, 0.1f, 0.9f);
            Run("wait 3.5");
            Assert.Equal("", Drawn);

            // With ShowOnSleep off the day still closes: History reaches two sagas and Today is
            // emptied, but nothing is drawn.
            Plugin.ShowOnSleep.Value = false;
            Day();
            Assert.Equal("", Drawn);
            Assert.Equal(2, Chronicle.History.Count);
            Assert.True(Chronicle.Today.IsEmpty);
        }

        [Fact]
        public void FarewellHoldsTheDoorUntilAKeyThenLogsOut()
        {
            // ShowSeconds is 3 against a LogoutSeconds of 60. Ten seconds in, the page is still at
            // full opacity and the logout still waits, so the farewell page does not fade out on
            // ShowSeconds.
            Plugin.ShowSeconds.Value = 3f;
            Plugin.LogoutSeconds.Value = 60f;
            Spawn("Ragnar");
            Run("stat Tree 12", "logout", "wait 10");
            Assert.DoesNotContain("logged out", Output);
            Assert.Contains("Press any key to leave now.", Drawn);
            Assert.Equal(1f, Opacity);

            // The menu's own Escape does not open the menu over the page; it lets the player go.
            Run("key Escape");
            Assert.False(Menu.instance.m_menuDialog.activeSelf);
            Assert.Contains("logged out", Output);
            Assert.Null(Player.m_localPlayer);
            Assert.Equal("", Drawn);
            // The record was written into the character file under OdinsSaga before the player was
            // removed.
            Assert.Contains("OdinsSaga", File.ReadAllText("characters/Ragnar.json"));

            // With nothing to tell it leaves at once, and so it does with ShowOnLogout off.
            Spawn("Astrid");
            // Astrid has no deeds, so the logout completes with no wait at all.
            Run("logout");
            Assert.Null(Player.m_localPlayer);
            Plugin.ShowOnLogout.Value = false;
            Spawn("Sigrid");
            // With ShowOnLogout off, quitting is not held even though there is something to tell.
            Run("stat Tree 12", "quit");
            Assert.True(Game.Quit);
        }

        [Fact]
        public void TheDoorIsHeldNoLongerThanLogoutSeconds()
        {
            Spawn("Ragnar");
            // With LogoutSeconds left unset, the logout comes between 11.5 and 12.5 seconds after
            // the command.
            Run("stat Tree 12", "logout", "wait 11.5");
            Assert.DoesNotContain("logged out", Output);
            Run("wait 1");
            Assert.Contains("logged out", Output);
        }

        [Fact]
        public void TheDeedsKeyOpensClosesAndBringsBack()
        {
            Spawn("Ragnar");
            // J with no modifier held opens the lifetime page, which is at full opacity half a
            // second later.
            Run("stat Tree 3", "key J", "wait 0.5");
            Assert.Contains("The Deeds of Ragnar", Drawn);
            Assert.Contains("Trees felled: <color=orange>3</color>", Drawn);
            Assert.Equal(1f, Opacity);

            // A second press starts a fade-out that is only partway done after one more frame.
            // Pressing again mid-fade brings the page back to full instead of closing it.
            Run("key J", "wait 0.1");
            Assert.InRange(Opacity, 0.1f, 0.9f);
            Run("key J", "wait 1");
            Assert.Equal(1f, Opacity);
            // From full opacity, a press clears the page within the key's frame plus half a
            // second.
            Run("key J", "wait 0.5");
            Assert.Equal("", Drawn);
        }

        [Fact]
        public void PastSagasGoBackOneAPressAndStartAgain()
        {
            Spawn("Ragnar");
            // With no past saga the combination draws nothing. The plain J page does not open
            // either, because the shortcut needs exactly its own modifiers.
            Run("key LeftShift+J");
            Assert.Equal("", Drawn);
            Day(); Day(); Day();
            // After three days, History holds days 2 to 4. Each press steps one further back from
            // the latest, and after the oldest it starts again at the latest.
            foreach (int day in new[] { 4, 3, 2, 4 })
            {
                Run("key LeftShift+J", "wait 0.5");
                Assert.Contains($"Day {day}, as told by Odin", Drawn);
            }
        }

        [Fact]
        public void SagaSharesTheNthLatestInChat()
        {
            Spawn("Ragnar");
            Run("/saga");
            Assert.Contains("console: Odin hasn't told any sagas yet. Sleep in a bed first.", Output);
            Day(5); Day(12);
            // x is not a number and 3 is past the two sagas left by Day(5) and Day(12), so each
            // gets its own message.
            Run("/saga x", "/saga 3");
            Assert.Contains("console: Usage: saga [n], where 1 is your latest saga. Type sagas to see the list.", Output);
            Assert.Contains("console: Odin only remembers 2 sagas.", Output);

            // The second request is refused while the first is still being posted. Two seconds
            // later the latest saga, day 3 with its 12 trees, is in chat.
            Run("/saga 1", "/saga 2");
            Assert.Contains("console: Odin is still reading the last one. Patience.", Output);
            Run("wait 2");
            Assert.Contains("chat (Shout) Ragnar: ~ ", Output);
            Assert.Contains(", day 3 ~", Output);
            Assert.Contains(" 12 trees.", Output);

            // Say posts in chat's Normal channel, where the sagas above went out as Shout.
            Plugin.ShareTo.Value = Plugin.ShareChannel.Say;
            Run("/saga 2", "wait 2");
            Assert.Contains(", day 2 ~", Output);
            Assert.Contains("chat (Normal) Ragnar: ", Output);
        }

        [Fact]
        public void SagasListsThePastSagasInTheConsole()
        {
            Spawn("Ragnar");
            Day(); Day();
            // The list is numbered from the latest: History[0] is day 3 and History[1] is day 2.
            Run("/sagas");
            Assert.Contains($"console: 1. {Chronicle.History[0].Title} (day 3)", Output);
            Assert.Contains($"console: 2. {Chronicle.History[1].Title} (day 2)", Output);
            Assert.Contains("console: Type /saga <number> to share one.", Output);
        }

        [Fact]
        public void DeedsBragsTheLifetimeDeedsInChat()
        {
            Spawn("Ragnar");
            // A zero count, the built pieces, still gets its line in the brag.
            Run("stat Tree 3", "kill $enemy_boar", "/deeds", "wait 3");
            Assert.Contains("chat (Shout) Ragnar: ~ The Deeds of Ragnar ~", Output);
            Assert.Contains("chat (Shout) Ragnar: Slain: 1, most of them Boars (1).", Output);
            Assert.Contains("chat (Shout) Ragnar: Felled 3 trees and built 0 pieces.", Output);
        }

        [Fact]
        public void EachCharacterKeepsItsOwnRecordInItsFile()
        {
            long ragnar = Spawn("Ragnar");
            // The kill name holds a |, which must survive the round trip through the character
            // file.
            Run("kill $enemy_a|b", "stat Tree 3");
            Day(4);
            Run("stat Tree 2", "save");
            string title = Chronicle.History[0].Title;

            Spawn("Astrid");
            Assert.True(Chronicle.Life.IsEmpty);
            Run("stat Tree 1", "save");

            Run($"spawn Ragnar {ragnar}");
            // Back on Ragnar by his ID: the 9 lifetime trees are 3 + the 4 of Day(4) + 2. Today's
            // unfinished 2 return as well, and History[0] is still the day-2 saga with its title
            // and lines.
            Assert.Equal(9, Chronicle.Life.Get("trees"));
            Assert.Equal(2, Chronicle.Today.Get("trees"));
            Assert.Equal(1, Chronicle.Life.Get("kill", "$enemy_a|b"));
            Assert.Equal(title, Chronicle.History[0].Title);
            Assert.Equal(2, Chronicle.History[0].Day);
            Assert.NotEmpty(Chronicle.History[0].Lines);

            // Unreadable data starts a fresh record, with a warning.
            var file = JsonNode.Parse(File.ReadAllText("characters/Ragnar.json"));
            // Nulling the plugin's entry under m_customData is what makes the record unreadable at
            // the next spawn.
            file["m_customData"]["OdinsSaga"] = null;
            File.WriteAllText("characters/Ragnar.json", file.ToJsonString());
            Spawn("Ragnar");
            Assert.Contains("[Warning:Odin's Saga] Couldn't read this character's saga, starting a fresh one:", Output);
            Assert.True(Chronicle.Life.IsEmpty);
            Assert.Empty(Chronicle.History);
        }

        [Fact]
        public void UnloadRemovesThePatchesAndThePanel()
        {
            Spawn("Ragnar");
            Assert.True(Harmony.HasAnyPatches(Plugin.Guid));
            // Destroying the plugin's object must remove every Harmony patch under its GUID and
            // drop the panel. After that, stats and the J key do nothing.
            Object.Destroy(Loaded);
            Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
            Assert.Null(SagaPanel.Instance);
            Run("stat Tree 3", "key J");
            Assert.False(Chronicle.Today.Has("trees"));
            Assert.Equal("", Drawn);
        }

        /// <summary>
        /// Ordinal order, so the expected arrays depend neither on culture nor on dictionary order.
        /// </summary>
        private static string[] Sorted(System.Collections.Generic.IEnumerable<string> keys)
        {
            var list = new System.Collections.Generic.List<string>(keys);
            list.Sort(System.StringComparer.Ordinal);
            return list.ToArray();
        }
    }
}
