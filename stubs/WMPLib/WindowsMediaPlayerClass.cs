// Stand-in for Windows Media Player's COM interop (WMPLib): there is no sound device here, so
// playing, seeking and closing each write a console line. Only the members that
// PCAudioMixerInterface calls are here.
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
        private double position;

        public int volume { get; set; }

        /// <summary>
        /// A seek in the open media writes a line; with no media open it is lost when a URL opens.
        /// </summary>
        public double currentPosition
        {
            get { return position; }
            set
            {
                position = value;
                if (url != "")
                    Console.WriteLine("WMPLib: {0} seeks to {1} s", url, position);
            }
        }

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
        /// Setting the URL opens the media and plays it from the start.
        /// </summary>
        public string URL
        {
            get { return url; }
            set
            {
                url = value;
                position = 0;
                Console.WriteLine("WMPLib: playing {0} from {1} s at volume {2}", url, currentPosition, volume);
            }
        }

        public void stop()
        {
            position = 0;
        }

        public void close()
        {
            Console.WriteLine("WMPLib: closed {0}", url);
            stop();
            url = "";
        }
    }
}
