namespace Zenratec.Hdp.Timeback.Recovery.GUI;

/// <summary>
/// The application's settings; App creates one at start-up.
/// </summary>
public class Configuration
{
}
