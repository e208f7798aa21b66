/*
 * Declares a sealed, disposable object whose properties are typed as lookups, command stacks,
 * editors, engines and other host objects, plus one static DoNothing property and a color-name
 * method. Its constructor is internal, so only the library creates instances. Disposal follows the
 * standard pattern: Dispose() runs Dispose(true), which reaches DisposeProperties, and then
 * suppresses finalization.
 */
using System;
using System.Linq;
using Valrolio.Quavirel.Colors;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.ApplicationServices;

namespace Valrolio.Quavirel.Windows.Data
{
	#region DataBindings
	#region Class Definition
	public sealed partial class DataBindings : IDisposable
	{
		/// <summary>
		/// Internal, so code outside the assembly cannot construct DataBindings directly.
		/// </summary>
		internal DataBindings()
		{
			throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
		}
	
		public void Refresh()
		{
			throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
		}
		
		/// <summary>
		/// DoNothing is the only static member; the other members need an instance.
		/// </summary>
		public static object DoNothing
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public BlockDialogModelInsert BlockDialogModelInsert
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public Commands3DPrint Commands3DPrint
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public object ArrayCreation
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		/// <summary>
		/// This ILookup takes one type argument, so it is not System.Linq's two-argument ILookup.
		/// </summary>
		public ILookup<ColorSetting> ColorSettings
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public CommandEditorManager CommandEditorManager
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public Views2DCommands Views2DCommands
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public ThemeEngine ThemeEngine
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public HatchCommands HatchCommands
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public EffectivePropertySource EffectivePropertySource
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public EplotExport EplotExport
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public object CurrentViewport
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public LightEngine LightEngine
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public Render.RapidRT.RenderEngine RenderEngine
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public AnimationEditor AnimationEditor
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public SysvarMonitorState SysvarMonitorState
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public IsoDraft IsoDraft
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}

		public GeoData GeoData
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}

		public BlockEditor BlockEditor
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		/// <summary>
		/// Uses the same single-argument ILookup, here over WPF ICommand.
		/// </summary>
		public ILookup<System.Windows.Input.ICommand> ViewportsCommands
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}

		public TextSize TextSize
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public InplaceTextEditor InplaceTextEditor
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public CommandStack ActiveCommands
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public ILookup<Command> Commands
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public ILookup<NativeFunction> NativeFunctions
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public ILookup<SystemVariable> SystemVariables
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public DataItemCollections Collections
		{
			get
			{
				throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
			}
		}
		
		public string GetLocalColorName(Colors.Color acadColor)
		{
			throw new Valrolio.Quavirel.Runtime.Exception(ErrorStatus.NotImplementedYet);
		}
	}
	#endregion
	
	#region Disposable Implementation
	public sealed partial class DataBindings
	{
		private void DisposeProperties()
		{
		}
		
		/// <summary>
		/// Standard dispose pattern: managed cleanup runs through Dispose(true), and finalization
		/// is suppressed afterwards.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// With isDisposing false nothing is done, so a finalizer-style call touches no properties.
		/// </summary>
		protected void Dispose(bool isDisposing)
		{
			if (isDisposing)
				DisposeProperties();
		}
	}
	#endregion	
	#endregion	
}
