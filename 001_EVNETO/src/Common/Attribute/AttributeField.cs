/*
 * Holds the settings of one block attribute as plain properties, filled with defaults, copied from
 * another instance, or read from an attribute definition or attribute reference in the drawing
 * database. The two database constructors set IsInsert to true and take IsDisplay as the inverse
 * of the source's Invisible flag, while the default constructor leaves both false.
 */
#nullable disable

using DatabaseServices = Valrolio.Quavirel.DatabaseServices;
using Geometry = Valrolio.Quavirel.Geometry;


namespace EVNETO.Common.Attribute
{
    public class AttributeField
    {
        public const string DefaultTextStyle = "Standard";

        public bool IsDisplay { get; set; }
        public bool IsInsert { get; set; } 
        public string Tag { get; set; } 
        public string Prompt { get; set; } 
        public string TextString { get; set; } 
        public string Layer { get; set; } 
        public string? TextStyle { get; set; } 
        public Geometry.Point3d Position { get; set; } 
        public DatabaseServices.AttachmentPoint Justify { get; set; }
        public double? Height { get; set; }
        public Geometry.Point3d? AlignmentPoint { get; set; }

        /// <summary>
        /// Defaults are layer "0", the Standard text style, an origin position and bottom-left
        /// justification, with Height and AlignmentPoint left null.
        /// </summary>
        public AttributeField()
        {
            IsDisplay = false;
            IsInsert = false;
            Tag = "";
            Prompt = "";
            TextString = "";
            Layer = "0";
            TextStyle = DefaultTextStyle;
            Position = new Geometry.Point3d();
            Justify = Valrolio.Quavirel.DatabaseServices.AttachmentPoint.BottomLeft;
            Height = null;
            AlignmentPoint = null;
        }

        /// <summary>
        /// Copies all eleven properties one by one from the given instance, so passing null throws
        /// when its first property is read.
        /// </summary>
        public AttributeField( AttributeField att)
        {
            this.IsDisplay = att.IsDisplay;
            this.IsInsert = att.IsInsert;
            this.Tag = att.Tag;
            this.Prompt = att.Prompt;
            this.TextString = att.TextString;
            this.Layer = att.Layer;
            this.TextStyle = att.TextStyle;
            this.Position = att.Position;
            this.Justify = att.Justify;
            this.Height = att.Height;
            this.AlignmentPoint = att.AlignmentPoint;

            
        }

        /// <summary>
        /// A definition marked Invisible gives IsDisplay false.
        /// </summary>
        public AttributeField(DatabaseServices.AttributeDefinition att)
        {
            this.IsDisplay = !att.Invisible;
            this.IsInsert = true;
            this.Tag = att.Tag;
            this.Prompt = att.Prompt;
            this.TextString = att.TextString;
            this.Layer = att.Layer;
            this.TextStyle = att.TextStyleName;
            this.Position = att.Position;
            this.Justify = att.Justify;
            this.Height = att.Height;
            this.AlignmentPoint = att.AlignmentPoint;
        }

        /// <summary>
        /// Maps the same properties as the definition constructor except Prompt, which is not set
        /// here and so stays null rather than the empty string the default constructor gives.
        /// </summary>
        public AttributeField(DatabaseServices.AttributeReference att)
        {
            this.IsDisplay = !att.Invisible;
            this.IsInsert = true;
            this.Tag = att.Tag;
            this.TextString = att.TextString;
            this.Layer = att.Layer;
            this.TextStyle = att.TextStyleName;
            this.Position = att.Position;
            this.Justify = att.Justify;
            this.Height = att.Height;
            this.AlignmentPoint = att.AlignmentPoint;
        }


    }
}
