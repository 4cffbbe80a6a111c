// Stand-in for Unity: namespaces the game's scripts import but use nothing from. One internal placeholder type each,
// so that the using directives resolve.
namespace AOT { internal class AotPlaceholder { } }
namespace UnityEngine.Video { internal class VideoPlaceholder { } }
namespace UnityEngine.Networking { internal class NetworkingPlaceholder { } }
namespace UnityEngine.EventSystems { internal class EventSystemsPlaceholder { } }
namespace UnityEngine.Playables { internal class PlayablesPlaceholder { } }
namespace UnityEngine.Rendering { internal class RenderingPlaceholder { } }
namespace UnityEngine.Rendering.VirtualTexturing { internal class VirtualTexturingPlaceholder { } }
