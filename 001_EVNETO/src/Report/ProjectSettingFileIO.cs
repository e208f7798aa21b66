/*
 * Exports and imports a project's settings as an XML file through save and open dialogs. Export
 * copies values from a ProjectNode into the flat ProjectSetting class and serializes it. Import
 * deserializes a ProjectSetting and writes its values back through Load. Both directions use
 * Shift_JIS and share the static DEFAULT_FILENAME, which each confirmed dialog updates, so the
 * next dialog opens with the last chosen path.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Windows.Forms;
using EVNETO.ProjectObject;

namespace EVNETO.Report
{
	public class ProjectSettingFileIO
	{
		/// <summary>
		/// Dialog filter in the "description|pattern" form.
		/// </summary>
		public const string xmlFilter = "xml files (*.xml)|*.xml";
		/// <summary>
		/// Mutable and shared by both dialogs; holds the full path of the last file chosen, not
		/// only a default name.
		/// </summary>
		public static string DEFAULT_FILENAME = "ProjectSetting.xml";

		/// <summary>
		/// Does nothing if the dialog is cancelled; an existing file is overwritten, since append
		/// is false.
		/// </summary>
		public static void ExportProjectSettingXML(ProjectNode node)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.FileName = DEFAULT_FILENAME;
			dlg.Filter = xmlFilter;
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				DEFAULT_FILENAME = dlg.FileName;
				ProjectSetting st = new ProjectSetting(node);
				XmlSerializer serializer
					 = new XmlSerializer(typeof(ProjectSetting));
				// The same encoding is used on import, so Japanese text round-trips. The
				// serializer writes this writer's encoding into the XML declaration.
				Encoding enc = Encoding.GetEncoding("Shift_JIS");
				using (StreamWriter sw = new StreamWriter(dlg.FileName, false, enc))
				{
					serializer.Serialize(sw, st);
				}
			}
		}

		public static void ImportProjectSettingXML(ProjectNode node)
		{
			OpenFileDialog dlg = new OpenFileDialog();
			dlg.FileName = DEFAULT_FILENAME;
			dlg.Filter = xmlFilter;
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				DEFAULT_FILENAME = dlg.FileName;
				XmlSerializer serializer
					 = new XmlSerializer(typeof(ProjectSetting));
				Encoding enc = Encoding.GetEncoding("Shift_JIS");
				// Any DOCTYPE in the file makes reading throw an XmlException, and no external
				// resource is fetched.
				var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
				// Byte-order-mark detection is off, so the file is always decoded as Shift_JIS.
				using (StreamReader sr = new StreamReader(dlg.FileName, enc, false))
				using (XmlReader xr = XmlReader.Create(sr, settings))
				{
					// The as-cast yields null when the result is not a ProjectSetting.
					var st = serializer.Deserialize(xr) as ProjectSetting;
					st.Load(node);
				}
			}
		}

		/// <summary>
		/// XmlSerializer needs the public parameterless constructor and uses the public read/write
		/// property names as element names, so renaming a property changes the file format and
		/// stops older files from filling that value.
		/// </summary>
		[Serializable]
		public class ProjectSetting
		{
			public string Name { get; set; } = string.Empty;
			public string Folder { get; set; } = string.Empty;
			public string Description { get; set; } = string.Empty;
			public string Standard { get; set; } = string.Empty;
			public long BaseID { get; set; }
			public long InfoID { get; set; }
			public List<string> InfoList { get; set; } = new List<string>();
			public string InfoName { get; set; } = string.Empty;
			public int Countup { get; set; }
			public int Rotate { get; set; }
			public int Position { get; set; }
			public int Deployment { get; set; }
			public int AngleV { get; set; }
			public string Prefix { get; set; } = string.Empty;
			public int StartNumber { get; set; }
			public string Suffix { get; set; } = string.Empty;
			/// <summary>
			/// The XML name differs from the node property it maps to, StyleLineNumber.Offset.
			/// </summary>
			public double numOffset { get; set; }
			public double Radian { get; set; }
			public double TextHeight { get; set; }
			public string Format { get; set; } = string.Empty;
			public int NumberOrder { get; set; }
			public int ZuwakuGrid { get; set; }
			public int XrefStyle { get; set; }
			public int WireCross { get; set; }
			public int WireTMark { get; set; }
			public int OverlapString { get; set; }
			public int ConnectPointShape { get; set; }
			public int ContactTablePageType { get; set; }
			public string LocTE { get; set; } = string.Empty;
			public string LocTI { get; set; } = string.Empty;
			public string LocCE { get; set; } = string.Empty;
			public string LocCI { get; set; } = string.Empty;
			public double LocSpan { get; set; }
			/// <summary>
			/// Filled from the same node value as LocSpan. In Load it is written after LocSpan and
			/// so decides the result: a file with LocSpan 5 and numLocSpan 7 sets the node to 7.
			/// </summary>
			public double numLocSpan { get; set; }
			public double ConnectPointSize { get; set; }
			public double JumpSymbolRadius { get; set; }
			public double TwistSymbolWidth { get; set; }
			public string CableExternal { get; set; } = string.Empty;
			public string CableInternal { get; set; } = string.Empty;
			public bool IgnoreCableTerminal { get; set; }
			public string DefaultFile { get; set; } = string.Empty;
			public double SpaceX { get; set; }
			public double SpaceY { get; set; }
			public bool Topped { get; set; }
			public double numSize { get; set; }

			public ProjectSetting() { }

			/// <summary>
			/// Captures the node's current values for export.
			/// </summary>
			public ProjectSetting(ProjectNode node)
			{
				Name = node.Name;
				Folder = node.Folder;
				Description = node.Description;
				Standard = node.Standard;
				BaseID = node.Info.BaseID;
				InfoID = node.Info.InfoID;
				InfoList = node.Info.InfoList;
				InfoName = node.Info.InfoName;
				Countup = node.StyleLineNumber.Countup;
				Rotate = node.StyleLineNumber.Rotate;
				Position = node.StyleLineNumber.Position;
				Deployment = node.StyleLineNumber.Deployment;
				AngleV = node.StyleLineNumber.AngleV;
				Prefix = node.StyleLineNumber.Prefix;
				StartNumber = node.StyleLineNumber.StartNumber;
				Suffix = node.StyleLineNumber.Suffix;
				numOffset = node.StyleLineNumber.Offset;
				Radian = node.StyleLineNumber.Radian;
				TextHeight = node.StyleLineNumber.TextHeight;
				Format = node.StyleLineNumber.Format;
				NumberOrder = node.StyleType.NumberOrder;
				ZuwakuGrid = node.StyleType.ZuwakuGrid;
				XrefStyle = node.StyleType.XrefStyle;
				WireCross = node.StyleType.WireCross;
				WireTMark = node.StyleType.WireTMark;
				OverlapString = node.StyleType.OverlapString;
				ConnectPointShape = node.StyleType.ConnectPointShape;
				ContactTablePageType = node.StyleType.ContactTablePageType;
				LocTE = node.StyleType.LocTE;
				LocTI = node.StyleType.LocTI;
				LocCE = node.StyleType.LocCE;
				LocCI = node.StyleType.LocCI;
				LocSpan = node.StyleType.LocSpan;
				numLocSpan = node.StyleType.LocSpan;
				ConnectPointSize = node.StyleType.ConnectPointSize;
				JumpSymbolRadius = node.StyleType.JumpSymbolRadius;
				TwistSymbolWidth = node.StyleType.TwistSymbolWidth;
				CableExternal = node.StyleType.CableExternal;
				CableInternal = node.StyleType.CableInternal;
				IgnoreCableTerminal = node.StyleType.IgnoreCableTerminal;
				DefaultFile = node.StyleContactTable.DefaultFile;
				SpaceX = node.StyleContactTable.SpaceX;
				SpaceY = node.StyleContactTable.SpaceY;
				Topped = node.StyleSymbol.Topped;
			}

			/// <summary>
			/// Writes every captured value back except Name, so an import keeps the node's own
			/// name.
			/// </summary>
			public void Load(ProjectNode node)
			{
				node.Folder = Folder;
				node.Description = Description;
				node.Standard = Standard;
				node.Info.BaseID = BaseID;
				node.Info.InfoID = InfoID;
				node.Info.InfoList = InfoList;
				node.Info.InfoName = InfoName;
				node.StyleLineNumber.Countup = Countup;
				node.StyleLineNumber.Rotate = Rotate;
				node.StyleLineNumber.Position = Position;
				node.StyleLineNumber.Deployment = Deployment;
				node.StyleLineNumber.AngleV = AngleV;
				node.StyleLineNumber.Prefix = Prefix;
				node.StyleLineNumber.StartNumber = StartNumber;
				node.StyleLineNumber.Suffix = Suffix;
				node.StyleLineNumber.Offset = numOffset;
				node.StyleLineNumber.Radian = Radian;
				node.StyleLineNumber.TextHeight = TextHeight;
				node.StyleLineNumber.Format = Format;
				node.StyleType.NumberOrder = NumberOrder;
				node.StyleType.ZuwakuGrid = ZuwakuGrid;
				node.StyleType.XrefStyle = XrefStyle;
				node.StyleType.WireCross = WireCross;
				node.StyleType.WireTMark = WireTMark;
				node.StyleType.OverlapString = OverlapString;
				node.StyleType.ConnectPointShape = ConnectPointShape;
				node.StyleType.ContactTablePageType = ContactTablePageType;
				node.StyleType.LocTE = LocTE;
				node.StyleType.LocTI = LocTI;
				node.StyleType.LocCE = LocCE;
				node.StyleType.LocCI = LocCI;
				node.StyleType.LocSpan = LocSpan;
				node.StyleType.LocSpan = numLocSpan;
				node.StyleType.ConnectPointSize = ConnectPointSize;
				node.StyleType.JumpSymbolRadius = JumpSymbolRadius;
				node.StyleType.TwistSymbolWidth = TwistSymbolWidth;
				node.StyleType.CableExternal = CableExternal;
				node.StyleType.CableInternal = CableInternal;
				node.StyleType.IgnoreCableTerminal = IgnoreCableTerminal;
				node.StyleContactTable.DefaultFile = DefaultFile;
				node.StyleContactTable.SpaceX = SpaceX;
				node.StyleContactTable.SpaceY = SpaceY;
				node.StyleSymbol.Topped = Topped;
			}

		}



	}
}
