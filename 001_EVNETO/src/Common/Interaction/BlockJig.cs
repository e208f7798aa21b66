/*
 * Base jig that moves a block reference to the point the user picks: it asks for an insertion
 * point on each sample and writes that point to Position on update.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.EditorInput;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.Common.Interaction
{
    public class BlockJig : EntityJig
    {
        protected BlockReference _blockReference;
        protected Point3d _pos;

        public BlockJig(BlockReference br)
            : base(br)
        {
            _blockReference = br;
            _pos = _blockReference.Position;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptPointOptions jppo = new JigPromptPointOptions("\n挿入点の指定: ");
            jppo.UserInputControls = UserInputControls.Accept3dCoordinates | UserInputControls.NullResponseAccepted;

            PromptPointResult pr = prompts.AcquirePoint(jppo);

            // Cancel ends the drag; any other non-OK result keeps the last position.
            if (pr.Status == PromptStatus.Cancel)
                return SamplerStatus.Cancel;
            if (pr.Status != PromptStatus.OK)
                return SamplerStatus.NoChange;

            // Moves smaller than the global point tolerance report NoChange, so the block is not
            // redrawn for tiny cursor shifts.
            if (_pos.DistanceTo(pr.Value) < Tolerance.Global.EqualPoint)
                return SamplerStatus.NoChange;

            _pos = pr.Value;
            return SamplerStatus.OK;
        }

        protected override bool Update()
        {
            _blockReference.Position = _pos;
            return true;
        }
    }
}
