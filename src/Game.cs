/*
 * Models a solo card game over a 44-card deck. Card maps a suit and value to its role, labels and
 * art tile, and Game holds all run state and applies the rules. Game.New builds and shuffles the
 * deck, then deals the first four-card room through Fill. After that, Play and Detour are the only
 * moves, and each updates endurance, equipped gear, stage counters and the status message. Checks
 * replays fixed scenarios against these rules and throws on the first mismatch.
 */
namespace Steadfast {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Suits 0 and 1 are trials valued 2 to 14, suit 2 holds provisions and suit 3 restorations,
    /// both valued 2 to 10. The parameterless constructor lets XmlSerializer rebuild cards from a
    /// save.
    /// </summary>
    public class Card {
        public int Suit;
        public int Value;
        public Card() {}
        public Card(int s, int v) { Suit = s; Value = v; }
        public bool Trial { get { return Suit < 2; } }
        public string Symbol { get { return new[] { "♠", "♣", "♦", "♥" }[Suit]; } }
        /// <summary>
        /// Values 11 to 14 index J, Q, K, A, so 13 gives K. Values 2 to 10 print as digits.
        /// </summary>
        public string Rank { get { return Value >= 11 ? new[] { "J", "Q", "K", "A" }[Value - 11] : Value.ToString(); } }
        public string Name {
            get {
                // Each list is indexed by Value - 2. The trial lists cover 2 to 14 with 13 names,
                // and the provision and heart lists cover 2 to 10 with 9 names; a value outside
                // its suit's range throws.
                string[] spade = { "Dusty Road", "Rocky Path", "Steep Ascent", "Desert Heat", "Rising Waters", "Night Crossing", "Bitter Wind", "Dangerous Crossing", "Gathering Storm", "The Young Wanderer", "The Desert Matriarch", "The Elder's Passage", "The Mountain Pass" };
                string[] club = { "Heavy Burden", "A Long Detour", "Broken Shelter", "Dwindling Supplies", "Lost Bearings", "Weary Footsteps", "Hostile Welcome", "A Lonely Watch", "Roadside Opposition", "The Messenger's Trial", "The Widow's Journey", "The Patriarch's Burden", "The Besieged Road" };
                string[] provision = { "Walking Stick", "Water Flask", "Traveling Cloak", "Coiled Rope", "Traveler's Staff", "Sturdy Sandals", "Oil Lantern", "Traveler's Shield", "Pilgrim's Kit" };
                string[] heart = { "A Kind Word", "Quiet Rest", "Fresh Water", "Village Hospitality", "A Shared Meal", "Friendly Shelter", "Faithful Fellowship", "A Peaceful Haven", "A Sabbath Rest" };
                return Suit == 0 ? spade[Value - 2] : Suit == 1 ? club[Value - 2] : Suit == 2 ? provision[Value - 2] : heart[Value - 2];
            }
        }
        /// <summary>
        /// Picks the atlas cell drawn by the table's Art method, always 0 to 10. Hearts give 8 and
        /// provisions 9. Spade faces give 0 to 2 and club faces 4 to 6, so a club Q gives 4 + 12 -
        /// 11 = 5. Aces give 7 or 3, and numbered trials give 7 for spades or 10 for clubs.
        /// </summary>
        public int Tile {
            get {
                if (Suit == 3) return 8; if (Suit == 2) return 9;
                if (Value >= 11 && Value <= 13) return (Suit == 0 ? 0 : 4) + Value - 11;
                if (Value == 14) return Suit == 0 ? 7 : 3; return Suit == 0 ? 7 : 10;
            }
        }
    }

    public class Game {
        /// <summary>
        /// Cards are drawn from index 0 of Deck, and detoured cards are appended at its end. Room
        /// holds at most four face-up cards.
        /// </summary>
        public List<Card> Deck = new List<Card>(), Room = new List<Card>();
        /// <summary>
        /// Limit is the highest trial value the gear may assist, with 14 meaning any. Used counts
        /// cards resolved in the current stage. LastRest is nonzero only when an effective heart
        /// was the latest play, and it feeds the win bonus.
        /// </summary>
        public int Endurance = 20, Gear = 0, Limit = 14, Used = 0, Resolved = 0, Stage = 1, LastRest = 0;
        public bool RestUsed = false, LastDetour = false, Over = false, Won = false, Practice = false;
        public string Message = "Choose a card to inspect your options.";

