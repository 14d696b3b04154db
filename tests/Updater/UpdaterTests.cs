/*
 * Drives the updater's private Main through reflection on its own STA thread while the test thread
 * polls for message boxes, reads their text and clicks the requested button. Each test gets a new
 * temporary folder, deleted in Dispose, and builds its archive or installer script there. Four
 * arguments extract an archive into a folder and three start an installer. Any other count does
 * nothing. Tests that change the working directory restore it in finally, because it is
 * process-wide.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests.Updater
{
    /// <summary>
    /// Runs the updater's own Main in this process; a watcher answers its message boxes.
    /// </summary>
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder; Dispose
        /// deletes it recursively.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "updater-test-" + Guid.NewGuid().ToString("N"));

        public UpdaterTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>Runs Main on an STA thread; each message box is answered with the button named
        /// by <paramref name="answer"/> and its text is returned.</summary>
        private static string RunMain(string[] args, string answer = "OK", int timeoutMs = 30000)
        {
            string culture;
            return RunMain(args, out culture, answer, timeoutMs);
        }

        private static string RunMain(string[] args, out string culture, string answer = "OK", int timeoutMs = 30000)
        {
            string uiCulture = null;
            // Main is a private static method, found by name through reflection.
            var main = Assembly.Load("solveria-updater").GetType("zenretra.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            string shown = null;
            Exception failure = null;
            var thread = new Thread(() =>
            {
                try
                {
                    // Invoke wraps anything Main throws in TargetInvocationException; the inner
                    // exception is kept and must be null at the end.
                    main.Invoke(null, new object[] { args });
                    // This is read on the same thread after Main returns, so it reports the UI
                    // culture Main left on its own thread.
                    uiCulture = Thread.CurrentThread.CurrentUICulture.Name;
                }
                catch (TargetInvocationException e)
                {
                    failure = e.InnerException;
                }
            });
            // Windows Forms dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            var watch = Stopwatch.StartNew();
            // Polls every 200 ms. Any open form is taken to be the updater's box, and shown keeps
            // only the last box answered; it stays null if none appeared.
            while (thread.IsAlive && watch.ElapsedMilliseconds < timeoutMs)
            {
                Thread.Sleep(200);
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault();
                if (box != null)
                {
                    // Invoke runs the lambda on the thread that owns the box, the updater thread.
                    box.Invoke((Action)(() =>
                    {
                        // Mono's message box draws its text itself and keeps it in a field.
                        var texts = box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                            .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box));
                        // Title first, then every private string field of the box, all separated
                        // by "|".
                        shown = box.Text + "|" + string.Join("|", texts);
                        // Ampersands are stripped because they mark mnemonics; First throws if no
                        // button matches, which fails the test.
                        var button = AllControls(box).OfType<Button>().First(b => b.Text.Replace("&", "") == answer);
                        button.PerformClick();
                    }));
                }
            }
            // The thread may get up to another timeoutMs here to finish.
            Assert.True(thread.Join(timeoutMs), "the updater did not end");
            Assert.Null(failure);
            culture = uiCulture;
            return shown;
        }

        private static System.Collections.Generic.IEnumerable<Control> AllControls(Control c)
        {
            // Depth first: each control is followed by all its descendants.
            return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(AllControls(x)));
        }

        private string MakeZip()
        {
            // The "../escaped.txt" entry points one level above the target, which for the bundle
            // subfolder is the test folder itself.
            string zip = Path.Combine(dir, "update.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(archive.CreateEntry("a.txt").Open())) w.Write("new");
                using (var w = new StreamWriter(archive.CreateEntry("sub/b.txt").Open())) w.Write("b");
                using (var w = new StreamWriter(archive.CreateEntry("../escaped.txt").Open())) w.Write("bad");
            }
            return zip;
        }

        [Fact]
        public void ZipIsExtractedOverwritingAndDeletedAndEscapingEntriesSkipped()
        {
            string zip = MakeZip();
            string target = Path.Combine(dir, "bundle");
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(target, "a.txt"), "old");

            // The arguments are the archive, the process to look for, the language and the target
            // folder. Null means no box was shown.
            Assert.Null(RunMain(new[] { zip, "no-such-process", "en", target }));

            Assert.Equal("new", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
            Assert.False(File.Exists(Path.Combine(dir, "escaped.txt")));
            // After a successful extraction the archive itself is removed.
            Assert.False(File.Exists(zip));
        }

        [Fact]
        public void InstallerIsStartedSilentWithLanguage()
        {
            string output = Path.Combine(dir, "args.txt");
            string installer = Path.Combine(dir, "setup.sh");
            // The script writes the arguments it was started with to args.txt; chmod makes it
            // executable.
            File.WriteAllText(installer, "#!/bin/sh\necho \"$@\" > '" + output + "'\n");
            Process.Start("chmod", "+x " + installer).WaitForExit();

            // With only three arguments the path is started as an installer, not extracted.
            RunMain(new[] { installer, "no-such-process", "de" });

            var watch = Stopwatch.StartNew();
            while (!File.Exists(output) && watch.ElapsedMilliseconds < 10000) Thread.Sleep(100);
            Assert.Equal("/SILENT /LANG=de", File.ReadAllText(output).Trim());
        }

        [Fact]
        public void RunningProcessIsAskedAboutAndNoCancels()
        {
            string zip = MakeZip();
            string target = Path.Combine(dir, "bundle");
            using (var sleeper = Process.Start("sleep", "60"))
            {
                try
                {
                    // Until its exec the new process still carries this one's name.
                    var watch = Stopwatch.StartNew();
                    while (Process.GetProcessById(sleeper.Id).ProcessName != "sleep" && watch.ElapsedMilliseconds < 5000) Thread.Sleep(50);
                    // A running process named sleep makes the updater ask first; "No" is clicked.
                    string shown = RunMain(new[] { zip, "sleep", "en", target }, "No");
                    Assert.Contains("sleep", shown);
                    Assert.Contains("Upozornění", shown);
                }
                finally
                {
                    sleeper.Kill();
                }
            }
            // After "No" the archive is kept and the target folder is never created.
            Assert.True(File.Exists(zip));
            Assert.False(Directory.Exists(target));
        }

        [Fact]
        public void BrokenZipShowsErrorAndLanguageComesFromConfig()
        {
            string zip = Path.Combine(dir, "broken.zip");
            File.WriteAllText(zip, "not a zip");
            string cwd = Directory.GetCurrentDirectory();
            // The config.ini in the working directory sets cs, which wins over the "en" argument.
            File.WriteAllText(Path.Combine(dir, "config.ini"), "[Settings]\nLanguage=cs\n");
            Directory.SetCurrentDirectory(dir);
            try
            {
                string culture;
                string shown = RunMain(new[] { zip, "no-such-process", "en", Path.Combine(dir, "out") }, out culture);
                // The part before the first "|" is the box title.
                Assert.StartsWith("Chyba|", shown);
                Assert.Equal("cs", culture);
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }

        [Fact]
        public void EmptyExtractFolderMeansTheWorkingFolder()
        {
            string zip = MakeZip();
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(dir);
            try
            {
                // An empty fourth argument extracts into the current working directory.
                Assert.Null(RunMain(new[] { zip, "no-such-process", "en", "" }));
                Assert.Equal("new", File.ReadAllText(Path.Combine(dir, "a.txt")));
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }

        [Fact]
        public void WrongArgumentCountDoesNothing()
        {
            string zip = MakeZip();
            // One, two and five arguments are all ignored: no box, the archive stays and nothing
            // is extracted.
            Assert.Null(RunMain(new[] { zip }));
            Assert.Null(RunMain(new[] { zip, "no-such-process" }));
            Assert.Null(RunMain(new[] { zip, "no-such-process", "en", Path.Combine(dir, "out"), "extra" }));
            Assert.True(File.Exists(zip));
            Assert.False(Directory.Exists(Path.Combine(dir, "out")));
        }
    }
}
