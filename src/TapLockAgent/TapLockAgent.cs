/*
 * Plays the alarm in a loop as a background audio agent. A Play action marks the shared state
 * Playing and loads the track; TrackReady then plays it at full volume. TrackEnded loads the track
 * again while the state is still Playing, which raises TrackReady once more. A Stop action clears
 * the state and stops the player, ending the loop. Every callback finishes with NotifyComplete, or
 * with Abort on a fatal error.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.BackgroundAudio;
using System.Diagnostics;
using System.Threading;

namespace TapLock
{
    public class PlayTapLock : AudioPlayerAgent
    {
        private enum TapLockPlayState {Playing,Stopped}
        /// <summary>
        /// Static, so the unhandled-exception handler is attached once per process however many
        /// agent instances are constructed.
        /// </summary>
        static volatile bool _classInitialized;
        /// <summary>
        /// A relative URI, which the background audio player resolves in the app's isolated
        /// storage; the tests place alarm.mp3 there.
        /// </summary>
        private static AudioTrack alarmSound = new AudioTrack(new Uri("alarm.mp3", UriKind.Relative), null, null, null, null, "", EnabledPlayerControls.All);

        /// <summary>
        /// Static, so the state that a Play or Stop action sets is seen by whichever instance
        /// handles the next callback.
        /// </summary>
        private static TapLockPlayState tapLockPlayState = TapLockPlayState.Stopped;

        public PlayTapLock()
        {
            if (!_classInitialized)
            {
                _classInitialized = true;

                // The handler is attached on the UI dispatcher, after the constructor has
                // returned.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    Application.Current.UnhandledException += new EventHandler<ApplicationUnhandledExceptionEventArgs>(PlayTapLockAlarm_UnhandledException);
                });
            }
        }

        private void PlayTapLockAlarm_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger.
                Debugger.Break();
            }

            // Marks every unhandled exception handled, so it does not end the agent's process.
            e.Handled = true;
        }

        protected override void OnPlayStateChanged(global::Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer player, global::Microsoft.Phone.BackgroundAudio.AudioTrack track, global::Microsoft.Phone.BackgroundAudio.PlayState playState)
        {
            switch (playState)
            {
                case PlayState.TrackEnded:
                    Debug.WriteLine("Track ended");
                    if (TapLockPlayState.Playing == tapLockPlayState)
                    {
                        // Waits 200 ms and then checks again, so a Stop recorded during the pause
                        // ends the loop instead of loading the track once more.
                        Thread.Sleep(200);
                        if (TapLockPlayState.Playing == tapLockPlayState)
                            player.Track = alarmSound;
                    }
                    break;
                case PlayState.TrackReady:
                    Debug.WriteLine("Track ready to play");

                    if (TapLockPlayState.Playing == tapLockPlayState)
                    {
                        player.Volume = 1;
                        player.Play();
                    }
                    break;
            }

            NotifyComplete();
        }

        protected override void OnUserAction(global::Microsoft.Phone.BackgroundAudio.BackgroundAudioPlayer player, global::Microsoft.Phone.BackgroundAudio.AudioTrack track, global::Microsoft.Phone.BackgroundAudio.UserAction action, object param)
        {
            switch (action)
            {
                case UserAction.Play:
                    tapLockPlayState = TapLockPlayState.Playing;

                    // A Play while the alarm is already playing leaves the track alone, so the
                    // sound does not restart.
                    if (PlayState.Playing != player.PlayerState)
                        player.Track = alarmSound;

                    break;

                case UserAction.Stop:
                    tapLockPlayState = TapLockPlayState.Stopped;

                    if (PlayState.Playing == player.PlayerState)
                        player.Stop();

                    break;
            }
            // Actions other than Play and Stop change nothing but are still completed here.
            NotifyComplete();
        }

        protected override void OnError(BackgroundAudioPlayer player, AudioTrack track, Exception error, bool isFatal)
        {
            if (isFatal)
            {
                Abort();
            }
            else
            {
                NotifyComplete();
            }

        }

        protected override void OnCancel()
        {
        }
    }
}
