/*
 * Checks the plug-in's start and its refusal. The in-process tests share one host started by
 * HostSession through the "Host" collection, inspecting files, the project tree palette, the
 * MODEMACRO variable and the captured command-line output. The refusal test instead launches
 * Host.exe under mono in a separate process with its own config directory, feeds it commands on
 * stdin and checks both what it prints and what it leaves on disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.GUI;
using Valrolio.Quavirel.ApplicationServices;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;
using WinFormsApplication = System.Windows.Forms.Application;

namespace EVNETO.Tests
{
    /// <summary>S1, S2, P1: the start behind the edition check, and the start the check refuses.</summary>
    [Collection("Host")]
    public class StartTests
    {
        /// <summary>
        /// Shared by every test of the collection; its Output accumulates the host's command-line
        /// text, so assertions on it see output from earlier commands too.
        /// </summary>
        private readonly HostSession session;

        public StartTests(HostSession session)
        {
            this.session = session;
        }

        [Fact]
        public void StartUnpacksSettingsFindsDatabasesAndOpensTheProjectTree()
        {
            string appData = Path.Combine(HostSession.AppDataRoot, "QUAVIREL Electrical");
            Assert.True(File.Exists(Path.Combine(appData, "Profile", "System.profile")));
            Assert.True(File.Exists(Path.Combine(appData, "IJE_Manager.sqlite3")));
            Assert.True(File.Exists(SystemManager.Instance.MasterDBPath));
            Assert.NotNull(SystemManager.Instance.ProjectTreeManager);
            // The whole accumulated start output must not contain ConfigSystem anywhere.
            Assert.DoesNotContain("ConfigSystem", session.Output.ToString());
        }

        /// <summary>The queued ProjectTreeManager command opened the palette, listing the projects registered in User.ini.</summary>
        [Fact]
        public void StartOpensTheProjectTreePaletteWithTheProjectsOfUserIni()
        {
            HostSession.OnHost(() =>
            {
                // Finds every control named treeProject in any open form, nested ones included,
                // keeping only those inside a UserCtrlProjectTree so a same-named tree elsewhere
                // does not count.
                var trees = WinFormsApplication.OpenForms.Cast<Form>()
                    .SelectMany(f => f.Controls.Find("treeProject", true).Select(c => new { Form = f, Tree = (TreeView)c }))
                    .Where(t => Ancestors(t.Tree).OfType<UserCtrlProjectTree>().Any())
                    .ToList();
                // Fails if no palette or more than one is open.
                var palette = Assert.Single(trees);
                Assert.True(palette.Form.Visible);
                Assert.Equal("プロジェクト", palette.Form.Text);

                // Both lists are sorted by name, so the order of the tree nodes does not matter
                // but each duplicate name still must match.
                var registered = SystemManager.Instance.ProjectTreeManager.GetProjectIdList().Select(id => id.Name).OrderBy(n => n);
                var shown = palette.Tree.Nodes.Cast<TreeNode>().Select(n => n.Text).OrderBy(n => n);
                Assert.Equal(registered, shown);
            });
        }

        /// <summary>
        /// Starts at the parent, so the control itself is never yielded; stops after the top-level
        /// form.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> Ancestors(Control control)
        {
            for (Control c = control.Parent; c != null; c = c.Parent)
                yield return c;
        }

        /// <summary>EleVersionPrompt, queued by the start, put the plug-in's version on the status bar and the command line.</summary>
        [Fact]
        public void StartWritesTheVersion()
        {
            string fileVersion = FileVersionInfo.GetVersionInfo(typeof(ExtendApplication).Assembly.Location).FileVersion;
            // Read on the host thread, where the host's system variables are accessed.
            string macro = HostSession.OnHost(() => (string)CoreApplication.GetSystemVariable("MODEMACRO"));
            Assert.StartsWith("■ ", macro);
            Assert.EndsWith("(" + fileVersion + ") ■", macro);
            Assert.Contains("[ファイルバージョン]" + fileVersion, session.Output.ToString());
        }

        /// <summary>
        /// The start program as README names it, with the stand-in's own ACADPREFIX: the edition check refuses, nothing
        /// is unpacked, and every command of the plug-in refuses.
        /// </summary>
        [Fact]
        public void StartProgramOutsideAnElectricalEditionIsRefused()
        {
            string outDir = Path.GetDirectoryName(typeof(ExtendApplication).Assembly.Location);
            // A fresh, uniquely named folder per run, so an earlier run's unpacked settings cannot
            // make the check pass.
            string appDataRoot = Path.Combine(Path.GetTempPath(), "evneto-refused-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(appDataRoot);

            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(outDir, "Host.exe") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = outDir,
            };
            // Lets Mono resolve paths regardless of letter case and backslashes.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // On Mono the application data folder resolves under XDG_CONFIG_HOME, so anything the
            // start would unpack lands in appDataRoot.
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = appDataRoot;

            string output, errors;
            using (var host = Process.Start(info))
            {
                // Closing stdin after QUIT gives the host end of input instead of waiting for more
                // commands.
                host.StandardInput.Write("Sample\nProjectTreeManager\nEleVersionPrompt\nNoSuchCommand\nQUIT\n");
                host.StandardInput.Close();
                // Stderr is drained asynchronously while stdout is read, so neither pipe can fill
                // and block the child.
                var errorsRead = host.StandardError.ReadToEndAsync();
                output = host.StandardOutput.ReadToEnd();
                // Waits up to two minutes; the message carries the output for diagnosis.
                Assert.True(host.WaitForExit(120000), "the start program did not end: " + output);
                errors = errorsRead.Result;
                Assert.Equal(0, host.ExitCode);
            }

            // The commands were read and found (only the unknown one is reported), and each refused at its Init().
            Assert.Contains("Unknown command \"NoSuchCommand\"", output);
            // Splitting on the phrase yields one more piece than occurrences, so exactly one
            // report gives two pieces.
            Assert.Equal(1, output.Split(new[] { "Unknown command" }, StringSplitOptions.None).Length - 1);
            Assert.DoesNotContain("サンプル実行", output);
            Assert.DoesNotContain("QUAVIREL Electrical", output);
            Assert.DoesNotContain("[ファイルバージョン]", output);
            Assert.DoesNotContain("failed", output + errors);
            Assert.False(Directory.Exists(Path.Combine(appDataRoot, "QUAVIREL Electrical")));
            Directory.Delete(appDataRoot, true);
        }

        /// <summary>Closing a drawing in the background leaves the click listener on the active drawing's window.</summary>
        [Fact]
        public void ClosingABackgroundDrawingKeepsListeningToTheActiveDrawingWindow()
        {
            HostSession.OnHost(() =>
            {
                var docs = CoreApplication.DocumentManager;
                // Two new drawings; the second is made active before the first, now in the
                // background, is closed.
                Document background = docs.Add(null);
                Document active = docs.Add(null);
                docs.MdiActiveDocument = active;
                background.CloseAndDiscard();
                // The listener is a non-public static property, so it is read by reflection.
                var listener = (NativeWindow)typeof(ExtendApplication).GetProperty("WinMessageListener",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
                Assert.Equal(active.Window.Handle, listener.Handle);
                // Closes the remaining drawing so later tests in the shared host start without it.
                active.CloseAndDiscard();
            });
        }
    }
}
