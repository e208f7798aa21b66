using System;

namespace EVNETO.Cabinet
{
    /// <summary>
    /// 뷰 생성 시 객체에 저장되는 장치 데이터
    /// </summary>
    /// <remarks>
    /// 뷰 생성 시 원본 장치 데이터의 핸들 값과 뷰 테이블에 생성되는 장치 데이터 사이의 핸들 값 차이로 장치데이터를 찾지 못하는 현상 수정용 클래스
    /// 뷰 생성 시 원본 장치 데이터 핸들 값이 뷰 테이블 객체에 XData에 저장됨
    /// </remarks>
    internal class DeviceViewItem
    {
        /// <summary>
        /// The same name is used to register the app, tag the XData and look it up again.
        /// </summary>
        public const string XDName = "DeviceView";

        /// <summary>
        /// 뷰 객체에 장치 원객체 핸들 값 저장
        /// </summary>
        public static void SetXData(Valrolio.Quavirel.DatabaseServices.Database db, Valrolio.Quavirel.DatabaseServices.Entity ent, string deviceHandle)
        {
            if (ent == null || db == null || string.IsNullOrEmpty(deviceHandle))
            {
                return;
            }

            // The app name has to be registered in the database before XData tagged with it can be
            // attached to the entity.
            Common.Utility.XDataUtility.RegAppName(db, XDName);

            Valrolio.Quavirel.DatabaseServices.ResultBuffer buffer = new Valrolio.Quavirel.DatabaseServices.ResultBuffer();
            Common.Utility.XDataUtility.Add(buffer, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataRegAppName, XDName);
            Common.Utility.XDataUtility.Add(buffer, Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataAsciiString, deviceHandle);

            // Assigning XData replaces this application's group, so calling this again keeps only
            // the latest handle.
            ent.XData = buffer;
        }

        /// <summary>
        /// 장치 원객체 핸들 조회
        /// </summary>
        public static string GetDeviceHandle(Valrolio.Quavirel.DatabaseServices.Entity ent)
        {
            if (ent == null)
            {
                return null;
            }

            Valrolio.Quavirel.DatabaseServices.ResultBuffer res = ent.GetXDataForApplication(XDName);

            if (res == null)
            {
                return null;
            }

            foreach (Valrolio.Quavirel.DatabaseServices.TypedValue item in res.AsArray())
            {
                // The first ASCII string value in the group is taken as the handle, matching the
                // one string SetXData writes.
                if (item.TypeCode == (short)Valrolio.Quavirel.DatabaseServices.DxfCode.ExtendedDataAsciiString)
                {
                    return item.Value.ToString();
                }
            }


            // Returns null when the group holds no ASCII string.
            return null;
        }

    }
}
