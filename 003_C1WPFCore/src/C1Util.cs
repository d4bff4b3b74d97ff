// Namespaces that the core library's files import; they hold no types of their own yet.
namespace C1.Util.Localization
{
}

namespace C1.WPF.Internal
{
}
