// Stands in for the add-in core's embedded browser window that showed the online catalogue (ExecuteAddonCommand,
// ShowCefWindow, CloseCefWindow): a WinForms window listing the packages (zip files or folders) of the local
// catalogue folder named by config.ini "CatalogueDir" (relative to the ini's folder; a subfolder named after
// the command, e.g. "Materials", is used when it exists). The chosen package is unpacked (a folder is copied)
// into a temporary folder and handed to ProcessFilesOfDirectory, exactly as a download was; the progress window
// follows the unpacking and the window shows the completion code.
using System;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace MelroBex
{
	internal static partial class SolveriaCommon
	{
		internal partial class AddonCore
		{
			CatalogueForm catalogue;
			int lastCommand = -1;

			static string CommandName(int commandId)
			{
				FieldInfo field = typeof(MelroBex.Addon.AddonCommand).GetFields(BindingFlags.Public | BindingFlags.Static)
					.FirstOrDefault(f => f.GetValue(null) is MelroBex.Addon.AddonCommand c && (int)c == commandId);
				return field == null ? commandId.ToString() : field.GetValue(null).ToString();
			}

			internal static string CatalogueFolder(string commandName)
			{
				string dir = s_config.Get("CatalogueDir");
				if (dir.Length == 0)
					return "";
				if (!Path.IsPathRooted(dir) && s_config.Path.Length > 0)
					dir = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(s_config.Path)), dir);
				string sub = Path.Combine(dir, commandName);
				return Directory.Exists(sub) ? sub : dir;
			}

			public void OpenCatalogue(int commandId)
			{
				lastCommand = commandId;
				string name = CommandName(commandId);
				string folder = CatalogueFolder(name);
				if (!Directory.Exists(folder))
				{
					Warning("The catalogue folder \"" + folder + "\" does not exist; set CatalogueDir in config.ini.");
					return;
				}
				CloseCatalogue();
				var form = new CatalogueForm(this, name, folder);
				catalogue = form;
				if (Application.MessageLoop)
					form.Show();
				else
				{
					var thread = new Thread(() => Application.Run(form)) { IsBackground = true, Name = "Catalogue" };
					thread.SetApartmentState(ApartmentState.STA);
					thread.Start();
				}
			}

			public void ShowCatalogue()
			{
				CatalogueForm form = catalogue;
				if (form != null && !form.IsDisposed)
					form.OnOwnThread(() => { form.Show(); form.Activate(); });
				else
					OpenCatalogue(lastCommand >= 0 ? lastCommand : (int)MelroBex.Addon.AddonCommand.KBimTool_Materials);
			}

			public void CloseCatalogue()
			{
				CatalogueForm form = catalogue;
				catalogue = null;
				if (form != null && !form.IsDisposed)
					form.OnOwnThread(() => { form.ClosingByCode = true; form.Close(); });
			}

			/// <summary>Unpacks the package into a temporary folder and hands it over; done gets code and message.</summary>
			internal void ProcessPackage(string package, Action<int, string> done)
			{
				string dir = Path.Combine(Path.GetTempPath(), "catalogue-" + Guid.NewGuid().ToString("N"));
				Progress(10, Path.GetFileName(package), "", 1, 0d);
				Progress(11, "", Path.GetFileName(package), 1, 0d);
				try
				{
					if (Directory.Exists(package))
						CopyFolder(package, dir);
					else
						ZipFile.ExtractToDirectory(package, dir);
				}
				catch (Exception ex) when (ex is IOException || ex is InvalidDataException || ex is UnauthorizedAccessException)
				{
					Progress(13, "", "", 1, 100d);
					done(-5, ex.Message);
					return;
				}
				Progress(12, "", "", 1, 100d);
				Progress(13, "", "", 1, 100d);
				int completable = NewCompletable((code, message, unused) =>
				{
					try { Directory.Delete(dir, true); } catch (Exception) { }
					ProcessCompleted?.Invoke();
					done(code, message);
				});
				if (ProcessFiles == null)
					CompleteCallback_String(completable, 0, "");
				else
					ProcessFiles(dir, completable);
			}

			static void CopyFolder(string from, string to)
			{
				Directory.CreateDirectory(to);
				foreach (string file in Directory.GetFiles(from))
					File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
				foreach (string sub in Directory.GetDirectories(from))
					CopyFolder(sub, Path.Combine(to, Path.GetFileName(sub)));
			}
		}

		internal class CatalogueForm : Form
		{
			readonly AddonCore addon;
			readonly ListBox packages = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
			readonly Button import = new Button { Text = "Import", Dock = DockStyle.Right, Width = 100 };
			readonly Label status = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
			int busy;
			public bool ClosingByCode;

			public CatalogueForm(AddonCore addon, string name, string folder)
			{
				this.addon = addon;
				Text = "Catalogue - " + name;
				Size = new Size(420, 360);
				StartPosition = FormStartPosition.CenterScreen;
				var bottom = new Panel { Dock = DockStyle.Bottom, Height = 32 };
				bottom.Controls.Add(status);
				bottom.Controls.Add(import);
				Controls.Add(packages);
				Controls.Add(bottom);
				foreach (string entry in Directory.GetDirectories(folder).Concat(Directory.GetFiles(folder, "*.zip")).OrderBy(e => e, StringComparer.OrdinalIgnoreCase))
					packages.Items.Add(new Package(entry));
				status.Text = packages.Items.Count + " package(s) in " + folder;
				import.Click += (s, e) => ImportSelected();
				packages.DoubleClick += (s, e) => ImportSelected();
			}

			class Package
			{
				public readonly string Path;
				public Package(string path) { Path = path; }
				public override string ToString() => System.IO.Path.GetFileName(Path);
			}

			public void OnOwnThread(Action action)
			{
				if (InvokeRequired)
					BeginInvoke(action);
				else
					action();
			}

			void ImportSelected()
			{
				var package = packages.SelectedItem as Package;
				if (package == null || Interlocked.CompareExchange(ref busy, 1, 0) != 0)
					return;
				import.Enabled = false;
				status.Text = "Processing " + package + "...";
				ThreadPool.QueueUserWorkItem(_ => addon.ProcessPackage(package.Path, (code, message) =>
				{
					busy = 0;
					if (!IsDisposed)
						OnOwnThread(() =>
						{
							import.Enabled = true;
							status.Text = package + ": completed with code " + code + (string.IsNullOrEmpty(message) ? "" : " (" + message + ")");
						});
				}));
			}

			protected override void OnFormClosing(FormClosingEventArgs e)
			{
				if (!ClosingByCode && busy != 0 && !addon.Approve("A package is still being processed. Close the catalogue?", Text))
					e.Cancel = true;
				else if (!ClosingByCode && addon.HideOnClose && e.CloseReason == CloseReason.UserClosing)
				{
					e.Cancel = true;
					Hide();
				}
				base.OnFormClosing(e);
			}
		}
	}
}
