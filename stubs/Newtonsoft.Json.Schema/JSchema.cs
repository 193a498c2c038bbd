// Stand-in for Json.NET Schema's JSchema (that library is not used here: licence): holds a schema made by NJsonSchema
// and gives its JSON text.
namespace Newtonsoft.Json.Schema
{
	public class JSchema
	{
		readonly NJsonSchema.JsonSchema schema;

		internal JSchema(NJsonSchema.JsonSchema schema)
		{
			this.schema = schema;
		}

		public override string ToString()
		{
			return schema.ToJson();
		}
	}
}
