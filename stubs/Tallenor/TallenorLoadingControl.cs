// Plain stand-in for the maker's loading overlay: keeps whether it is showing.
namespace TabTale
{
    public static class TallenorLoadingControl
    {
        public static bool IsShowing { get; private set; }

        public static void ShowLoadingUI()
        {
            IsShowing = true;
        }

        public static void HideLoadingUI()
        {
            IsShowing = false;
        }
    }
}
