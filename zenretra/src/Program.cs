/*
 * Runs as a hidden console helper that applies an update once its host application has closed.
 * Main checks the argument count, hides the console and sets the culture from config.ini. It then
 * polls for a process named by the second argument until that process exits, asking the user at
 * intervals whether to keep waiting. With three arguments, Update starts the first argument as a
 * silent installer; with four, it extracts the first argument as a zip archive into the fourth
 * argument's folder and deletes the archive. Update shows any error in a localized message box.
 */
using Ionic.Zip;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace zenretra
{
    class Program
    {
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        const int SW_HIDE = 0;
        const int SW_SHOW = 5;

        static void Main(string[] args)
        {
            // The arguments are the file path, the process name, the language code and an optional
            // extraction folder; any other count exits without a message.
            if (args.Length < 3 || args.Length > 4)
            {
                return;
            }


            ShowWindow(GetConsoleWindow(), SW_HIDE);

            // This must run before any Localizations string is read, so the dialogs use the
            // configured language.
            SetLanguage();

            //wait until the application is closed
            var process = Process.GetProcessesByName(args[1]).FirstOrDefault();
            // Only the first matching process is watched, and if none is running the update starts
            // at once.
            if (process != null)
            {
                // The resource stores line breaks as a literal backslash-n, which is turned into
                // real newlines here, and {0} receives the process name.
                string message = string.Format(Localizations.Strings.UpdateCancel.Replace("\\n", "\n"), args[1]);

                var waitTime = 0;
                var longerTime = 50;
                while (!process.HasExited)
                {
                    Thread.Sleep(100);
                    waitTime++;
                    
                    // Each tick is 100 ms, so the first prompt appears after about 5 seconds. Yes
                    // resets the count and raises the threshold to 100, so later prompts come
                    // about every 10 seconds. No quits without updating.
                    if (waitTime == longerTime)
                    {
                        DialogResult result = MessageBox.Show(message, Localizations.Strings.Caution, MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                        if (result == DialogResult.Yes)
                        {
                            waitTime = 0;
                            longerTime = 100;
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }

            Update(args);
        }

        private static void Update(string[] args)
        {
            string filePath = args[0];
            string langCode = args[2];
            try
            {
                if (args.Length == 3)
                {
                    // The installer is launched but not waited for, so the helper returns right
                    // after starting it.
                    using (Process exeProcess = new Process())
                    {
                        exeProcess.StartInfo = new ProcessStartInfo()
                        {
                            FileName = filePath,
                            Arguments = string.Format("/SILENT /LANG={0}", langCode),
                            RedirectStandardOutput = true,
                            UseShellExecute = false,
                            CreateNoWindow = true,
                        };
                        exeProcess.Start();
                    }
                }
                else
                {
                    string extractPath = args[3];
                    // An empty fourth argument falls back to the current directory.
                    string basePath = Path.GetFullPath(string.IsNullOrEmpty(extractPath) ? Directory.GetCurrentDirectory() : extractPath);
                    // The trailing separator stops the prefix check from matching a sibling
                    // folder: base "C:\app\" does not prefix "C:\app2\x".
                    if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    {
                        basePath += Path.DirectorySeparatorChar;
                    }
                    using (ZipFile zip = new ZipFile(filePath))
                    {
                        foreach (ZipEntry entry in zip.Entries)
                        {
                            string targetPath = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
                            // Entries that resolve outside the base folder, such as "..\x", are
                            // skipped, and the comparison ignores case.
                            if (!targetPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                            {
                                continue;
                            }
                            entry.Extract(basePath, ExtractExistingFileAction.OverwriteSilently);
                        }
                    };

                    //delete after update
                    if (File.Exists(filePath))
                    {
                        // A failed delete is swallowed, so a locked archive does not report the
                        // finished update as an error.
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch { }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Localizations.Strings.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        static void SetLanguage()
        {
            string langCode = "cs";
            string fileName = "config.ini";
            if (File.Exists(fileName))
            {
                IniFile configIni = new IniFile(fileName);
                if (configIni.KeyExists("Language", "Settings"))
                {
                    string userLangCode = configIni.Read("Language", "Settings");
                    // Without the file or the key, or with a value not exactly two characters
                    // long, "cs" is used.
                    langCode = userLangCode.Length == 2 ? userLangCode : "cs";
                }

            }
            CultureInfo culture = CultureInfo.GetCultureInfo(langCode);
            // CurrentUICulture selects the resource strings and CurrentCulture selects formatting,
            // so both are set.
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
        }
    }
}
