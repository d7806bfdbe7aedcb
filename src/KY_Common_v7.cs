/*
 * Builds a shared WinForms window shell and a file-wiping tool on top of it. KyForm lays out a
 * header with logo and buttons, a two-colour stripe, a Body panel for subclasses and a status
 * footer, and opens KyAbout from the logo, a header button or F1. When started with a
 * --kyshot=path argument, it prepares sample content, captures its own window or a child form to a
 * PNG, and exits. Ky holds the colours, fonts, images and small helpers that the forms share:
 * buttons, grid styling, byte sizes, message boxes and opening links. MainForm collects files in a
 * list that mirrors its grid row for row and previews the bytes to write. After a checkbox and a
 * final Yes/No, it wipes each file on a worker thread by overwriting, renaming and deleting it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ObleRio
{
    /// <summary>
    /// ObleRio brend səltənəti və ümumi pəncərə — bütün pulsuz alətlərdə eynidir.
    /// </summary>
    public class KyForm : Form
    {
        /// <summary>
        /// Fill-docked content area for subclasses; it gets whatever space is left after the
        /// header, stripe and footer are docked.
        /// </summary>
        protected readonly Panel Body;
        /// <summary>
        /// Right-docked, auto-sizing row in the header that already holds the about button;
        /// subclasses can add their own buttons beside it.
        /// </summary>
        protected readonly FlowLayoutPanel HeaderButtons;
        /// <summary>
        /// Footer label behind the Status property.
        /// </summary>
        readonly Label _status;
        /// <summary>
        /// Kept so every about dialog, including the one opened in screenshot mode, shows the same
        /// texts this form was built with.
        /// </summary>
        readonly string _title, _subtitle, _aboutText;

        public KyForm(string title, string subtitle, string aboutText)
        {
            _title = title; _subtitle = subtitle; _aboutText = aboutText;
            Text = title + " – ObleRio";
            Icon = Ky.AppIcon;
            Font = Ky.UiFont;
            BackColor = Ky.Back;
            AutoScaleMode = AutoScaleMode.Dpi;
            StartPosition = FormStartPosition.CenterScreen;
            MinimumSize = new Size(900, 600);
            Size = new Size(1200, 780);

            // Header children use absolute locations, except HeaderButtons which docks right; the
            // logo at x 14 and the titles at x 70 to 72 leave room for the 48-pixel mark.
            var header = new Panel { Dock = DockStyle.Top, Height = 68, BackColor = Color.White };
            var logo = new PictureBox { Image = Ky.Mark, SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(48, 48), Location = new Point(14, 10), Cursor = Cursors.Hand };
            logo.Click += (s, e) => ShowAbout();
            var h1 = new Label { Text = title, Font = Ky.TitleFont, ForeColor = Ky.Dark, AutoSize = true, Location = new Point(70, 9) };
            var h2 = new Label { Text = subtitle, Font = Ky.SubFont, ForeColor = Ky.Gray, AutoSize = true, Location = new Point(72, 40) };
            HeaderButtons = new FlowLayoutPanel
            {
                Dock = DockStyle.Right, AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false,
                Padding = new Padding(0, 18, 12, 0), BackColor = Color.White
            };
            // The header about button, the logo click and F1 below all lead to ShowAbout.
            HeaderButtons.Controls.Add(Ky.Btn("ObleRio haqqında", false, (s, e) => ShowAbout()));
            header.Controls.AddRange(new Control[] { HeaderButtons, logo, h1, h2 });

            var stripe = new Panel { Dock = DockStyle.Top, Height = 4 };
            stripe.Paint += (s, e) =>
            {
                // Red takes 62 percent of the width in integer math and yellow the rest: a
                // 1000-pixel strip gives 620 red and 380 yellow.
                int w = stripe.Width * 62 / 100;
                using (var red = new SolidBrush(Ky.Red)) e.Graphics.FillRectangle(red, 0, 0, w, 4);
                using (var yellow = new SolidBrush(Ky.Yellow)) e.Graphics.FillRectangle(yellow, w, 0, stripe.Width - w, 4);
            };
            // The split depends on the width, so a resize must repaint the whole strip, not only
            // the newly exposed part.
            stripe.Resize += (s, e) => stripe.Invalidate();

            var foot = new Panel { Dock = DockStyle.Bottom, Height = 28, BackColor = Ky.Dark };
            _status = new Label { Dock = DockStyle.Fill, ForeColor = Color.White, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(10, 0, 0, 0), Text = "Hazırdır" };
            var siteLink = new LinkLabel
            {
                Dock = DockStyle.Right, AutoSize = true,
                TextAlign = ContentAlignment.MiddleRight, Padding = new Padding(0, 6, 10, 0),
                Text = "ObleRio · 1C proqramlaşdırma və təhsil mərkəzi · oblerio.az",
                LinkColor = Ky.Yellow, ActiveLinkColor = Color.White, LinkBehavior = LinkBehavior.HoverUnderline
            };
            // Only the trailing domain text is clickable: the link area starts that many
            // characters before the end of the label text.
            siteLink.LinkArea = new LinkArea(siteLink.Text.Length - "oblerio.az".Length, "oblerio.az".Length);
            siteLink.LinkClicked += (s, e) => Ky.OpenUrl("https://oblerio.az");
            // siteLink is added after _status, so the right-docked link is laid out first and the
            // fill label takes the rest.
            foot.Controls.Add(_status); foot.Controls.Add(siteLink);

            Body = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12), BackColor = Ky.Back };
            // Docking runs from the last added control backwards, so the footer takes the bottom
            // first, then the header and stripe stack at the top, and Body, added first, fills
            // what remains; reordering these adds changes the layout.
            Controls.Add(Body);
            Controls.Add(stripe);
            Controls.Add(header);
            Controls.Add(foot);

            // KeyPreview lets the form see F1 before the focused child does; Handled stops the key
            // going further.
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.F1) { ShowAbout(); e.Handled = true; } };

            // Skrinşot rejimi: --kyshot=fayl.png
            string shot = Environment.GetCommandLineArgs().FirstOrDefault(a => a.StartsWith("--kyshot="));
            if (shot != null)
            {
                // With --kyabout the capture shows the about dialog instead of the form.
                bool about = Environment.GetCommandLineArgs().Contains("--kyabout");
                Shown += async (s, e) =>
                {
                    // The delays give layout, painting and any sample loading time to settle
                    // before and after PrepareShotAsync.
                    await Task.Delay(1500);
                    try { await PrepareShotAsync(); } catch { /* nümunə tapılmadı — cari vəziyyətdə çəkirik */ }
                    await Task.Delay(1500);
                    // ShotTarget, if a subclass set it (for example through ShowCentered), is
                    // captured instead of this form.
                    Form target = ShotTarget ?? this;
                    if (about)
                    {
                        // Shown modelessly and owned by this form, so the handler keeps running,
                        // captures it and still reaches Application.Exit.
                        var ab = new KyAbout(_title, _subtitle, _aboutText) { StartPosition = FormStartPosition.CenterParent };
                        ab.Show(this);
                        target = ab;
                        await Task.Delay(800);
                    }
                    target.TopMost = true;          // əks halda skrinşota əsas pəncərə düşür
                    target.Activate();
                    // Refresh forces a synchronous repaint so the screen holds current pixels
                    // before the copy.
                    target.Refresh();
                    await Task.Delay(600);
                    // Yalnız bu alətin pəncərəsi (kölgə daxil), digərləri deyil
                    Rectangle win = target.Bounds;
                    // When the DWM query succeeds (returns 0), its rectangle replaces Bounds; on
                    // any other result the form's Bounds are used as they are.
                    if (DwmGetWindowAttribute(target.Handle, 9, out RECT r, Marshal.SizeOf(typeof(RECT))) == 0)
                        win = Rectangle.FromLTRB(r.L, r.T, r.R, r.B);
                    // CopyFromScreen reads whatever is visible on screen in that rectangle, which
                    // is why the target was made topmost first.
                    using (var bmp = new Bitmap(win.Width, win.Height))
                    {
                        using (var g = Graphics.FromImage(bmp))
                            g.CopyFromScreen(win.Location, Point.Empty, win.Size);
                        // Substring(9) drops the nine-character --kyshot= prefix, so
                        // --kyshot=out.png saves to out.png relative to the working directory.
                        bmp.Save(shot.Substring(9), System.Drawing.Imaging.ImageFormat.Png);
                    }
                    // Ends the message loop once the image is written.
                    Application.Exit();
                };
            }
        }

        /// <summary>Skrinşot üçün — formada real nümunə göstər.</summary>
        protected virtual void PrepareShot() { }
        /// <summary>
        /// Subclasses override either method: the default async version calls the synchronous
        /// PrepareShot and returns a finished task, and the Shown handler awaits it and swallows
        /// any exception.
        /// </summary>
        protected virtual Task PrepareShotAsync() { PrepareShot(); return Task.CompletedTask; }

        /// <summary>Skrinşot: çəkiləcək forma (boşdursa əsas pəncərə).</summary>
        protected Form ShotTarget;

        /// <summary>
        /// Shows f without blocking, owned by this form, and centres it on the form after showing,
        /// when its size is final; f also becomes the screenshot target.
        /// </summary>
        protected void ShowCentered(Form f)
        {
            f.StartPosition = FormStartPosition.Manual;
            f.Show(this);
            f.Location = new Point(Left + (Width - f.Width) / 2, Top + (Height - f.Height) / 2);
            ShotTarget = f;
        }

        /// <summary>
        /// Setting Status repaints the label at once, so the text appears even if the UI thread
        /// stays busy right after.
        /// </summary>
        public string Status { get => _status.Text; set { _status.Text = value; _status.Refresh(); } }

        /// <summary>
        /// Modal; the dialog is disposed when it closes.
        /// </summary>
        public void ShowAbout()
        {
            using (var a = new KyAbout(_title, _subtitle, _aboutText))
                a.ShowDialog(this);
        }

        /// <summary>
        /// Native DWM query used only by the screenshot capture; it fills RECT with the window
        /// edges in screen coordinates.
        /// </summary>
        [DllImport("dwmapi.dll")]
        static extern int DwmGetWindowAttribute(IntPtr hwnd, int attr, out RECT rect, int size);
        /// <summary>
        /// Sequential layout of four ints matches the native RECT: left, top, right, bottom.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct RECT { public int L, T, R, B; }
    }

    /// <summary>
    /// Fixed, non-resizable about dialog whose size comes entirely from its auto-sizing content.
    /// </summary>
    public class KyAbout : Form
    {
        public KyAbout(string app, string subtitle, string aboutApp)
        {
            // Label factory: MaximumSize with height 0 caps only the width, so AutoSize wraps long
            // text at w pixels and grows in height.
            Label L(string t, Font f, Color c, int w, Padding m) =>
                new Label { Text = t, Font = f, ForeColor = c, AutoSize = true, MaximumSize = new Size(w, 0), Margin = m };

            Text = "ObleRio haqqında";
            Icon = Ky.AppIcon;
            Font = Ky.UiFont;
            BackColor = Color.White;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoScaleMode = AutoScaleMode.Dpi;
            // With AutoSize and GrowAndShrink, the dialog takes the size of the panel plus its
            // 20-pixel padding.
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Padding = new Padding(20);
            var panel = new TableLayoutPanel
            {
                ColumnCount = 1, AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Location = new Point(20, 20)
            };
            // Two columns: the 200-pixel logo on the left and a text column on the right, whose
            // labels wrap at 424 pixels.
            var header = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Margin = new Padding(0) };
            var pb = new PictureBox
            {
                Image = Ky.Logo, SizeMode = PictureBoxSizeMode.Zoom,
                Size = new Size(200, 200), Margin = new Padding(0, 0, 16, 0)
            };
            var right = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown, AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Margin = new Padding(0)
            };
            right.Controls.Add(L(app, Ky.TitleFont, Ky.Dark, 424, new Padding(0, 4, 0, 2)));
            right.Controls.Add(L("Versiya " + Ky.Version + " · pulsuz tətbiq", Ky.SubFont, Ky.Gray, 424, new Padding(2, 0, 0, 10)));
            right.Controls.Add(L(aboutApp, Ky.UiFont, Ky.Dark, 424, new Padding(2, 0, 0, 0)));
            header.Controls.Add(pb, 0, 0);
            header.Controls.Add(right, 1, 0);
            panel.Controls.Add(header);

            // The 640-pixel width matches the wrap width of the labels below and sets the panel's
            // width.
            var sep = new Panel { Size = new Size(640, 3), Margin = new Padding(0, 14, 0, 10) };
            sep.Paint += (s, e) =>
            {
                // Same 62/38 red-yellow split as the form's stripe, 3 pixels high.
                using (var red = new SolidBrush(Ky.Red)) e.Graphics.FillRectangle(red, 0, 0, sep.Width * 62 / 100, 3);
                using (var yellow = new SolidBrush(Ky.Yellow)) e.Graphics.FillRectangle(yellow, sep.Width * 62 / 100, 0, sep.Width, 3);
            };
            panel.Controls.Add(sep);
            panel.Controls.Add(L("ObleRio – 1C proqramlaşdırma və təhsil mərkəzi", Ky.UiBold, Ky.Red, 640, new Padding(0, 0, 0, 6)));
            panel.Controls.Add(L("ObleRio Bakıda fəaliyyət göstərən komandadır: 1C proqramlaşdırma, sistem inteqrasiyası, n8n əsaslı biznes avtomatlaşdırması və 1C təlimləri (fərdi və korporativ kurslar) üzrə xidmət göstərir.",
                Ky.UiFont, Ky.Dark, 640, new Padding(0, 0, 0, 8)));
            panel.Controls.Add(L("oblerio.az saytında pulsuz 1C emalları, onlayn alətlər (əmək haqqı, kredit, ƏDV kalkulyatorları, QR Studio), 1C xətaları kataloqu, kurs proqramı və məqalələr var. Bu tətbiq ObleRio tərəfindən pulsuz paylanır.",
                Ky.UiFont, Ky.Dark, 640, new Padding(0, 0, 0, 8)));
            panel.Controls.Add(L("Sayt: oblerio.az   ·   Telefon: +994 12 555 01 23", Ky.UiFont, Ky.Gray, 640, new Padding(0, 0, 0, 12)));

            // RightToLeft puts the first added button, Close, at the right edge.
            var btns = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Size = new Size(640, 40), Margin = new Padding(0) };
            var close = Ky.Btn("Bağla", false, (s, e) => Close());
            var site = Ky.Btn("oblerio.az saytına keç", true, (s, e) => Ky.OpenUrl("https://oblerio.az"));
            btns.Controls.Add(close); btns.Controls.Add(site);
            panel.Controls.Add(btns);

            // Enter and Esc both close the dialog.
            AcceptButton = close; CancelButton = close;
            Controls.Add(panel);
        }
    }

    /// <summary>
    /// ObleRio alətlərinin ümumi köməkçiləri: başlatma, brend rəngləri və şriftləri, düymələr, mesajlar.
    /// </summary>
    public static class Ky
    {
        /// <summary>
        /// Visual styles and text rendering are set before create runs, because the text-rendering
        /// default must be set before any window exists; Run returns when the created form closes.
        /// </summary>
        public static void Run(Func<Form> create)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(create());
        }

        /// <summary>
        /// Shared brand colours. Back also fills the blank images below, and static initializers
        /// run in text order, so Back must stay declared above them.
        /// </summary>
        public static readonly Color Back = Color.FromArgb(244, 245, 247);
        public static readonly Color Dark = Color.FromArgb(33, 37, 41);
        public static readonly Color Gray = Color.FromArgb(108, 117, 125);
        public static readonly Color Red = Color.FromArgb(200, 16, 46);
        public static readonly Color Yellow = Color.FromArgb(255, 193, 7);
        public static readonly Color Green = Color.FromArgb(25, 135, 84);

        /// <summary>
        /// Shared font instances used by every form; they live for the whole process and are not
        /// disposed here.
        /// </summary>
        public static readonly Font UiFont = new Font("Segoe UI", 10f);
        public static readonly Font UiBold = new Font("Segoe UI", 10f, FontStyle.Bold);
        public static readonly Font TitleFont = new Font("Segoe UI", 18f, FontStyle.Bold);
        public static readonly Font SubFont = new Font("Segoe UI", 10f);

        // The brand art is not in the sources, so the icon, mark and logo are blank placeholders.
        public static readonly Image Mark = Blank(48);
        public static readonly Image Logo = Blank(200);
        public static readonly Icon AppIcon = Icon.FromHandle(Blank(32).GetHicon());

        /// <summary>
        /// Square bitmap of side size filled with Back; sizes 48, 200 and 32 give the mark, the
        /// logo and the icon.
        /// </summary>
        static Bitmap Blank(int size)
        {
            var bmp = new Bitmap(size, size);
            using (var g = Graphics.FromImage(bmp)) g.Clear(Back);
            return bmp;
        }

        /// <summary>
        /// ToString(3) keeps major.minor.build and drops the revision part.
        /// </summary>
        public static string Version => typeof(Ky).Assembly.GetName().Version.ToString(3);

        /// <summary>
        /// True when any command-line argument starts with the screenshot prefix, the same test
        /// KyForm uses; Sil checks it to skip real deletion.
        /// </summary>
        public static bool ShotMode => Environment.GetCommandLineArgs().Any(a => a.StartsWith("--kyshot="));

        /// <summary>
        /// Primary buttons are red with white text, others white with dark text and a gray flat
        /// border; click is attached before the button is returned.
        /// </summary>
        public static Button Btn(string text, bool primary, EventHandler click)
        {
            var b = new Button
            {
                Text = text, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Padding = new Padding(8, 2, 8, 2), FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand,
                BackColor = primary ? Red : Color.White, ForeColor = primary ? Color.White : Dark
            };
            b.FlatAppearance.BorderColor = primary ? Red : Gray;
            b.Click += click;
            return b;
        }

        public static void StyleGrid(DataGridView g)
        {
            g.BackgroundColor = Color.White;
            g.BorderStyle = BorderStyle.None;
            g.RowHeadersVisible = false;
            g.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            g.AllowUserToResizeRows = false;
            // Header visual styles must be off, or the dark header colours set below are ignored.
            g.EnableHeadersVisualStyles = false;
            g.ColumnHeadersDefaultCellStyle.BackColor = Dark;
            g.ColumnHeadersDefaultCellStyle.ForeColor = Color.White;
            g.ColumnHeadersDefaultCellStyle.Font = UiBold;
            g.DefaultCellStyle.SelectionBackColor = Yellow;
            g.DefaultCellStyle.SelectionForeColor = Dark;
        }

        /// <summary>
        /// Divides by 1024 until the value is below 1024 or reaches TB, then formats with up to two
        /// decimals in the current culture: 1,237,319,680 goes to 1,208,320 KB, then 1180 MB, then
        /// 1.15234375 GB, and prints 1.15 GB; zero or negative input stays in B.
        /// </summary>
        public static string Hr(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double v = bytes; int u = 0;
            while (v >= 1024 && u < units.Length - 1) { v /= 1024; u++; }
            return v.ToString("0.##") + " " + units[u];
        }

        /// <summary>
        /// The owner may be null, as in OpenUrl; the box is then shown without an owner.
        /// </summary>
        public static void Info(IWin32Window owner, string text) =>
            MessageBox.Show(owner, text, "ObleRio", MessageBoxButtons.OK, MessageBoxIcon.Information);

        /// <summary>
        /// The exception message follows the caller's text after a blank line.
        /// </summary>
        public static void Error(IWin32Window owner, Exception ex, string text) =>
            MessageBox.Show(owner, text + "\n\n" + ex.Message, "ObleRio", MessageBoxButtons.OK, MessageBoxIcon.Error);

        public static void OpenUrl(string url)
        {
            // Mono's shell execute does not hand addresses on to xdg-open, so off Windows it is
            // called by name. A machine with no browser must not bring the window down: the user
            // is told instead.
            var start = Environment.OSVersion.Platform == PlatformID.Unix
                ? new System.Diagnostics.ProcessStartInfo("xdg-open", "\"" + url + "\"") { UseShellExecute = false }
                : new System.Diagnostics.ProcessStartInfo(url) { UseShellExecute = true };
            // Process.Start can return null when no new process is started, hence the
            // null-conditional Dispose.
            try { System.Diagnostics.Process.Start(start)?.Dispose(); }
            catch (Exception ex) { Error(null, ex, "Sayt açılmadı: " + url); }
        }
    }
}

