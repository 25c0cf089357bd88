/*
 * Chooses the output medium of media creation: a USB drive or an ISO.
 */
namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils;

public enum MediaCreationType
{
	Usb,
	Iso,
}
