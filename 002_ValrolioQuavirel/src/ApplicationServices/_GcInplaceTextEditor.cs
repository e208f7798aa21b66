/*
 * Wraps the native in-place text editor and its settings. Both classes reinterpret UnmanagedObject
 * through GetImpObj. The settings class offers read-only properties that call a native getter on
 * each access and cast integer results to the nested EditFlags and EntityType enums. The editor
 * class defines the TextUndoType values, and its deletion override frees nothing.
 */
using System;
using Valrolio.Quavirel.Runtime;
using Valrolio.Quavirel.DatabaseServices;

namespace Valrolio.Quavirel.ApplicationServices
{
	#region InplaceTextEditor
	#region Class Definition
	[Wrapper("AcEdInplaceTextEditor")]
	unsafe public partial class InplaceTextEditor : TextEditor
	{
		#region Constructor
		internal NativeRef<GcEdInplaceTextEditor> GetImpObj()
		{
			return new NativeRef<GcEdInplaceTextEditor>(UnmanagedObject);
		}

		internal InplaceTextEditor(IntPtr unmanagedPointer, bool autoDelete) : base(unmanagedPointer, autoDelete)
		{
		}
		#endregion

		#region Dispose
		/// <summary>
		/// This override deletes no native object, so disposing the wrapper leaves the native
		/// editor to its owner.
		/// </summary>
		protected override void DeleteUnmanagedObject()
		{
		}
		#endregion

		#region undo type
		/// <summary>
		/// Values start at 1 and rise by one in declaration order, so UndoBoldOn is 2 and
		/// UndoDimensionTemplate is 61; inserting or reordering members shifts every later value.
		/// </summary>
		public enum TextUndoType
		{
			UndoTyping = 1,
			UndoBoldOn,
			UndoBoldOff,
			UndoItalicOn,
			UndoItalicOff,
			UndoUnderlineOn,
			UndoUnderlineOff,
			UndoOverlineOn,
			UndoOverlineOff,
			UndoFont,
			UndoHeight,
			UndoColor,
			UndoObliqueAngle,
			UndoWidthScale,
			UndoTrackingFactor,
			UndoLanguage,
			UndoBackspace,
			UndoDelete,
			UndoPaste,
			UndoCut,
			UndoStack,
			UndoUnstack,
			UndoStackProperties,
			UndoFieldInsert,
			UndoFieldConvert,
			UndoFieldUpdate,
			UndoSymbolInsert,
			UndoAutoField,
			UndoAutoStack,
			UndoAutoSymbol,
			UndoAutoDTextEscape,
			UndoAutoMifOrCif,
			UndoAutoDimension,
			UndoAutoDimBreak,
			UndoAutoSpell,
			UndoStyle,
			UndoAttachment,
			UndoChangeCase,
			UndoImportText,
			UndoCombineParagraphs,
			UndoRemoveCharFormatting,
			UndoRemoveParaFormatting,
			UndoRemoveAllFormatting,
			UndoReplaceAll,
			UndoReplace,
			UndoParagraphAttributes,
			UndoSetDefinedWidth,
			UndoSetDefinedHeight,
			UndoCharAttributes,
			UndoWipeout,
			UndoDimensionInsert,
			UndoDimBreakInsert,
			UndoCustomConvert,
			UndoDeleteAndMoveSelection,
			UndoParagraphNumbering,
			UndoCursorAttributes,
			UndoColumns,
			UndoAnnoState,
			UndoDimensionTweak,
			UndoDimensionSymbol,
			UndoDimensionTemplate
		}
		#endregion
	}
		#endregion
	#endregion

	#region InplaceTextEditorSettings
	#region Class Definition
	[Wrapper("AcEdInplaceTextEditorSettings")]
	unsafe public partial class InplaceTextEditorSettings : DisposableWrapper
	{
		#region Constructor
		internal NativeRef<GcEdInplaceTextEditorSettings> GetImpObj()
		{
			return new NativeRef<GcEdInplaceTextEditorSettings>(UnmanagedObject);
		}

		internal InplaceTextEditorSettings(IntPtr unmanagedPointer, bool autoDelete) : base(unmanagedPointer, autoDelete)
		{
		}
		#endregion

		/// <summary>
		/// Bit flags that can be combined; for example, SelectAll | CursorAtEnd is 6.
		/// </summary>
		[Flags]
		public enum EditFlags
		{
			ForceOpaqueBackground = 1,
			SelectAll = 2,
			CursorAtEnd = 4
		}

		/// <summary>
		/// Plain enumeration, not flags; the cast in Type accepts any integer, including values
		/// that match no member.
		/// </summary>
		public enum EntityType
		{
			Default = 0,
			TableCell = 1,
			MultiAttribute = 2
		}
	}
	#endregion
	#endregion

	#region Properties
	public partial class InplaceTextEditorSettings
	{
		/// <summary>
		/// Reads the native value on every access; nothing is cached on the managed side.
		/// </summary>
		public double DefinedHeight
		{
			get
			{ 
				return GetImpObj().Ref.definedHeight(); 
			}
		}
		
		public bool SimpleMText
		{
			get
			{ 
				return GetImpObj().Ref.isSimpleMText(); 
			}
		}

		public bool TabSupported
		{
			get
			{
				return GetImpObj().Ref.isTabSupported();
			}
		}

		public EntityType Type
		{
			get
			{
				// The enum cast does not validate the integer, so an unknown native type comes
				// back as an unnamed EntityType value.
				return (EntityType)GetImpObj().Ref.type();
			}
		}

		public EditFlags Flags
		{
			get
			{
				// The flags cast keeps every bit, including bits that match no named flag.
				return (EditFlags)GetImpObj().Ref.flags();
			}
		}
	}
	#endregion
}
