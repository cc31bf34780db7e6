// Stand-in for outside code: namespaces that the program imports and takes nothing from.
// A namespace reaches a referencing assembly only through a type, so each holds one marker.
namespace Base32ContentTools { internal static class NamespaceMarker { } }
namespace Autodesk.Connectivity.WebServices.RC { internal static class NamespaceMarker { } }
namespace Autodesk.Connectivity.WebServices.ContentCenter { internal static class NamespaceMarker { } }
namespace Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections { internal static class NamespaceMarker { } }
