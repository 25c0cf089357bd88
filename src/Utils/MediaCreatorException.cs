/*
 * Signals a failed media-creation step; the parameterless form uses the localized generic error
 * text.
 */
using Strings = Zenratec.Hdp.Timeback.Recovery.GUI.Resources.Strings;

namespace Zenratec.Hdp.Timeback.Recovery.GUI.Utils
{
    public class MediaCreatorException : Exception
    {
        public MediaCreatorException(string message) : base(message) { }

        public MediaCreatorException() : this(Strings.Strings.MediaCreationError) { }
    }
}
