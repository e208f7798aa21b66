/*
 * Constructs the free-symbol form; its controls come entirely from the designer partial.
 */
namespace EVNETO.Command.FreeSymbol
{
    public partial class FormCreateFreeSymbol : EVNETO.GUI.FormBase
    {
        public FormCreateFreeSymbol()
        {
            // Creates and lays out the designer's controls; their fields stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
