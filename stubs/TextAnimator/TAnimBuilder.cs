// Stand-in for TextAnimator's (Febucci) TAnimBuilder (its effect database is built on demand; nothing to build here).
namespace Febucci.UI.Core
{
    public static class TAnimBuilder
    {
        public static void InitializeGlobalDatabase() { }
    }
}
