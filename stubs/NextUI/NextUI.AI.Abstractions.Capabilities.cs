// Stand-in for the NextUI framework: the attributes that describe a page model to an agent.
namespace NextUI.AI.Abstractions.Capabilities;

[AttributeUsage(AttributeTargets.Class)]
public sealed class SxAgentObjectAttribute(string objectName) : Attribute
{
    public string ObjectName => objectName;
    public string? Name { get; set; }
    public string? Description { get; set; }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class SxAgentRouteAttribute(string route) : Attribute
{
    public string Route => route;
    public string? DisplayName { get; set; }
}

[AttributeUsage(AttributeTargets.Property)]
public sealed class SxAgentStateAttribute(string description) : Attribute
{
    public string Description => description;
    public string? Name { get; set; }
    public string? Domain { get; set; }
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class SxAgentActionAttribute(string description) : Attribute
{
    public string Description => description;
    public string? Name { get; set; }
    public string? Domain { get; set; }
    public NextUIToolRiskLevel Risk { get; set; }
    public bool ReadOnly { get; set; }
}
