/*
 * Builds a table from effect code to a shared effect instance and its attribute by reflecting over
 * every concrete Effect subclass in this assembly that carries an EffectAttribute, then starts the
 * network client. The client's background task only adds to a concurrent queue and sets a flag.
 * OnUpdate drains both on the main thread, sends one response per request, and later stops timed
 * effects whose due time has passed, sending a Finished response for each. Scene loads refresh the
 * game state and attach a version display to the credits object.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ConnectorLib.JSON;
using CrowdControl;
using CrowdControl.Delegates.Effects;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(CrowdControlMod), "CrowdControl", "1.7.0", "Crowd Control")]

namespace CrowdControl;

/// <summary>
/// The mod's entry point: creates the effects, starts the client, keeps the app told of the game
/// state, and runs the requests and the due Stops of timed effects on the main thread.
/// </summary>
public class CrowdControlMod : MelonMod
{
    public static CrowdControlMod Instance { get; private set; }
    public MelonLogger.Instance Logger => LoggerInstance;
    public NetworkClient Client { get; private set; }
    public GameStateManager GameStateManager { get; private set; }

    /// <summary>
    /// One instance serves every code its class lists; if two classes list the same code, the one
    /// reflected later replaces the earlier entry.
    /// </summary>
    private readonly Dictionary<string, (Effect effect, EffectAttribute attribute)> _effects = new();
    private readonly ConcurrentQueue<EffectRequest> _requests = new();
    /// <summary>
    /// Due times are in Time.time seconds, so a Stop runs on the first update at or after that
    /// moment.
    /// </summary>
    private readonly List<(float due, Effect effect, EffectRequest request)> _timed = new();
    /// <summary>
    /// Volatile because the client's connect task sets it while the main thread reads and clears
    /// it.
    /// </summary>
    private volatile bool _stateDue;

    public override void OnInitializeMelon()
    {
        Instance = this;
        GameStateManager = new GameStateManager(this);
        Client = new NetworkClient(this);
        foreach (var type in Assembly.GetExecutingAssembly().GetTypes().Where(t => t.IsSubclassOf(typeof(Effect)) && !t.IsAbstract))
        {
            var attribute = type.GetCustomAttribute<EffectAttribute>();
            if (attribute == null) continue;
            // Each effect needs a constructor taking (CrowdControlMod, NetworkClient); Client is
            // created above so it can be passed here.
            var effect = (Effect)Activator.CreateInstance(type, this, Client);
            foreach (var code in attribute.Codes) _effects[code] = (effect, attribute);
        }
        Logger.Msg($"Loaded {_effects.Count} effect codes");
        // Started last, so the code table is complete before any request can be queued.
        Client.Start();
    }

    public override void OnSceneWasLoaded(int buildIndex, string sceneName)
    {
        GameStateManager.UpdateGameState();
        var credits = GameObject.Find("Credits_Codes");
        // The component check stops repeated loads of the same scene from adding a second display.
        if (credits != null && credits.GetComponent<CrowdControlVersionDisplay>() == null)
            credits.AddComponent<CrowdControlVersionDisplay>();
    }

    /// <summary>Called by the client's reader thread; the request runs on the next update.</summary>
    public void Enqueue(EffectRequest request) => _requests.Enqueue(request);

    /// <summary>Called by the client on each connect; the state is sent on the next update.</summary>
    public void Connected() => _stateDue = true;

    public override void OnUpdate()
    {
        if (_stateDue)
        {
            // Cleared before the state is sent, so a reconnect during the send sets it again for
            // the next update.
            _stateDue = false;
            GameStateManager.UpdateGameState(true);
        }
        while (_requests.TryDequeue(out var request)) Client.Send(RunRequest(request));

        // ToList takes a snapshot because entries are removed from _timed inside the loop.
        foreach (var stop in _timed.Where(t => t.due <= Time.time).ToList())
        {
            _timed.Remove(stop);
            try { stop.effect.Stop(stop.request); }
            catch (Exception e) { Logger.Error($"Stop of {stop.request.code} failed: {e}"); }
            // Finished is sent even when Stop threw, and the response Stop returns is discarded.
            Client.Send(EffectResponse.Finished(stop.request.ID));
        }
    }

    public override void OnApplicationQuit() => Client.Stop();

    private EffectResponse RunRequest(EffectRequest request)
    {
        // An empty or unregistered code fails without running anything.
        if (string.IsNullOrEmpty(request.code) || !_effects.TryGetValue(request.code, out var entry))
            return EffectResponse.Failure(request.ID, $"Unknown effect: {request.code}");
        // Retry rather than Failure, so the app may send the request again once the game is ready.
        if (!GameStateManager.IsReady(request.code))
            return EffectResponse.Retry(request.ID, "Game is not ready.");

        EffectResponse response;
        try { response = entry.effect.Start(request); }
        catch (Exception e)
        {
            Logger.Error($"Effect {request.code} failed: {e}");
            return EffectResponse.Failure(request.ID);
        }

        // Only successful starts of timed effects are scheduled. A duration of 15000 ms gives 15 s
        // and timeRemaining 15000. A null, zero or negative duration falls back to
        // DefaultDuration, so 30 gives timeRemaining 30000.
        if (entry.attribute.Timed && response.status == EffectStatus.Success)
        {
            float seconds = request.duration > 0 ? request.duration.Value / 1000f : entry.attribute.DefaultDuration;
            response.timeRemaining = (long)(seconds * 1000);
            _timed.Add((Time.time + seconds, entry.effect, request));
        }
        return response;
    }
}
