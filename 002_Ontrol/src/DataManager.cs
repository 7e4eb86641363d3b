/*
 * Holds a static close callback that the open control window registers, so other code can close
 * it.
 */
using HelperControl;

namespace Ontrol
{
    class DataManager
    {
        public static class ControlWindow
        {
            public delegate void CloseControlWindow();
            public static CloseControlWindow closeControlWindow;
        }
    }
}
