// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): the types that the part-2 DataBindings file names. They are
// empty placeholders: every DataBindings member throws NotImplementedYet before one is needed.
using System.Collections;

namespace Valrolio.Quavirel.Windows.Data
{
    /// <summary>A keyed collection of data items.</summary>
    public interface ILookup<T> : IEnumerable
    {
    }

    public class BlockDialogModelInsert
    {
        internal BlockDialogModelInsert()
        {
        }
    }

    public class Commands3DPrint
    {
        internal Commands3DPrint()
        {
        }
    }

    public class ColorSetting
    {
        internal ColorSetting()
        {
        }
    }

    public class CommandEditorManager
    {
        internal CommandEditorManager()
        {
        }
    }

    public class Views2DCommands
    {
        internal Views2DCommands()
        {
        }
    }

    public class ThemeEngine
    {
        internal ThemeEngine()
        {
        }
    }

    public class HatchCommands
    {
        internal HatchCommands()
        {
        }
    }

    public class EffectivePropertySource
    {
        internal EffectivePropertySource()
        {
        }
    }

    public class EplotExport
    {
        internal EplotExport()
        {
        }
    }

    public class LightEngine
    {
        internal LightEngine()
        {
        }
    }

    public class AnimationEditor
    {
        internal AnimationEditor()
        {
        }
    }

    public class SysvarMonitorState
    {
        internal SysvarMonitorState()
        {
        }
    }

    public class IsoDraft
    {
        internal IsoDraft()
        {
        }
    }

    public class GeoData
    {
        internal GeoData()
        {
        }
    }

    public class BlockEditor
    {
        internal BlockEditor()
        {
        }
    }

    public class TextSize
    {
        internal TextSize()
        {
        }
    }

    public class CommandStack
    {
        internal CommandStack()
        {
        }
    }

    public class Command
    {
        internal Command()
        {
        }
    }

    public class NativeFunction
    {
        internal NativeFunction()
        {
        }
    }

    public class SystemVariable
    {
        internal SystemVariable()
        {
        }
    }

    public class DataItemCollections
    {
        internal DataItemCollections()
        {
        }
    }
}

namespace Valrolio.Quavirel.Windows.Render.RapidRT
{
    public class RenderEngine
    {
        internal RenderEngine()
        {
        }
    }
}
