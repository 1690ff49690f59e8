// Stand-in for the NextUI framework: the component enums that the module names.
namespace NextUI.Blazor.Components;

public enum MessageIntent
{
    Info,
    Success,
    Error
}

public enum IconStyle
{
    Regular,
    Duotone
}
