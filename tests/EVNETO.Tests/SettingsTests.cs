/*
 * Tests the settings commands run through the host session. ConfigSystem writes database paths to
 * System.profile and reloads the spec holders, ConfigUser and ConfigSwitch write User.ini and set
 * the snap and grid system variables, and EleVersion and EleVersionPrompt show the version of the
 * assembly. Each test that changes settings works inside a SavedSettings, which snapshots both
 * files, the snap/grid variables and the SystemManager paths when created and restores them on
 * dispose before reloading the spec database. Dialogs are answered by registering a callback with
 * HostSession.AnswerDialog before the command runs, and Ui finds their controls by name.
 * MessageBoxes catches message boxes on the WinForms idle loop and records their texts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Ini;
using EVNETO.Common.SQLite;
using EVNETO.GUI;
using Valrolio.Quavirel.Geometry;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;
using WinFormsApplication = System.Windows.Forms.Application;

namespace EVNETO.Tests
{
    /// <summary>C1-C3, C8: the system and user settings, the snap/grid mode switch and the version.</summary>
    [Collection("Host")]
    public class SettingsTests
    {
        private readonly HostSession session;

        public SettingsTests(HostSession session)
        {
            this.session = session;
        }

        /// <summary>
        /// Recomputed on each get from HostSession.AppDataRoot; these are the same two files that
        /// SavedSettings snapshots and restores.
        /// </summary>
        private static string AppData
        {
            get { return Path.Combine(HostSession.AppDataRoot, "QUAVIREL Electrical"); }
        }

        private static string ProfileFile
        {
            get { return Path.Combine(AppData, "Profile", "System.profile"); }
        }

        private static string UserIni
        {
            get { return Path.Combine(AppData, "Properties", "User.ini"); }
        }

        [Fact]
        public void ConfigSystemWritesThePathsToTheProfileAndReloadsTheSpecDatabase()
        {
            using (var saved = new SavedSettings())
            {
                // The test edits a copy in its own temporary folder, so the database the session
                // started with is not written; the folder is deleted when the SavedSettings is
                // disposed.
                string spec = saved.Copy(SystemManager.Instance.SpecDBPath);
                using (var db = new DBConnection(spec, false))
                {
                    // the copy holds only this test's row, whatever other tests registered
                    db.Execute("DELETE FROM SPEC_HOLDER");
                    // The assertions below expect exactly one pattern box after the reload, keyed
                    // 42 and named PB-42, which is read from this JSON DATA column.
                    db.Execute("INSERT INTO SPEC_HOLDER (ID, DATA) VALUES (42, '{\"PatternBoxName\":\"PB-42\"}')");
                }
                string master = saved.Copy(SystemManager.Instance.MasterDBPath);
                // Only a path under the test folder; nothing creates it here, and the test checks
                // only that it is written to the profile.
                string symbols = Path.Combine(saved.Folder, "Symbol");

                string catalogShown = null;
                // The callback is registered before session.Run so the dialog opened by
                // ConfigSystem is answered; catalogShown captures the catalog path as shown before
                // any edit.
                HostSession.AnswerDialog<FormConfigSystem>(f =>
                {
                    catalogShown = Ui.PathText(f, "pathCatalog");
                    Ui.SetPathText(f, "pathMaster", master);
                    Ui.SetPathText(f, "pathSpec", spec);
                    Ui.SetPathText(f, "pathSymbol", symbols);
                    Ui.Click(f, "btnOK");
                });
                session.Run("ConfigSystem\n");

                Assert.Equal(saved.CatalogDBPath, catalogShown);
                string profile = File.ReadAllText(ProfileFile);
                Assert.Contains("Master=" + master, profile);
                Assert.Contains("Spec=" + spec, profile);
                Assert.Contains("Symbol=" + symbols, profile);
                Assert.Equal(master, SystemManager.Instance.MasterDBPath);
                Assert.Equal(spec, SystemManager.Instance.SpecDBPath);
                // Assert.Single shows the reload replaced whatever boxes were loaded before with
                // only the copy's row.
                var box = Assert.Single(ExtendApplication.SpecHolderManager.PatternBoxes);
                Assert.Equal(42, box.Key);
                Assert.Equal("PB-42", box.Value.PatternBoxName);
            }
        }

        [Fact]
        public void ConfigSystemCancelledOrPointedAtAMissingSpecDatabaseKeepsWhatIsLoaded()
        {
            using (var saved = new SavedSettings())
            {
                string spec = saved.Copy(SystemManager.Instance.SpecDBPath);
                using (var db = new DBConnection(spec, false))
                {
                    // the copy holds only this test's row, whatever other tests registered
                    db.Execute("DELETE FROM SPEC_HOLDER");
                    db.Execute("INSERT INTO SPEC_HOLDER (ID, DATA) VALUES (900007, '{\"PatternBoxName\":\"PB-7\"}')");
                }
                // Kept as text so the Cancel step can be checked byte for byte against the file
                // afterwards.
                string profileBefore = File.ReadAllText(ProfileFile);

                // Cancel: nothing is written, nothing reloaded.
                HostSession.AnswerDialog<FormConfigSystem>(f =>
                {
                    Ui.SetPathText(f, "pathSpec", spec);
                    Ui.Click(f, "btnCancel");
                });
                session.Run("ConfigSystem\n");
                Assert.Equal(profileBefore, File.ReadAllText(ProfileFile));
                // saved.SpecDBPath is the path read when the SavedSettings was created, so an
                // unchanged path means nothing was applied.
                Assert.Equal(saved.SpecDBPath, SystemManager.Instance.SpecDBPath);
                Assert.DoesNotContain(ExtendApplication.SpecHolderManager.PatternBoxes, b => b.Key == 900007);

                // OK with the copy: its row is loaded.
                HostSession.AnswerDialog<FormConfigSystem>(f =>
                {
                    Ui.SetPathText(f, "pathSpec", spec);
                    Ui.Click(f, "btnOK");
                });
                session.Run("ConfigSystem\n");
                Assert.Contains(ExtendApplication.SpecHolderManager.PatternBoxes, b => b.Key == 900007);

                // OK with a path where no database is: the path is written, the loaded boxes stay.
                string missing = Path.Combine(saved.Folder, "none.sqlite3");
                HostSession.AnswerDialog<FormConfigSystem>(f =>
                {
                    Ui.SetPathText(f, "pathSpec", missing);
                    Ui.Click(f, "btnOK");
                });
                session.Run("ConfigSystem\n");
                Assert.Contains("Spec=" + missing, File.ReadAllText(ProfileFile));
                Assert.Equal(missing, SystemManager.Instance.SpecDBPath);
                Assert.Contains(ExtendApplication.SpecHolderManager.PatternBoxes, b => b.Key == 900007);
            }
        }

        [Fact]
        public void ConfigUserWritesUserIniAndAppliesTheChosenModesSnapAndGrid()
        {
            using (new SavedSettings())
            {
                HostSession.AnswerDialog<FormConfigUser>(f =>
                {
                    // mode 2: grid 7.5 on both axes (X and Y kept the same), snap off
                    Ui.Find<NumericUpDown>(f, "numGridX2").Value = 7.5m;
                    Ui.Find<RadioButton>(f, "rdbSnapOFF2").Checked = true;
                    // The mode is set last, after the mode-2 controls, and OK then writes all of
                    // them.
                    Ui.Find<NumericUpDown>(f, "numMode").Value = 2;
                    Ui.Click(f, "btnOK");
                });
                session.Run("ConfigUser\n");

                string ini = File.ReadAllText(UserIni);
                Assert.Contains("mode=2", ini);
                // The values are written with two decimals, and the Y value matches X. grid1=1
                // checks that the mode-1 grid key is still in the file alongside the new mode-2
                // keys.
                Assert.Contains("gridValueX2=7.50", ini);
                Assert.Contains("gridValueY2=7.50", ini);
                Assert.Contains("snap2=0", ini);
                Assert.Contains("grid1=1", ini);
                // GRIDUNIT comes back as a Point2d. GRIDMODE 1 comes from mode 2's grid switch,
                // which the test leaves as it found it; only snap is turned off.
                Assert.Equal(new Point2d(7.5, 7.5), CoreApplication.GetSystemVariable("GRIDUNIT"));
                Assert.Equal(1, Convert.ToInt32(CoreApplication.GetSystemVariable("GRIDMODE")));
                Assert.Equal(0, Convert.ToInt32(CoreApplication.GetSystemVariable("SNAPMODE")));
            }
        }

        [Fact]
        public void ConfigSwitchWritesTheTypedModeAndAppliesItsSnapAndGrid()
        {
            using (new SavedSettings())
            {
                // The mode-3 keys are written straight into User.ini before the command reads
                // them; SavedSettings puts the file back afterwards.
                var ini = new IniFile(IniFile.FileKind.User);
                ini.SetValue("ConfigSwitch", "snap3", 1);
                ini.SetValue("ConfigSwitch", "snapValueX3", "2.5");
                ini.SetValue("ConfigSwitch", "snapValueY3", "0");
                ini.SetValue("ConfigSwitch", "grid3", 0);

                // The typed 3 answers the command's mode prompt; the returned string is the
                // command-line output that the next assertions search.
                string output = session.Run("ConfigSwitch\n3\n");

                Assert.Contains("mode=3", File.ReadAllText(UserIni));
                // The grid spacing (5,5) is not set by this test; it is whatever mode 3 already
                // held in User.ini.
                Assert.Contains("mode:3 Grid:OFF-(5,5) Snap:ON-(2.5,0)", output);
                Assert.Equal(0, Convert.ToInt32(CoreApplication.GetSystemVariable("GRIDMODE")));
                Assert.Equal(1, Convert.ToInt32(CoreApplication.GetSystemVariable("SNAPMODE")));
                // a zero snap spacing is raised to 0.0001
                Assert.Equal(new Point2d(2.5, 0.0001), CoreApplication.GetSystemVariable("SNAPUNIT"));
            }
        }

        [Fact]
        public void ConfigSwitchWithoutANumberReportsTheErrorAndWritesNothing()
        {
            using (new SavedSettings())
            {
                // The text is compared afterwards to show that a non-numeric answer leaves
                // User.ini unchanged.
                string before = File.ReadAllText(UserIni);
                // The idle handler must be attached before the command runs so the box is caught
                // while it is shown; Assert.Single proves exactly one box appeared.
                using (var boxes = new MessageBoxes())
                {
                    session.Run("ConfigSwitch\nabc\n");
                    Assert.Contains("環境設定 モード切替", Assert.Single(boxes.Texts));
                }
                Assert.Equal(before, File.ReadAllText(UserIni));
            }
        }

        [Fact]
        public void EleVersionShowsTheProductAndFileVersion()
        {
            // The expected values are read from the file of the assembly that defines
            // ExtendApplication, so the test needs no fixed version.
            var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(ExtendApplication).Assembly.Location);
            string shown = null;
            HostSession.AnswerDialog<FormVersion>(f =>
            {
                // The three labels are joined with "|" so a single Equal checks them together.
                shown = string.Join("|", new[] { "lblProduct", "lblVersion", "lblFileVersion" }.Select(n => Ui.Find<Label>(f, n).Text));
                Ui.Click(f, "btnOK");
            });
            session.Run("EleVersion\n");
            Assert.Equal(version.ProductName + "|製品バージョン " + version.ProductVersion + "|ファイルバージョン " + version.FileVersion, shown);
        }

        [Fact]
        public void EleVersionPromptWritesTheVersionToModemacroAndTheCommandLine()
        {
            var version = System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(ExtendApplication).Assembly.Location);
            // SavedSettings does not cover MODEMACRO, so it is saved here and put back in the
            // finally block.
            object before = CoreApplication.GetSystemVariable("MODEMACRO");
            try
            {
                // Cleared first so the assertion sees only what the command wrote.
                CoreApplication.SetSystemVariable("MODEMACRO", "");
                string output = session.Run("EleVersionPrompt\n");
                // The expected form is the product version with the file version in brackets,
                // between two ■ marks.
                Assert.Equal(string.Format("■ {0}({1}) ■", version.ProductVersion, version.FileVersion), CoreApplication.GetSystemVariable("MODEMACRO"));
                Assert.Contains("[製品バージョン]" + version.ProductVersion + " [ファイルバージョン]" + version.FileVersion, output);
            }
            finally
            {
                CoreApplication.SetSystemVariable("MODEMACRO", before);
            }
        }
    }

    /// <summary>
    /// Keeps the profile, User.ini, the database paths and the snap/grid variables of the session as they were,
    /// and gives copies of the shipped databases in a folder of the test's own.
    /// </summary>
    internal sealed class SavedSettings : IDisposable
    {
        /// <summary>
        /// The four system variables captured in the constructor and written back in Dispose.
        /// </summary>
        private static readonly string[] SnapGrid = { "GRIDMODE", "GRIDUNIT", "SNAPMODE", "SNAPUNIT" };
        /// <summary>
        /// Maps each file's full path to its text as read in the constructor.
        /// </summary>
        private readonly Dictionary<string, string> files = new Dictionary<string, string>();
        private readonly Dictionary<string, object> variables = new Dictionary<string, object>();
        /// <summary>
        /// These fields are initialised when the instance is created, so they hold the paths in
        /// force before the test changes them; Dispose writes them back.
        /// </summary>
        public readonly string MasterDBPath = SystemManager.Instance.MasterDBPath;
        public readonly string CatalogDBPath = SystemManager.Instance.CatalogDBPath;
        public readonly string SpecDBPath = SystemManager.Instance.SpecDBPath;
        /// <summary>
        /// A new GUID per instance gives each test its own folder, so copies made by different
        /// tests do not collide.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "evneto-settings-" + Guid.NewGuid().ToString("N"));

        public SavedSettings()
        {
            Directory.CreateDirectory(Folder);
            string appData = Path.Combine(HostSession.AppDataRoot, "QUAVIREL Electrical");
            // Both files must already exist; otherwise ReadAllText throws and the constructor
            // fails before anything is saved.
            foreach (string file in new[] { Path.Combine(appData, "Profile", "System.profile"), Path.Combine(appData, "Properties", "User.ini") })
                files[file] = File.ReadAllText(file);
            foreach (string name in SnapGrid)
                variables[name] = CoreApplication.GetSystemVariable(name);
        }

        /// <summary>A copy of the database in the test's own folder.</summary>
        public string Copy(string database)
        {
            string copy = Path.Combine(Folder, Path.GetFileName(database));
            // File.Copy without overwrite throws if a file of that name is already in Folder, so
            // each database file name can be copied only once per instance.
            File.Copy(database, copy);
            return copy;
        }

        public void Dispose()
        {
            // Files, variables and paths are restored first, then the spec database is reloaded on
            // the host from the restored path. The folder is deleted last, once nothing loaded
            // still points at the copies.
            foreach (var file in files)
                File.WriteAllText(file.Key, file.Value);
            foreach (var variable in variables)
                CoreApplication.SetSystemVariable(variable.Key, variable.Value);
            SystemManager.Instance.MasterDBPath = MasterDBPath;
            SystemManager.Instance.CatalogDBPath = CatalogDBPath;
            SystemManager.Instance.SpecDBPath = SpecDBPath;
            HostSession.OnHost(() => ExtendApplication.SpecHolderManager.LoadDb());
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>Answers every message box shown while it lives, keeping their texts.</summary>
    internal sealed class MessageBoxes : IDisposable
    {
        /// <summary>
        /// Kept in a field so Dispose can remove the same delegate from Application.Idle.
        /// </summary>
        private readonly EventHandler handler;
        public readonly List<string> Texts = new List<string>();

        public MessageBoxes(Func<string, DialogResult> answer = null)
        {
            handler = (s, e) =>
            {
                // The box is found by the name of its form type. A box whose Tag is already this
                // instance has been handled, so it is recorded once even though Idle fires many
                // times.
                var box = WinFormsApplication.OpenForms.Cast<Form>()
                    .FirstOrDefault(f => f.Visible && f.Modal && f.GetType().Name == "MessageBoxForm" && !ReferenceEquals(f.Tag, this));
                if (box == null)
                    return;
                box.Tag = this;
                // The box's text is read by reflection from the private msgbox_text field of that
                // form type.
                string text = (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box);
                Texts.Add(text);
                // Setting DialogResult on a modal form closes it. The optional callback picks the
                // result from the text; without one every box gets OK.
                box.DialogResult = answer == null ? DialogResult.OK : answer(text);
            };
            // Idle is raised each time the message loop runs out of messages, including inside the
            // modal loop of a shown box, which lets the handler reach it.
            WinFormsApplication.Idle += handler;
        }

        public void Dispose()
        {
            WinFormsApplication.Idle -= handler;
        }
    }

    /// <summary>Finds and works the controls of an open form by their names.</summary>
    internal static class Ui
    {
        public static T Find<T>(Control form, string name) where T : Control
        {
            // Searches every nested child control; Single throws if no control or more than one
            // control has the name, and the cast throws if the control is of another type.
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void Click(Control form, string name)
        {
            Find<Button>(form, name).PerformClick();
        }

        public static string PathText(Control form, string name)
        {
            return Find<EVNETO.GUI.Control.UserCtrlFilePath>(form, name).PathText;
        }

        public static void SetPathText(Control form, string name, string path)
        {
            Find<EVNETO.GUI.Control.UserCtrlFilePath>(form, name).PathText = path;
        }
    }
}
