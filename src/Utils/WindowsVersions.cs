using System;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

/// <summary>
/// Defines the versions of Windows, uses for comparison.
/// </summary>
static class WindowsVersions
{
    /// <summary>
    /// Gets version 24H2.
    /// </summary>
    public static Version V24H2 =>
        new("10.0.26100");
}
