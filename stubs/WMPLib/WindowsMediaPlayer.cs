// Stands in for WMPLib, the COM interface of the Windows Media Player, which these machines lack.
// It plays nothing: play() only writes the file it was given to the trace output.
using System.Diagnostics;

namespace WMPLib
{
    public class WindowsMediaPlayer
    {
        public WindowsMediaPlayer()
        {
            controls = new WindowsMediaPlayerControls(this);
        }

        /// <summary>
        /// The file or address to play.
        /// </summary>
        public string URL { get; set; }

        public WindowsMediaPlayerControls controls { get; }
    }

    /// <summary>
    /// The play controls of a player.
    /// </summary>
    public class WindowsMediaPlayerControls
    {
        private readonly WindowsMediaPlayer _player;

        public WindowsMediaPlayerControls(WindowsMediaPlayer player)
        {
            _player = player;
        }

        public void play()
        {
            Trace.WriteLine($"Media player: play {_player.URL}");
        }
    }
}
