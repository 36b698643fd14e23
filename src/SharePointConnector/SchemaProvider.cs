/*
 * Adapts an optional ISchemaDefinition: with none given, ListSchemaNames returns an empty list and
 * GetSchemaByName returns null.
 */
using System.Data.CData.Excel;
using EvdeFen.Sql;
namespace SharePointConnector
{
    class SchemaProvider : SchemaDefinitionBase
    {
        private ISchemaDefinition definition;

        public SchemaProvider(ISchemaDefinition definition)
        {
            this.definition = definition;
        }

        public ItemList<string> ListSchemaNames()
        {
            if (this.definition == null)
            {
                return new ItemList<string>();
            }
            // The result is cast to ItemList<string>, so any other list type returned by
            // ListSchemas throws InvalidCastException.
            return (ItemList<string>) this.definition.ListSchemas();
        }

        public string GetSchemaByName(string name)
        {
            if (this.definition == null)
            {
                return null;
            }
            return this.definition.GetSchema(name);
        }
    }
}
