/*
 * xUnit tests that drive a Table form subclass with key presses and clicks, and check the journey
 * the form writes as XML. Most tests write a Game with XmlSerializer to the journey file, build
 * the form to resume it, send input, then read the file back with Saved to see each step's result.
 * The constructor must point XDG_DATA_HOME at the test's folder and create the journey directory
 * before Write or any form runs. Environment variables and the current directory are process-wide,
 * hence the non-parallel collection.
 */
namespace Steadfast {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using Xunit;

    /// <summary>
    /// Each test points LocalApplicationData (XDG_DATA_HOME under Mono) at its own folder, so the
    /// tests run one at a time.
    /// </summary>
    [CollectionDefinition("Environment", DisableParallelization = true)] public class EnvironmentCollection {}

    [Collection("Environment")]
    public class JourneyTests {
        /// <summary>
        /// Calls Table's protected handlers directly, so tests can send input without real window
        /// events. Clicks are one left click at form coordinates.
        /// </summary>
        class TestTable : Table {
            public void Key(Keys k) { OnKeyDown(new KeyEventArgs(k)); }
            public void ClickAt(int x, int y) { OnMouseClick(new MouseEventArgs(MouseButtons.Left, 1, x, y, 0)); }
        }
        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own empty folder.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "steadfast-" + Guid.NewGuid().ToString("N"));
        readonly string journey;
        public JourneyTests() {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            // The tests expect the form to load and save the journey at this path under
            // XDG_DATA_HOME.
            journey = Path.Combine(folder, "Veltarel", "Steadfast", "journey.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(journey));
        }
        /// <summary>
        /// File.Create replaces any earlier journey, so each Write fully sets the state the form
        /// will resume.
        /// </summary>
        void Write(Game g) { using (var f = File.Create(journey)) new XmlSerializer(typeof(Game)).Serialize(f, g); }
        /// <summary>
        /// Throws if the file is not a serialized Game, so calling it also checks that the form
        /// saved valid XML.
        /// </summary>
        Game Saved() { using (var f = File.OpenRead(journey)) return (Game)new XmlSerializer(typeof(Game)).Deserialize(f); }
        /// <summary>
        /// Joins rank and symbol in order, so two card sequences compare equal only if they hold
        /// the same cards in the same order.
        /// </summary>
        static string Cards(IEnumerable<Card> cards) { return string.Join(" ", cards.Select(c => c.Rank + c.Symbol)); }
        /// <summary>
        /// Closing the shown form saves the journey it holds.
        /// </summary>
        Game Reopened() { using (var t = new TestTable()) { t.Show(); t.Close(); } return Saved(); }

        [Fact] public void StartResumesTheSavedJourneyAndReplacesAnInvalidOne() {
            var hand = Game.New(true); Write(hand);
            var resumed = Reopened();
            Assert.Equal(Cards(hand.Room), Cards(resumed.Room)); Assert.Equal(Cards(hand.Deck), Cards(resumed.Deck)); Assert.True(resumed.Practice);
            // Moving one deck card into the room leaves a room of five, which must be replaced by
            // a fresh game of 4 room cards and 40 deck cards.
            var five = Game.New(false); five.Room.Add(five.Deck[0]); five.Deck.RemoveAt(0); Write(five);
            var fresh = Reopened();
            Assert.Equal(4, fresh.Room.Count); Assert.Equal(40, fresh.Deck.Count); Assert.Equal(0, fresh.Resolved);
            File.WriteAllText(journey, "not a journey");
            fresh = Reopened();
            // The counts are summed because a fresh game's split between room and deck may vary
            // here.
            Assert.Equal(44, fresh.Deck.Count + fresh.Room.Count); Assert.False(fresh.Practice);
        }

        [Fact] public void SelfTestWritesTheRuleChecks() {
            // rule-checks.txt is read from the test folder, so Main must run with it as the
            // current directory. The finally block restores it.
            var before = Environment.CurrentDirectory; Environment.CurrentDirectory = folder;
            // A failed rule check opens Main's modal error box, which would block the run.
            var main = new Thread(() => Table.Main(new[] { "--self-test" })) { IsBackground = true }; main.Start();
            // The thread is a background thread, so a blocked Main cannot keep the test process
            // alive after the 30-second Join fails.
            try { Assert.True(main.Join(TimeSpan.FromSeconds(30)), "Main is blocked"); } finally { Environment.CurrentDirectory = before; }
            Assert.Equal("All rule scenarios passed.", File.ReadAllText(Path.Combine(folder, "rule-checks.txt")));
        }

        [Fact] public void PracticeKeysFollowTheGuidedHints() {
            Write(Game.New(true)); var t = new TestTable();
            // A digit key and then Enter act on the guided hint. Each step is checked through the
            // saved file.
            t.Key(Keys.D2); t.Key(Keys.Enter);
            var g = Saved(); Assert.Equal(6, g.Gear); Assert.Contains("9♠", g.Message);
            t.Key(Keys.D1); t.Key(Keys.Enter);
            g = Saved(); Assert.Equal(17, g.Endurance); Assert.Equal(9, g.Limit); Assert.Contains("5♥", g.Message);
        }

        [Fact] public void ClicksSelectAndFaceATrialAndEscapeClearsTheSelection() {
            Write(Game.New(true)); var t = new TestTable();
            // The 9♠ in the first slot is clicked twice, so the "Face directly" click finds nothing
            // selected.
            t.ClickAt(355, 360); t.ClickAt(355, 360); t.ClickAt(955, 645);
            // After the cleared selection, selecting again and pressing Face gives endurance 11,
            // one resolved card, gear 0 and limit 14.
            t.ClickAt(355, 360); t.ClickAt(955, 645);
            var g = Saved(); Assert.Equal(11, g.Endurance); Assert.Equal(1, g.Resolved); Assert.Equal(0, g.Gear); Assert.Equal(14, g.Limit);
            // Escape drops the selection made by D1, so Enter finds nothing to act on and Resolved
            // stays at 1.
            t.Key(Keys.D1); t.Key(Keys.Escape); t.Key(Keys.Enter);
            Assert.Equal(1, Saved().Resolved);
        }

        [Fact] public void DetourButtonDrawsFourNewCardsOnlyOnce() {
            var hand = Game.New(true); Write(hand); var t = new TestTable();
            t.ClickAt(450, 660);
            // The room takes the deck's first four cards, and the old room goes under the deck: 40
            // cards, skip 36, the last four.
            var g = Saved(); Assert.Equal(2, g.Stage); Assert.Equal(Cards(hand.Deck.Take(4)), Cards(g.Room)); Assert.Equal(Cards(hand.Room), Cards(g.Deck.Skip(36)));
            t.ClickAt(450, 660);
            Assert.Equal(2, Saved().Stage);
        }

        [Fact] public void LastCardEndsTheJourneyAndTheRestartButtonBeginsANewOne() {
            // A room holding one card and no deck means the next play ends the journey.
            Write(new Game { Room = { new Card(3, 5) } }); var t = new TestTable();
            t.Key(Keys.D1); t.Key(Keys.Enter);
            var g = Saved(); Assert.True(g.Over && g.Won); Assert.Equal(25, g.Score);
            t.ClickAt(500, 680);
            g = Saved(); Assert.False(g.Over); Assert.Equal(4, g.Room.Count); Assert.Equal(40, g.Deck.Count);
        }

        [Fact] public void RulesForLimitsAndAnEmptyDeck() {
            var g = new Game { Room = { new Card(0, 9), new Card(1, 10) }, Gear = 6, Limit = 9 };
            // The refused play changes nothing: endurance, room size and limit keep their values.
            Assert.False(g.Play(1, true)); Assert.Equal(20, g.Endurance); Assert.Equal(2, g.Room.Count); Assert.Equal(9, g.Limit);
            g = new Game { Room = { new Card(0, 2), new Card(0, 3), new Card(0, 4), new Card(0, 5) } };
            Assert.False(g.Detour());
            // With an empty deck the room is not refilled: three plays leave one card at stage 1,
            // and the fourth wins.
            g.Play(0, false); g.Play(0, false); g.Play(0, false);
            Assert.Equal(1, g.Stage); Assert.Single(g.Room); Assert.False(g.Over);
            g.Play(0, false);
            Assert.Equal(1, g.Stage); Assert.True(g.Won);
        }
    }
}