namespace ObleRio.TehlukesizSilme
{
    /// <summary>
    /// Files and their sizes are gathered into _files and shown one row each in _grid, then
    /// previewed, and finally overwritten and deleted by Sil.
    /// </summary>
    public class MainForm : KyForm
    {
        const string AboutText =
"Faylı sadəcə silmək onu diskdən yox etmir — məzmun bərpa oluna bilər. Bu alət faylın üzərinə təsadüfi baytlarla bir neçə dəfə yazır, sonra silir, beləliklə bərpa praktiki olaraq mümkün olmur.\n\n" +
"Köhnə .dt/.bak yedəklərini, müştəri məlumatı olan faylları və ya müqaviləli diski təhvil verməzdən əvvəl istifadə edin. Silmə GERİ QAYTARILA BİLMƏZ: əvvəlcə \"Yalnız göstər\" ilə siyahını yoxlayın. SSD disklər üçün tam zəmanət yoxdur (wear-leveling) — bu barədə xəbərdarlıq edilir.";

        /// <summary>
        /// Row i of _grid always shows _files[i]: RefreshGrid rebuilds every row from the list in
        /// order, and Sil relies on that to update each file's row.
        /// </summary>
        readonly DataGridView _grid = new DataGridView();
        /// <summary>
        /// Overwrite passes, 1 to 35, default 3; read when previewing and when a wipe starts.
        /// </summary>
        readonly NumericUpDown _pass = new NumericUpDown { Minimum = 1, Maximum = 35, Value = 3, Width = 60 };
        /// <summary>
        /// Must be checked before Sil wipes anything; as a ButtonBase, it is also disabled during a
        /// run.
        /// </summary>
        readonly CheckBox _confirm = new CheckBox { Text = "Başa düşürəm: bu fayllar BƏRPA OLUNMADAN silinəcək", AutoSize = true, ForeColor = Ky.Red, Font = Ky.UiBold };
        /// <summary>
        /// Hidden except during a wipe, when it counts finished files.
        /// </summary>
        readonly ProgressBar _bar = new ProgressBar { Dock = DockStyle.Bottom, Height = 18, Visible = false };
        /// <summary>
        /// Each entry's size is read once when it is added and is not refreshed later.
        /// </summary>
        readonly List<Fayl> _files = new List<Fayl>();

