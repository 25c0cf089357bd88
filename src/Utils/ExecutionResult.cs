namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

/// <summary>
/// A finished process's exit code and its merged stdout and stderr.
/// </summary>
public record ExecutionResult(int ExitCode, string Output);
