/*
 * Plays one sound file at a time through a shared static SoundPlayer, stopping any previous sound
 * before starting the next.
 */
using System.Media;

namespace TorlaTo
{
    /// <summary>
    /// 录音播放
    /// </summary>
    public class Music
    {
        private static SoundPlayer player;

        public static void PlayMusic(string path)
        {
            StopMusic(path);
            player = new SoundPlayer(path);
            // Play loads and plays on another thread and returns at once.
            player.Play();
        }

        public static void StopMusic(string path)
        {
            if (player != null)
            {
                player.Stop();
                // Clearing the field lets a second StopMusic call do nothing.
                player = null;
            }
        }
    }
}
