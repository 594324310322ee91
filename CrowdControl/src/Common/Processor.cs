namespace CrowdControl.Common;

/// <summary>Target of the effects' <c>using static</c>; nothing of it is used yet.</summary>
public static class Processor
{
}
