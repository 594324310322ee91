// Namespaces that the effect files name in a using, with nothing used from them yet.
namespace CrowdControl.Components { }
namespace CrowdControl.Delegates.Util { }
namespace CrowdControl.Delegates.Effects.Components { }
