/*
 * Binds a drawing entity to a subclass instance through a handle string and moves the instance's
 * state in and out of that entity's extended data (XData). AppSave builds a buffer with
 * CreateXData (the class short name, then the full type name), and InternalAppSave appends a
 * VERSION section and writes it, together with Layer, onto the entity; if Delete was called, it
 * erases the entity instead. AppLoad goes the other way: it copies the layer, calls OnAppLoad,
 * then hands each XData value with its index to ParseXData. The attribute helpers read the block
 * reference's AttributeReferences, and TopJustificationProcess with its helpers moves attribute
 * positions so that, within each X column, tags stack top-down in the block definition's order.
 * Every database call uses the caller's Transaction and Database.
 */
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;
using Valrolio.Quavirel.Runtime;
using EVNETO.Common.Attribute;
using EVNETO.Common.IJEApp;
using EVNETO.Common.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVNETO.Common.Symbol
{
	/// <summary>
	/// Equality and hashing use the handle string, so two instances of the same runtime type bound
	/// to the same entity compare equal.
	/// </summary>
	public class Symbol
	{
		/// <summary>
		/// Copied from the entity on load and written back to it on save; an instance that was
		/// never loaded saves to layer "0".
		/// </summary>
		public string Layer { get; set; } = "0";
		/// <summary>
		/// Written as the value of the VERSION section on every save.
		/// </summary>
		public string CurrentVersion { get; set; } = "";

		/// <summary>
		/// Set by Delete and acted on only at the next AppSave, which then erases the entity
		/// instead of writing XData.
		/// </summary>
		private bool _deleted = false;
		/// <summary>
		/// Used both as the application name appended on save and as the name GetVersion reads.
		/// </summary>
		protected const string XDataVersion = "VERSION";

		public virtual string Handle
		{
			get { return handle; }
			set { handle = value; }
		}


		/// <summary>
		/// Starts as the full runtime type name; ParseXData replaces it with XData index 1, which
		/// CreateXData fills with that same full name.
		/// </summary>
		private string _type = "";
		/// <summary>
		/// An empty value means the instance is not bound to an entity; IsValid and InternalAppSave
		/// return false for it.
		/// </summary>
		private string handle = "";

		protected Symbol()
		{
			_type = this.GetType().ToString();
		}

		protected Symbol(string handle)
		{
			this.handle = handle;
			_type = this.GetType().ToString();
		}

		protected Symbol(ObjectId objId)
		{
			// Only the handle text is kept; GetObjectID converts it back through
			// DwgInfoUtils.ToObjectId on every lookup.
			this.handle = objId.Handle.ToString();
			_type = this.GetType().ToString();
		}

		protected bool Equals(Symbol other)
		{
			return string.Equals(handle, other.Handle);
		}

		public override bool Equals(object obj)
		{
			if (ReferenceEquals(null, obj)) return false;
			if (ReferenceEquals(this, obj)) return true;
			// Requires the exact same runtime type, so a base and a derived instance with the same
			// handle are not equal.
			if (obj.GetType() != this.GetType()) return false;
			return Equals((Symbol)obj);
		}

		public override int GetHashCode()
		{
			// Hashes the same field that Equals compares, keeping equal instances in the same hash
			// bucket.
			return handle == null ? 0 : handle.GetHashCode();
		}

		public string GetSymbolType()
		{
			return _type;
		}

		/// <summary>
		/// 管理しているハンドルからオブジェクトIDを取得する
		/// </summary>
		/// <param name="db"></param>
		/// <returns></returns>
		public ObjectId GetObjectID(Database db)
		{
			return DwgInfoUtils.ToObjectId(db, this.handle);
		}

		/// <summary>
		/// シンボルの削除状態
		/// </summary>
		/// <returns></returns>
		public bool IsDeleted
		{
			get { return _deleted; }
		}

		/// <summary>
		/// シンボルの削除マーク
		/// </summary>
		public void Delete()
		{
			// 削除フラグを立てるだけ
			_deleted = true;
		}

		/// <summary>
		/// 指定タイプの図形を取得する
		/// </summary>
		protected virtual bool IsThisSymbol(DBObject obj, Type type = null)
		{
			Entity ent = obj as Entity;
			// The type filter compares exact runtime types, so an entity of a subclass of type is
			// rejected.
			if (ent == null || (type != null && ent.GetType() != type))
			{
				return false;
			}

			// この形式はXData(ベース＋オリジナル)の登録権を持っているか問い合わせをする
			// 登録が無い場合、nullが返却される。
			string appName = "";
			ResultBuffer rb = ent.GetXDataForApplication(appName);
			if (rb == null)
			{
				return false;
			}

			// XDataがあったけど、自分が登録してあったXDataではなかった
			bool hit = rb.AsArray()
						.Where(x => x.TypeCode == (int)DxfCode.ExtendedDataRegAppName)
						.Any(reg => reg.Value.ToString() == this.GetType().Name);
			// True when any application-name entry equals this class's short name, the same string
			// CreateXData writes first.
			return hit;
		}

		/// <summary>
		/// ハンドルで管理しているDBオブジェクトを取得する
		/// </summary>
		protected DBObject GetDBObject(Transaction tran, Database db, OpenMode mode = OpenMode.ForRead)
		{
			// Returns null for an empty handle or a null or erased ObjectId; IsValid logs which
			// case applied.
			if (!this.IsValid(db))
			{
				return null;
			}

			ObjectId objId = this.GetObjectID(db);
			return tran.GetObject(objId, mode, false, true);
		}

		public virtual BlockReference GetBlockReference(Transaction tran, Database db)
		{
			ObjectId objId = this.GetObjectID(db);

			if (objId.IsNull)
			{
				return null;
			}

			if (objId.IsErased)
			{
				return null;
			}

			// Also yields null when the object is not a BlockReference; unlike IsValid, nothing is
			// logged here.
			return tran.GetObject(objId, OpenMode.ForRead, false, true) as BlockReference;
		}

		public IList<AttributeField> GetAllAttributeFields(Transaction tran, Database db)
		{
			// Stays null when the block's record is not a BlockTableRecord, and the method then
			// returns null.
			List<AttributeField> list = null;

			// 名称で探す
			Dictionary<string, AttributeField> dict = new Dictionary<string, AttributeField>();

			using (BlockReference br = this.GetBlockReference(tran, db))
			{
				BlockTableRecord btr = tran.GetObject(br.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
				if (btr != null)
				{
					list = new List<AttributeField>();
					foreach (ObjectId id in btr)
					{
						AttributeDefinition atrDef = tran.GetObject(id, OpenMode.ForRead, false, true) as AttributeDefinition;
						if (atrDef == null)
						{
							continue;
						}
						AttributeField item = new AttributeField(atrDef);
						list.Add(item);
						// Dictionary.Add throws if two attribute definitions in the block share a
						// tag.
						dict.Add(item.Tag, item);
					}
				}
			}

			// Entityが有効な場合のみ
			// AttributeDefinitionが更新したら、修正が必要
			var cols = this.GetAttributeList(tran, db);
			// References whose tag has no definition are skipped; definitions without a reference
			// keep the values read from the definition.
			foreach (AttributeReference attRef in cols)
			{
				// 含まれていない場合。
				if (!dict.ContainsKey(attRef.Tag))
				{
					continue;
				}

				AttributeField item = dict[attRef.Tag];
				// The display flag is the inverse of the reference's Invisible flag.
				item.IsDisplay = !attRef.Invisible;
				item.TextString = attRef.TextString;
				item.TextStyle = attRef.TextStyleName;
				item.Layer = attRef.Layer;
				item.Height = attRef.Height;
			}

			return list;
		}

		/// <summary>
		/// XDataをもとに再生成を行う
		/// </summary>
		/// <param name="tran"></param>
		/// <param name="db"></param>
		/// <returns></returns>
		public virtual bool AppLoad(Transaction tran, Database db)
		{
			if (!this.IsValid(db))
			{
				return false;
			}

			DBObject obj = this.GetDBObject(tran, db);
			// The short class name is the application name, matching the first entry CreateXData
			// writes.
			if (!this.InternalAppLoad(obj, this.GetType().Name))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// バージョン情報を取得する
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		protected string GetVersion(DBObject obj)
		{
			// Stays empty when the entity has no VERSION section.
			string ret = "";
			try
			{
				ResultBuffer rbuff = XDataUtility.GetXData(obj, XDataVersion);
				if (rbuff != null)
				{
					// Element 0 of the VERSION section is its application name and element 1 is
					// the CurrentVersion string appended by InternalAppSave.
					ret = XDataUtility.GetXDataValue(rbuff.AsArray()[1], this.CurrentVersion);
				}
			}
			catch
			{
				// Any failure, including a section with fewer than two elements, surfaces as this
				// exception; the inner exception is not attached.
				throw new InvalidOperationException("シンボルのバージョン情報の読込に失敗しました。");
			}

			return ret;
		}

		/// <summary>
		/// 自分自身が正しい状態か
		/// </summary>
		protected bool IsValid(Database db)
		{
			if (this.handle.Length <= 0)
			{
				SystemManager.Instance.LOGGER.ErrorFormat("ハンドルが空です。");
				return false;
			}

			ObjectId objId = this.GetObjectID(db);
			if (objId.IsNull || objId.IsErased)
			{
				SystemManager.Instance.LOGGER.ErrorFormat("ObjectIdが無効です。[IsNull={0}][IsErase={1}]", objId.IsNull, objId.IsErased);
				return false;
			}

			return true;
		}

		/// <summary>
		/// AppLoadの実際の処理
		/// </summary>
		protected bool InternalAppLoad(DBObject obj, string appName)
		{
			bool result = true;

			if (obj == null)
			{
				return false;
			}

			Entity ent = obj as Entity;
			if (ent == null)
			{
				return false;
			}

			// シンボルのレイヤを復元
			this.Layer = ent.Layer;

			ResultBuffer rbuff = obj.GetXDataForApplication(appName);
			if (rbuff == null)
			{
				return false;
			}

			// Symbolの実装クラスによる追加処理
			this.OnAppLoad(ent);

			int index = 0;
			// Index counts from 0 over the whole buffer: with CreateXData's layout, 0 is the
			// application name, 1 the full type name, and subclass entries start at 2. Every value
			// is parsed even after a failure, and the result is false if any call failed.
			foreach (TypedValue value in rbuff)
			{
				if (!this.ParseXData(appName, index, value))
				{
					result = false;
				}
				index++;
			}

			return result;
		}

		/// <summary>
		/// XDataの読込後の追加処理
		/// </summary>
		/// <param name="ent"></param>
		protected virtual void OnAppLoad(Entity ent)
		{

		}

		/// <summary>
		/// XDataの値をデコードして、属性に格納する
		/// </summary>
		protected virtual bool ParseXData(string appName, int index, TypedValue value)
		{
			if (index == 1)
			{
				// Overrides that do not call the base leave _type at its constructor value.
				_type = XDataUtility.GetXDataValue(value, _type);
			}

			return true;
		}

		/// <summary>
		/// 属性値をXDataの情報に格納する
		/// </summary>
		public virtual bool AppSave(Transaction tran, Database db)
		{
			// Save path: CreateXData builds the class section, and InternalAppSave either erases
			// the entity or writes the buffer.
			if (!this.InternalAppSave(tran, db, this.CreateXData()))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// XDataを作成する。派生クラスでは、この関数を上書きして拡張しても良い
		/// </summary>
		/// <returns>作成したXデータ</returns>
		protected virtual ResultBuffer CreateXData()
		{
			// 拡張データ
			ResultBuffer rb = new ResultBuffer();
			// AppLoad and IsThisSymbol look up the entity by this first entry; ParseXData reads
			// the second one back at index 1.
			XDataUtility.Add(rb, DxfCode.ExtendedDataRegAppName, this.GetType().Name);
			XDataUtility.Add(rb, DxfCode.ExtendedDataAsciiString, this.GetType().ToString());

			return rb;
		}

		/// <summary>
		/// 現在の情報を書き込む
		/// </summary>
		protected bool InternalAppSave(Transaction tran, Database db, ResultBuffer xd)
		{
			// Checked before the deleted flag, so Delete on an unbound instance has no effect at
			// save time.
			if (this.handle.Length <= 0)
			{
				// 初期化前に図形を削除しようとすると、落ちたためチェック
				return false;
			}

			// 削除されたシンボルの場合
			if (this._deleted)
				return this.InternalDelete(tran, db);

			if (xd != null)
			{
				// The VERSION section follows any subclass data, so the written buffer holds two
				// application sections: the class section, then VERSION with CurrentVersion.
				XDataUtility.Add(xd, DxfCode.ExtendedDataRegAppName, XDataVersion);
				XDataUtility.Add(xd, DxfCode.ExtendedDataAsciiString, this.CurrentVersion);
			}

			// この図形の再描画
			return this.InternalAppSaveLocal(tran, db, xd);
		}

		/// <summary>
		/// シンボル単体の処理
		/// </summary>
		private bool InternalAppSaveLocal(Transaction tran, Database db, ResultBuffer xd)
		{
			ObjectId objId = this.GetObjectID(db);
			// A null or erased ObjectId returns false without touching the entity.
			if (objId.IsNull || objId.IsErased)
				return false;

			if (xd == null)
				return false;

			bool result = true;

			// 図形の描画更新
			Entity ent = tran.GetObject(objId, OpenMode.ForWrite, false, true) as Entity;
			// If the object is not an Entity, result stays true and nothing is written.
			if (ent != null)
			{
				// The layer is assigned before the XData so both changes land in the same
				// write-open.
				ent.Layer = this.Layer;

				result = XDataUtility.SetXData(ent, xd);
			}

			return result;
		}

		/// <summary>
		/// 削除対象の設定がされたら、図形を削除する
		/// </summary>
		/// <returns></returns>
		private bool InternalDelete(Transaction tran, Database db)
		{
			var objId = this.GetObjectID(db);
			if (objId.IsNull || objId.IsErased)
			{
				return false;
			}

			Entity ent = tran.GetObject(objId, OpenMode.ForRead, false, true) as Entity;
			if (ent == null)
			{
				return false;
			}

			// Opened for read and upgraded to write just before Erase.
			ent.UpgradeOpen();

			// 図形削除
			ent.Erase();
			// The entity's XData is not rewritten on this path.
			return true;
		}

		/// <summary>
		/// BlockReference(グループ)を構成している属性の一覧を取得
		/// </summary>
		/// <returns></returns>
		public IEnumerable<AttributeReference> GetAttributeList(Transaction tran, Database db)
		{
			// This is an iterator, so nothing runs until the sequence is enumerated; a null
			// ObjectId gives an empty sequence.
			ObjectId objId = this.GetObjectID(db);
			if (!objId.IsNull)
			{
				if (objId.IsErased)
				{
					yield break;
				}

				BlockReference block = tran.GetObject(objId, OpenMode.ForRead, false, true) as BlockReference;
				if (block == null)
				{
					yield break;
				}

				foreach (ObjectId id in block.AttributeCollection)
				{
					// Entries in the collection that are not AttributeReferences are skipped.
					AttributeReference obj = tran.GetObject(id, OpenMode.ForRead, false, true) as AttributeReference;
					if (obj == null)
					{
						continue;
					}

					yield return obj;
				}
			}
		}

		/// <summary>
		/// BlockReference(グループ)を構成している属性の一覧を取得
		/// </summary>
		/// <returns></returns>
		protected IEnumerable<AttributeReference> GetAttributeList(DBObject obj)
		{
			BlockReference block = obj as BlockReference;
			if (block == null)
			{
				yield break;
			}

			// Starts its own transaction on obj's database, which stays open while the sequence is
			// enumerated and is disposed when the loop ends or the enumerator is disposed.
			using (Transaction tr = obj.Database.TransactionManager.StartTransaction())
			{
				foreach (ObjectId id in block.AttributeCollection)
				{
					AttributeReference att = tr.GetObject(id, OpenMode.ForRead, false, true) as AttributeReference;
					if (att == null)
					{
						continue;
					}

					yield return att;
				}
			}
		}

		/// <summary>
		/// BlockReference(グループ)を構成している属性のうちで指定した名前を持つものを取得
		/// 複数ある場合も、一つの場合も、ない場合もあるので、IEnumerable
		/// </summary>
		/// <returns></returns>
		public IEnumerable<AttributeReference> GetAttribute(Transaction tran, Database db, string attrName)
		{
			var attrList = this.GetAttributeList(tran, db);
			foreach (AttributeReference attr in attrList)
			{
				// Tag comparison is exact and case-sensitive, and every matching reference is
				// yielded.
				if (attr.Tag == attrName)
					yield return attr;
			}
		}

		#region 属性値の表示位置
		/// <summary>
		/// 属性値の表示位置管理用クラス
		/// </summary>
		protected class AttrPackText
		{
			/// <summary>
			/// 対象属性値
			/// </summary>
			public ObjectId obj { get; set; }

			/// <summary>
			/// 表示位置
			/// </summary>
			public Point3d position { get; set; }

			/// <summary>
			/// 表示するか
			/// </summary>
			public bool visible { get; set; }

			/// <summary>
			/// 対象属性値のTagの値
			/// </summary>
			public string tag { get; set; }

			/// <summary>
			/// ブロック図形原点
			/// </summary>
			public Point3d origin { get; set; }

			/// <summary>
			/// ブロック図形原点からの相対位置
			/// </summary>
			public Point3d diffPos { get; set; }

			public AttrPackText(string t, bool b, Point3d p, ObjectId id, string tg, Point3d o)
			{
				this.position = p;
				this.obj = id;
				this.tag = tg;
				this.origin = o;
				// Offset from the block origin, for example position (5,8,0) with origin (2,3,0)
				// gives (3,5,0).
				this.diffPos = new Point3d(p.X - o.X, p.Y - o.Y, p.Z - o.Z);

				// Visible only when not flagged invisible and the text is non-empty: b=false with
				// t="X" is visible, and b=false with t="" is not.
				if (b)
				{
					this.visible = false;
				}
				else if (string.IsNullOrEmpty(t))
				{
					this.visible = false;
				}
				else
				{
					this.visible = true;
				}
			}
		}

		/// <summary>
		/// チェック対象リストからX座標の重複を排除したリストを取得
		/// </summary>
		/// <param name="apList">対象リスト</param>
		/// <returns></returns>
		protected List<double> GetGroupXPositions(List<AttrPackText> apList)
		{
			List<double> positions = new List<double>();

			// A null input gives an empty list rather than null.
			if (apList == null)
			{
				return positions;
			}

			foreach (AttrPackText ap in apList)
			{
				// 重複がない場合にリストに追加
				if (!positions.Any(x => MathUtility.IsEqualRealPoint(x, ap.position.X)))
				{
					// The first X of each group is kept in input order, for example X values 10,
					// 10, 25 give [10, 25].
					positions.Add(ap.position.X);
				}
			}

			return positions;
		}

		/// <summary>
		/// チェック対象リストとX座標が一致する要素を持つリストを取得
		/// </summary>
		/// <param name="apList"></param>
		/// <param name="xPos"></param>
		/// <returns></returns>
		protected List<AttrPackText> GetApListSameXPosition(List<AttrPackText> apList, double xPos)
		{
			List<AttrPackText> apListSame = new List<AttrPackText>();

			if (apList == null)
			{
				return apListSame;
			}

			foreach (AttrPackText ap in apList)
			{
				// Uses the same comparison as GetGroupXPositions, so each returned X picks out its
				// own group.
				if (MathUtility.IsEqualRealPoint(xPos, ap.position.X))
				{
					apListSame.Add(ap);
				}
			}

			return apListSame;
		}

		/// <summary>
		/// チェック対象のリストをTag順に並び替える
		/// </summary>
		/// <param name="apList">チェック対象リスト</param>
		/// <param name="tags">Tag順情報格納リスト</param>
		/// <returns></returns>
		protected List<AttrPackText> GetSortApList(List<AttrPackText> apList, List<string> tags)
		{
			List<AttrPackText> apListSort = new List<AttrPackText>();

			if (apList == null || tags == null)
			{
				return apListSort;
			}

			foreach (string tag in tags)
			{
				// Matching ignores case and takes the first hit; items whose tag is absent from
				// tags are dropped, for example tags [A,B,C] with items [c,a] give [a,c].
				AttrPackText ap1 = apList.Where(a => String.Compare(a.tag, tag, true) == 0).FirstOrDefault();
				if (ap1 != null)
				{
					apListSort.Add(ap1);
				}
			}

			return apListSort;
		}

		/// <summary>
		/// リスト内の属性値を要素の順に上から並べる
		/// </summary>
		/// <param name="tran">トランザクション</param>
		/// <param name="apList">整列対象の属性情報格納リスト</param>
		protected void SortApListPosition(Transaction tran, List<AttrPackText> apList)
		{
			if (tran == null || apList == null)
			{
				return;
			}

			// 表示されていない属性値と表示されている属性値を分離する
			List<AttrPackText> apListVisible = new List<AttrPackText>();
			List<AttrPackText> apListInvisible = new List<AttrPackText>();
			// Visible items come first and invisible ones after, each keeping its input order.
			for (int i = 0; i < apList.Count; i++)
			{
				AttrPackText temp = apList[i];
				if (temp.visible)
				{
					apListVisible.Add(temp);
				}
				else
				{
					apListInvisible.Add(temp);
				}
			}

			// 表示状態が非表示の属性情報を後に追加して・、属性情報リストを作り直す
			apListVisible.AddRange(apListInvisible);

			// 座標情報でソート
			apList.Sort(delegate (AttrPackText x, AttrPackText y)
			{
				// Sorts the caller's list in place by descending Y; apListVisible was built before
				// the sort, so it keeps the tag order.
				return y.position.Y.CompareTo(x.position.Y);
			});

			// 座標リストの取得
			List<Point3d> posList = apList.Select(x => x.position).ToList();

			// Tag順で整列し直す
			for (int i = 0; i < apListVisible.Count; i++)
			{
				AttrPackText at = apListVisible[i];

				// TAG順に整列し直した場合の座標を設定し直す
				at.position = posList[i];

				using (AttributeReference attRef = tran.GetObject(at.obj, OpenMode.ForRead) as AttributeReference)
				{
					attRef.UpgradeOpen();
					// The whole point is replaced, including X and Z, taken from whichever slot
					// the item received.
					attRef.AlignmentPoint = at.position;
					// Each placed item is marked not visible, and its stored position now matches
					// the moved reference.
					at.visible = false;
				}
			}
		}
		#endregion

		/// <summary>
		/// 原点補正
		/// </summary>
		protected void SortApListYPosition(Transaction tran, List<AttrPackText> apList)
		{
			if (tran == null || apList == null)
			{
				return;
			}

			// 表示されていない属性値と表示されている属性値を分離する
			List<AttrPackText> apListVisible = new List<AttrPackText>();
			List<AttrPackText> apListInvisible = new List<AttrPackText>();
			for (int i = 0; i < apList.Count; i++)
			{
				AttrPackText temp = apList[i];
				if (temp.visible)
				{
					apListVisible.Add(temp);
				}
				else
				{
					apListInvisible.Add(temp);
				}
			}

			// 表示状態が非表示の属性情報を後に追加して・、属性情報リストを作り直す
			apListVisible.AddRange(apListInvisible);

			// 座標情報でソート
			apList.Sort(delegate (AttrPackText x, AttrPackText y)
			{
				return y.position.Y.CompareTo(x.position.Y);
			});

			// 座標リストの取得
			List<Point3d> posList = apList.Select(x => x.position).ToList();

			// Tag順で整列し直す
			for (int i = 0; i < apListVisible.Count; i++)
			{
				AttrPackText at = apListVisible[i];

				// TAG順に整列し直した場合の座標を設定し直す
				at.position = posList[i];

				using (AttributeReference attRef = tran.GetObject(at.obj, OpenMode.ForRead) as AttributeReference)
				{
					attRef.UpgradeOpen();
					// Same ordering as SortApListPosition, but only Y moves; the reference keeps
					// its own X and Z.
					attRef.AlignmentPoint = new Point3d(attRef.AlignmentPoint.X, at.position.Y, attRef.AlignmentPoint.Z);
					at.visible = false;
				}
			}
		}

		/// <summary>
		/// 属性値の表示位置調整
		/// </summary>
		/// <param name="tran"></param>
		/// <param name="db"></param>
		protected void TopJustificationProcess(Transaction tran, Database db, List<AttrPackText> apListDef, List<AttrPackText> apListRef)
		{
			// Any null or empty input leaves every attribute where it is.
			if (tran == null || db == null || apListDef == null || apListDef.Count == 0 || apListRef == null || apListRef.Count == 0)
			{
				return;
			}

			// 同一X座標を持つグループ毎の表示位置を整列
			IList<AttributeField> fields = this.GetAllAttributeFields(tran, db);
			// The tag order comes from the AttributeDefinitions in the block definition's own
			// order.
			List<string> tags = fields.Select(t => t.Tag).ToList();

			// X座標一覧取得
			List<double> xPosList = this.GetGroupXPositions(apListDef);
			// One pass for each distinct X column among the definitions.
			foreach (double x in xPosList)
			{
				// 該当のグループのAttrPackTextリストを取得
				List<AttrPackText> apListDefByX = this.GetApListSameXPosition(apListDef, x);
				if (apListDefByX.Count == 0)
				{
					continue;
				}

				// 座標とTagを取得できたリストを格納するリスト
				List<AttrPackText> apListRefByX = new List<AttrPackText>();

				foreach (AttrPackText apDef in apListDefByX)
				{
					// Tagが一致するStringを取得し、新リストに追加
					AttrPackText apRef = apListRef.Where(apR => apR.tag == apDef.tag).FirstOrDefault();
					// Tags are matched case-sensitively here, while GetSortApList later compares
					// them ignoring case.
					if (apRef != null)
					{
						// 取得したAttributeのX軸の相対値を、属性定義AttributeのX軸の相対値に変更
						apRef.diffPos = apDef.diffPos;
						// The reference takes the definition's offset from its own origin: offset
						// (3,5,0) with origin (100,200,0) gives (103,205,0).
						apRef.position = new Point3d(apRef.diffPos.X + apRef.origin.X, apRef.diffPos.Y + apRef.origin.Y, apRef.diffPos.Z + apRef.origin.Z);

						apListRefByX.Add(apRef);
					}
				}

				if (apListRefByX.Count == 0)
				{
					continue;
				}

				// 属性定義図形の上のTagから順になるように属性情報リストを並び替え
				List<AttrPackText> apListRefByXSort = this.GetSortApList(apListRefByX, tags);
				if (apListRefByXSort.Count == 0)
				{
					continue;
				}

				// 座標を更新する
				this.SortApListPosition(tran, apListRefByXSort);
			}
		}

		/// <summary>
		/// 属性情報を取得する
		/// </summary>
		/// <param name="blockRef"></param>
		/// <param name="items"></param>
		/// <param name="excludePackTagList">除外リスト</param>
		/// <returns></returns>
		protected List<AttrPackText> GetAttrPackTextsAttrDefs(Transaction tran, BlockReference blockRef, IDictionary<string, AttributeField> items, List<string> excludePackTagList)
		{
			// Invalid input returns null; a block record that is not a BlockTableRecord returns an
			// empty list.
			if (tran == null || blockRef == null || items == null || items.Count == 0 || excludePackTagList == null)
			{
				return null;
			}

			List<AttrPackText> apList = new List<AttrPackText>();
			BlockTableRecord btr = tran.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;
			if (btr != null)
			{
				//属性値の表示位置を1つの位置にまとめる用リストの作成（原点補正用）
				Point3d origin = btr.Origin;

				foreach (ObjectId id in btr)
				{
					AttributeDefinition atrDef = tran.GetObject(id, OpenMode.ForRead, false, true) as AttributeDefinition;
					if (atrDef == null)
					{
						continue;
					}
					// Only definitions whose tag is a key of items are taken, compared with that
					// dictionary's own key comparer.
					if (!items.ContainsKey(atrDef.Tag))
					{
						continue;
					}

					AttributeField item = new AttributeField(atrDef);
					bool excludeFlag = IsExcludeTag(excludePackTagList, atrDef.Tag);
					if (!excludeFlag)
					{
						// The entries carry the definitions' ObjectIds, so this list describes the
						// definitions, not the references.
						apList.Add(new AttrPackText(atrDef.TextString, atrDef.Invisible, atrDef.AlignmentPoint, atrDef.ObjectId, atrDef.Tag, origin));
					}
				}
			}

			return apList;
		}

		/// <summary>
		/// 除外リストに登録されているか
		/// </summary>
		/// <returns></returns>
		protected bool IsExcludeTag(List<string> excludePackTagList, string tag)
		{
			if (excludePackTagList == null || string.IsNullOrEmpty(tag))
			{
				return false;
			}

			foreach (string exTag in excludePackTagList)
			{
				// Each entry is an unanchored regular expression, so "AB" excludes "XABY" and
				// "^AB$" excludes only "AB"; an invalid pattern makes Regex throw
				// ArgumentException.
				if (Regex.IsMatch(tag, exTag))
				{
					return true;
				}
			}

			return false;
		}
	}
}
