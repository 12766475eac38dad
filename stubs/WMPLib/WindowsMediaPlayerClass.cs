// Stand-in for Windows Media Player's COM interop (WMPLib): there is no sound device here, so
// playback is one console line. Only the members that PCAudioMixerInterface calls are here.
using System;

namespace WMPLib
{
    public interface IWMPMedia
    {
        /// <summary>
        /// The length of the media in seconds.
        /// </summary>
        double duration { get; }
    }

    class WMPMedia : IWMPMedia
    {
        public double duration { get; set; }
    }

    public class WindowsMediaPlayerClass
    {
        private string url = "";

        public int volume { get; set; }

        public double currentPosition { get; set; }

        /// <summary>
        /// Reads the file's length with TagLibSharp, so a missing or unreadable file throws.
        /// </summary>
        public IWMPMedia newMedia(string bstrURL)
        {
            using (TagLib.File file = TagLib.File.Create(bstrURL))
            {
                return new WMPMedia { duration = file.Properties.Duration.TotalSeconds };
            }
        }

        /// <summary>
        /// Setting the URL starts playback from currentPosition.
        /// </summary>
        public string URL
        {
            get { return url; }
            set
            {
                url = value;
                Console.WriteLine("WMPLib: playing {0} from {1} s at volume {2}", url, currentPosition, volume);
            }
        }

        public void stop()
        {
            currentPosition = 0;
        }

        public void close()
        {
            Console.WriteLine("WMPLib: closed {0}", url);
            stop();
            url = "";
        }
    }
}
