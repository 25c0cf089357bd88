namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

/// <summary>
/// Progress runs from 0 to 1; Phase is the current stage and Status its detail.
/// </summary>
public record MediaCreationStatus(double Progress, string Phase, string? Status = null);
