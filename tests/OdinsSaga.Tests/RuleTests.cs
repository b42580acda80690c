/*
 * Xunit tests that spawn a player, drive the game with scripted commands, and then check what was
 * recorded and shown. After each run they inspect the saga records in Chronicle.History, the drawn
 * page, the chat output, or SagaWriter's text helpers called directly. Each test sets its Plugin
 * options before Spawn. Chronicle.History holds the newest saga first.
 */
using System.Linq;
using Xunit;

namespace OdinsSaga.Tests
{
    // The rules that SagaWriter and Chronicle rest on, mostly through the game as a player meets them.
    public class RuleTests : GameTest
    {
        [Fact]
        public void TheBiggestDeedsAreChosenThenToldInTheirFixedOrder()
        {
            // With two lines allowed, only the kill (68) and the skill (80) survive. The title
            // comes from the skill set, the higher score, yet the kill is still told first.
            Plugin.SagaLines.Value = 2;
            Spawn("Ragnar");
            // A kill at 8 HP scores 68, a skill at 100 scores 80; the close call, the first kill,
            // the trees and the skill level score less, whatever the jitter.
            Run("hit 92 Fall", "kill $enemy_greydwarf", "skill Swords 100", "stat Tree 5", "sleep", "wait 3.5");
            SagaRecord saga = Chronicle.History[0];
            Assert.Contains(saga.Title, OdinText.Titles["skill"]);
            Assert.Equal(2, saga.Lines.Count);
            Assert.Contains(" a Greydwarf ", saga.Lines[0].Fact);
            Assert.Contains("<color=orange>8</color> HP", saga.Lines[0].Fact);
            Assert.Equal("Swords 100. There is nothing left to teach you. Odin is checking.", saga.Lines[1].Fact);
        }

        [Fact]
        public void AKillMilestoneIsToldTheDayItIsCrossedAndABossAgainIsAgain()
        {
            Spawn("Ragnar");
            // Nine boars and a first Jotunn make day 1, which becomes History[1]. The tenth boar
            // and the second Jotunn make day 2, which becomes History[0].
            for (int i = 0; i < 9; i++) Run("kill $enemy_boar");
            Run("kill $enemy_jotunn 1", "sleep", "wait 3.5", "kill $enemy_boar", "kill $enemy_jotunn 1", "sleep", "wait 3.5");
            var firstKill = OdinText.FirstKill.Select(f => f.Replace("{name}", "Boar")).ToList();
            var tenth = OdinText.KillMilestoneLines[10].Select(f => f.Replace("{name}", "Boar")).ToList();

            var day1 = Chronicle.History[1].Lines;
            Assert.Contains(day1, l => firstKill.Contains(l.Fact));
            // The milestone at 10 and the boss-again remark must wait for day 2. A first kill must
            // not be told again then.
            Assert.DoesNotContain(day1, l => tenth.Contains(l.Fact) || OdinText.BossAgain.Contains(l.Remark));

            var day2 = Chronicle.History[0].Lines;
            Assert.Contains(day2, l => tenth.Contains(l.Fact));
            Assert.Contains(day2, l => OdinText.BossAgain.Contains(l.Remark));
            Assert.DoesNotContain(day2, l => firstKill.Contains(l.Fact));
        }

        [Fact]
        public void HistoryKeepsOnlyTheLatestHistorySizeSagas()
        {
            // With a size of 2, three sagas leave only days 4 and 3, newest first. The lifetime
            // "sagas" count still reaches 3, so trimming the history does not lower it.
            Plugin.HistorySize.Value = 2;
            Spawn("Ragnar");
            Day(); Day(); Day();
            Assert.Equal(new[] { 4, 3 }, Chronicle.History.Select(r => r.Day));
            Assert.Equal(3, Chronicle.Life.Get("sagas"));
        }

        [Fact]
        public void ACategorySwitchedOffIsLeftOutOfTheSagaAndTheDeeds()
        {
            Plugin.TrackGathering.Value = false;
            Spawn("Ragnar");
            // With gathering off, the twelve trees count for nothing. The page falls back to "No
            // deeds yet." and the day's saga is the quiet one.
            Run("stat Tree 12", "key J", "wait 0.5");
            Assert.DoesNotContain("Trees felled", Drawn);
            Assert.Contains("No deeds yet.", Drawn);

            Day();
            Assert.Contains(Chronicle.History[0].Title, OdinText.Titles["quiet"]);
            Assert.Contains(Chronicle.History[0].Lines.Single().Fact, OdinText.Quiet);
        }

        [Fact]
        public void WithoutFlavorThePageAndTheChatTellTheFactsAlone()
        {
            Plugin.ShowFlavor.Value = false;
            Spawn("Ragnar");
            Day();
            Assert.Contains("trees.", Drawn);
            Assert.DoesNotContain("<i>", Drawn);
            Run("/saga", "wait 2");
            // The shout carries the first fact run through Plain, followed by a newline.
            Assert.Contains($"chat (Shout) Ragnar: {SagaWriter.Plain(Chronicle.History[0].Lines[0].Fact)}\n", Output);
        }

        [Fact]
        public void NamesTakeTheirPluralArticleAndCause()
        {
            // A final f becomes "ves" and a consonant before y gives "ies", while "Day" just takes
            // "s". A final x takes "es", Draugr stays as it is, and only the last word of a
            // two-word name changes.
            Assert.Equal("Greydwarves", SagaWriter.Plural("Greydwarf"));
            Assert.Equal("Flies", SagaWriter.Plural("Fly"));
            Assert.Equal("Days", SagaWriter.Plural("Day"));
            Assert.Equal("Boxes", SagaWriter.Plural("Box"));
            Assert.Equal("Draugr", SagaWriter.Plural("Draugr"));
            Assert.Equal("Greydwarf brutes", SagaWriter.Plural("Greydwarf brute"));
            Assert.Equal("Black forest", SagaWriter.L("$biome_black_forest"));
            // An enemy key gets an article and ~fall reads as the ground. An @ name is kept bare,
            // and other ~ causes become "mysterious causes".
            Assert.Equal("an Ulv", SagaWriter.Cause("$enemy_ulv"));
            Assert.Equal("the ground", SagaWriter.Cause("~fall"));
            Assert.Equal("Bjorn", SagaWriter.Cause("@Bjorn"));
            Assert.Equal("mysterious causes", SagaWriter.Cause("~lightning"));

            // In another language the noun is left as it is.
            Localization.instance.SetLanguage("Norsk");
            // The finally block restores English so later tests keep English text.
            try { Assert.Equal("Greydwarf", SagaWriter.Plural("Greydwarf")); }
            finally { Localization.instance.SetLanguage("English"); }
        }

        [Fact]
        public void NumbersAreGroupedAndDistancesToldInKilometresOrMetres()
        {
            var life = new DeedBook();
            // 2345 m shows as 2.3 km, 12000 m as 12 km, and 500 m stays in metres. 1234.6 trees
            // rounds to a grouped 1,235, and buildings never added print as 0.
            life.Add("walk", "", 2345);
            life.Add("sail", "", 12000);
            life.Add("swim", "", 500);
            life.Add("trees", "", 1234.6);
            var lines = SagaWriter.DeedsChatLines(life, "Ragnar");
            Assert.Contains("Walked 2.3 km, sailed 12 km.", lines);
            Assert.Contains("Felled 1,235 trees and built 0 pieces.", lines);
            Assert.Contains("swum <color=orange>500 m</color>", SagaWriter.DeedsBody(life));
        }
    }
}
