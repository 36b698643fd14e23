/*
 * Reads the workbook relationships part and maps each Relationship Id, upper-cased, to its Target,
 * so later lookups ignore the case of the id.
 */
namespace SharePointConnector{
    internal class RelationshipsReader : QueryBase
    {
        private PropertyDictionary targets;
        public RelationshipsReader(LineReaderBase reader, object options) : base(reader, options)
        {
            base.session.Open("xl/_rels/workbook.xml.rels");
            this.targets = new PropertyDictionary();
        }
        public override void SetFlag(string name, bool selfClosing)
        {
            if (name.Equals("Relationship"))
            {
                this.targets.J(this.settings.GetAttribute("Id").ToUpper(), this.settings.GetAttribute("Target"));
            }
        }
        public string ResolveTargetPath(string relationId)
        {
            // A target starting with "/" is rooted at the package and loses the slash; any other
            // target is taken as relative to xl. For example, "worksheets/sheet1.xml" becomes
            // "xl/worksheets/sheet1.xml". Unknown ids raise error 553.
            if (this.targets.ContainsKey(relationId.ToUpper()))
            {
                string target = (string)this.targets.Get(relationId.ToUpper());
                if (target.StartsWith("/"))
                {
                    return StringHelper.Substring(target, 1);
                }
                return "xl/" + target;
            }
            throw new EngineException(553, "Cannot find the target in workbook.xml.rels: " + relationId + ".");
        }
    }
}
