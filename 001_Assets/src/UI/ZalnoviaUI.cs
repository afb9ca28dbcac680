// The ZalnoviaUI namespaces that the screens import; the UI framework types themselves are global.
namespace ZalnoviaUI
{
}

namespace ZalnoviaUI.ZalnoviaLeaderboard
{
}
