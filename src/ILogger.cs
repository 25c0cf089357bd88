/*
 * Logging contract with four severity levels, each taking a message and optional exception.
 */
namespace Zenratec.Hdp.Timeback.Recovery.GUI;

public interface ILogger
{
	void Error(string message, Exception? e = null);

	void Warning(string message, Exception? e = null);

	void Info(string message, Exception? e = null);

	void Debug(string message, Exception? e = null);
}
