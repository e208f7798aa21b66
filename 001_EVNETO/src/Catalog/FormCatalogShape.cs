using System.Windows.Forms;

namespace EVNETO.Catalog
{
    /// <summary>
    /// カタログ形状（外形寸法）の入力範囲
    /// </summary>
    public class FormCatalogShape : Form
    {
        /// <summary>幅の最小値</summary>
        public static decimal _minWidth = 0.1m;
        /// <summary>幅の最大値</summary>
        public static decimal _maxWidth = 10000m;
        /// <summary>高さの最小値</summary>
        public static decimal _minHeight = 0.1m;
        /// <summary>高さの最大値</summary>
        public static decimal _maxHeight = 10000m;
        /// <summary>奥行きの最小値</summary>
        public static decimal _minDepth = 0.1m;
        /// <summary>奥行きの最大値</summary>
        public static decimal _maxDepth = 10000m;
        /// <summary>埋め込み寸法の最小値</summary>
        public static decimal _minEmbedded = 0m;
        /// <summary>埋め込み寸法の最大値</summary>
        public static decimal _maxEmbedded = 10000m;
    }
}
