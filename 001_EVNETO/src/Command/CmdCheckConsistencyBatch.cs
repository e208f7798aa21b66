/*
 * Runs the consistency check command with IsBatch set, skipping the save prompts.
 */
namespace EVNETO.Command
{
    internal class CmdCheckConsistencyBatch : CmdCheckConsistency
    {
        public override void OnCommand()
        {
            IsBatch = true;
            base.OnCommand();
        }
    }
}
