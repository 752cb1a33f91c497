/*
 * The actions the dialog's one button can stand for; MainForm shows each name as the button text.
 */
namespace PaintDotNet.Setup
{
    public enum ButtonAction
    {
        Close,
        Cancel,
        Continue,
        Restart
    }
}
