/*
 * Holds the line-number style settings as settable properties with defaults, and copies them field
 * by field through the copy constructor. The second constructor copies first and then puts the
 * page number and location into the placeholders in Prefix and Suffix through ReplacePageValues.
 * GetOffsetVector turns Deployment, Offset, Rotate and AngleV into the shift from the placement
 * base point to the text insertion point.
 */
using Valrolio.Quavirel.Geometry;

namespace EVNETO.ProjectObject
{
    /// <summary>
    /// 線番スタイル情報（CONF_StyleSenban）
    /// </summary>
    public class StyleLineNumber
    {
        /// <summary>接頭語</summary>
        public string Prefix { get; set; } = "";

        /// <summary>開始番号</summary>
        public int StartNumber { get; set; } = 1;

        /// <summary>接尾語</summary>
        public string Suffix { get; set; } = "";

        /// <summary>基数（0:8進 1:10進 2:16進 3:英字）</summary>
        public int Countup { get; set; } = 1;

        /// <summary>回転（0:回転しない 1:線分に合わせる 2:角度指定）</summary>
        public int Rotate { get; set; } = 0;

        /// <summary>配置位置（0:左詰め 1:真ん中 2:端点）</summary>
        public int Position { get; set; } = 1;

        /// <summary>配置（0:上／左 1:中央 2:下／右）</summary>
        public int Deployment { get; set; } = 0;

        /// <summary>縦線の文字角度（0/90/270）</summary>
        public int AngleV { get; set; } = 90;

        /// <summary>オフセット</summary>
        public double Offset { get; set; } = 0.5;

        /// <summary>桁数</summary>
        public int Digits { get; set; } = 1;

        /// <summary>回転角度（ラジアン）</summary>
        public double Radian { get; set; } = 0;

        /// <summary>文字高さ（0はテンプレートの高さ）</summary>
        public double TextHeight { get; set; } = 0;

        /// <summary>書式（[線番]などのプレースホルダを含む）</summary>
        public string Format { get; set; } = "";

        /// <summary>確定フラグ</summary>
        public bool Kakutei { get; set; } = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public StyleLineNumber()
        {
        }

        /// <summary>
        /// コピーコンストラクタ
        /// </summary>
        /// <param name="src">複写元</param>
        public StyleLineNumber(StyleLineNumber src)
        {
            // Each property is copied one by one, so a property added to the class must also be
            // added here or copies will silently get its default; a null src throws
            // NullReferenceException.
            Prefix = src.Prefix;
            StartNumber = src.StartNumber;
            Suffix = src.Suffix;
            Countup = src.Countup;
            Rotate = src.Rotate;
            Position = src.Position;
            Deployment = src.Deployment;
            AngleV = src.AngleV;
            Offset = src.Offset;
            Digits = src.Digits;
            Radian = src.Radian;
            TextHeight = src.TextHeight;
            Format = src.Format;
            Kakutei = src.Kakutei;
        }

        /// <summary>
        /// ページ番号とロケーションを適用したコピーを作成する。
        /// 接頭語・接尾語の [ページ番号]・[ロケーション名] を置き換える。
        /// </summary>
        /// <param name="src">複写元</param>
        /// <param name="pageNumber">ページ番号</param>
        /// <param name="location">ロケーション</param>
        public StyleLineNumber(StyleLineNumber src, int pageNumber, string location)
            : this(src)
        {
            // Runs after the chained copy constructor, so it rewrites the copied values and leaves
            // src unchanged; Format and the other properties keep the copied values with their
            // placeholders as they are.
            Prefix = ReplacePageValues(Prefix, pageNumber, location);
            Suffix = ReplacePageValues(Suffix, pageNumber, location);
        }

        /// <summary>
        /// 配置の基点から線番の挿入位置までのオフセットを取得する
        /// </summary>
        /// <param name="isHorizontal">水平線ならtrue</param>
        /// <returns>オフセットベクトル</returns>
        public Vector3d GetOffsetVector(bool isHorizontal)
        {
            // 縦線で回転しない場合、270度表示は左右が反転する
            double sign = 1.0;
            // The sign flip applies only to vertical lines whose text is not rotated; for example
            // AngleV 270, Deployment 0 and Offset 0.5 give (0.5, 0, 0) instead of (-0.5, 0, 0).
            if (Rotate == 0 && !isHorizontal)
            {
                sign = AngleV == 270 ? -1 : 1;
            }

            // Only 0 and 2 produce a shift; 1 and any out-of-range value fall to the default
            // branch and return the zero vector.
            switch (Deployment)
            {
                case 0:  // 上／左に配置
                    // Horizontal lines shift along Y and vertical lines along X; with Offset 0.5 a
                    // horizontal line gives (0, 0.5, 0) here and (0, -0.5, 0) for Deployment 2.
                    return isHorizontal ? new Vector3d(0, Offset, 0) : new Vector3d(-sign * Offset, 0, 0);
                case 2:  // 下／右に配置
                    return isHorizontal ? new Vector3d(0, -Offset, 0) : new Vector3d(sign * Offset, 0, 0);
                default: // 中央（オフセットなし）
                    return new Vector3d(0, 0, 0);
            }
        }

        private static string ReplacePageValues(string text, int pageNumber, string location)
        {
            // Null or empty text is returned unchanged, so a null Prefix stays null rather than
            // becoming an empty string.
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // Every occurrence of both placeholders is replaced, and a null location becomes an
            // empty string; for example "[ページ番号]-" with page 3 becomes "3-".
            return text.Replace("[ページ番号]", pageNumber.ToString())
                       .Replace("[ロケーション名]", location ?? string.Empty);
        }
    }
}
