namespace BRITELIX.Entities.JSONSchemaAttributes;

/// <summary>Marks a member as optional in the generated TypeScript/JSON schema.</summary>
[AttributeUsage(AttributeTargets.All)]
public class TsOptionalAttribute(bool optional = true) : Attribute
{
    public bool Optional { get; } = optional;
}

/// <summary>Leaves a member out of the generated TypeScript/JSON schema.</summary>
[AttributeUsage(AttributeTargets.All)]
public class TsIgnoreAttribute : Attribute
{
}

/// <summary>Marks a class for the schema generator's attribute pre-processing.</summary>
[AttributeUsage(AttributeTargets.All)]
public class AttributePreProcessorAttribute : Attribute
{
}
