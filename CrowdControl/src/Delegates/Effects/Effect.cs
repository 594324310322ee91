using ConnectorLib.JSON;

namespace CrowdControl.Delegates.Effects;

/// <summary>Base of every effect: Start runs it; a timed effect's Stop runs after its duration.</summary>
public abstract class Effect(CrowdControlMod mod, NetworkClient client)
{
    protected CrowdControlMod Mod { get; } = mod;
    protected NetworkClient Client { get; } = client;

    public abstract EffectResponse Start(EffectRequest request);

    public virtual EffectResponse Stop(EffectRequest request) => EffectResponse.Success(request.ID);
}
