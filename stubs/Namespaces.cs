// Stands in for the game: the mod imports these namespaces but takes no type from them, and a namespace exists only with a type in it.
namespace Verse.AI { internal static class NamespaceMarker { } }
namespace Verse.AI.Group { internal static class NamespaceMarker { } }
namespace Verse.Sound { internal static class NamespaceMarker { } }
