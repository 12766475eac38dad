/*
 * Plays several audio files together, each in its own Windows Media Player instance with its own
 * delay and volume. AddMedia queues tracks, and play arms one one-shot timer per track whose
 * PCPlay callback loads the file into that track's player. stop closes the players and disposes
 * the timers, restart runs stop then play on the same list, and clear also empties it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using WMPLib;

namespace PCAudioMixer
{
    class PCAudioMixerInterface
    {
        public int audioCount;
        List<PCAudioDetails> m_audioDetails = new List<PCAudioDetails>();
        public PCAudioMixerInterface()
        {

        }

        /// <summary>
        /// Loads the file into a throwaway player only to read its duration, then stops and closes
        /// that player.
        /// </summary>
        public double getDuration(string audioFileName)
        {
            WindowsMediaPlayerClass player = new WindowsMediaPlayerClass();
            double duration = player.newMedia(audioFileName).duration;
            player.stop();
            player.close();
            return duration;
        }

        /// <summary>
        /// A negative startTime is an offset into the file with no delay: -5 plays at once from 5 s
        /// in, while 10 waits 10 s after play and starts from the beginning.
        /// </summary>
        public void AddMedia(string audioFileName, int startTime, int Volume)//no media playing start here
        {
            PCAudioDetails elemDetails = new PCAudioDetails();
            elemDetails.fileName = audioFileName;
            if (startTime < 0)
            {
                elemDetails.startFrom = Math.Abs(startTime);
                elemDetails.startSeconds = 0;
            }
            else
            {
                elemDetails.startSeconds = startTime;
            }
            elemDetails.m_player = new WindowsMediaPlayerClass();
            elemDetails.m_player.volume = Volume;
            this.m_audioDetails.Add(elemDetails);
            this.audioCount++;

        }

        public void play()
        {
            foreach (PCAudioDetails elem in this.m_audioDetails)
            {
                // Fires once after startSeconds * 1000 ms, because an infinite period means no
                // repeat. The timer is kept on the track so it lives until it fires.
                elem.timer = new Timer(PCPlay, elem, elem.startSeconds * 1000, Timeout.Infinite);
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread once the delay passes; the seek comes after the URL so it
        /// applies to the newly loaded file.
        /// </summary>
        void PCPlay(object audioDetails)
        {
            PCAudioDetails elem = (PCAudioDetails)audioDetails;
            elem.m_player.URL = elem.fileName;
            if (elem.startFrom > 0)
            {
                elem.m_player.currentPosition = elem.startFrom;
            }
        }
        public void changeVolume(int vol)
        {
            foreach (PCAudioDetails elem in this.m_audioDetails)
            {
                elem.m_player.volume = vol;
            }
        }

        /// <summary>
        /// Only the first track with this exact file name changes, so any duplicates keep their
        /// volume.
        /// </summary>
        public void changeVolume(string audioFileName, int volume)
        {
            foreach (PCAudioDetails elem in this.m_audioDetails)
            {
                if (elem.fileName.Equals(audioFileName))
                {
                    elem.m_player.volume = volume;
                    break;
                }
            }
        }

        public void stop()
        {
            foreach (PCAudioDetails elem in this.m_audioDetails)
            {
                // A separate try per track keeps one failure from skipping the rest; before play,
                // timer is null, so Dispose throws after the player is closed.
                try
                {
                    elem.m_player.close();
                    elem.timer.Dispose();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }

        public void restart()
        {
            this.stop();
            Thread.Sleep(5);
            this.play();
        }

        public void clear()
        {
            this.stop();
            this.m_audioDetails.Clear();
            this.audioCount = 0;
        }
    }

    class PCAudioDetails
    {
        public int startSeconds;
        public int startFrom;
        public string fileName = "";
        public WindowsMediaPlayerClass m_player;
        public Timer timer;
    }
}
