/*
 * Wraps a cable block reference on a drawing page and keeps its attribute texts, a primary flag,
 * and the handles of the terminal symbols and wire segments it links in a CableRecord. AppLoad
 * reads the block's attribute texts into the record, and OnAppLoad restores the flag and both
 * handle lists from extended data stored under the class name. AppSave writes record attributes
 * back to the block, drops terminal handles that no longer resolve to a terminal symbol, stamps
 * the terminal block number into each terminal's TAG attribute, and then stores the xdata from
 * CreateXData. UpdateMember rebuilds both handle lists from page geometry, and the result is
 * persisted by a later AppSave.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common.Attribute;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;
using EVNETO.ProjectObject;
using EVNETO.PageObject;

namespace EVNETO.Command.Cable
{
	public class CableSymbol : Symbol
	{
		public CableRecord Record { get { return _record; } }

		/// <summary>
		/// Handle and PageNodeId write through to this record so that it always carries the same
		/// identity as the base symbol.
		/// </summary>
		private CableRecord _record = new CableRecord();

		public override string Handle
		{
			get
			{
				return base.Handle;
			}
			set
			{
				// The record copy is set before the base value; the getter reads only the base, so
				// both must be assigned here.
				_record.Handle = value;
				base.Handle = value;
			}
		}

		public long PageNodeId
		{
			get { return _record.PageNodeId; }
			private set { _record.PageNodeId = value; }
		}

		public List<string> TerminalHandles { get { return _record.TerminalHandles; } }
		public List<string> SegmentHandles { get { return _record.SegmentHandles; } }

		public CableSymbol(string handle, long pageNodeId)
			: base(handle)
		{
			Handle = handle;
			PageNodeId = pageNodeId;
		}

		public CableSymbol(ObjectId objId, long pageNodeId)
			: base(objId)
		{
			Handle = objId.Handle.ToString();
			PageNodeId = pageNodeId;
		}

		/// <summary>
		/// Returns false when the object is invalid or is not a block reference of this symbol
		/// type. Clearing the attributes first keeps tags that were removed from the block from
		/// staying in the record.
		/// </summary>
		public override bool AppLoad(Transaction tran, Database db)
		{
			if (!IsValid(db))
			{
				return false;
			}

			DBObject obj = GetDBObject(tran, db, OpenMode.ForRead);
			if (!IsThisSymbol(obj, typeof(BlockReference)))
			{
				return false;
			}

			_record.Attributes.Clear();
			foreach (AttributeReference attr in GetAttributeList(obj))
			{
				_record.SetAttribute(attr.Tag, ((DBText)(attr)).TextString);
			}

			return InternalAppLoad(obj, GetType().Name);
		}

		/// <summary>
		/// Only tags already present in the record are written, so block attributes that the record
		/// lacks keep their current text.
		/// </summary>
		public override bool AppSave(Transaction tran, Database db)
		{
			foreach (AttributeReference attr in GetAttributeList(tran, db))
			{
				if (_record.Attributes.ContainsKey(attr.Tag))
				{
					((DBObject)(attr)).UpgradeOpen();
					((DBText)(attr)).TextString = _record.Attributes[attr.Tag];
				}
			}

			PageObjectFactory pof = new PageObjectFactory(tran, db, _record.PageNodeId);

			// Iterates over a copy so that stale handles can be removed from the live list inside
			// the loop.
			foreach (string terminalHandle in _record.TerminalHandles.ToList())
			{
				ObjectId terminalId = DwgInfoUtils.ToObjectId(db, terminalHandle);
				if (!terminalId.IsValid)
				{
					_record.TerminalHandles.Remove(terminalHandle);
					continue;
				}

				// A terminal can be either a CircuitSymbol or a CircuitWireSymbol; the second is
				// tried only when the first lookup returns null.
				CircuitSymbol circuitSymbol = pof.GetSymbol<CircuitSymbol>(terminalId);
				if(circuitSymbol == null)
				{
					circuitSymbol = pof.GetSymbol<CircuitWireSymbol>(terminalId);
				}

				if (circuitSymbol == null || !circuitSymbol.IsTerminal)
				{
					_record.TerminalHandles.Remove(terminalHandle);
					continue;
				}

				foreach (AttributeReference attr in circuitSymbol.GetAttributeList(tran, db))
				{
					// The tag match ignores case, so "tag" and "Tag" are also updated.
					if(string.Compare(attr.Tag, "TAG", true) == 0)
					{
						((DBObject)(attr)).UpgradeOpen();
						((DBText)(attr)).TextString = _record.TerminalBlockNo;
					}
				}
			}

			return InternalAppSave(tran, db, CreateXData());
		}

		/// <summary>
		/// The layout is the app name, 1 or 0 for IsPrimary, then a braced group of terminal
		/// handles and a braced group of segment handles. For example, a primary cable with
		/// terminals A and B and no segments gives: name, 1, {, A, B, }, {, }.
		/// </summary>
		protected override ResultBuffer CreateXData()
		{
			var xdata = new ResultBuffer();
			xdata.Add(DxfCode.ExtendedDataRegAppName, GetType().Name);
			xdata.Add(DxfCode.ExtendedDataInteger32, _record.IsPrimary ? 1 : 0);
			xdata.Add(DxfCode.ExtendedDataControlString, "{");
			foreach (string terminalHandle in _record.TerminalHandles)
			{
				xdata.Add(DxfCode.ExtendedDataAsciiString, terminalHandle);
			}
			xdata.Add(DxfCode.ExtendedDataControlString, "}");
			xdata.Add(DxfCode.ExtendedDataControlString, "{");
			foreach (string segmentHandle in _record.SegmentHandles)
			{
				xdata.Add(DxfCode.ExtendedDataAsciiString, segmentHandle);
			}
			xdata.Add(DxfCode.ExtendedDataControlString, "}");
			return xdata;
		}

		protected override void OnAppLoad(Entity ent)
		{
			base.OnAppLoad(ent);

			ResultBuffer xdata = ((DBObject)(ent)).GetXDataForApplication(GetType().Name);

			List<string> targetHandles = null;
			// Parsing depends on the order set by CreateXData: the first "{" points strings at
			// TerminalHandles and the second at SegmentHandles. Strings before any "{" are
			// ignored, and "}" does not change the target.
			foreach (TypedValue typedValue in xdata.AsArray())
			{
				//IsPrimary
				if (typedValue.TypeCode == (short)DxfCode.ExtendedDataInteger32)
				{
					_record.IsPrimary = typedValue.GetXDataValue(false);
				}

				//Handle
				if (typedValue.TypeCode == (short)DxfCode.ExtendedDataControlString && typedValue.Value.ToString() == "{")
				{
					if (targetHandles == null)
					{
						targetHandles = _record.TerminalHandles;
					}
					else
					{
						targetHandles = _record.SegmentHandles;
					}
				}
				else if (typedValue.TypeCode == (short)DxfCode.ExtendedDataAsciiString && targetHandles != null)
				{
					// Empty handle strings are skipped and are not added to either list.
					string handle = typedValue.GetXDataValue(string.Empty);
					if (!string.IsNullOrEmpty(handle))
					{
						targetHandles.Add(handle);
					}
				}
			}
		}

		/// <summary>
		/// Accepts every value and does nothing with it; the cable xdata is read in OnAppLoad
		/// instead.
		/// </summary>
		protected override bool ParseXData(string appName, int index, TypedValue value)
		{
			return true;
		}

		/// <summary>
		/// Inserts the drawing as a block and copies each attribute definition into a new attribute
		/// reference on it. AppSave runs before AppLoad so that the new block has this class's
		/// xdata, with empty handle lists, when it is loaded.
		/// </summary>
		public static CableSymbol CreateCableSymbolFromDwg(Transaction tran, Database db, Matrix3d coordinateSystem, string blockPath, long pageNodeId)
		{
			Action<BlockReference, ObjectId> action = (blockReference, id) =>
			{
				if (!id.IsObjectClass(typeof(AttributeDefinition)))
				{
					return;
				}

				AttributeDefinition attDef = tran.GetObject(id, OpenMode.ForRead) as AttributeDefinition;

				using (AttributeReference attRef = new AttributeReference())
				{
					attRef.SetAttributeFromBlock(attDef, blockReference.BlockTransform);

					// Unlocking lets the attribute be moved apart from the block, and visibility
					// follows the definition.
					attRef.LockPositionInBlock = false;
					attRef.Invisible = attDef.Invisible;

					attRef.Tag = attDef.Tag;
					attRef.TextString = attDef.TextString;

					ObjectId attributeId = blockReference.AttributeCollection.AppendAttribute(attRef);
					// Registers the new attribute with the transaction; the using block then
					// disposes only the managed wrapper.
					tran.AddNewlyCreatedDBObject(attRef, true);
				}
			};

			ObjectId objId = EVNETO.Common.Utility.DwgInfoUtils.CreateSymbolFromDwg(tran, db, coordinateSystem, blockPath, "*U", action, true);

			var symbol = new CableSymbol(objId, pageNodeId);
			symbol.AppSave(tran, db);
			symbol.AppLoad(tran, db);

			return symbol;
		}

		/// <summary>
		/// Returns false for an empty items map or a missing block reference. Otherwise it returns
		/// true only if at least one attribute tag matches a key in items. Every attribute's
		/// current text goes into the record, and matched ones are recorded again after they
		/// change.
		/// </summary>
		public bool SetAttributeFields(Transaction tran, Database db, IDictionary<string, AttributeField> items)
		{
			if (items.Count <= 0)
			{
				return false;
			}

			bool result = false;
			using (BlockReference blockReference = GetBlockReference(tran, db))
			{
				if (blockReference == null)
				{
					return false;
				}

				List<string> excludeTagList = new List<string>();
				Point3d orginPoint = blockReference.Position;
				List<AttrPackText> attributeTextList = new List<AttrPackText>();
				foreach (ObjectId objid in blockReference.AttributeCollection)
				{
					AttributeReference attRef = tran.GetObject(objid, OpenMode.ForRead) as AttributeReference;
					_record.SetAttribute(attRef.Tag, ((DBText)(attRef)).TextString);
					if (attRef != null && items.ContainsKey(attRef.Tag))
					{
						result = true;
						AttributeField item = items[attRef.Tag];
						((DBObject)(attRef)).UpgradeOpen();
						((DBText)(attRef)).TextString = item.TextString;
						attRef.Invisible = !item.IsDisplay;
						// Layer is changed only for a non-empty name, and height only when one is
						// given; otherwise the existing values stay.
						if (!string.IsNullOrEmpty(item.Layer))
						{
							((Entity)attRef).Layer = item.Layer;
						}
						if (item.Height.HasValue)
						{
							((DBText)(attRef)).Height = item.Height.Value;
						}
						_record.SetAttribute(attRef.Tag, ((DBText)(attRef)).TextString);
						bool exclude = IsExcludeTag(excludeTagList, attRef.Tag);
						if (!exclude)
						{
							attributeTextList.Add(new AttrPackText(((DBText)(attRef)).TextString, attRef.Invisible, ((DBText)(attRef)).AlignmentPoint, ((DBObject)(attRef)).ObjectId, attRef.Tag, orginPoint));
						}
					}
				}
				StyleSymbol cableopSymbol = WorkDbTool.GetStyleSymbol(SystemManager.Instance.ProjectTreeManager.CurrentWorkDB, PageNodeId);
				bool topped = false;
				if (topped)
				{
					List<AttrPackText> attrPackTexts = GetAttrPackTextsAttrDefs(tran, blockReference, items, excludeTagList);
					TopJustificationProcess(tran, db, attrPackTexts, attributeTextList);
				}
			}

			return result;
		}

		/// <summary>
		/// Finds the layer of the TAG attribute definition in the block definition and moves the
		/// first Line on that layer to run from sp to ep. Because the edit is made on the
		/// definition, it applies to the geometry the definition holds. The method returns false
		/// only when there is no block reference.
		/// </summary>
		public bool ChangeCableLine(Transaction tran, Database db, Point3d sp, Point3d ep)
		{
			BlockReference br = GetBlockReference(tran, db);
			if (br == null)
			{
				return false;
			}
			BlockTableRecord btr = tran.GetObject(br.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;

			ObjectId tag = ObjectId.Null;

			foreach (ObjectId id in btr)
			{
				if (id.IsObjectClass(typeof(AttributeDefinition)))
				{
					AttributeDefinition ad = tran.GetObject(id, OpenMode.ForRead) as AttributeDefinition;
					if (ad.Tag == "TAG")
					{
						tag = ad.LayerId;
						break;
					}
				}
			}

			//TAGとおなじレイヤ(管種線)
			foreach (ObjectId id in btr)
			{
				if (id.IsObjectClass(typeof(Line)))
				{
					Line l = tran.GetObject(id, OpenMode.ForRead) as Line;
					//Tagと同じレイヤは管種線
					if (l.LayerId == tag)
					{
						l.UpgradeOpen();
						l.StartPoint = sp;
						l.EndPoint = ep;
						break;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Only Tanshi symbols and wires on this cable's page are considered.
		/// </summary>
		public void UpdateMember(Transaction tr, Database db, IEnumerable<PageSymbol> symbols, IEnumerable<WireElement> wires)
		{
			long pageNodeId = PageNodeId;
			var pageSymbols = symbols.Where(s => s.PageNodeId == pageNodeId && s.SymbolKind == PageSymbolXDataIO.SymbolKind.Tanshi).ToList();
			var pageWires = wires.Where(w => w.PageNodeId == pageNodeId).ToList();

			BlockReference br = GetBlockReference(tr, db);
			if (br == null)
			{
				return;
			}

			DBObjectCollection collection = new DBObjectCollection();
			// Explode yields copies that are not in the database; the first Line is taken as the
			// cable line, and all other pieces are disposed straight away.
			br.Explode(collection);
			Line line = collection.OfType<Line>().FirstOrDefault();
			collection.Remove(line);
			foreach (DBObject obj in collection.Cast<DBObject>())
			{
				obj.Dispose();
			}
			if (line == null)
			{
				return;
			}

			List<PageSymbol> terminalSymbols = new List<PageSymbol>();
			List<Point3d> points = new List<Point3d>();
			foreach (PageSymbol pageSymbol in pageSymbols)
			{
				CircuitSymbol symbol = new CircuitSymbol(pageSymbol.Handle, pageNodeId);
				// A symbol that loads as neither circuit type is skipped.
				if (!symbol.AppLoad(tr, db))
				{
					CircuitWireSymbol circuitWireSymbol = new CircuitWireSymbol(pageSymbol.Handle, pageNodeId);
					if (!circuitWireSymbol.AppLoad(tr, db))
					{
						continue;
					}
					symbol = circuitWireSymbol;
				}

				Point3d symPt = pageSymbol.GetPosition();
				Point3d closePt = line.GetClosestPointTo(symPt, false);
				// A symbol counts as on the cable when its position lies within 0.0001 of the
				// line. Only its connection points right of or below that position are kept. For a
				// symbol at (10,5), the point (12,5) is kept because X is greater, (10,3) is kept
				// because Y is smaller, and (8,7) is dropped.
				if (closePt.DistanceTo(symPt) <= 0.0001)
				{
					terminalSymbols.Add(pageSymbol);
					points.AddRange(symbol.GetAllConnectionPoint().Where(p => p.X > symPt.X || p.Y < symPt.Y));
				}
			}
			line.Dispose();

			// The terminal list is replaced, not merged, so terminals that have moved off the line
			// are dropped.
			TerminalHandles.Clear();
			TerminalHandles.AddRange(terminalSymbols.Select(s => s.Handle));

			Func<IEnumerable<Point3d>, Point3d, bool> existPoint = (IEnumerable<Point3d> pointList, Point3d p) =>
			{
				foreach (Point3d bd in pointList)
				{
					if (p.IsEqualPoint3d(bd)) return true;
				}
				return false;
			};
			//たて,よこ線のうち、コネクタ
			List<Segment> cableSegments = new List<Segment>();
			foreach (WireElement wire in pageWires)
			{
				Segment segment = wire.GetSymbol(tr, db) as Segment;
				if (segment != null)
				{
					Point3d seg_sp = segment.GetFromPoint();
					Point3d seg_ep = segment.GetToPoint();
					// A segment belongs to the cable if either endpoint coincides with one of the
					// collected connection points.
					if (existPoint(points, seg_sp) || existPoint(points, seg_ep))
					{
						cableSegments.Add(segment);
					}
				}
			}

			// Replaced like the terminal list; the change reaches the xdata only on the next
			// AppSave.
			SegmentHandles.Clear();
			SegmentHandles.AddRange(cableSegments.Select(s => s.Handle));
		}
	}
}
