// Stand-in for the ACT! SDK: ACT! is a host program these machines lack. AFM imports these namespaces
// (using directives, and the alias Application = Act.Framework.Application) but uses no type from them;
// each holds one internal type so that the namespace exists.
namespace Act.Framework.Application { internal static class NamespaceAnchor { } }
namespace Act.Framework.ComponentModel { internal static class NamespaceAnchor { } }
namespace Act.Framework.Notes { internal static class NamespaceAnchor { } }
namespace Act.Framework.Groups { internal static class NamespaceAnchor { } }
namespace Act.Framework.Entities { internal static class NamespaceAnchor { } }
namespace Act.Shared { internal static class NamespaceAnchor { } }
namespace Act.Shared.Collections { internal static class NamespaceAnchor { } }
namespace Act.UI.MutableEntities { internal static class NamespaceAnchor { } }
namespace Act.SystemDev.ACTLanguageServices { internal static class NamespaceAnchor { } }
