/*
 * Collects the Id, Type and Target of each Relationship start tag into three parallel lists as the
 * Qae parser reports them. It then returns a target looked up by id or by relationship kind. Types
 * are mapped to integer kinds by exact comparison with the Open XML relationship URIs.
 */
using System;

namespace rxo150M
{
    internal sealed class Qan : Qae
    {
        public Qan()
        {
            this.ids = new QBz();
            this.types = new QBz();
            this.targets = new QBz();
        }

        /// <summary>
        /// Throws QSc 501 when QSU.rJ rejects the id or when no stored Id matches; otherwise
        /// returns the target at the first match.
        /// </summary>
        public string p(string id)
        {
            if (QSU.rJ(id))
            {
                throw new QSc(501, "The sheet relationship Id is null or empty.");
            }
            for (int i = 0; i < this.ids.V(); i++)
            {
                if (QSU.D(id, (string)this.ids.U(i)))
                {
                    return (string)this.targets.U(i);
                }
            }
            throw new QSc(501, "Target of relationship can not be found: " + id + ".");
        }

        /// <summary>
        /// Returns the first target whose type maps to kind, or the empty string. Because every
        /// unlisted type maps to 8, i(8) returns the target of the first unrecognized relationship.
        /// </summary>
        public string i(int kind)
        {
            for (int i = 0; i < this.types.V(); i++)
            {
                int current = this.GetRelationshipKind((string)this.types.U(i));
                if (kind == current)
                {
                    return (string)this.targets.U(i);
                }
            }
            return "";
        }

        /// <summary>
        /// Exact, case-sensitive matches: styles 1, theme 2, sharedStrings 3, comments 4, table 5,
        /// vmlDrawing 6, printerSettings 7, anything else 8.
        /// </summary>
        private int GetRelationshipKind(string type)
        {
            int result;
            if (type.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments"))
            {
                result = 4;
            }
            else if (type.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/table"))
            {
                result = 5;
            }
            else if (type.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings"))
            {
                result = 3;
            }
            else if (type.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles"))
            {
                result = 1;
            }
            else if (type.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/theme"))
            {
                result = 2;
            }
            else if (type.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/vmlDrawing"))
            {
                result = 6;
            }
            else if (type.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/printerSettings"))
            {
                result = 7;
            }
            else
            {
                result = 8;
            }
            return result;
        }

        protected internal override void c(string A_0, string A_1, string A_2, bool A_3)
        {
            if (A_1.Equals("Relationship"))
            {
                // The three Add calls run together, so index i refers to the same relationship in
                // ids, types and targets.
                this.ids.Add(base.p("Id"));
                this.types.Add(base.p("Type"));
                this.targets.Add(base.p("Target"));
            }
        }

        protected internal override void I(string A_0, string A_1, string A_2, bool A_3)
        {
        }

        private QBz ids = null;

        private QBz types = null;

        private QBz targets = null;
    }
}
