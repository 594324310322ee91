// Replacement of the effect app's connector library (ConnectorLib.JSON): the messages that pass
// between the app and the mod, serialized with Newtonsoft.Json. Not the real library.
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ConnectorLib.JSON
{
    public class Viewer
    {
        public string name { get; set; }
    }

    public class Target
    {
        public string name { get; set; }
        public string service { get; set; }
    }

    /// <summary>A request from the app to run an effect; duration is in milliseconds.</summary>
    public class EffectRequest
    {
        [JsonProperty("id")] public uint ID { get; set; }
        public string code { get; set; }
        public List<Viewer> viewers { get; set; } = new();
        public List<Target> targets { get; set; } = new();
        public long? duration { get; set; }
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum EffectStatus { Success, Failure, Retry, Finished }

    public class EffectResponse
    {
        public string type => "effectResponse";
        public uint id { get; set; }
        public EffectStatus status { get; set; }
        public string message { get; set; }
        public long? timeRemaining { get; set; }

        public static EffectResponse Success(uint id, string? message = null) => new() { id = id, status = EffectStatus.Success, message = message };
        public static EffectResponse Failure(uint id, string? message = null) => new() { id = id, status = EffectStatus.Failure, message = message };
        public static EffectResponse Retry(uint id, string? message = null) => new() { id = id, status = EffectStatus.Retry, message = message };
        public static EffectResponse Finished(uint id, string? message = null) => new() { id = id, status = EffectStatus.Finished, message = message };
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum GameState { READY, UNAVAILABLE, COMMUNICATION_ERROR_REMOVE }

    public class GameUpdate
    {
        public string type => "gameUpdate";
        public GameState state { get; }
        public string message { get; }

        public GameUpdate(GameState state, string? message) { this.state = state; this.message = message; }
    }
}
