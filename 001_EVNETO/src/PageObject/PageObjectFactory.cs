/*
 * Turns drawing entities into symbol objects by reading the registered application names in their
 * extended data and building the matching symbol type through reflection. Lookup maps keyed by
 * each type's Name link those names to types: page symbols must be block references, while wire
 * elements and generic lookups also accept lines, arcs and polylines. Each instance holds a
 * transaction, a database and a page node id, and that id is passed to every symbol it builds.
 * Lookups open short-lived transactions of their own, while creating and copying write through the
 * held transaction and then call AppSave followed by AppLoad.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EVNETO.Common.Symbol;
using EVNETO.Common.Utility;

using AcDb = Valrolio.Quavirel.DatabaseServices;
using AcGe = Valrolio.Quavirel.Geometry;

using System.IO;

using System.Data;
using System.Data.SQLite;

using EVNETO.Common.IJEApp;

namespace EVNETO.PageObject {
	public class PageObjectFactory {

		/// <summary>
		/// Each type's Name doubles as the RegApp name that marks an entity as that page symbol.
		/// </summary>
		public static readonly IList<Type> AllPageSymbolTypes = new List<Type>() {
			typeof(DeviceSymbol),
			typeof(CircuitSymbol),
			typeof(CircuitWireSymbol),
			typeof(WatariSymbol),
			typeof(StretchCircuitSymbol),
			typeof(DuctDeviceSymbol),
			typeof(RailDeviceSymbol),
			typeof(SimpleTwistSymbol),
		};

		/// <summary>
		/// CircuitWireSymbol and WatariSymbol appear here and in the page symbol list, so the same
		/// entity can be read either way.
		/// </summary>
		public static readonly IList<Type> AllWireElementTypes = new List<Type>() {
			typeof(Segment),
			typeof(CircuitWireSymbol),
			typeof(WatariSymbol),
		};
		#region -Private-

		/// <summary>
		///  PageSymbol として認識するとき、nullが返る場合は未登録のシンボル
		///  メンバ
		/// </summary>
		private static readonly ISet<Type> pageSymbolAcDbClassNames = new HashSet<Type> { typeof(AcDb.BlockReference) };
		/// <summary>
		/// Entity classes accepted by the ObjectId lookups for wire elements and for the generic
		/// GetSymbol/GetSymbols/GetAllSymbols paths.
		/// </summary>
		private static readonly ISet<Type> allSymbolAcDbClassNames = new HashSet<Type> { typeof(AcDb.BlockReference), typeof(AcDb.Line), typeof(AcDb.Arc), typeof(AcDb.Polyline) };
		/// <summary>
		/// ToDictionary throws on a repeated key, so two listed types sharing a Name would fail
		/// when the class is first initialized.
		/// </summary>
		private static readonly IDictionary<string, Type> pageSymbolClassMap = AllPageSymbolTypes.ToDictionary(x => x.Name, x => x);
		private static readonly IDictionary<string, Type> wireElementClassMap = AllWireElementTypes.ToDictionary(x => x.Name, x => x);

		/// <summary>
		/// 外部からの参照用
		/// </summary>
		public static readonly IEnumerable<string> SymbolXDataNames = pageSymbolClassMap.Keys.Concat(wireElementClassMap.Keys).Distinct();

		/// <summary>
		/// Passed as the second constructor argument of every symbol this instance creates.
		/// </summary>
		private readonly long _pageNodeId;
		private readonly AcDb.Database _db;
		private readonly AcDb.Transaction _tran;
		#endregion

		/// <summary>
		/// The transaction is only stored, not committed here; the creating and copying methods
		/// write into it, so the caller must commit it afterwards.
		/// </summary>
		public PageObjectFactory(AcDb.Transaction tran, AcDb.Database db, long pageId) {
			_tran = tran;
			_db = db;
			_pageNodeId = pageId;
		}

		/// <summary>
		/// Returns null for null XData or an unregistered app name; otherwise builds the type whose
		/// Name equals the app name, for example "DeviceSymbol" gives a DeviceSymbol.
		/// </summary>
		public static PageSymbol CreateSymbolFromXData(PageSymbolXDataIO xData, long pageNodeId) {
			if (xData == null) {
				return null;
			} else if (!pageSymbolClassMap.ContainsKey(xData.GetAppName())) {
				return null;
			}
			var type = pageSymbolClassMap[xData.GetAppName()];

			// Needs a (string, long) constructor on the target type; the handle starts empty and
			// the copied XData fills in the rest.
			var obj = Activator.CreateInstance(type, new object[] { string.Empty, pageNodeId }) as PageSymbol;
			obj.CopyXDataFrom(xData);

			return obj;
		}

		#region -Internal-
		/// <summary>
		///  typeMapを使って、typeの値毎に、生成したシンボルクラスのインスタンスを返却
		/// </summary>
		private Symbol InternalCreateSymbol(AcDb.ObjectId objId, ISet<Type> classNames, IDictionary<string, Type> typeMap) {

			// The class test runs before any transaction opens, so unsupported entities such as
			// text return null cheaply.
			if (objId.IsNull || !classNames.Any((x) => { return DwgInfoUtils.IsObjectClass(objId, x); })) {
				return null;
			}

			// Opens a transaction on the object's own database rather than _tran, so ids from
			// other databases also resolve; it is disposed without a commit.
			using (var tran = objId.Database.TransactionManager.StartTransaction()) {
				var obj = tran.GetObject(objId, AcDb.OpenMode.ForRead) as AcDb.Entity;
				return InternalCreateSymbol(obj, typeMap);
			}
		}

		/// <summary>
		/// Picks the symbol type from the first RegApp name in the entity's XData that typeMap
		/// knows, so XData order decides when several match.
		/// </summary>
		private Symbol InternalCreateSymbol(AcDb.Entity obj, IDictionary<string, Type> typeMap) {
			if (obj == null || obj.Database == null) {
				return null;
			}
			Symbol symbol = null;
			Type type = null;

			string appId = "";
			using (var resBuf = obj.GetXDataForApplication(appId)) {
				if (resBuf == null) {
					return null;
				}

				// Only entries with the RegApp-name DXF code are considered; the other XData
				// values are ignored.
				var appNames = resBuf.AsArray().Where(x => (x.TypeCode == (int)AcDb.DxfCode.ExtendedDataRegAppName)).Select(x => x.Value.ToString());
				foreach (var appName in appNames) {
					if (typeMap.TryGetValue(appName, out type)) {
						break;
					}
				}
			}
			// No known app name means the entity is not a symbol of the requested kinds.
			if (type == null) {
				return null;
			}

			// This path needs an (ObjectId, long) constructor, unlike CreateSymbolFromXData's
			// (string, long).
			symbol = Activator.CreateInstance(type, new object[] { obj.ObjectId, _pageNodeId }) as Symbol;
			var result = false;
			using (var tran = obj.Database.TransactionManager.StartTransaction()) {
				// AppLoad runs in its own transaction; a false result is logged with the entity
				// handle and the symbol is discarded as null.
				result = symbol.AppLoad(tran, obj.Database);
			}
			if (!result) {
				EVNETO.Common.IJEApp.SystemManager.Instance.LOGGER.ErrorFormat("PageSymbol#AppLoad failed!, skip.. : handle={0}", obj.ObjectId.Handle);
				symbol = null;
			}

			if (symbol != null) {
				// The layer comes from the entity, not from the XData.
				symbol.Layer = obj.Layer;
			}
			return symbol;
		}
		#endregion

		#region AcDb.Databaseからのシンボル取得
		/// <summary>
		/// page dwgを開いて、
		/// テンプレートから図面Nodeを生成
		/// </summary>
		public PageSymbol CreatePageSymbolFromDwg(AcGe.Matrix3d coordinateSystem, string blockPath, bool useAnonyousBlock = false) {
			//シンボルdwgからtemplateシンボル情報取得
			PageSymbol template = null;
			// The symbol drawing is read into a separate in-memory database only to get the
			// template's XData; it is disposed before the block is inserted.
			using (var db = new AcDb.Database(false, true)) {
				try {

					db.ReadDwgFile(blockPath, FileShare.Read, true, "");
					PageSymbolXDataIO xIo = DwgDictionaryUtils.LoadPageSymbolDictionary(db);

					if (xIo != null) {
						template = CreateSymbolFromXData(xIo, _pageNodeId);
					}


				} catch (Exception ex) {
					SystemManager.Instance.LOGGER.Error(ex);
					// Any read or dictionary failure is logged and nothing is inserted into the
					// page.
					return null;
				}
			}
			// For each id handed back during insertion, only attribute definitions are acted on;
			// each one becomes an attribute reference that keeps the definition's text and
			// visibility, committed in its own transaction.
			Action<AcDb.BlockReference, AcDb.ObjectId> action = (AcDb.BlockReference blockReference, AcDb.ObjectId id) => {
				//属性を複製
				if (!DwgInfoUtils.IsObjectClass(id, typeof(AcDb.AttributeDefinition))) {
					return;
				}
				using (var tran = blockReference.Database.TransactionManager.StartTransaction()) {
					AcDb.AttributeDefinition attrDef = tran.GetObject(id, AcDb.OpenMode.ForRead) as AcDb.AttributeDefinition;
					using (AcDb.AttributeReference attr = new AcDb.AttributeReference()) {
						attr.SetDatabaseDefaults(blockReference.Database);
						attr.SetAttributeFromBlock(attrDef, blockReference.BlockTransform
							);
						attr.LockPositionInBlock = false;
						attr.Invisible = attrDef.Invisible;
						attr.Tag = attrDef.Tag;
						attr.TextString = attrDef.TextString;
						var objectId = blockReference.AttributeCollection.AppendAttribute(attr);
						//add attr to BlockReference
						tran.AddNewlyCreatedDBObject(attr, true);
					}
					tran.Commit();
				}
			};
			//AcDb.Databaseに読込
			string handle = (useAnonyousBlock ? DwgInfoUtils.CreateSymbolFromDwg(_tran, _db, coordinateSystem, blockPath, "*U", action, true) : DwgInfoUtils.CreateSymbolFromDwg(_tran, _db, coordinateSystem, blockPath, action, true)).Handle.ToString();
			// A drawing without page symbol data still yields a plain DeviceSymbol bound to the
			// new handle.
			if (template == null) {
				template = new DeviceSymbol(handle, _pageNodeId);
			} else {
				template.Handle = handle;
			}
			// Saving writes the XData onto the new block reference; the reload then reads the
			// symbol back from the entity.
			template.AppSave(_tran, _db);
			template.AppLoad(_tran, _db);
			return template;
		}

		/// <summary>
		/// 指定された座標系(coordSystem)に、blockNameのシンボルを生成し、
		/// PageSymbolの属性情報(XData, Attribute)を複製して生成
		/// </summary>
		public PageSymbol CopyPageSymbol(AcGe.Matrix3d coordSystem, string blockName, PageSymbol src) {

			//元の図番属性値を取得
			var HashedAttrib = src.GetAttributeList(_tran, _db).ToDictionary(attr => attr.Tag);

			// Attribute values come from the source symbol by tag and fall back to the
			// definition's defaults; the tag dictionary above throws if the source has two
			// attributes with one tag.
			Action<AcDb.BlockReference, AcDb.ObjectId> action = (AcDb.BlockReference blockReference, AcDb.ObjectId id) => {
				//属性を複製
				if (!DwgInfoUtils.IsObjectClass(id, typeof(AcDb.AttributeDefinition))) {
					return;
				}
				AcDb.AttributeDefinition attrDef = _tran.GetObject(id, AcDb.OpenMode.ForRead) as AcDb.AttributeDefinition;
				using (AcDb.AttributeReference attr = new AcDb.AttributeReference()) {
					attr.SetAttributeFromBlock(attrDef, blockReference.BlockTransform);
					attr.LockPositionInBlock = false;
					attr.Tag = attrDef.Tag;
					if (HashedAttrib.ContainsKey(attrDef.Tag)) {
						var srcAttr = HashedAttrib[attrDef.Tag];
						attr.Invisible = srcAttr.Invisible;
						attr.TextString = srcAttr.TextString;
					} else {
						attr.Invisible = attrDef.Invisible;
						attr.TextString = attrDef.TextString;
					}
					var objectId = blockReference.AttributeCollection.AppendAttribute(attr);
					//add attr to BlockReference
					_tran.AddNewlyCreatedDBObject(attr, true);
				}
			};
			//AcDb.Databaseに読込
			AcDb.ObjectId id = DwgInfoUtils.CopySymbol(_tran, _db, coordSystem, blockName, action);
			// A null id means no block with that name is defined, so nothing is copied.
			if (id.IsNull) {
				SystemManager.Instance.LOGGER.WarnFormat("指定されたBlockNameのシンボルは未登録: blockName={0}", blockName);
				return null;
			}


			//属性位置を調整

			var srcBlockRef = _tran.GetObject(src.GetObjectID(_db), AcDb.OpenMode.ForRead) as AcDb.BlockReference;
			List<AcDb.AttributeReference> srcAttrs = new List<AcDb.AttributeReference>();

			foreach (AcDb.ObjectId attrId in srcBlockRef.AttributeCollection) {
				srcAttrs.Add(_tran.GetObject(attrId, AcDb.OpenMode.ForRead) as AcDb.AttributeReference);
			}
			var blockRef = _tran.GetObject(id, AcDb.OpenMode.ForRead) as AcDb.BlockReference;
			var invMat = coordSystem.Inverse();
			// Positions are carried over only when both references use the same block, since
			// offsets from another block's layout would not fit.
			var sameBlock = (srcBlockRef.Name == blockRef.Name);

			foreach (AcDb.ObjectId attrId in blockRef.AttributeCollection) {
				// 元シンボルの子属性情報取得
				var dstAttr = _tran.GetObject(attrId, AcDb.OpenMode.ForWrite) as AcDb.AttributeReference;
				// Matched by tag; destination attributes with no source counterpart keep their
				// inserted state.
				var srcAttr = srcAttrs.FirstOrDefault(s => s.Tag == dstAttr.Tag);
				if (srcAttr == null) {
					continue;
				}

				dstAttr.Invisible = srcAttr.Invisible;
				if (sameBlock) {
					// The offset from the source insertion point is applied to the new one: source
					// at (10,0) with alignment (12,3) gives offset (2,3), so a copy at (50,20)
					// gets (52,23).
					var relpos = srcAttr.AlignmentPoint - srcBlockRef.Position;
					dstAttr.Justify = srcAttr.Justify;
					dstAttr.AlignmentPoint = blockRef.Position + relpos;
				}
			}

			// The copy takes the source's runtime type, which must have an (ObjectId, long)
			// constructor.
			PageSymbol pageSymbol = Activator.CreateInstance(src.GetType(), new object[] { id, _pageNodeId }) as PageSymbol;
			pageSymbol.CopyXDataFrom(src);
			pageSymbol.AppSave(_tran, _db);
			pageSymbol.AppLoad(_tran, _db);

			return pageSymbol;
		}

		/// <summary>
		/// Page symbol lookups accept block references only.
		/// </summary>
		public PageSymbol GetPageSymbol(AcDb.ObjectId objId) {
			return InternalCreateSymbol(objId, pageSymbolAcDbClassNames, pageSymbolClassMap) as PageSymbol;
		}
		public WireElement GetWireElement(AcDb.ObjectId objId) {
			return InternalCreateSymbol(objId, allSymbolAcDbClassNames, wireElementClassMap) as WireElement;
		}
		/// <summary>
		/// The map holds only T's Name, so an entity whose XData names a different type, even a
		/// subclass of T, gives null.
		/// </summary>
		public T GetSymbol<T>(AcDb.ObjectId objId) where T : Symbol {
			Type type = typeof(T);
			var HashedTypes = new Dictionary<string, Type> { { type.Name, type } };

			return InternalCreateSymbol(objId, allSymbolAcDbClassNames, HashedTypes) as T;
		}

		/// <summary>
		/// The entity overloads skip the class check and go straight to the XData.
		/// </summary>
		public PageSymbol GetPageSymbol(AcDb.Entity entity) {
			return InternalCreateSymbol(entity, pageSymbolClassMap) as PageSymbol;
		}
		public WireElement GetWireElement(AcDb.Entity entity) {
			return InternalCreateSymbol(entity, wireElementClassMap) as WireElement;
		}
		public T GetSymbol<T>(AcDb.Entity entity) where T : Symbol {
			Type type = typeof(T);
			var HashedTypes = new Dictionary<string, Type> { { type.Name, type } };

			return InternalCreateSymbol(entity, HashedTypes) as T;
		}

		/// <summary>
		/// Unrecognized or failed ids are skipped silently, and input order is kept.
		/// </summary>
		public IList<PageSymbol> GetPageSymbols(IEnumerable<AcDb.ObjectId> objIds) {
			List<PageSymbol> symbols = new List<PageSymbol>();

			foreach (var objId in objIds) {
				var template = InternalCreateSymbol(objId, pageSymbolAcDbClassNames, pageSymbolClassMap) as PageSymbol;
				if (template != null) {
					symbols.Add(template);
				}
			}

			return symbols;
		}
		public IList<WireElement> GetWireElements(IEnumerable<AcDb.ObjectId> objIds) {
			List<WireElement> symbols = new List<WireElement>();

			foreach (var objId in objIds) {
				var template = InternalCreateSymbol(objId, allSymbolAcDbClassNames, wireElementClassMap) as WireElement;
				if (template != null) {
					symbols.Add(template);
				}
			}

			return symbols;
		}

		/// <summary>
		/// Same single-name rule as GetSymbol&lt;T&gt;, applied to each id.
		/// </summary>
		public IList<T> GetSymbols<T>(IEnumerable<AcDb.ObjectId> objIds) where T : Symbol {
			List<T> symbols = new List<T>();
			Type type = typeof(T);
			var HashedTypes = new Dictionary<string, Type> { { type.Name, type } };

			foreach (var objId in objIds) {
				var template = InternalCreateSymbol(objId, allSymbolAcDbClassNames, HashedTypes) as T;
				if (template != null) {
					symbols.Add(template);
				}
			}

			return symbols;
		}
		#endregion

		#region Document(DB)のシンボル取得

		/// <summary>
		/// 指定された型名のRegAppNameを持つモデル空間の図形のIDを返す
		/// </summary>
		private IEnumerable<AcDb.ObjectId> GetAllSymbolIds(AcDb.Database db, IEnumerable<Type> targetTypes) {

			// Collects model space entities that carry any target type Name as a RegApp name; the
			// entities are then rebuilt one by one in fresh transactions.
			List<AcDb.ObjectId> symbolIds = new List<AcDb.ObjectId>();
			var filterSet = targetTypes.Select((x) => { return x.Name; });
			using (var tran = db.TransactionManager.StartTransaction()) {

				foreach (var e in DwgInfoUtils.IterateModelSpace(tran, db, true)) {
					if (XDataUtility.HasAnyRegAppName(e, filterSet)) {
						symbolIds.Add(e.ObjectId);
					}
				}
			}

			return symbolIds;
		}

		/// <summary>
		/// Two passes: a name filter over model space, then a full build that can still drop
		/// entities whose class or AppLoad does not qualify.
		/// </summary>
		public IList<T> GetAllSymbols<T>(AcDb.Database db) where T : Symbol {
			var targetTypes = new List<Type>() { typeof(T) };
			var HashedTypes = targetTypes.ToDictionary(x => x.Name, x => x);

			List<T> templates = new List<T>();

			foreach (var objId in GetAllSymbolIds(db, targetTypes)) {
				var obj = InternalCreateSymbol(objId, allSymbolAcDbClassNames, HashedTypes) as T;
				if (obj != null) {
					templates.Add(obj);
				}
			}

			return templates;
		}

		/// <summary>
		/// Uses the full wire element map, so each entity becomes whichever wire type its first
		/// matching app name names.
		/// </summary>
		public IList<WireElement> GetAllWireElements(AcDb.Database db) {
			List<WireElement> elements = new List<WireElement>();

			foreach (var objId in GetAllSymbolIds(db, AllWireElementTypes)) {
				var obj = InternalCreateSymbol(objId, allSymbolAcDbClassNames, wireElementClassMap) as WireElement;
				if (obj != null) {
					elements.Add(obj);
				}
			}

			return elements;
		}

		/// <summary>
		/// Entities marked WireNoSymbol by name only.
		/// </summary>
		public IList<WireNoSymbol> GetAllWireNoSymbols(AcDb.Database db) {
			return this.GetAllSymbols<WireNoSymbol>(db);
		}

		/// <summary>
		/// Entities marked Separator by name only.
		/// </summary>
		public IList<Separator> GetAllSeparators(AcDb.Database db) {
			return this.GetAllSymbols<Separator>(db);
		}
		#endregion
	}
}