        /// <summary>
        /// Adds 13 cards each for suits 0 and 1 and 9 each for suits 2 and 3, 44 in all. It then
        /// shuffles with Fisher-Yates, swapping each position with a random one at or below it.
        /// </summary>
        public static Game New(bool practice) {
            var g = new Game { Practice = practice };
            for (int s = 0; s < 4; s++) for (int v = 2; v <= (s < 2 ? 14 : 10); v++) g.Deck.Add(new Card(s, v));
            var r = new Random();
            for (int i = g.Deck.Count - 1; i > 0; i--) { int j = r.Next(i + 1); var t = g.Deck[i]; g.Deck[i] = g.Deck[j]; g.Deck[j] = t; }
            // Removes the four lesson cards from wherever the shuffle put them and places them on
            // top. The first room is then exactly 9♠, 6♦, 5♥, 4♣ in that order, and the deck still
            // holds 44 unique cards.
            if (practice) {
                Card[] lesson = { new Card(0, 9), new Card(2, 6), new Card(3, 5), new Card(1, 4) };
                foreach (var c in lesson) g.Deck.RemoveAll(x => x.Suit == c.Suit && x.Value == c.Value);
                g.Deck.InsertRange(0, lesson);
                g.Message = "Practice: select the 6♦ provision first and equip your staff.";
            }
            g.Fill(); return g;
        }

        /// <summary>
        /// Tops the room up to four from the front of the deck; once the deck runs out the room
        /// simply stays short.
        /// </summary>
        public void Fill() { while (Room.Count < 4 && Deck.Count > 0) { Room.Add(Deck[0]); Deck.RemoveAt(0); } }
        /// <summary>
        /// A trial may use gear only if its value is at or below Limit, so a trial equal to the
        /// limit still passes.
        /// </summary>
        public bool CanGear(Card c) { return c.Trial && Gear > 0 && c.Value <= Limit; }
        /// <summary>
        /// With gear 6, a 9 costs 3, while a 4 costs 0 rather than -2.
        /// </summary>
        public int Damage(Card c, bool gear) { return Math.Max(0, c.Value - (gear ? Gear : 0)); }
        /// <summary>
        /// Allowed only before any card of the stage is resolved, never twice in a row, and only
        /// with a full room and cards left to draw.
        /// </summary>
        public bool CanDetour { get { return !Over && Used == 0 && !LastDetour && Room.Count == 4 && Deck.Count > 0; } }

        public bool Detour() {
            if (!CanDetour) return false;
            // Sends the room to the bottom of the deck and draws a fresh four from the top. The
            // detour counts as a new stage, so the heart allowance resets too.
            Deck.AddRange(Room); Room.Clear(); LastDetour = true; Stage++; RestUsed = false; Fill();
            Message = "Detour taken. You must face this stage before taking another detour.";
            return true;
        }

        /// <summary>
        /// Returns false without changing anything for a finished game, a bad index, or gear that
        /// CanGear refuses, so callers can pass any choice through.
        /// </summary>
        public bool Play(int index, bool gear) {
            if (Over || index < 0 || index >= Room.Count) return false;
            var c = Room[index]; if (gear && !CanGear(c)) return false;
            // Cleared on every play so that only a heart resolved last can add a win bonus.
            LastRest = 0;
            if (c.Trial) {
                // Only an assisted trial lowers Limit to that trial's value; facing a trial
                // directly leaves the limit as it was.
                int cost = Damage(c, gear); Endurance -= cost; if (gear) Limit = c.Value;
                Message = c.Name + ": lost " + cost + " endurance.";
            } else if (c.Suit == 2) {
                // A new provision always replaces the old one, even when it is weaker, and it can
                // assist any trial again.
                Gear = c.Value; Limit = 14; Message = "Equipped " + c.Name + ". Previous provision replaced; trial limit reset to 14.";
            } else {
                // A heart played after the stage's restoration is spent still counts as resolved
                // but heals nothing. With endurance 17, a 5 heals only 3, yet LastRest records 5.
                if (RestUsed) Message = "A second restoration this stage is spent without restoring endurance.";
                else { int healed = Math.Min(c.Value, 20 - Endurance); Endurance += healed; LastRest = c.Value; Message = c.Name + ": restored " + healed + " endurance."; }
                RestUsed = true;
            }
            // Resolving any card clears LastDetour, which allows a detour in a later stage.
            Room.RemoveAt(index); Used++; Resolved++; LastDetour = false;
            // Defeat is checked before victory, so a final card that drops endurance to zero
            // loses.
            if (Endurance <= 0) { Over = true; Message = "Your traveler needs rest. This journey has ended; a new beginning awaits."; return true; }
            if (Deck.Count == 0 && Room.Count == 0) { Over = true; Won = true; Message = "Journey complete! You have carried hope to your destination."; return true; }
            // After three cards the fourth stays and three new ones are drawn. Once the deck is
            // empty no new stage starts, and Used keeps counting while the last cards are played
            // out.
            if (Used == 3 && Deck.Count > 0) { Used = 0; RestUsed = false; Stage++; Fill(); Message += " A new stage begins."; }
            return true;
        }

