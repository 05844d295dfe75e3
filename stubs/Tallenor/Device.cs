// Plain stand-in for the maker's music library, network and device checks: keeps the values it is given.
namespace TabTale
{
    /// <summary>The music library player. Plays nothing; keeps whether it plays, whether it loops, and the song.</summary>
    public class MusicManager
    {
        bool m_Playing;

        public SongInfo CurrentSong;

        /// <summary>The value last given to MusicSetLoop.</summary>
        public bool IsLooping { get; private set; }

        public bool MusicIsPlaying()
        {
            return m_Playing;
        }

        public void MusicPause()
        {
            m_Playing = false;
        }

        /// <summary>Resumes the current song, if there is one.</summary>
        public void MusicPlay()
        {
            m_Playing = CurrentSong != null;
        }

        public void MusicPlayBySongInfo(SongInfo song)
        {
            CurrentSong = song;
            m_Playing = song != null;
        }

        public void MusicSetLoop(bool loop)
        {
            IsLooping = loop;
        }
    }

    public class NetworkCheck
    {
        /// <summary>Always false: there is no network here.</summary>
        public bool HasInternetConnection()
        {
            return false;
        }
    }

    public class SoundManager
    {
    }

    public static class CCTool
    {
        /// <summary>This host counts as a full device unless a test sets lowDevice.</summary>
        public static bool lowDevice;

        public static bool IsLowDevice()
        {
            return lowDevice;
        }
    }
}

/// <summary>A song picked from the music library.</summary>
public class SongInfo
{
    public bool IsSongFromAppleMusic;
    public string songName;
}
