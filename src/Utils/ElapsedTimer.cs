using System.Diagnostics;
using System.Windows.Threading;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

/// <summary>
/// Ticks once a second on the UI thread with the time elapsed since Start, not counting the time
/// between Stop and Resume.
/// </summary>
public class ElapsedTimer
{
    private readonly Stopwatch stopwatch = new();
    private readonly DispatcherTimer timer = new() { Interval = TimeSpan.FromSeconds(1) };

    public ElapsedTimer()
    {
        timer.Tick += (_, _) => Tick?.Invoke(this, stopwatch.Elapsed);
    }

    public event EventHandler<TimeSpan>? Tick;

    public void Start()
    {
        stopwatch.Restart();
        timer.Start();
    }

    public void Stop()
    {
        stopwatch.Stop();
        timer.Stop();
    }

    public void Resume()
    {
        stopwatch.Start();
        timer.Start();
    }
}
