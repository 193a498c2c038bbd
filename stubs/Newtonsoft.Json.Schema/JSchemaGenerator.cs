// Stand-in for Json.NET Schema's JSchemaGenerator (that library is not used here: licence): hands the type on to
// NJsonSchema, with public fields included as Json.NET serialises them.
using System;
using System.Text.Json;
using NJsonSchema.Generation;

namespace Newtonsoft.Json.Schema.Generation
{
	public class JSchemaGenerator
	{
		public JSchema Generate(Type type)
		{
			var settings = new SystemTextJsonSchemaGeneratorSettings
			{
				SerializerOptions = new JsonSerializerOptions { IncludeFields = true }
			};
			return new JSchema(NJsonSchema.JsonSchema.FromType(type, settings));
		}
	}
}
