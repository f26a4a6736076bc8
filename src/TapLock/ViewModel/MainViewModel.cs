/*
 * View model for the tap lock. The user taps a six-button combination (Enter), repeats it
 * (Verify), waits a five-second countdown (Pending), and the lock is then armed (Alarm). While
 * armed, taps are checked against the stored combination: three wrong entries, or movement picked
 * up by MovementSensor, start a looping sequence of background audio playback and a red screen
 * flash. A correct entry stops everything and shows Unlocked for one second before returning to
 * Enter. The State setter is the hub: it updates every visibility flag and starts the countdown
 * and unlock timers, and short-lived DispatcherTimers hide each flashed message after it has been
 * shown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.BackgroundAudio;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows.Resources;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Devices.Sensors;
using GalaSoft.MvvmLight.Command;
using System.IO.IsolatedStorage;
using System.IO;
using Microsoft.Xna.Framework.Media;
using TapLock.Commands;

namespace TapLock.ViewModel
{
	public class MainViewModel : ViewModelBase
	{
		/// <summary>
		/// Backing field for IsInvalid, whose setter also drives ShowInvalidPassword.
		/// </summary>
		private bool isInvalid;
        private TapLockState tapLockState;
        private ICommand combinationCommand;
        private ICommand resetCommand;
        private ICommand supportCommand;
        private ICommand reviewCommand;
        private ICommand twitterCommand;
        private ICommand navigateCommand;
	    private ICommand loadedCommand;

        /// <summary>
        /// Wrong entries while armed; reset only when a new combination is verified.
        /// </summary>
        private int tryCount;
        /// <summary>
        /// Countdown shown in AlarmInStatus; it goes from 5 down to 0 and is restored after arming.
        /// </summary>
        private int secToAlarm = WAITFORALARM;
        private SolidColorBrush normalBackground = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
        private SolidColorBrush alarmBackground = new SolidColorBrush(Color.FromArgb(128, 255, 0, 0));
        private List<Button> combination = new List<Button>();
        private List<Button> verifyCombination = new List<Button>();
        /// <summary>
        /// One shared 100 ms timer that restores the normal background after each flash triggered
        /// by playback.
        /// </summary>
        private DispatcherTimer resetBackground;
        /// <summary>
        /// Exists only between arming and the start or stop of the alarm; null otherwise.
        /// </summary>
        private MovementSensor movementSensor;
        /// <summary>
        /// Slider value meaning that movement detection is off.
        /// </summary>
        private const double ScreenMaxSensitivity = 1000.0;
        /// <summary>
        /// Raw slider value, kept so it can be compared with ScreenMaxSensitivity.
        /// </summary>
        private double screenSensitivity;
        /// <summary>
        /// Threshold derived from the slider and passed to MovementSensor.Start.
        /// </summary>
        private double actualSensitivity = 0.1;

        /// <summary>
        /// Gives a threshold of 2^5.8 / 1024 * 2 ≈ 0.109.
        /// </summary>
        private const int DEFAULT_SENSITIVITY = 580;
        private const int PINSIZE = 6;
        private const int WAITFORALARM = 5;

        public MainViewModel()
        {
            
            // Runs on every construction but copies a file only when it is missing from isolated
            // storage.
            CopyToIsolatedStorage();

            resetBackground = new DispatcherTimer();
            resetBackground.Interval = TimeSpan.FromMilliseconds(100);
            resetBackground.Tick += new EventHandler(resetBackground_Tick);

            BackgroundColor = new SolidColorBrush(System.Windows.Media.Colors.Transparent);

            combinationCommand = new CombinationCommand(this);
            resetCommand = new ResetCommand(this);
            reviewCommand = new ReviewCommand();
            supportCommand = new SupportCommand();
            twitterCommand = new TwitterCommand();
            navigateCommand = new NavigateCommand();
            loadedCommand = new RelayCommand(OnLoaded);
            // Goes through the setter, so actualSensitivity is derived as well.
            Sensitivity = DEFAULT_SENSITIVITY;
            // Setting Enter through the property initializes all the state visibility flags.
            State = TapLockState.Enter;

            IsInvalid = false;
            ShowResetPassword = Visibility.Collapsed;
            ShowInvalidPasswordThreeConsecutive = Visibility.Collapsed;
        }

        private void OnLoaded()
        {
             
            AskUser.StopMusic("音乐播放器当前正在使用中.我们需要停止音乐播放才能继续. 停止当前正在播放的音乐吗?");
        }

        /// <summary>
        /// Reaches StartAlarm only once armed; BeginInvoke moves the call from the sensor callback
        /// onto the UI thread.
        /// </summary>
        private void MovementDetected(object sender, EventArgs e)
        {
            if (State == TapLockState.Alarm)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    StartAlarm();
                });
            }
        }

        void resetBackground_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            // The timer is stopped on its first tick, so each start gives exactly one background
            // reset 100 ms later.
            timer.Stop();
            SetBackgroundColor(normalBackground);
        }

        /// <summary>
        /// Routes a tapped button to the handler for the current state; taps during Pending and
        /// Unlocked are ignored.
        /// </summary>
        public void AddButton(Button tapButton)
        {
            if ((State == TapLockState.Pending) || (State == TapLockState.Unlocked))
            {
                return;
            }

            if (State == TapLockState.Enter)
            {
                SetCombination(tapButton);
            }
            else if (State == TapLockState.Verify)
            {
                VerifyCombination(tapButton);
            }
            else if (State == TapLockState.Alarm)
            {
                UnlockCombination(tapButton);
            }
        }

        private void SetCombination(Button tapButton)
        {
            combination.Add(tapButton);

            // Rejects any combination containing the same button three times in a row. For taps A,
            // B, B, B, the count resets at the first B, reaches 2, then 3, and the list is cleared
            // so entry starts over.
            if (combination.Count >= 3) // check if 3 consecutive locks are same
            {
                int count = 1;
                bool consecutive_detected = false;
                Button last_button = combination[0];
                for (int i = 1; i < combination.Count; i++)
                {
                    if (last_button == combination[i])
                    {                         
                        count += 1;
                        if (count == 3)
                        {
                            consecutive_detected = true;
                            // Any earlier run of three would already have cleared the list, so the
                            // first one found is the only one.
                            break; 
                        }
                    }

                    else
                    {
                        count = 1;
                        last_button = combination[i];
                    }
                }

                if (consecutive_detected) // Notify user for wrong password
                {
                    combination.Clear();
                    ShowInvalidPasswordThreeConsecutive = Visibility.Visible;
                    RaisePropertyChanged("ShowInvalidPasswordThreeConsecutive");

                    // Hide the flashing message after 1 second
                    DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                    // A new timer for each rejection; ResetThreeConsecutive stops it after one
                    // tick.
                    timer.Interval = TimeSpan.FromSeconds(1);
                    timer.Tick += new System.EventHandler(ResetThreeConsecutive);
                    timer.Start();

                }
            }

            // Runs after the repeat check, so a cleared list never reaches this count.
            if (combination.Count == PINSIZE)
            {
                // last lock applied  move over to the verify function
                State = TapLockState.Verify;
            }
        }

        private void ResetThreeConsecutive(object sender, System.EventArgs e)
        {
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();
            ShowInvalidPasswordThreeConsecutive = Visibility.Collapsed;
            RaisePropertyChanged("ShowInvalidPasswordThreeConsecutive");
        }

        private void VerifyCombination(Button tapButton)
        {
            verifyCombination.Add(tapButton);

            // Each tap is compared with the stored button at the same position, so a mistake is
            // caught on the tap that makes it.
            int index = verifyCombination.Count - 1;


            if (verifyCombination[index] != combination[index])
            {
                // Clearing both lists and going back to Enter makes the user choose a new
                // combination from scratch.
                combination.Clear();
                verifyCombination.Clear();

                IsInvalid = true;

                // Hide the flashing message after 1 second
                DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += new System.EventHandler(ResetInvalid);
                timer.Start();

                State = TapLockState.Enter;
                // mismatched combination so go to enter state
            }
            else
            {
                if (verifyCombination.Count == PINSIZE)
                {
                    // The stored combination is kept for unlocking; only the repeat list is
                    // emptied.
                    verifyCombination.Clear();
                    // Each newly armed lock starts with a fresh count of wrong attempts.
                    tryCount = 0;
                    // Entering Pending makes the State setter start the arming countdown.
                    State = TapLockState.Pending;
                }
            }
        }

        private void UnlockCombination(Button tapButton)
        {
            // Reuses verifyCombination to hold the unlock attempt, checked position by position
            // against the stored combination.
            verifyCombination.Add(tapButton);

            int index = verifyCombination.Count - 1;
            if (verifyCombination[index] != combination[index])
            {
                // Before the alarm sounds, a wrong tap flashes red for 500 ms; once it sounds, the
                // flashing comes from PlayStateChanged instead.
                if (!IsAlarm)
                {
                    SetBackgroundColor(alarmBackground);
                    // Reset the background after half a second
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromMilliseconds(500);
                    timer.Tick += new System.EventHandler(ResetAlarmBackground);
                    timer.Start();
                }

                // A wrong tap throws away the whole attempt, and the next tap is checked against
                // position 0.
                verifyCombination.Clear();

                if (!IsAlarm)
                {
                    tryCount++;

                    // The alarm starts on the third wrong attempt; after that IsAlarm stops
                    // further counting.
                    if (tryCount == 3)
                    {
                        StartAlarm();
                    }
                }
            }
            else
            {
                if (verifyCombination.Count == PINSIZE)
                {
                    // Stops the alarm audio and movement detection whether or not the alarm was
                    // sounding.
                    StopAlarm();

                    combination.Clear();
                    verifyCombination.Clear();
                    // Entering Unlocked makes the State setter start a one-second timer back to
                    // Enter.
                    State = TapLockState.Unlocked;
                }
            }
        }

        private void StopMovementDetection()
        {
            if (movementSensor != null)
            {
                // Removing a new delegate for the same method detaches the handler added earlier,
                // since delegates compare by target and method.
                movementSensor.MovementDetected -= new EventHandler(MovementDetected);
                movementSensor.Stop();
                movementSensor = null;
            }
        }

        /// <summary>
        /// Also called from the page and the movement handler, so both guards matter: the alarm
        /// never starts twice, and never starts outside the armed state.
        /// </summary>
        public void StartAlarm()
        {
            if (IsAlarm)
            {
                return;
            }

            if (State != TapLockState.Alarm)
            {
                return;
            }

            // Once the alarm sounds, movement detection is no longer needed and the sensor is
            // released.
            StopMovementDetection();

            IsAlarm = true;

            // Subscribing before Play means the change to Playing is seen and the first flash
            // happens.
            BackgroundAudioPlayer.Instance.PlayStateChanged += new EventHandler(PlayStateChanged);
            BackgroundAudioPlayer.Instance.Play();
            RaisePropertyChanged("IsAlarm");
        }

        private void PlayStateChanged(object sender, System.EventArgs e)
        {
            var state = BackgroundAudioPlayer.Instance.PlayerState;
            // Only the move into Playing flashes the screen; other state changes are ignored.
            if (state != PlayState.Playing)
            {
                return;
            }

            // BeginInvoke keeps the brush change and the timer start on the UI thread.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                SetBackgroundColor(alarmBackground);
                resetBackground.Start();
            });
        }

        private void StopAlarm()
        {
            // Detaching first stops the Stop call below from reaching the handler.
            BackgroundAudioPlayer.Instance.PlayStateChanged -= new EventHandler(PlayStateChanged);
            BackgroundAudioPlayer.Instance.Stop();
            StopMovementDetection();
            IsAlarm = false;
            // IsAlarm has no change notification of its own, so it is raised here explicitly.
            RaisePropertyChanged("IsAlarm");
        }

        void ResetAlarmBackground(object sender, EventArgs e)
        {
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();

            // Detaching the handler from this one-off timer releases its reference back to the
            // view model.
            timer.Tick -= new System.EventHandler(ResetAlarmBackground);
            SetBackgroundColor(normalBackground);
        }

        void ResetInvalid(object sender, System.EventArgs e)
        {
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();

            timer.Tick -= new System.EventHandler(ResetInvalid);
            IsInvalid = false;
        }

        void TransitionToAlarm(object sender, System.EventArgs e)
        {
            // Called once a second during Pending: the countdown goes 4, 3, 2, 1, 0, and arming
            // happens on the fifth tick.
            secToAlarm--;
            this.RaisePropertyChanged("AlarmInStatus");

            if (secToAlarm == 0)
            {
                DispatcherTimer timer = (DispatcherTimer)sender;
                timer.Stop();

                timer.Tick -= new System.EventHandler(TransitionToAlarm);


                movementSensor = new MovementSensor();

                // At the "Off" setting the sensor is never started, so it has no accelerometer and
                // the subscription below never reaches the hardware.
                if (screenSensitivity != ScreenMaxSensitivity)
                {
                    movementSensor.Start(actualSensitivity);
                }

                // Subscribing after Start goes through MovementSensor's add accessor, which
                // attaches to the running sensor.
                movementSensor.MovementDetected += new EventHandler(MovementDetected);

                State = TapLockState.Alarm;
                // Restores the countdown for the next time the lock is armed.
                secToAlarm = WAITFORALARM;
                this.RaisePropertyChanged("AlarmInStatus");
            }

        }

        void TransitionToEnter(object sender, System.EventArgs e)
        {
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();

            timer.Tick -= new System.EventHandler(TransitionToEnter);
            // Ends the one-second Unlocked display by going back to combination entry; the stored
            // combination was already cleared.
            State = TapLockState.Enter;
        }

        private void SetBackgroundColor (SolidColorBrush brush)
        {
            BackgroundColor = brush;
            RaisePropertyChanged("BackgroundColor");
        }

        public enum TapLockState
        {
            Enter,
            Verify,
            Pending,
            Alarm,
            Unlocked
        }

        public TapLockState State
        {
            get
            {
                return tapLockState;
            }
            private set
            {
                // Every assignment recomputes all the flags and raises all the notifications, even
                // when the state has not changed.
                tapLockState = value;
                ShowUnlockedState = (tapLockState == TapLockState.Unlocked) ? Visibility.Visible : Visibility.Collapsed;
                ShowAlarmState = (tapLockState == TapLockState.Alarm) ? Visibility.Visible : Visibility.Collapsed;
                ShowPendingState = (tapLockState == TapLockState.Pending) ? Visibility.Visible : Visibility.Collapsed;
                ShowVerifyState = (tapLockState == TapLockState.Verify ) ? Visibility.Visible : Visibility.Collapsed;
                ShowEnterState = (tapLockState == TapLockState.Enter) ? Visibility.Visible : Visibility.Collapsed;
            	// The bottom ad is shown in every state except Enter.
            	ShowBottomAd = (tapLockState != TapLockState.Enter) ? Visibility.Visible : Visibility.Collapsed;
            
            RaisePropertyChanged("ShowUnlockedState");
                RaisePropertyChanged("ShowAlarmState");
                RaisePropertyChanged("ShowPendingState");
                RaisePropertyChanged("ShowVerifyState");
                RaisePropertyChanged("ShowEnterState");
                RaisePropertyChanged("ShowTopAd");
            	RaisePropertyChanged("ShowBottomAd");
                RaisePropertyChanged("State");

                if (tapLockState == TapLockState.Pending)
                {
                    // Each entry into Pending starts a new countdown timer that ticks
                    // TransitionToAlarm once a second until it arms.
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromSeconds(1);
                    timer.Tick += new System.EventHandler(TransitionToAlarm);
                    timer.Start();
                }

                if (tapLockState == TapLockState.Unlocked)
                {
                    // A one-off timer that returns to Enter one second after unlocking.
                    DispatcherTimer timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromSeconds(1);
                    timer.Tick += new System.EventHandler(TransitionToEnter);
                    timer.Start();
                }
            }
        }

        /// <summary>
        /// Only works during Enter: it throws away the taps so far and shows a notice for one
        /// second.
        /// </summary>
        public void ResetPassword()
        {
            if (State == TapLockState.Enter)
            {
                combination.Clear();
                ShowResetPassword = Visibility.Visible;
                RaisePropertyChanged("ShowResetPassword");

                DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += new System.EventHandler(HideResetPassword);
                timer.Start();
            }
        }

        private void HideResetPassword(object sender, System.EventArgs e)
        {
            DispatcherTimer timer = (DispatcherTimer)sender;
            timer.Stop();

            timer.Tick -= new System.EventHandler(HideResetPassword);

            ShowResetPassword = Visibility.Collapsed;
            RaisePropertyChanged("ShowResetPassword");
        }

        #region visible control extensions
        /// <summary>
        /// Setting true shows the invalid-password message; ResetInvalid sets it back to false one
        /// second later.
        /// </summary>
        public bool IsInvalid
        {
            get
            {
                return isInvalid;
            }
            private set
            {
                isInvalid = value;

                ShowInvalidPassword = isInvalid ? Visibility.Visible : Visibility.Collapsed;
                RaisePropertyChanged("IsInvalid");
                RaisePropertyChanged("ShowInvalidPassword");
            }
        }

  

        public Visibility ShowInvalidPassword { get; private set; }
        public Visibility ShowInvalidPasswordThreeConsecutive { get; private set; }
        public Visibility ShowResetPassword { get; private set; }
        public Visibility ShowAlarmState { get; private set; }
        public Visibility ShowVerifyState { get; private set; }
        public Visibility ShowEnterState { get; private set; }
        public Visibility ShowTopAd { get; private set; }
        public Visibility ShowBottomAd { get; private set; }
        public Visibility ShowUnlockedState { get; private set; }
        public Visibility ShowPendingState { get; private set; }
        public Visibility ShowResetButton { get; private set; }
        #endregion

        public ICommand Combination
        {
            get
            {
                return this.combinationCommand;
            }
        }

        public ICommand Reset
        {
            get
            {
                return this.resetCommand;
            }
        }

        public ICommand Support
        {
            get
            {
                return this.supportCommand;
            }
        }

        public ICommand Review
        {
            get
            {
                return this.reviewCommand;
            }
        }

        public ICommand Twitter
        {
            get
            {
                return this.twitterCommand;
            }
        }

        public ICommand Navigate
        {
            get
            {
                return this.navigateCommand;
            }
        }
        public ICommand Loaded
        {
            get
            {
                return this.loadedCommand;
            }
        }

        public bool IsAlarm { get; private set; }

        public SolidColorBrush BackgroundColor { get; private set; }

        public string AlarmInStatus
        {
            get
            {
                // Reads the countdown field directly, so the text changes on each raised
                // AlarmInStatus notification.
                return string.Format("警报设置在 {0} 秒", secToAlarm);
            }
        }

        public string AboutUri
        {
            get
            {
                return "/AboutPage.xaml";
            }
        }

        public double Sensitivity
        {
            get
            {
                return screenSensitivity;
            }

            set
            {
                screenSensitivity = value;
                // The threshold doubles every 100 slider units: 580 gives about 0.109, and 0 gives
                // 2 / 1024 ≈ 0.002.
                actualSensitivity = (Math.Pow(2, value / 100) / 1024.0) * 2.0;

                RaisePropertyChanged("Sensitivity");
                RaisePropertyChanged("SensitivityAsString");
            }

        }

        public string SensitivityAsString
        {
            get
            {
                // The top slider value turns detection off, and the label shows "Off" instead of a
                // number.
                if (screenSensitivity == ScreenMaxSensitivity)
                {
                    return "Off";
                }

                // Three decimals, so the default of 580 shows as 0.109.
                return actualSensitivity.ToString("F3");
            }
        }

        #region isolated storage
        /// <summary>
        /// Copies each bundled file into the app's isolated storage the first time, in 4 KB chunks,
        /// and skips files that are already there.
        /// </summary>
        private void CopyToIsolatedStorage()
        {
            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string[] fileNames = { "alarm.mp3" };
                foreach (var fileName in fileNames)
                {
                    if (!storage.FileExists(fileName))
                    {
                        // Looks up the file as a resource in the app package under the same
                        // relative name.
                        StreamResourceInfo resource = Application.GetResourceStream(new Uri(fileName, UriKind.Relative));

                        using (resource.Stream)
                        using (IsolatedStorageFileStream file = storage.CreateFile(fileName))
                        {
                            int bytesRead;
                            int chunkSize = 4096;
                            byte[] buffer = new byte[chunkSize];
                            // Read returns 0 at the end of the stream, which ends the copy; only
                            // the bytes actually read are written.
                            while ((bytesRead = resource.Stream.Read(buffer, 0, chunkSize)) > 0)
                            {
                                file.Write(buffer, 0, bytesRead);
                            }
                        }
                    }
                }
            }
        } 
        #endregion
    }
}