        public MainForm() : base("Təhlükəsiz Silmə", "Faylı üzərinə yazıb bərpa olunmaz şəkildə silir (DoD tipli)", AboutText)
        {
            var top = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 44, WrapContents = false, Padding = new Padding(0, 6, 0, 4) };
            top.Controls.Add(Ky.Btn("Fayl əlavə et...", false, (s, e) =>
            {
                using (var dlg = new OpenFileDialog { Multiselect = true, Title = "Silinəcək faylları seçin" })
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                        foreach (var p in dlg.FileNames) AddFile(p);
            }));
            top.Controls.Add(Ky.Btn("Qovluq əlavə et...", false, (s, e) =>
            {
                using (var dlg = new FolderBrowserDialog { Description = "Qovluqdakı bütün fayllar əlavə olunacaq" })
                    if (dlg.ShowDialog(this) == DialogResult.OK) AddFolder(dlg.SelectedPath);
            }));
            // Clearing the list and rebuilding the grid together keeps the two in step.
            top.Controls.Add(Ky.Btn("Siyahını təmizlə", false, (s, e) => { _files.Clear(); RefreshGrid(); }));
            top.Controls.Add(new Label { Text = "Keçid sayı:", AutoSize = true, ForeColor = Ky.Gray, Margin = new Padding(16, 8, 4, 0) });
            _pass.Font = Ky.UiFont; _pass.Margin = new Padding(0, 5, 0, 0);
            top.Controls.Add(_pass);
            top.Controls.Add(Ky.Btn("Nümunə", false, (s, e) => Numune()));

