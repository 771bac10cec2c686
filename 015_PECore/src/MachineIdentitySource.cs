/*
 * Two identity sources with fixed values, MacAddress 0 and WindowsInstallation 1, so the stored
 * numbers stay stable; each has a Bulgarian label.
 */
using System.ComponentModel;

namespace PECore
{
    /// <summary>
    /// Identifies which machine property is used as the machine identity.
    /// </summary>
    public enum MachineIdentitySource
    {
        [Description("Мрежова карта (MAC адрес)")]
        MacAddress = 0,

        [Description("Инсталация на Windows")]
        WindowsInstallation = 1
    }
}
