using System;

namespace CrowdControl.Delegates.Effects;

/// <summary>The effect codes a class answers; a timed effect is stopped after its duration.</summary>
[AttributeUsage(AttributeTargets.Class)]
public class EffectAttribute : Attribute
{
    public string[] Codes { get; }
    public bool Timed { get; }
    /// <summary>Seconds, used when the request gives no duration.</summary>
    public float DefaultDuration { get; }

    public EffectAttribute(params string[] codes)
    {
        Codes = codes;
    }

    public EffectAttribute(string[] codes, bool timed)
    {
        Codes = codes;
        Timed = timed;
    }

    public EffectAttribute(string code, float defaultDuration, bool timed)
    {
        Codes = new[] { code };
        DefaultDuration = defaultDuration;
        Timed = timed;
    }
}