            Ky.StyleGrid(_grid);
            _grid.Dock = DockStyle.Fill; _grid.ReadOnly = true; _grid.AllowUserToAddRows = false;
            // Column 2, Status, is the one Preview and Sil write into.
            _grid.Columns.Add("p", "Fayl");
            _grid.Columns.Add("s", "Ölçü");
            _grid.Columns.Add("st", "Status");
            _grid.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            _grid.Columns[1].Width = 110; _grid.Columns[2].Width = 220;

            var bottom = new Panel { Dock = DockStyle.Bottom, Height = 96, BackColor = Color.White, Padding = new Padding(14, 8, 14, 8) };
            _confirm.Location = new Point(14, 10);
            var preview = Ky.Btn("Yalnız göstər (önizləmə)", false, (s, e) => Preview());
            preview.Location = new Point(14, 40);
            // Async handler: the click returns at the first await while the wipe goes on through
            // the UI thread's message loop.
            var wipe = Ky.Btn("Təhlükəsiz sil", true, async (s, e) => await Sil());
            wipe.Location = new Point(230, 40);
            var sep = new Panel { Dock = DockStyle.Top, Height = 3, BackColor = Ky.Yellow };
            // sep is added last, so it docks to the top first and _bar docks to the bottom; the
            // checkbox and buttons sit at fixed points.
            bottom.Controls.Add(_confirm); bottom.Controls.Add(preview); bottom.Controls.Add(wipe); bottom.Controls.Add(_bar); bottom.Controls.Add(sep);

