/*
 * Reads, writes and tests extended data (xdata) on drawing database objects, grouped by registered
 * application name. Each ObjectId overload opens its own transaction and delegates to the matching
 * DBObject overload. Writing registers every application name found in the buffer before assigning
 * the buffer. Each typed GetXDataValue overload returns the value only when its DXF group code
 * matches that type, and the caller's default otherwise. The generic overload picks one of them
 * from the runtime type of the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrolio.Quavirel.DatabaseServices;
using Valrolio.Quavirel.Geometry;

namespace EVNETO.Common.Utility
{
    /// <summary>
    /// DBオブジェクト拡張データユーティリティ
    /// </summary>
    internal static class XDataUtility
    {
        /// <summary>
        /// ジオメトリ-パラメータテーブル処理対象となるSetgの拡張データを取得する。
        /// </summary>
        /// <param name="id"></param>
        /// <param name="appName"></param>
        /// <returns></returns>
        public static ResultBuffer GetXData(ObjectId id, string appName)
        {
            // An invalid id, or one without a database, gives null, the same result as an object
            // with no xdata.
            if (!id.IsValid || id.Database == null)
            {
                return null;
            }

            ResultBuffer xdatas = null;

            // The object is only read inside this transaction, which is disposed without a commit.
            using (Transaction tr = id.Database.TransactionManager.StartTransaction())
            {
                DBObject obj = tr.GetObject(id, OpenMode.ForRead);
                xdatas = GetXData(obj, appName);
            }
            return xdatas;
        }

        /// <summary>
        /// ジオメトリ-パラメータテーブル処理対象となるSetgの拡張データを取得する。
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="appName"></param>
        /// <returns></returns>
        public static ResultBuffer GetXData(this DBObject obj, string appName)
        {
            if (obj == null)
            {
                return null;
            }

            ResultBuffer xdatas = null;

            // A null or empty appName returns the object's whole xdata across all applications;
            // otherwise only that application's section is returned.
            if (string.IsNullOrEmpty(appName))
            {
                xdatas = obj.XData;
            }
            else
            {
                xdatas = obj.GetXDataForApplication(appName);
            }

            return xdatas;
        }

        /// <summary>
        /// 拡張データ登録済み確認
        /// </summary>
        /// <param name="id"></param>
        /// <param name="appName"></param>
        /// <returns></returns>
        public static bool HasXData(ObjectId id, string appName)
        {
            // True when the object has xdata for appName, or any xdata at all when appName is null
            // or empty.
            return GetXData(id, appName) != null;
        }

        /// <summary>
        /// 拡張データ登録済み確認
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="appName"></param>
        /// <returns></returns>
        public static bool HasXData(this DBObject obj, string appName)
        {
            return GetXData(obj, appName) != null;
        }

        /// <summary>
        /// 拡張データ登録済チェック 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="appNames"></param>
        /// <returns></returns>
        public static bool HasXData(ObjectId id, IEnumerable<string> appNames)
        {
            // Reads the whole xdata once and then looks for any of the names in it.
            var xd = GetXData(id, null);
            return HasAnyRegAppName(xd, appNames);
        }

        public static bool HasAnyRegAppName(DBObject obj, IEnumerable<string> appNames)
        {
            if (obj == null)
            {
                return false;
            }
            return HasAnyRegAppName(obj.XData, appNames);
        }

        public static bool HasAnyRegAppName(ResultBuffer xd, IEnumerable<string> appNames)
        {
            if (xd == null)
            {
                return false;
            }

            // Application names come from the entries that open each application's section.
            // Intersect compares strings exactly, so sections for "APP_A" and "APP_B" tested
            // against {"app_b"} give false. A null appNames throws.
            var regAppNames = xd.AsArray().Where(x => x.TypeCode == (int)DxfCode.ExtendedDataRegAppName)
                .Select(x => x.Value.ToString());
            return regAppNames.Intersect(appNames).Any();
        }

        /// <summary>
        /// 拡張データ設定
        /// </summary>
        /// <param name="id"></param>
        /// <param name="xd"></param>
        public static bool SetXData(ObjectId id, ResultBuffer xd)
        {
            // A null buffer is rejected here, before a write transaction is opened.
            if (!id.IsValid || id.Database == null || xd == null)
            {
                return false;
            }

            using (Transaction tr = id.Database.TransactionManager.StartTransaction())
            {
                DBObject obj = tr.GetObject(id, OpenMode.ForWrite);
                bool retB = SetXData(obj, xd);
                // The transaction is committed only when the DBObject overload succeeds; otherwise
                // it is disposed uncommitted and the object is left unchanged.
                if (retB)
                {
                    tr.Commit();
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// 拡張データ設定
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="xd"></param>
        public static bool SetXData(this DBObject obj, ResultBuffer xd)
        {
            if (obj == null || obj.Database == null)
            {
                return false;
            }

            // Every application named in the buffer is registered first, so a buffer holding
            // several applications' sections can be assigned in one step.
            var appNames = xd.AsArray().Where(x => x.TypeCode == (int)DxfCode.ExtendedDataRegAppName)
                .Select(x => x.Value.ToString());
            foreach (var appName in appNames)
            {
                RegAppName(obj.Database, appName);
            }

            // Returns true whenever obj and its database exist; the buffer's contents are not
            // checked further.
            obj.XData = xd;

            return true;
        }

        /// <summary>
        /// アプリケーション登録
        /// </summary>
        /// <param name="db"></param>
        /// <param name="appName"></param>
        public static void RegAppName(Database db, string appName)
        {
            if (db == null || string.IsNullOrWhiteSpace(appName))
            {
                return;
            }

            // 拡張データを扱う前にアプリケーションを登録しておく必要がある。
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                // The table is opened for read and upgraded to write only when the name is
                // missing, and only that path commits. An existing name leaves the transaction
                // uncommitted with nothing changed.
                RegAppTable rat = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                if (!rat.Has(appName))
                {
                    rat.UpgradeOpen();
                    RegAppTableRecord ratRecord = new RegAppTableRecord() { Name = appName };
                    rat.Add(ratRecord);
                    tr.AddNewlyCreatedDBObject(ratRecord, true);

                    tr.Commit();
                }
            }
        }

        /// <summary>
        /// 拡張データ登録済みアプリケーション
        /// </summary>
        /// <param name="db"></param>
        /// <param name="appName"></param>
        public static bool IsResisteredAppName(Database db, string appName)
        {
            if (db == null || string.IsNullOrWhiteSpace(appName))
            {
                return false;
            }

            // アプリケーションが登録されているか確認
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                RegAppTable rat = tr.GetObject(db.RegAppTableId, OpenMode.ForRead) as RegAppTable;
                // The result is returned from inside the using block, so the transaction is
                // disposed without a commit.
                return rat.Has(appName);
            }
        }

        /// <summary>
        /// 拡張データの値を取得する。Tに対応する上記の取得処理を使う
        /// </summary>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static T GetXDataValue<T>(this TypedValue value, T defaultValue)
        {
            object def = defaultValue;
            object ret;
            // Dispatch uses the runtime type of the default: GetXDataValue<int>(tv, 0) on a 16-bit
            // entry holding 5 returns 5. A null string default is not a string at runtime, so it
            // takes the last branch and returns the raw value whenever it is a string, whatever
            // its group code.
            if (def is int i) ret = GetXDataValue(value, i);
            else if (def is double d) ret = GetXDataValue(value, d);
            else if (def is bool f) ret = GetXDataValue(value, f);
            else if (def is string str) ret = GetXDataValue(value, str);
            else if (def is Point3d pt) ret = GetXDataValue(value, pt);
            else if (def is Vector3d vec) ret = GetXDataValue(value, vec);
            else ret = value.Value is T ? value.Value : def;
            return (T)ret;
        }

        /// <summary>
        /// 拡張データの値を取得する。文字列の場合のみ有効
        /// </summary>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static string GetXDataValue(this TypedValue value, string defaultValue)
        {
            var ret = defaultValue;
            // These four codes carry text; for any other code the default comes back unchanged.
            if (value.TypeCode == (int)DxfCode.ExtendedDataAsciiString ||
                value.TypeCode == (int)DxfCode.ExtendedDataRegAppName ||
                value.TypeCode == (int)DxfCode.ExtendedDataLayerName ||
                value.TypeCode == (int)DxfCode.ExtendedDataHandle)
            {
                ret = (string)value.Value;
            }

            return ret;
        }

        /// <summary>
        /// 拡張データの値を取得する。数値（double）の場合のみ有効
        /// </summary>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static double GetXDataValue(this TypedValue value, double defaultValue)
        {
            var ret = defaultValue;
            // The real, distance and scale-factor codes hold doubles; integer codes are not
            // converted.
            if (value.TypeCode == (int)DxfCode.ExtendedDataReal ||
                value.TypeCode == (int)DxfCode.ExtendedDataDist ||
                value.TypeCode == (int)DxfCode.ExtendedDataScale)
            {
                ret = (double)value.Value;
            }

            return ret;
        }

        /// <summary>
        /// 拡張データの値を取得する。数値（int）の場合のみ有効
        /// </summary>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static int GetXDataValue(this TypedValue value, int defaultValue)
        {
            var ret = defaultValue;
            // A 16-bit value widens to int and a 32-bit value is taken as is; any other code
            // returns the default.
            if (value.TypeCode == (int)DxfCode.ExtendedDataInteger16)
            {
                ret = (short)value.Value;
            }
            else if (value.TypeCode == (int)DxfCode.ExtendedDataInteger32)
            {
                ret = (int)value.Value;
            }

            return ret;
        }

        /// <summary>
        /// 拡張データの値を取得する。物理点（Point）の場合のみ有効
        /// </summary>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static Point3d GetXDataValue(this TypedValue value, Point3d defaultValue)
        {
            var ret = defaultValue;
            // World position codes and the plain XCoordinate code are read as a whole Point3d.
            if (
                value.TypeCode == (int)DxfCode.ExtendedDataWorldXCoordinate ||
                value.TypeCode == (int)DxfCode.ExtendedDataWorldYCoordinate ||
                value.TypeCode == (int)DxfCode.ExtendedDataWorldZCoordinate ||
                value.TypeCode == (int)DxfCode.ExtendedDataXCoordinate
                )
            {
                ret = (Point3d)value.Value;
            }

            return ret;
        }

        /// <summary>
        /// 拡張データの値を取得する。ベクトル（Vector）の場合のみ有効
        /// </summary>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static Vector3d GetXDataValue(this TypedValue value, Vector3d defaultValue)
        {
            var ret = defaultValue;
            // Direction and displacement codes are read as a whole Vector3d.
            if (
                value.TypeCode == (int)DxfCode.ExtendedDataWorldXDir ||
                value.TypeCode == (int)DxfCode.ExtendedDataWorldYDir ||
                value.TypeCode == (int)DxfCode.ExtendedDataWorldZDir ||
                value.TypeCode == (int)DxfCode.ExtendedDataWorldXDisp ||
                value.TypeCode == (int)DxfCode.ExtendedDataWorldYDisp ||
                value.TypeCode == (int)DxfCode.ExtendedDataWorldZDisp
                )
            {
                ret = (Vector3d)value.Value;
            }

            return ret;
        }

        /// <summary>
        /// 拡張データの値を取得する。数値（int）の場合のみ有効
        /// </summary>
        /// <param name="value"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static bool GetXDataValue(this TypedValue value, bool defaultValue)
        {
            var ret = defaultValue;
            if (value.TypeCode == (int)DxfCode.ExtendedDataInteger16)
            {
                // Only exactly 1 gives true, so 0, 2 and -1 all give false; non-integer codes
                // return the default.
                ret = ((short)value.Value) == 1 ? true : false;
            }
            else if (value.TypeCode == (int)DxfCode.ExtendedDataInteger32)
            {
                ret = ((int)value.Value) == 1 ? true : false;
            }

            return ret;
        }

        public static void Add(this ResultBuffer buffer, DxfCode code, object value)
        {
            // No check is made that the value's type fits the group code.
            buffer.Add(new TypedValue((int)code, value));
        }

        public static void Add(this ResultBuffer buffer, int code, object value)
        {
            buffer.Add(new TypedValue(code, value));
        }

        /// <summary>
        /// 拡張データ削除
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="appName"></param>
        /// <returns></returns>
        public static bool RemoveXData(this DBObject obj, string appName)
        {
            if (obj == null || obj.Database == null)
            {
                return false;
            }

            // The object's xdata is set to a buffer holding only this application's name entry
            // with no values after it. It returns true whenever obj and its database exist.
            obj.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, appName));

            return true;
        }
    }
}
