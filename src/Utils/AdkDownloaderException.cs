using System;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

/// <summary>
/// Represents error that occurs during Download ADK/PE.
/// </summary>
public class AdkDownloaderException : Exception
{
}