            // top is added last and docks first, then bottom; the grid fills the space between
            // them.
            Body.Controls.Add(_grid); Body.Controls.Add(bottom); Body.Controls.Add(top);
            Status = "Faylları əlavə edin, keçid sayını seçin. Əvvəlcə \"Yalnız göstər\" ilə yoxlayın; silmək üçün təsdiq qutusunu işarələyin.";
        }

        /// <summary>
        /// Adds only existing paths not already listed, compared as exact strings; any error, such
        /// as a size that cannot be read, drops the file silently.
        /// </summary>
        void AddFile(string path)
        {
            try
            {
                if (File.Exists(path) && !_files.Any(f => f.Path == path))
                {
                    _files.Add(new Fayl { Path = path, Size = new FileInfo(path).Length });
                    RefreshGrid();
                }
            }
            catch { }
        }

        /// <summary>
        /// GetFiles lists the whole tree before any file is added, so an unreadable subfolder
        /// aborts the folder with an error and adds nothing.
        /// </summary>
        void AddFolder(string dir)
        {
            try { foreach (var f in Directory.GetFiles(dir, "*", SearchOption.AllDirectories)) AddFile(f); }
            catch (Exception ex) { Ky.Error(this, ex, "Qovluq oxunmadı"); }
        }

        /// <summary>
        /// Rebuilding resets every Status cell to the waiting text, erasing earlier preview or
        /// result text; the status bar shows the count and total size.
        /// </summary>
        void RefreshGrid()
        {
            _grid.Rows.Clear();
            foreach (var f in _files) _grid.Rows.Add(f.Path, Ky.Hr(f.Size), "Gözləyir");
            Status = _files.Count + " fayl · cəmi " + Ky.Hr(_files.Sum(f => f.Size));
        }

