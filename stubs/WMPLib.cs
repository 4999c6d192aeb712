// A plain stand-in for Windows Media Player's COM interop (namespace WMPLib): play() prints what it
// plays, and the player reads as playing until the MP3's own playing time has passed.
using System;
using NLayer;

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsStopped,
        wmppsPlaying,
        wmppsBuffering
    }

    public class WindowsMediaPlayer
    {
        private DateTime playingUntil = DateTime.MinValue;

        public WindowsMediaPlayer()
        {
            controls = new Controls(this);
        }

        public string URL { get; set; }

        public Controls controls { get; private set; }

        public WMPPlayState playState
        {
            get { return DateTime.Now < playingUntil ? WMPPlayState.wmppsPlaying : WMPPlayState.wmppsStopped; }
        }

        public class Controls
        {
            private readonly WindowsMediaPlayer player;

            public Controls(WindowsMediaPlayer player)
            {
                this.player = player;
            }

            public void play()
            {
                Console.WriteLine("plays " + player.URL);
                using (MpegFile file = new MpegFile(player.URL))
                {
                    player.playingUntil = DateTime.Now + file.Duration;
                }
            }
        }
    }
}
