/*
 * Hosts the game in a Windows Forms window drawn entirely in OnPaint, on a fixed 1200 by 800
 * layout scaled and centered to the client size. Mouse clicks are mapped back into that layout and
 * tested against the same rectangles the painter uses, and keys offer the same choices. Both
 * routes pass moves through Action, New and Detour into Game. The game is saved as XML after every
 * move and on close, and reloaded at start if it passes a few range checks. Main runs the rule
 * checks before opening the window.
 */
namespace Steadfast {
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Text;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    public class Table : Form {
        Game game;
        Image atlas, backdrop;
        Stream artStream, backdropStream;
        /// <summary>
        /// Each paint writes ox, oy and scale, and Clicked reads them, so a click maps correctly
        /// only onto the layout last drawn.
        /// </summary>
        float ox, oy;
        /// <summary>
        /// Index into game.Room of the highlighted card, or -1 when none. It is reset after each
        /// move because the old index could point at a different card.
        /// </summary>
        int selected = -1;
        float scale = 1;
        /// <summary>
        /// The saved journey lives under the per-user local application data folder; Save writes a
        /// .tmp file beside it.
        /// </summary>
        string save = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Veltarel", "Steadfast", "journey.xml");
        Color gold = Color.FromArgb(221, 186, 113), cream = Color.FromArgb(244, 232, 205), muted = Color.FromArgb(213, 206, 183);
        public Table() {
            Text = "Steadfast: A Pilgrim's Journey | Veltarel.com | v0.1.2 Alpha"; ClientSize = new Size(1200, 800); MinimumSize = new Size(980, 700);
            StartPosition = FormStartPosition.CenterScreen; DoubleBuffered = true; BackColor = Color.FromArgb(12, 26, 30); KeyPreview = true;
            // The streams stay open for the images' lifetime because a GDI+ image made from a
            // stream needs that stream until disposed. A missing resource leaves the image null,
            // and drawing falls back to a plain fill or skips the art.
            artStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("atlas.png"); if (artStream != null) atlas = Image.FromStream(artStream);
            backdropStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("background.png"); if (backdropStream != null) backdrop = Image.FromStream(backdropStream);
            // A missing, unreadable or rejected save starts a normal new journey.
            game = LoadJourney() ?? Game.New(false);
            // The journey is saved before the images and their streams are released.
            FormClosing += (sender, e) => { Save(); if (atlas != null) atlas.Dispose(); if (artStream != null) artStream.Dispose(); if (backdrop != null) backdrop.Dispose(); if (backdropStream != null) backdropStream.Dispose(); };
            MouseClick += Clicked; Resize += (sender, e) => Invalidate(); KeyDown += KeysPressed;
        }

        Game LoadJourney() {
            try {
                if (!File.Exists(save)) return null;
                using (var f = File.OpenRead(save)) {
                    var loaded = (Game)new XmlSerializer(typeof(Game)).Deserialize(f);
                    // Rejects a save whose lists are absent, whose room holds more than four
                    // cards, or whose endurance or gear lies outside the rules' ranges. Any
                    // exception while reading also yields null.
                    return loaded.Room != null && loaded.Deck != null && loaded.Room.Count <= 4 && loaded.Endurance <= 20 && loaded.Gear >= 0 && loaded.Gear <= 10 ? loaded : null;
                }
            } catch { return null; }
        }

        void Save() {
            try {
                Directory.CreateDirectory(Path.GetDirectoryName(save));
                // Writing to a temporary file first means a failure mid-write leaves the previous
                // save intact. The finished file then replaces the old one, or is moved into place
                // on the first save.
                var temporary = save + ".tmp";
                using (var f = File.Create(temporary)) {
                    new XmlSerializer(typeof(Game)).Serialize(f, game);
                }
                if (File.Exists(save)) File.Replace(temporary, save, null); else File.Move(temporary, save);
            } catch { game.Message = "Could not save progress. Keep this window open to finish your journey."; }
        }

        /// <summary>
        /// Font sizes are in pixels of the 1200 by 800 layout, so text scales with the paint
        /// transform. A font and brush are created and disposed on every call.
        /// </summary>
        void TextAt(Graphics g, string text, float x, float y, float w, float h, float size, Color color, bool bold = false) {
            using (var f = new Font("Segoe UI", size, bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel)) using (var b = new SolidBrush(color)) g.DrawString(text, f, b, new RectangleF(x, y, w, h));
        }
        void Panel(Graphics g, float x, float y, float w, float h, Color color) { using (var b = new SolidBrush(color)) g.FillRectangle(b, x, y, w, h); }
        /// <summary>
        /// Reads the atlas as a 4 by 3 grid, so tile 9 is column 1, row 2. The source rectangle
        /// trims 3.5% from each side of the cell and 6% from its top and bottom.
        /// </summary>
        void Art(Graphics g, int tile, RectangleF box) {
            if (atlas == null) return; float w = atlas.Width / 4f, h = atlas.Height / 3f;
            g.DrawImage(atlas, box, new RectangleF((tile % 4) * w + w * 0.035f, (tile / 4) * h + h * 0.06f, w * 0.93f, h * 0.88f), GraphicsUnit.Pixel);
        }
        void Button(Graphics g, string text, RectangleF rect, bool enabled = true) {
            Panel(g, rect.X, rect.Y, rect.Width, rect.Height, enabled ? Color.FromArgb(72, 66, 42) : Color.FromArgb(40, 39, 30));
            using (var p = new Pen(enabled ? gold : Color.FromArgb(63, 78, 80))) g.DrawRectangle(p, rect.X, rect.Y, rect.Width, rect.Height);
            TextAt(g, text, rect.X + 12, rect.Y + 11, rect.Width - 18, rect.Height - 10, 17, enabled ? cream : muted, true);
        }
        /// <summary>
        /// Card slot i starts at x = 250 + 230i, leaving a 20-unit gap between cards. Clicked uses
        /// the same boxes to test clicks.
        /// </summary>
        RectangleF CardBox(int i) { return new RectangleF(250 + i * 230, 205, 210, 310); }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e); var g = e.Graphics;
            // Keeps the layout's 3:2 shape. A 1600 by 800 client gives scale 1, ox = 200 and oy =
            // 0, leaving empty bars at the sides.
            scale = Math.Min(ClientSize.Width / 1200f, ClientSize.Height / 800f); ox = (ClientSize.Width - 1200 * scale) / 2; oy = (ClientSize.Height - 800 * scale) / 2;
            g.TranslateTransform(ox, oy); g.ScaleTransform(scale, scale); g.SmoothingMode = SmoothingMode.AntiAlias; g.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
            if (backdrop != null) g.DrawImage(backdrop, new Rectangle(0, 0, 1200, 800)); else g.Clear(Color.FromArgb(38, 31, 23));
            Panel(g, 0, 0, 1200, 800, Color.FromArgb(45, 13, 17, 15));
            using (var gradient = new LinearGradientBrush(new Rectangle(0, 0, 1200, 132), Color.FromArgb(225, 20, 21, 17), Color.FromArgb(125, 20, 21, 17), 90f)) g.FillRectangle(gradient, 0, 0, 1200, 132);
            Panel(g, 240, 522, 930, 35, Color.FromArgb(220, 28, 28, 21));
            Panel(g, 405, 568, 765, 140, Color.FromArgb(224, 30, 29, 22));
            Panel(g, 20, 716, 1160, 56, Color.FromArgb(225, 25, 26, 20)); Panel(g, 0, 775, 1200, 25, Color.FromArgb(235, 20, 23, 19));
            TextAt(g, "S T E A D F A S T", 30, 20, 620, 52, 39, gold, true); TextAt(g, "A PILGRIM'S JOURNEY", 33, 74, 560, 26, 17, cream);
            TextAt(g, "Created by Jonas Whitfield", 33, 103, 600, 25, 16, gold);
            TextAt(g, "VELTAREL.COM  /  SOLO CARD ADVENTURE", 760, 30, 415, 25, 15, muted);
            // Clicked repeats these button rectangles, so moving a button here needs the same
            // change there.
            Button(g, "New Journey", new RectangleF(720, 70, 145, 46)); Button(g, "Practice", new RectangleF(880, 70, 120, 46)); Button(g, "How to Play", new RectangleF(1015, 70, 155, 46));
            Panel(g, 30, 134, 1140, 48, Color.FromArgb(235, 46, 43, 30));
            // Endurance can fall below zero on a lost journey, so the display clamps it at zero.
            TextAt(g, "ENDURANCE  " + Math.Max(0, game.Endurance) + " / 20", 45, 145, 280, 32, 21, cream, true);
            TextAt(g, "STAGE " + game.Stage + "     •     " + game.Resolved + " / 44 RESOLVED", 370, 149, 475, 26, 17, muted);
            TextAt(g, game.Practice ? "GUIDED PRACTICE" : "CARRY HOPE. WALK WISELY.", 875, 149, 290, 26, 15, gold);
            Panel(g, 30, 200, 190, 315, Color.FromArgb(17, 35, 42));
            // Draws a region from the atlas's bottom-right area as the deck picture, cut by
            // fractions of the whole image rather than by a Tile cell.
            if (atlas != null) g.DrawImage(atlas, new RectangleF(35, 205, 180, 192), new RectangleF(atlas.Width * .75f, atlas.Height * .645f, atlas.Width * .25f, atlas.Height * .355f), GraphicsUnit.Pixel);
            using (var p = new Pen(gold)) g.DrawRectangle(p, 30, 200, 190, 315);
            TextAt(g, "Veltarel.com", 43, 408, 173, 30, 19, gold, true);
            TextAt(g, "THE JOURNEY", 44, 453, 180, 26, 17, gold, true); TextAt(g, game.Deck.Count + " cards ahead", 44, 483, 180, 28, 18, cream);
            for (int i = 0; i < game.Room.Count; i++) {
                var c = game.Room[i]; var a = CardBox(i); Color header = c.Suit == 3 ? Color.FromArgb(126, 42, 49) : c.Suit == 2 ? Color.FromArgb(132, 94, 37) : Color.FromArgb(35, 64, 70);
                Panel(g, a.X, a.Y, a.Width, a.Height, cream); Art(g, c.Tile, new RectangleF(a.X + 6, a.Y + 45, a.Width - 12, 171));
                Panel(g, a.X, a.Y, a.Width, 43, header); TextAt(g, c.Rank + " " + c.Symbol, a.X + 10, a.Y + 4, 190, 40, 28, Color.White, true);
                TextAt(g, c.Name, a.X + 10, a.Y + 223, 190, 51, 19, Color.FromArgb(29, 47, 48), true);
                TextAt(g, c.Trial ? "TRIAL  •  " + c.Value : (c.Suit == 3 ? "RESTORATION  •  +" + c.Value : "PROVISION  •  " + c.Value), a.X + 10, a.Y + 282, 190, 25, 14, header, true);
                using (var p = new Pen(selected == i ? gold : Color.FromArgb(106, 109, 92), selected == i ? 4 : 1)) g.DrawRectangle(p, a.X, a.Y, a.Width, a.Height);
            }
            TextAt(g, game.Over ? "JOURNEY ENDED" : (game.RestUsed ? "Restoration used this stage. Another heart gives no recovery." : "Resolve three cards. One carries forward. One restoration per stage."), 250, 527, 920, 31, 17, muted);
            Panel(g, 30, 568, 360, 135, Color.FromArgb(235, 43, 40, 29)); TextAt(g, "EQUIPPED PROVISION", 45, 579, 335, 30, 16, gold, true);
            TextAt(g, game.Gear > 0 ? "Protection: " + game.Gear + " endurance" : "No provision equipped", 45, 611, 330, 32, 23, cream, true);
            TextAt(g, game.Gear > 0 ? "Can assist with trials rated " + game.Limit + " or lower." : "Face trials at their full value.", 45, 654, 330, 44, 16, muted);
            // The lower panel has three modes: the end-of-journey summary, the choices for the
            // selected card, or the detour offer when nothing is selected. The selected index is
            // range-checked because the room can shrink near the end.
            if (game.Over) {
                TextAt(g, game.Won ? "YOUR JOURNEY IS COMPLETE" : "REST. RECOVER. BEGIN AGAIN.", 417, 574, 745, 35, 25, gold, true);
                TextAt(g, "Score: " + game.Score + (game.Practice ? "  •  Practice journey" : ""), 417, 618, 600, 30, 21, cream);
                Button(g, "Begin a New Journey", new RectangleF(417, 658, 255, 45));
            } else if (selected >= 0 && selected < game.Room.Count) {
                var c = game.Room[selected]; TextAt(g, c.Name, 415, 573, 735, 35, 23, gold, true);
                if (c.Trial) {
                    // This button is drawn disabled when CanGear refuses, but it can still be
                    // clicked; Play then rejects the move and nothing changes.
                    Button(g, "Use provision: lose " + game.Damage(c, true), new RectangleF(417, 621, 335, 48), game.CanGear(c));
                    Button(g, "Face directly: lose " + c.Value, new RectangleF(770, 621, 370, 48));
                    TextAt(g, game.CanGear(c) ? "Using it sets your next trial limit to " + c.Value + "." : "Provision unavailable: no equipment or this trial exceeds its limit.", 417, 677, 720, 26, 15, muted);
                } else Button(g, c.Suit == 2 ? "Equip provision (replaces current)" : (game.RestUsed ? "Spend card (no recovery)" : "Receive rest: recover " + Math.Min(c.Value, 20 - game.Endurance)), new RectangleF(417, 621, 600, 48));
            } else {
                TextAt(g, "Select a card to see your choices.", 417, 586, 730, 35, 24, cream);
                Button(g, "Take a Detour", new RectangleF(417, 644, 235, 47), game.CanDetour);
                TextAt(g, game.LastDetour ? "You must face this stage." : (game.Used > 0 ? "This stage is already underway." : "Detours return all four cards to the deck."), 675, 650, 475, 50, 17, muted);
            }
            TextAt(g, game.Message, 32, 723, 1135, 50, 19, cream);
            TextAt(g, "1–4 Select   •   Enter Use / Equip   •   B Face Directly   •   Esc Deselect   •   H Help", 32, 780, 1120, 20, 13, muted);
        }
        /// <summary>
        /// Asks for confirmation only while a journey is still running. The fresh game is saved at
        /// once so a restart can't restore the replaced one.
        /// </summary>
        void New(bool practice) { if (!game.Over && MessageBox.Show(this, "Replace this journey with a " + (practice ? "practice" : "new") + " journey?", "Start again", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return; game = Game.New(practice); selected = -1; Save(); Invalidate(); }
        void Action(bool gear) {
            if (selected < 0) return;
            // During stage 1 of practice, hints overwrite Play's message after the first and
            // second cards, matching the lesson cards placed on top of the deck.
            if (game.Play(selected, gear)) { selected = -1; if (game.Practice && !game.Over && game.Stage == 1) { if (game.Used == 1) game.Message = "Now select the 9♠ crossing and use your provision: lose only 3 endurance."; if (game.Used == 2) game.Message = "Now select the 5♥ hospitality card to recover endurance."; } Save(); Invalidate(); }
        }
        void Clicked(object sender, MouseEventArgs e) {
            // Undoes the paint transform, turning window pixels into layout coordinates.
            var p = new PointF((e.X - ox) / scale, (e.Y - oy) / scale);
            // The header buttons work in every state, including after the journey ends.
            if (new RectangleF(720, 70, 145, 46).Contains(p)) { New(false); return; }
            if (new RectangleF(880, 70, 120, 46).Contains(p)) { New(true); return; }
            if (new RectangleF(1015, 70, 155, 46).Contains(p)) { Help(); return; }
            if (game.Over) { if (new RectangleF(417, 658, 255, 45).Contains(p)) New(false); return; }
            // Clicking the already selected card deselects it.
            for (int i = 0; i < game.Room.Count; i++) { if (CardBox(i).Contains(p)) { selected = selected == i ? -1 : i; Invalidate(); return; } }
            // With no selection, the only remaining target is the detour button, and Detour itself
            // refuses when CanDetour is false.
            if (selected < 0) { if (new RectangleF(417, 644, 235, 47).Contains(p) && game.Detour()) { Save(); Invalidate(); } return; }
            var c = game.Room[selected];
            // The primary button is 335 wide for trials and 600 otherwise, matching OnPaint. For a
            // trial it means use the provision; for other cards it resolves them plainly.
            if (new RectangleF(417, 621, c.Trial ? 335 : 600, 48).Contains(p)) Action(c.Trial);
            else if (c.Trial && new RectangleF(770, 621, 370, 48).Contains(p)) Action(false);
        }
        void KeysPressed(object sender, KeyEventArgs e) {
            if (e.KeyCode == Keys.H) { Help(); return; }
            if (e.KeyCode == Keys.Escape) { selected = -1; Invalidate(); return; }
            // Digit keys 1 to 4 become indices 0 to 3; any other key gives a number the range
            // check rejects.
            if (game.Over) return; int n = e.KeyCode - Keys.D1;
            if (n >= 0 && n < game.Room.Count) { selected = n; Invalidate(); }
            // Enter takes the selected card's primary action, and B faces a trial directly.
            if (e.KeyCode == Keys.Enter && selected >= 0) Action(game.Room[selected].Trial);
            if (e.KeyCode == Keys.B && selected >= 0 && game.Room[selected].Trial) Action(false);
        }
        /// <summary>
        /// Opened by the header button and the H key, even after the journey has ended.
        /// </summary>
        void Help() { MessageBox.Show(this, "Your goal: resolve all 44 cards before endurance reaches zero.\n\nEach stage shows four cards. Resolve three in any order; the fourth stays as three new cards arrive. At the end of the deck, resolve every remaining card.\n\nSPADES / CLUBS — Trials. Face directly to lose the full value, or use an eligible provision to lose only max(0, trial minus provision). J=11, Q=12, K=13, A=14.\n\nDIAMONDS — Provisions. Selecting Equip replaces your current provision, even with a weaker one. New equipment can face any trial. After use, it can face only trials equal to or below the last trial it assisted with. Facing directly does not change that limit.\n\nHEARTS — Restoration. Recover the card value up to 20. Only one heart works per stage; additional hearts are discarded without recovery.\n\nDETOUR — Before selecting any card, move all four to the bottom. You cannot take consecutive detours. Detours are disabled once the deck is empty.\n\nEndurance measures weariness, not salvation. Face-card people illustrate the traveler in a trial, not an enemy to attack.\n\nVictory score: remaining endurance. At 20 endurance, a final effective heart adds its value as a bonus. Defeat: remaining endurance minus unresolved trial values.\n\nProgress saves automatically on this PC. Practice starts with a guided hand, then continues into a full journey.\n\nChristian adaptation created by Jonas Whitfield | Veltarel.com.\n\nOriginal Scoundrel game: Zach Gage and Kurt Bieg (2011). Independent themed adaptation; no affiliation implied.", "How to Play — Steadfast", MessageBoxButtons.OK, MessageBoxIcon.Information); }
        /// <summary>
        /// Windows Forms needs the single-threaded apartment. The rule checks run on every start,
        /// and any failed check or startup exception is shown in a message box and sets exit code
        /// 1.
        /// </summary>
        [STAThread] public static void Main(string[] args) {
            try {
                Checks.Run();
                // Once the checks pass, the self-test flag writes a marker file to the working
                // directory and exits without showing a window.
                if (args.Length > 0 && args[0] == "--self-test") { File.WriteAllText("rule-checks.txt", "All rule scenarios passed."); return; }
                Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false); Application.Run(new Table());
            } catch (Exception ex) { MessageBox.Show(ex.ToString(), "Steadfast startup error"); Environment.ExitCode = 1; }
        }
    }
}
