/*
 * Holds the drawing settings for cables: dimension text style, X and Y pitch, line width and text
 * size. They are kept as a Shift_JIS XML file under the app data folder. Load falls back to the
 * defaults whenever the file is missing or cannot be read.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace EVNETO.Command.Cable
{
    public class CableShapeSetting
    {
        /// <summary>
        /// Listed in the same order as the enum, so index i names member i.
        /// </summary>
        public static string[] DimStrStyleTxt = { nameof(DimStrStyleType.CableNameAndLength), nameof(DimStrStyleType.Length) };
        public enum DimStrStyleType
        {
            /// <summary>
            /// XmlEnum keeps the XML text equal to the member name.
            /// </summary>
            [XmlEnum(nameof(CableNameAndLength))]
            CableNameAndLength,
            [XmlEnum(nameof(Length))]
            Length
        }
        public DimStrStyleType DimStrStyle { get; set; }
        /// <summary>
        /// The defaults apply when the XML leaves out an element or when Load falls back.
        /// </summary>
        public double XPitch { get; set; } = 80;
        public double YPitch { get; set; } = 10;
        public double LineWidth { get; set; } = 1;
        /// <summary>
        /// A public field, so XmlSerializer saves it like the properties.
        /// </summary>
        public double TextSize = 3;

        public static string GetFilePath()
        {
            return Path.Combine(Common.IJEApp.AppConstants.Paths.AppData, "CableShapeSettings.xml");
        }

        /// <summary>
        /// Both a missing file and malformed XML are swallowed, so Load returns a usable instance
        /// in either case.
        /// </summary>
        public static CableShapeSetting Load()
        {
            CableShapeSetting s = null;

            var xs = new XmlSerializer(typeof(CableShapeSetting));
            var encode = System.Text.Encoding.GetEncoding("Shift_JIS");
            try
            {
                using (var sr = new StreamReader(GetFilePath(), encode, false))
                {
                    try
                    {
                        s = xs.Deserialize(sr) as CableShapeSetting;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch
            {
            }
            if (s == null)
            {
                s = new CableShapeSetting();
            }
            return s;
        }
        /// <summary>
        /// Serialization errors are swallowed, but opening the file lies outside the try, so an
        /// error there reaches the caller.
        /// </summary>
        public void Save()
        {
            var xs = new XmlSerializer(typeof(CableShapeSetting));
            var encode = System.Text.Encoding.GetEncoding("Shift_JIS");
            using (var sw = new StreamWriter(GetFilePath(), false, encode))
            {
                try
                {
                    xs.Serialize(sw, this);
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