        /// <summary>
        /// Only relabels rows and the status bar and leaves files untouched; bytes to write are
        /// total size times passes, so 10 MB with 3 passes gives 30 MB.
        /// </summary>
        void Preview()
        {
            if (_files.Count == 0) { Ky.Info(this, "Əvvəlcə fayl əlavə edin."); return; }
            long t = _files.Sum(f => f.Size); int p = (int)_pass.Value;
            foreach (DataGridViewRow r in _grid.Rows) { r.Cells[2].Value = "ÖNİZLƏMƏ: " + p + " keçid × üzərinə yazılacaq"; r.Cells[2].Style.ForeColor = Color.FromArgb(180, 107, 0); }
            Status = $"ÖNİZLƏMƏ: {_files.Count} fayl, {Ky.Hr(t)}, {p} keçid — ümumi {Ky.Hr(t * p)} yazılacaq. Heç nə silinmədi.";
        }

        /// <summary>
        /// Once all guards pass, wipes every listed file in order and reports each result in its
        /// row; a failure marks that row and the loop moves on.
        /// </summary>
        async Task Sil()
        {
            if (_files.Count == 0) { Ky.Info(this, "Əvvəlcə fayl əlavə edin."); return; }
            // In screenshot mode, and while the sample is in the list, the delete button only shows
            // a preview and never touches files.
            if (Ky.ShotMode || _files.Any(f => f.Sample)) { Preview(); return; }
            // Third guard, after the empty-list and sample checks; then a Yes/No box, with No as
            // default, must return Yes.
            if (!_confirm.Checked) { Ky.Info(this, "Silmədən əvvəl təsdiq qutusunu işarələməlisiniz. Bu əməliyyat geri qaytarıla bilməz."); return; }
            int passes = (int)_pass.Value; long t = _files.Sum(f => f.Size);
            if (MessageBox.Show(this, $"{_files.Count} fayl ({Ky.Hr(t)}) {passes} keçidlə üzərinə yazılıb BƏRPA OLUNMADAN silinəcək.\n\n" +
                "Qeyd: SSD/flash disklərdə wear-leveling səbəbindən tam silinmə zəmanətli deyil.\n\nDavam edilsin?", "Son təsdiq", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            // Maximum equals the file count, so Value climbs from 0 to Count as files finish.
            _bar.Visible = true; _bar.Value = 0; _bar.Maximum = _files.Count;
            Cursor = Cursors.WaitCursor;
            // The list must not change, nor a second wipe start, while the loop awaits, so the
            // buttons of the body stay off until it ends.
            var locked = Body.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).OfType<ButtonBase>().ToList();
            // The list holds buttons and the confirm checkbox one level inside Body's children,
            // that is, inside the top and bottom panels.
            locked.ForEach(c => c.Enabled = false);
            int ok = 0, fail = 0;
            for (int i = 0; i < _files.Count; i++)
            {
                // Index i addresses the same file in _files and in _grid.Rows, by the order
                // RefreshGrid keeps.
                var f = _files[i]; var row = _grid.Rows[i];
                try
                {
                    // Refresh paints the new status before the wipe starts.
                    row.Cells[2].Value = "Üzərinə yazılır..."; row.Cells[2].Style.ForeColor = Ky.Dark; _grid.Refresh();
                    // Wipe runs on a pool thread; the await resumes on the UI thread, so the row
                    // updates after it happen there.
                    await Task.Run(() => Wipe(f.Path, passes));
                    row.Cells[2].Value = "Silindi (" + passes + " keçid)"; row.Cells[2].Style.ForeColor = Ky.Green; ok++;
                }
                catch (Exception ex) { row.Cells[2].Value = "XƏTA: " + ex.Message; row.Cells[2].Style.ForeColor = Ky.Red; fail++; }
                _bar.Value = i + 1;
            }
            // Runs after every file, whether it succeeded or failed, and restores the UI.
            _bar.Visible = false; Cursor = Cursors.Default; locked.ForEach(c => c.Enabled = true);
            Status = $"Tamamlandı: {ok} fayl təhlükəsiz silindi" + (fail > 0 ? ", " + fail + " xəta" : "") + ".";
        }

        /// <summary>
        /// Overwrites the file in place passes times over its original length, with cryptographic
        /// random bytes on every pass but the last and zeros on the last, flushing to disk after
        /// each pass. It then renames the file to a random name in the same folder and deletes it.
        /// With 3 passes, passes 0 and 1 are random and pass 2 is zeros; with 1 pass, only zeros
        /// are written.
        /// </summary>
        static void Wipe(string path, int passes)
        {
            // The initializer sets the file's attributes to Normal, clearing read-only, before
            // Length is read and the file is opened for writing.
            long len = new FileInfo(path) { Attributes = FileAttributes.Normal }.Length;
            // 80 KB buffer: a 200,000-byte file is written as 81,920 + 81,920 + 36,160 bytes per
            // pass.
            byte[] buf = new byte[80 * 1024];
            // FileMode.Open keeps the file's length, and FileShare.None keeps other handles out
            // until all passes end.
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.None))
            {
                for (int p = 0; p < passes; p++)
                {
                    // Each pass rewinds and writes exactly len bytes, so the file never grows; a
                    // zero-length file gets no writes.
                    fs.Position = 0;
                    long left = len;
                    while (left > 0)
                    {
                        int n = (int)Math.Min(buf.Length, left);
                        if (p == passes - 1) Array.Clear(buf, 0, n); else rng.GetBytes(buf);   // axırıncıda sıfır
                        fs.Write(buf, 0, n); left -= n;
                    }
                    // Flush(true) pushes each pass through the OS cache to the disk before the
                    // next pass overwrites it.
                    fs.Flush(true);
                }
            }
            // Adı da təsadüfi et ki, köhnə fayl adı iz qoymasın, sonra sil
            string dest = Path.Combine(Path.GetDirectoryName(path), Guid.NewGuid().ToString("N"));
            // If the rename fails, the file is deleted under its own name; a failing delete throws
            // back to Sil, which marks the row.
            try { File.Move(path, dest); } catch { dest = path; }
            File.Delete(dest);
        }

        /// <summary>
        /// Replaces the list with three made-up entries whose sizes are set directly and whose
        /// paths need not exist, then shows them with a preview.
        /// </summary>
        void Numune()
        {
            _files.Clear();
            // This sample data only fills the grid; nothing here is ever wiped, because Sil
            // returns after the preview while a sample file is in the list.
            _files.Add(new Fayl { Path = @"D:\1C_Yedek\ticaret_2026-09-01.dt", Size = 882_900_992 });
            _files.Add(new Fayl { Path = @"D:\1C_Yedek\ticaret_2026-09-01.bak", Size = 1_237_319_680 });
            _files.Add(new Fayl { Path = @"C:\Temp\musteri_siyahisi.xlsx", Size = 2_514_944 });
            // The Sample flag is what makes Sil stop after its preview.
            foreach (var f in _files) f.Sample = true;
            RefreshGrid(); Preview();
        }

        protected override void PrepareShot() { Numune(); }   // skrinşot: siyahı və önizləmə doludur

        /// <summary>
        /// Path, size in bytes, and whether the entry is sample data that Sil must not wipe.
        /// </summary>
        class Fayl { public string Path; public long Size; public bool Sample; }
    }
}
