/*
 * Tests the main window end to end through the UiDriver helpers. Each test gets its own temporary
 * folder, creates files in it, drives the form on the shared UI thread through its buttons or its
 * private methods, and checks the grid rows and the status text. The wipe test also reads the data
 * back through a hard link to see what was written. The last two tests run helper processes: a
 * script on PATH that records the opened links, and the program itself in screenshot mode.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ObleRio.TehlukesizSilme.Tests.UiDriver;

namespace ObleRio.TehlukesizSilme.Tests
{
    public class MainFormTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a fresh instance for each test, so each test gets its own uniquely named
        /// folder under the temp path, and Dispose removes it after that test.
        /// </summary>
        readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tsilme-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose()
        {
            // Resets attributes, such as the ReadOnly set in the wipe test, before the recursive
            // delete of the whole folder.
            foreach (var f in Directory.GetFiles(_dir, "*", SearchOption.AllDirectories)) File.SetAttributes(f, FileAttributes.Normal);
            Directory.Delete(_dir, true);
        }

        string Make(string name, int size)
        {
            var path = Path.Combine(_dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Fills the file with the nonzero byte 0x5A, so an all-zero read after a wipe can only
            // come from the overwrite.
            File.WriteAllBytes(path, Enumerable.Repeat((byte)0x5A, size).ToArray());
            return path;
        }

        [Fact]
        public void AddFolderListsEveryFileOnceWithItsSize()
        {
            var a = Make("a.dt", 1024);
            var b = Make(Path.Combine("alt", "b.bak"), 3 * 1024);
            OnMainForm(form =>
            {
                // Adding the folder lists both files, including the one in the subfolder.
                Call(form, "AddFolder", _dir);
                // Re-adding a file that is already listed, and adding one that does not exist,
                // must leave the row count at two.
                Call(form, "AddFile", a);
                Call(form, "AddFile", Path.Combine(_dir, "yoxdur.txt"));
                // Sorting by path puts "a.dt" before "alt/b.bak" because '.' sorts before 'l'.
                var rows = Rows(form).OrderBy(r => r[0]).ToArray();
                Assert.Equal(new[] { a, "1 KB", "Gözləyir" }, rows[0]);
                Assert.Equal(new[] { b, "3 KB", "Gözləyir" }, rows[1]);
                Assert.Equal(2, rows.Length);
                // The total is the two sizes added up: 1 KB + 3 KB = 4 KB.
                Assert.Equal("2 fayl · cəmi 4 KB", form.Status);

                // A folder that cannot be read is reported in a box, and the list stays as it was.
                var box = Modal(() => Call(form, "AddFolder", Path.Combine(_dir, "yoxdur")), f => Press(f, DialogResult.OK));
                Assert.Contains("Qovluq oxunmadı", box);
                Assert.Equal(2, Rows(form).Length);
            });
        }

        [Fact]
        public void ClearEmptiesTheList()
        {
            OnMainForm(form =>
            {
                // Fills the list first, so the clear has something to remove.
                Click(form, "Nümunə");
                Click(form, "Siyahını təmizlə");
                Assert.Empty(Rows(form));
                Assert.Equal("0 fayl · cəmi 0 B", form.Status);
            });
        }

        [Fact]
        public void SampleFillsTheListWithItsPreview()
        {
            OnMainForm(form =>
            {
                Click(form, "Nümunə");
                var rows = Rows(form);
                Assert.Equal(3, rows.Length);
                Assert.All(rows, r => Assert.Equal("ÖNİZLƏMƏ: 3 keçid × üzərinə yazılacaq", r[2]));
                // The sample rows come from the program itself, not from files in the temp folder.
                Assert.Equal(new[] { "842 MB", "1.15 GB", "2.4 MB" }, rows.Select(r => r[1]));
                Assert.Equal("ÖNİZLƏMƏ: 3 fayl, 1.98 GB, 3 keçid — ümumi 5.93 GB yazılacaq. Heç nə silinmədi.", form.Status);
            });
        }

        [Fact]
        public void PassCountFeedsThePreview()
        {
            Make("a.dt", 1024);
            OnMainForm(form =>
            {
                // Previewing with an empty list only raises a message box and changes nothing.
                var box = Modal(() => Click(form, "Yalnız göstər (önizləmə)"), f => Press(f, DialogResult.OK));
                Assert.Contains("Əvvəlcə fayl əlavə edin.", box);

                Call(form, "AddFolder", _dir);
                // The form has exactly one numeric box, the pass count. The preview multiplies by
                // it: 1 file of 1 KB × 5 passes = 5 KB.
                All<NumericUpDown>(form).Single().Value = 5;
                Click(form, "Yalnız göstər (önizləmə)");
                Assert.Equal("ÖNİZLƏMƏ: 5 keçid × üzərinə yazılacaq", Rows(form)[0][2]);
                Assert.Equal("ÖNİZLƏMƏ: 1 fayl, 1 KB, 5 keçid — ümumi 5 KB yazılacaq. Heç nə silinmədi.", form.Status);
                // A preview never touches the file on disk.
                Assert.True(File.Exists(Path.Combine(_dir, "a.dt")));
            });
        }

        [Fact]
        public void WipeOverwritesRenamesAndDeletesAfterBothConfirmations()
        {
            var files = Path.Combine(_dir, "files");
            var plain = Make(Path.Combine("files", "a.dt"), 200 * 1024);
            var locked = Make(Path.Combine("files", "b.bak"), 1000);
            var gone = Make(Path.Combine("files", "c.txt"), 10);
            // A read-only file must still be overwritten and removed.
            File.SetAttributes(locked, FileAttributes.ReadOnly);
            // A second name for the same data, outside the list, shows what the wipe wrote.
            var keep = Path.Combine(_dir, "a.link");
            // The hard link shares its data with the listed file. Once the listed name is gone,
            // the link still holds whatever the last pass wrote.
            Process.Start("ln", $"\"{plain}\" \"{keep}\"").WaitForExit();
            OnMainForm(form =>
            {
                Call(form, "AddFolder", files);
                // Deleting this file after it is listed makes it fail during the wipe and gives
                // the one error row.
                File.Delete(gone);

                // The first attempt is refused until the confirmation checkbox is ticked. After
                // that, answering No to the last question must leave the files in place.
                var refused = Modal(() => Click(form, "Təhlükəsiz sil"), f => Press(f, DialogResult.OK));
                Assert.Contains("təsdiq qutusunu", refused);
                All<CheckBox>(form).Single().Checked = true;
                var last = Modal(() => Click(form, "Təhlükəsiz sil"), f => Press(f, DialogResult.No));
                Assert.StartsWith("Son təsdiq", last);
                Assert.True(File.Exists(plain) && File.Exists(locked));

                // Only the Yes answer starts the wipe, which runs asynchronously on the UI thread.
                Modal(() => Click(form, "Təhlükəsiz sil"), f => Press(f, DialogResult.Yes));
                // The list stays as it is while the wipe awaits its first file, and the buttons
                // come back when it ends.
                Click(form, "Siyahını təmizlə");
                // Waits while pumping messages, because the wipe finishes through awaits that
                // resume on this same thread.
                PumpUntil(() => form.Status.StartsWith("Tamamlandı"));
                Assert.All(All<Button>(form), b => Assert.True(b.Enabled));
                var rows = Rows(form).ToDictionary(r => Path.GetFileName(r[0]), r => r[2]);
                Assert.Equal("Silindi (3 keçid)", rows["a.dt"]);
                Assert.Equal("Silindi (3 keçid)", rows["b.bak"]);
                Assert.StartsWith("XƏTA: ", rows["c.txt"]);
                Assert.Equal("Tamamlandı: 2 fayl təhlükəsiz silindi, 1 xəta.", form.Status);
            });
            // An empty folder shows that the files were removed after renaming, with no renamed
            // copies left behind.
            Assert.Empty(Directory.GetFileSystemEntries(files));
            var left = File.ReadAllBytes(keep);
            Assert.Equal(200 * 1024, left.Length);
            // The length is kept and every byte is zero, so the last pass wrote zeros in place.
            Assert.All(left, b => Assert.Equal(0, b));
        }

        [Fact]
        public void AboutOpensFromTheButtonTheLogoAndF1AndLinksToTheSite()
        {
            var opened = Path.Combine(_dir, "opened.txt");
            var bin = Directory.CreateDirectory(Path.Combine(_dir, "bin")).FullName;
            // A script named xdg-open records each URL it receives. It is placed first on PATH so
            // that opening a link lands in the recording file.
            File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$@\" >> " + opened + "\n");
            Process.Start("chmod", "+x \"" + Path.Combine(bin, "xdg-open") + "\"").WaitForExit();
            var path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
            try
            {
                OnMainForm(form =>
                {
                    var logo = All<PictureBox>(form).Single();
                    // The same About dialog must open from its button, from a click on the logo
                    // and from F1.
                    var ways = new Action[]
                    {
                        () => Click(form, "ObleRio haqqında"),
                        () => Call(logo, "OnClick", EventArgs.Empty),
                        () => Call(form, "OnKeyDown", new KeyEventArgs(Keys.F1)),
                    };
                    foreach (var open in ways)
                    {
                        var seen = Modal(open, about =>
                        {
                            Assert.Contains(All<Label>(about), l => l.Text == "Versiya 1.0.0 · pulsuz tətbiq");
                            Click(about, "Bağla");
                        });
                        Assert.StartsWith("ObleRio haqqında", seen);
                    }
                    // The dialog's link button and the footer link each record one line, which
                    // makes the two lines checked below.
                    Modal(() => form.ShowAbout(), about => { Click(about, "oblerio.az saytına keç"); Click(about, "Bağla"); });
                    var footer = All<LinkLabel>(form).Single();
                    Call(footer, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(footer.Links[0]));
                });
                // The recording script runs in separate processes, so the test polls for up to 60
                // seconds until both lines appear.
                PumpUntil(() => File.Exists(opened) && File.ReadAllLines(opened).Length == 2);
                Assert.Equal(new[] { "https://oblerio.az", "https://oblerio.az" }, File.ReadAllLines(opened));
            }
            finally { Environment.SetEnvironmentVariable("PATH", path); }
        }

        [Fact]
        public void ScreenshotModeCapturesTheWindowOrTheAboutDialogAndEnds()
        {
            // The program's own output folder, where the build put the dwmapi stand-in beside it.
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "TehlukesizSilme.Tests"), Path.Combine("src", "TehlukesizSilme")), "TehlukesizSilme.exe");
            Size Shot(string args)
            {
                var png = Path.Combine(_dir, Guid.NewGuid().ToString("N") + ".png");
                // Runs the program under mono with the screenshot flag. The PNG it writes is then
                // opened to read its size.
                using (var p = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --kyshot=\"{png}\" {args}") { UseShellExecute = false }))
                {
                    var ended = p.WaitForExit(60000);
                    // A hung process is killed before the assertion fails, so the test does not
                    // leave it running.
                    if (!ended) p.Kill();
                    Assert.True(ended, "screenshot mode did not end");
                    using (var img = Image.FromFile(png)) return img.Size;
                }
            }
            var main = Shot("");
            var about = Shot("--kyabout");
            Assert.Equal(new Size(1200, 780), main);
            // The About capture must cover a smaller area than the main window's 1200 × 780.
            Assert.True(about.Width * about.Height < main.Width * main.Height);
        }
    }
}
