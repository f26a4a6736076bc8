/*
 * Before the app takes over audio, checks whether music from elsewhere is playing (GameHasControl
 * is false) and asks the user to stop it; OK stops playback and Cancel throws
 * ApplicationExitException.
 */
using System.Windows;
using Microsoft.Xna.Framework.Media;

namespace TapLock
{
    /// <summary>
    /// Handles asking user for different actions.
    /// </summary>
    public static class AskUser
    {
        public static void StopMusic(string message)
        {
            // Check if MediaPlayer has control of the player when application starts
            if (MediaPlayer.GameHasControl == false)
            {
                // Ask first time to stop
                if (MessageBox.Show(message,
                    "停止音乐播放吗?", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    MediaPlayer.Stop();
                }
                else
                {
                    // Callers must be ready to catch this when the user refuses.
                    throw new ApplicationExitException();
                }
            }
        }
    }
}
