/*
 * Checks that the Disabler command acts as a toggle, using the one HostSession shared by the
 * "Host" collection and running each command line through it. The first test checks that a first
 * run blocks the Sample command and document activation, and that a second run restores both. The
 * second test checks that BCLOSE, while blocked, shows a single save question in a message box.
 * Cancel leaves the disabler on, and Yes turns it off and runs BCLOSE with the answer S. Each test
 * calls TurnOff in finally, so a failure does not leave later tests blocked.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Valrolio.Quavirel.ApplicationServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Runtime;
using Xunit;
using CoreApplication = Valrolio.Quavirel.ApplicationServices.Core.Application;

namespace EVNETO.Tests
{
    /// <summary>
    /// The host's BCLOSE (closes the block editor, asking Save/Discard) as a command of the tests: the stand-in has no
    /// block editor. It records the answer it gets.
    /// </summary>
    public class TestBlockCloseCommand
    {
        /// <summary>
        /// The list is static, so answers from earlier runs stay until Clear is called. A prompt
        /// that does not end OK is recorded as "*" followed by its status name.
        /// </summary>
        public static readonly List<string> Answers = new List<string>();

        [CommandMethod("BCLOSE")]
        public void Close()
        {
            var doc = CoreApplication.DocumentManager.MdiActiveDocument;
            PromptResult answer = doc.Editor.GetString("\nSave changes [Save/Discard]:");
            Answers.Add(answer.Status == PromptStatus.OK ? answer.StringResult : "*" + answer.Status);
        }
    }

    /// <summary>T6: the command-disabler test command.</summary>
    [Collection("Host")]
    public class DisablerTests
    {
        private const string SampleText = "QUAVIREL Electrical サンプル実行";
        private readonly HostSession session;

        public DisablerTests(HostSession session)
        {
            this.session = session;
            // xUnit builds a new instance for each test, so this registration runs on the host
            // thread before every test.
            HostSession.OnHost(() => CommandLine.RegisterCommands(typeof(TestBlockCloseCommand).Assembly));
        }

        private static bool DisablerOn()
        {
            // Reads the private static cmdDisabler field through reflection. A non-null value
            // counts as "on", so the tests do not depend on any output text.
            var field = typeof(EVNETO.Common.Utility.CommandDisabler).Assembly.GetType("EVNETO.Test.Raltara.CmdTestCabinet")
                .GetField("cmdDisabler", BindingFlags.Static | BindingFlags.NonPublic);
            return HostSession.OnHost(() => field.GetValue(null) != null);
        }

        /// <summary>Whatever a test leaves on is turned off, so that the other tests' commands run.</summary>
        private void TurnOff()
        {
            // Disabler toggles, so it is run only when it is on; running it otherwise would turn
            // it on.
            if (DisablerOn())
                session.Run("Disabler\n");
        }

        [Fact]
        public void Disabler_LetsOnlyLineAndItselfRunUntilItIsCalledAgain()
        {
            try
            {
                session.Run("Disabler\n");
                string blocked = session.Run("Sample\n");
                Assert.DoesNotContain(SampleText, blocked);
                Assert.False(HostSession.OnHost(() => CoreApplication.DocumentManager.DocumentActivationEnabled));

                session.Run("Disabler\n");
                Assert.Contains(SampleText, session.Run("Sample\n"));
                Assert.True(HostSession.OnHost(() => CoreApplication.DocumentManager.DocumentActivationEnabled));
            }
            finally
            {
                TurnOff();
            }
        }

        [Fact]
        public void BlockedBClose_AsksToSave_CancelKeepsTheDisabler_YesPostsBCloseWithSave()
        {
            try
            {
                // Answers is static and may hold entries from earlier runs, so it is cleared
                // before counting.
                TestBlockCloseCommand.Answers.Clear();
                session.Run("Disabler\n");

                // The message box is answered with Cancel, and its text is collected. BCLOSE must
                // then not run, so Answers stays empty and the disabler stays on.
                using (var boxes = new WireNumberTests.MessageBoxAnswers(DialogResult.Cancel))
                {
                    string output = session.Run("BCLOSE\n");
                    Assert.True(boxes.Texts.Count == 1 && boxes.Texts[0] == "保存しますか?", output);
                }
                Assert.Empty(TestBlockCloseCommand.Answers);
                Assert.True(DisablerOn());

                using (var boxes = new WireNumberTests.MessageBoxAnswers(DialogResult.Yes))
                {
                    string output = session.Run("BCLOSE\n");
                    Assert.True(boxes.Texts.Count == 1, output);
                    // The question comes on idle, then the disabler is off and BCLOSE is posted with its answer S.
                    Assert.Equal(new[] { "S" }, TestBlockCloseCommand.Answers);
                }
                Assert.False(DisablerOn());
                Assert.Contains(SampleText, session.Run("Sample\n"));
            }
            finally
            {
                TurnOff();
            }
        }
    }
}
