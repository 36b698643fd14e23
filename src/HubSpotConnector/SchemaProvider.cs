/*
 * Wraps an optional schema definition so callers can list schema names or look one up by name,
 * getting an empty list or null when no definition was supplied.
 */
using System.Data.CData.HubSpot;

namespace HubSpotConnector
{
    internal class SchemaProvider : SchemaProviderBase
    {
        private ISchemaDefinition _schemaDefinition;

        public SchemaProvider(ISchemaDefinition schemaDefinition)
        {
            _schemaDefinition = schemaDefinition;
        }

        public SchemaList<string> ListSchemaNames()
        {
            // Without a definition the method returns an empty list rather than throwing, so
            // callers can iterate without a null check.
            if (_schemaDefinition == null)
            {
                return new SchemaList<string>();
            }
            SchemaList<string> names = new SchemaList<string>();
            names.AddAll(_schemaDefinition.ListSchemas());
            return names;
        }

        public string FindSchema(string name)
        {
            if (_schemaDefinition == null)
            {
                // A missing definition yields null rather than an exception.
                return null;
            }
            return _schemaDefinition.GetSchema(name);
        }
    }
}
