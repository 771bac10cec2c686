using EldaDor;
using SysaRio;
using System.Windows;

namespace EldaDorView
{
    /// <summary>Viewer actions requested by the view model.</summary>
    public enum ViewAction { FitPage, ZoomIn, ZoomOut, ActualSize }
}