        /// <summary>
        /// On a win, the score is endurance plus the last heart's value when endurance is full, so
        /// a 5 heart at 20 scores 25. On a loss, every unresolved trial value is subtracted: 2 - 14
        /// = -12, and a remaining 5 brings it to -17.
        /// </summary>
        public int Score { get { return Won ? Endurance + (Endurance == 20 ? LastRest : 0) : Endurance - Deck.Concat(Room).Where(c => c.Trial).Sum(c => c.Value); } }
    }

    /// <summary>
    /// Fixture builds a game with only the given room and an empty deck, so stage rollover never
    /// draws new cards.
    /// </summary>
    public static class Checks {
        static void Check(bool ok, string name) { if (!ok) throw new Exception("Rule check failed: " + name); }
        static Game Fixture(params Card[] room) { return new Game { Room = room.ToList() }; }
        public static void Run() {
            var g = Game.New(false);
            Check(g.Deck.Count + g.Room.Count == 44, "44-card deck");
            Check(g.Deck.Concat(g.Room).Select(c => c.Suit + ":" + c.Value).Distinct().Count() == 44, "unique cards");
            // Gear 6 against 9♠ costs 3 and sets the limit to 9. The 4♣ then costs 0 and drops the
            // limit to 4, so 8♠ can no longer be assisted and costs its full 8.
            g = Fixture(new Card(0, 9), new Card(1, 4), new Card(0, 8)); g.Gear = 6;
            g.Play(0, true); Check(g.Endurance == 17 && g.Limit == 9, "damage and limit");
            g.Play(0, true); Check(g.Limit == 4 && !g.CanGear(g.Room[0]), "descending limit");
            g.Play(0, false); Check(g.Endurance == 9 && g.Limit == 4, "unassisted preserves limit");
            g = Fixture(new Card(0, 6), new Card(1, 6)); g.Gear = 6; g.Play(0, true); Check(g.CanGear(g.Room[0]), "equal values allowed");
            g = Fixture(new Card(3, 5), new Card(3, 10)); g.Endurance = 10; g.Play(0, false); g.Play(0, false); Check(g.Endurance == 15, "one restoration per stage");
            g = Fixture(new Card(2, 3), new Card(0, 14)); g.Gear = 9; g.Limit = 2; g.Play(0, false); Check(g.Gear == 3 && g.Limit == 14, "mandatory replacement");
            g = Game.New(false); Check(g.Detour() && !g.Detour(), "no consecutive detours"); g.Play(0, false); Check(!g.CanDetour, "no partial-stage detour");
            g = Fixture(new Card(3, 5)); g.Play(0, false); Check(g.Won && g.Score == 25, "final restoration bonus");
            g = Fixture(new Card(0, 14), new Card(1, 5)); g.Endurance = 2; g.Play(0, false); Check(g.Over && !g.Won && g.Score == -17, "defeat score");
            // Equipping 6♦, assisting 9♠ for a loss of 3, then healing 3 with 5♥ returns endurance
            // to 20. That ends stage 1 and leaves 4♣ as the carried card.
            g = Game.New(true); g.Play(1, false); g.Play(0, true); g.Play(0, false);
            Check(g.Endurance == 20 && g.Stage == 2 && g.Room[0].Value == 4 && !g.RestUsed, "practice and carry-over");
        }
    }
}
