using EldaDor;

using SysaRio;












using System.Windows;




namespace EldaDorView
{
}
