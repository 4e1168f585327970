/*
 * Lists the captures a user can choose as default, stored as int.
 */
namespace CaptureAndTray.Utils
{
    public enum DefaultCaptureAction
    {
        CurrentWindow,
        AllDisplays,
        SpecificDisplay,
        CustomArea,
        FreehandArea,
        ScrollablePage
    }
}
