using EldaDor;
using SysaRio;
using System.Windows;

namespace EldaDorView
{
    /// <summary>Viewer actions requested by the view model.</summary>
    public enum ViewAction { FitPage, ZoomIn, ZoomOut, ActualSize }

    /// <summary>Carries the viewer action requested by the view model.</summary>
    public sealed class ViewActionEventArgs : System.EventArgs
    {
        public ViewActionEventArgs(ViewAction action)
        {
            Action = action;
        }

        public ViewAction Action { get; private set; }
    }
}
