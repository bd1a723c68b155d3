// Stand-in for engine namespaces the game imports but uses nothing from here (UnityEngine.Analytics,
// UnityEngine.Web): a namespace exists to a referencing project only through a type in it.
namespace UnityEngine.Analytics { internal static class NamespaceMarker { } }
namespace UnityEngine.Web { internal static class NamespaceMarker { } }
