/*
 * Holds device shape rows for a report: each DeviceShapeRecord carries one device's catalog
 * identity, four size values and four view fields, and DeviceShapeTable collects them in a list
 * through Add. The DisplayName attributes give each public column its header text, and SeqNumber,
 * which has none, shows under its property name.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace EVNETO.Report
{
	public class DeviceShapeRecord
	{
        public long SeqNumber { get; set; }
		[DisplayName("種別")]
		public string Category { get; set; }
        [DisplayName("製造元")]
        public string Maker { get; set; }
        [DisplayName("型番")]
        public string CatalogNo { get; set; }
        [DisplayName("幅")]
        public double W { get; set; }
        [DisplayName("高さ")]
        public double H { get; set; }
        [DisplayName("奥行き")]
        public double D { get; set; }
        [DisplayName("埋め込み寸法")]
        public double E { get; set; }
        [DisplayName("正面図")]
        public string Front { get; set;}
        private string FrontRef { get; set;}
        [DisplayName("右側面図")]
        public string Right { get; set; }
        private string RightRef { get; set; }
        [DisplayName("左側面図")]
        public string Left { get; set; }
        private string LeftRef { get; set; }
        [DisplayName("上面図")]
        public string Top { get; set;}
        private string TopRef { get; set;}

		/// <summary>
		/// In a default record SeqNumber is -1, all strings are empty and all sizes are 0.0, so no
		/// property starts null.
		/// </summary>
		public DeviceShapeRecord()
		{
            SeqNumber = -1;
            Category = "";
            Maker = "";
            CatalogNo = "";
            W = 0.0;
            H = 0.0;
            D = 0.0;
            E = 0.0;
            Front = "";
            FrontRef = "";
            Right = "";
            RightRef = "";
            Left = "";
            LeftRef = "";
            Top = "";
            TopRef = "";
        }

        /// <summary>
        /// Arguments are stored unchanged, so null strings stay null; the four private reference
        /// properties are always empty here.
        /// </summary>
        public DeviceShapeRecord(long seqNumber, string category, string maker, string catalogNo, double w, double h, double d, double e, 
                                                            string front, string right, string left, string top)
        {
            SeqNumber = seqNumber;
            Category = category;
            Maker = maker;
            CatalogNo = catalogNo;
            W = w;
            H = h;
            D = d;
            E = e;
            Front = front;
            FrontRef = "";
            Right = right;
            RightRef = "";
            Left = left;
            LeftRef = "";
            Top = top;
            TopRef = "";
        }
    }

	/// <summary>
	/// Records has a public setter, so it can be replaced or set to null after construction, and
	/// Add writes to whatever list it holds at that time.
	/// </summary>
	public class DeviceShapeTable
	{
        public List<DeviceShapeRecord> Records { get; set; }

		public DeviceShapeTable()
		{
            Records = new List<DeviceShapeRecord>( );
		}

        /// <summary>
        /// Builds a record with the full constructor and appends it, with no check for a repeated
        /// seqNumber.
        /// </summary>
        public void Add(long seqNumber, string category, string maker, string catalogNo, double w, double h, double d, double e,
                                                            string front, string right, string left, string top)
        {
            Records.Add(new DeviceShapeRecord(seqNumber, category, maker, catalogNo, w, h, d, e, front, right, left, top));
        }
    }
}
