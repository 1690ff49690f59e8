// Stand-in for the NextUI framework: the risk levels of agent tools.
namespace NextUI.AI.Abstractions;

public enum NextUIToolRiskLevel
{
    Low,
    High
}
