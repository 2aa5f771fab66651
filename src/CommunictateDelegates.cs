/*
 * Declares six parameterless delegate signatures: two return an int or a Point, four return
 * nothing.
 */
using System.Drawing;

namespace PowerMonitor
{
    public delegate int GetMainWidth();
    public delegate Point GetMainPos();
    public delegate void OpenPort();
    public delegate void ClosePort();
    public delegate void HideWindow();
    public delegate void ShowWindow();
}
