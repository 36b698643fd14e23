/*
 * Indexes the relationships of one package part in three parallel lists of id, type and target.
 * The lists are filled either by Add or by parse callbacks that read each Relationship element's
 * Id, Type and Target options. Lookups then resolve a target or type from an id, or find targets
 * by a numeric kind that GetRelationshipKind derives from the type string. GetCurrentRawText
 * empties the table so it can be reused for another part.
 */
namespace SharePointConnector
{
    using System;

    internal sealed class RelationshipTable : XmlTreeHandler
    {
        /// <summary>
        /// Index i of ids, types and targets describes the same relationship, so every insertion
        /// must add to all three lists in step.
        /// </summary>
        private MessageList ids;
        private MessageList types;
        private MessageList targets;

        public RelationshipTable()
        {
            this.ids = new MessageList();
            this.types = new MessageList();
            this.targets = new MessageList();
        }

        public void GetCurrentRawText()
        {
            this.ids.Clear();
            this.types.Clear();
            this.targets.Clear();
        }

        public void Add(string a, string b, string c)
        {
            this.ids.Add(a);
            this.types.Add(b);
            this.targets.Add(c);
        }

        public string GetTargetById(string a)
        {
            // Ids are compared case-insensitively and the first matching entry wins, so a
            // duplicate id later in the list is never returned. An empty or unknown id raises
            // EngineException rather than returning null.
            if (AttributeMatcher.IsNullOrEmpty(a))
            {
                throw new EngineException(0x1f5, "The sheet relationship Id is null or empty.");
            }
            for (int i = 0; i < this.ids.o(); i++)
            {
                string str = (string) this.ids.T(i);
                if (StringHelper.EqualsIgnoreCase(a, str))
                {
                    return (string) this.targets.T(i);
                }
            }
            throw new EngineException(0x1f5, "Target of relationship cannot be found: " + a + ".");
        }

        public string GetTypeById(string a)
        {
            if (AttributeMatcher.IsNullOrEmpty(a))
            {
                throw new EngineException(0x1f5, "The sheet relationship Id is null or empty.");
            }
            for (int i = 0; i < this.ids.o(); i++)
            {
                string str = (string) this.ids.T(i);
                if (StringHelper.EqualsIgnoreCase(a, str))
                {
                    return (string) this.types.T(i);
                }
            }
            throw new EngineException(0x1f5, "Target of relationship cannot be found: " + a + ".");
        }

        /// <summary>
        /// Returns the target of the first relationship whose type maps to kind a, or an empty
        /// string when none does. For example, with a of 5 the first entry whose type is the
        /// .../relationships/table URI is returned.
        /// </summary>
        public string GetTargetByType(int a)
        {
            for (int i = 0; i < this.types.o(); i++)
            {
                string type = (string) this.types.T(i);
                int num1 = this.GetRelationshipKind(type);
                if (a == num1)
                {
                    return (string) this.targets.T(i);
                }
            }
            return "";
        }

        /// <summary>
        /// Collects every matching target in list order, and the result is a new list that may be
        /// empty.
        /// </summary>
        public MessageList GetTargetsByType(int a)
        {
            MessageList ei1 = new MessageList();
            for (int i = 0; i < this.types.o(); i++)
            {
                string type = (string) this.types.T(i);
                int num1 = this.GetRelationshipKind(type);
                if (a == num1)
                {
                    ei1.Add(this.targets.T(i));
                }
            }
            return ei1;
        }

        public string GetIdAt(int a)
        {
            return (string) this.ids.T(a);
        }

        public int GetCurrentText()
        {
            return this.ids.o();
        }

        /// <summary>
        /// Returns null, not an empty string, when the entry at index a has a kind other than b.
        /// </summary>
        public string GetTargetAt(int a, int b)
        {
            if (this.GetRelationshipKind((string) this.types.T(a)) == b)
            {
                return (string) this.targets.T(a);
            }
            return null;
        }

        /// <summary>
        /// Maps a relationship type URI to a small integer by exact, case-sensitive comparison:
        /// comments gives 4, styles 1, theme 2, sharedStrings 3, table 5, and so on.
        /// pivotCacheDefinition gives 13, and any other string, including an unrecognised or empty
        /// one, falls through to 11.
        /// </summary>
        private int GetRelationshipKind(string a)
        {
            if (!a.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments"))
            {
                if (a.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/table"))
                {
                    return 5;
                }
                if (a.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/sharedStrings"))
                {
                    return 3;
                }
                if (a.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/styles"))
                {
                    return 1;
                }
                if (a.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/theme"))
                {
                    return 2;
                }
                if (a.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/vmlDrawing"))
                {
                    return 6;
                }
                if (a.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/printerSettings"))
                {
                    return 7;
                }
                if (a.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/drawing"))
                {
                    return 8;
                }
                if (a.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/chart"))
                {
                    return 9;
                }
                if (a.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/image"))
                {
                    return 10;
                }
                if (a.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotTable"))
                {
                    return 12;
                }
                if (!a.Equals("http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotCacheDefinition"))
                {
                    return 11;
                }
                return 13;
            }
            return 4;
        }

        protected internal override void OnStartElement(string a, string b, string c, bool d)
        {
            // Only Relationship elements contribute, and each adds its Id, Type and Target in the
            // same order as Add, which keeps the lists aligned.
            if (b.Equals("Relationship"))
            {
                this.ids.Add(this.GetOptionValue("Id"));
                this.types.Add(this.GetOptionValue("Type"));
                this.targets.Add(this.GetOptionValue("Target"));
            }
        }

        protected internal override void OnEndElement(string a, string b, string c, bool d)
        {
        }
    }
}
