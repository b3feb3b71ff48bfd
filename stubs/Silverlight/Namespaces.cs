// Part of the plain Silverlight stand-in: the library's files import these Silverlight
// namespaces without using a type of them. A namespace exists only with a type in it, so each
// holds one empty marker class; none of them is Silverlight's.
namespace System.Windows.Controls.Primitives { static class NamespaceMarker { } }
namespace System.Windows.Documents { static class NamespaceMarker { } }
namespace System.Windows.Ink { static class NamespaceMarker { } }
namespace System.Windows.Media.Animation { static class NamespaceMarker { } }
