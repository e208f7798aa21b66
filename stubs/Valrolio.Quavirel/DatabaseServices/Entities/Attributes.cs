// Stand-in for the CAD host's .NET API (Valrolio.Quavirel): attribute definitions (in block definitions) and attribute
// references (owned by block references), their synchronisation from the definition through the block transform, and
// the attribute collection of a block reference.
using System.Collections;
using System.Collections.Generic;
using Valrolio.Quavirel.Geometry;

namespace Valrolio.Quavirel.DatabaseServices
{
    /// <summary>Text helpers shared by attribute definitions and references.</summary>
    internal static class AttributeText
    {
        /// <summary>The MText form of an attribute: its text, height and justification, anchored where the text is.</summary>
        public static MText ToMText(DBText text)
        {
            var m = new MText();
            text.CopyPropertiesTo(m);
            var j = text.Justify;
            double h = TextMeasure.HFraction(j), v = TextMeasure.VFraction(j);
            AttachmentPoint a;
            if (v >= 1) a = h == 0 ? AttachmentPoint.TopLeft : h == 1 ? AttachmentPoint.TopRight : AttachmentPoint.TopCenter;
            else if (v > 0) a = h == 0 ? AttachmentPoint.MiddleLeft : h == 1 ? AttachmentPoint.MiddleRight : AttachmentPoint.MiddleCenter;
            else a = h == 0 ? AttachmentPoint.BottomLeft : h == 1 ? AttachmentPoint.BottomRight : AttachmentPoint.BottomCenter;
            m.Attachment = a;
            m.Location = text.IsDefaultAlignment ? text.Position : text.AlignmentPoint;
            m.Contents = text.TextString;
            m.TextHeight = text.Height;
            m.Rotation = text.Rotation;
            m.Normal = text.Normal;
            m.TextStyleId = text.TextStyleId;
            return m;
        }

        /// <summary>Copies the text and entity state of one text into another; identity, owner and XData stay.</summary>
        public static void CopyTextState(DBText source, DBText target)
        {
            var owner = target._ownerId;
            var ext = target._extensionDictionary;
            var erased = target._erased;
            var xdata = target._xdata;
            DwgJson.CopyState(source, target);
            target._ownerId = owner;
            target._extensionDictionary = ext;
            target._erased = erased;
            target._xdata = xdata;
        }
    }

    /// <summary>An attribute definition: a tagged text of a block definition that block references fill in.</summary>
    public class AttributeDefinition : DBText
    {
        private string _tag = string.Empty;
        private string _prompt = string.Empty;
        private bool _constant;
        private bool _invisible;
        private bool _preset;
        private bool _verifiable;
        private bool _lockPositionInBlock;
        private bool _isMText;

        public AttributeDefinition() { }

        public AttributeDefinition(Point3d position, string text, string tag, string prompt, ObjectId style)
        {
            Position = position;
            TextString = text;
            _tag = tag ?? string.Empty;
            _prompt = prompt ?? string.Empty;
            if (!style.IsNull)
                TextStyleId = style;
        }

        public string Tag
        {
            get { return _tag; }
            set
            {
                AssertWriteEnabled();
                _tag = value ?? string.Empty;
            }
        }

        public string Prompt
        {
            get { return _prompt; }
            set
            {
                AssertWriteEnabled();
                _prompt = value ?? string.Empty;
            }
        }

        public bool Constant
        {
            get { return _constant; }
            set
            {
                AssertWriteEnabled();
                _constant = value;
            }
        }

        public bool Invisible
        {
            get { return _invisible; }
            set
            {
                AssertWriteEnabled();
                _invisible = value;
            }
        }

        public bool Preset
        {
            get { return _preset; }
            set
            {
                AssertWriteEnabled();
                _preset = value;
            }
        }

        public bool Verifiable
        {
            get { return _verifiable; }
            set
            {
                AssertWriteEnabled();
                _verifiable = value;
            }
        }

        public bool LockPositionInBlock
        {
            get { return _lockPositionInBlock; }
            set
            {
                AssertWriteEnabled();
                _lockPositionInBlock = value;
            }
        }

        public bool IsMTextAttributeDefinition
        {
            get { return _isMText; }
            set
            {
                AssertWriteEnabled();
                _isMText = value;
            }
        }

        /// <summary>The definition as paragraph text (a new object made from the definition's text).</summary>
        public MText MTextAttributeDefinition => AttributeText.ToMText(this);
    }

    /// <summary>An attribute of a block reference: the filled-in text of one attribute definition.</summary>
    public class AttributeReference : DBText
    {
        private string _tag = string.Empty;
        private bool _invisible;
        private bool _constant;
        private bool _lockPositionInBlock;
        private bool _isMText;

        public AttributeReference() { }

        public string Tag
        {
            get { return _tag; }
            set
            {
                AssertWriteEnabled();
                _tag = value ?? string.Empty;
            }
        }

        public bool Invisible
        {
            get { return _invisible; }
            set
            {
                AssertWriteEnabled();
                _invisible = value;
            }
        }

        public bool LockPositionInBlock
        {
            get { return _lockPositionInBlock; }
            set
            {
                AssertWriteEnabled();
                _lockPositionInBlock = value;
            }
        }

        public bool IsMTextAttribute
        {
            get { return _isMText; }
            set
            {
                AssertWriteEnabled();
                _isMText = value;
            }
        }

        /// <summary>The attribute as paragraph text (a new object made from the attribute's text).</summary>
        public MText MTextAttribute => AttributeText.ToMText(this);

        /// <summary>Brings the paragraph form up to date with the text (it is always made from it here).</summary>
        public void UpdateMTextAttribute()
        {
            AssertWriteEnabled();
        }

        /// <summary>
        /// Takes text, justification, style, layer and the attribute settings of a definition and places them with the
        /// block reference's transform.
        /// </summary>
        public void SetAttributeFromBlock(AttributeDefinition attDef, Matrix3d blockTransform)
        {
            AssertWriteEnabled();
            if (attDef == null)
                return;
            AttributeText.CopyTextState(attDef, this);
            _tag = attDef.Tag;
            _invisible = attDef.Invisible;
            _constant = attDef.Constant;
            _lockPositionInBlock = attDef.LockPositionInBlock;
            _isMText = attDef.IsMTextAttributeDefinition;
            TransformBy(blockTransform);
        }

        internal bool IsConstant => _constant;
    }

    /// <summary>The attribute references of a block reference (their ids, in order).</summary>
    public class AttributeCollection : IEnumerable
    {
        private readonly BlockReference _owner;

        internal AttributeCollection(BlockReference owner)
        {
            _owner = owner;
        }

        /// <summary>Number of attributes (erased ones left out).</summary>
        public int Count
        {
            get
            {
                int n = 0;
                foreach (var id in Ids())
                    n++;
                return n;
            }
        }

        /// <summary>Adds a new attribute reference to the block reference (which must be in a database).</summary>
        public ObjectId AppendAttribute(AttributeReference attr)
        {
            return _owner.AppendAttribute(attr);
        }

        private IEnumerable<ObjectId> Ids()
        {
            foreach (var id in _owner.AttributeIds)
            {
                // an attribute erased before the drawing was saved is not in the file read back
                if (id.IsValid && !id.IsErased)
                    yield return id;
            }
        }

        public IEnumerator GetEnumerator() => new List<ObjectId>(Ids()).GetEnumerator();
    }
}
