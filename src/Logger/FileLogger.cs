namespace Zenratec.Hdp.Timeback.Recovery.GUI.Logger;

/// <summary>
/// Appends one line per call to a log file; writes are locked, since process output events log
/// from several threads at once.
/// </summary>
internal class FileLogger(string file) : ILogger
{
    private readonly object writeLock = new();

    public void Error(string message, Exception? e = null) => Write("ERROR", message, e);

    public void Warning(string message, Exception? e = null) => Write("WARNING", message, e);

    public void Info(string message, Exception? e = null) => Write("INFO", message, e);

    public void Debug(string message, Exception? e = null) => Write("DEBUG", message, e);

    private void Write(string level, string message, Exception? e)
    {
        var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}";
        if (e != null)
        {
            line += Environment.NewLine + e;
        }

        lock (writeLock)
        {
            File.AppendAllText(file, line + Environment.NewLine);
        }
    }
}
