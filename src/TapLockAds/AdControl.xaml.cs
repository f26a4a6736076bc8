/*
 * Rotates three ad controls so that at most one shows at a time. A control that reports a fresh ad
 * is queued under lockForQueue. A background thread, started on the first Loaded, takes one
 * control from the queue each cycle and makes only that one visible on the UI thread. It then asks
 * the other controls to refresh and waits out the interval. EnsureDisplay cuts the very first wait
 * short when the first ad arrives.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Threading;


namespace TapLock
{
    public partial class AdControl : UserControl
    {
        /// <summary>
        /// Milliseconds between rotation steps, unless displayNext is set first.
        /// </summary>
        const int AD_REFRESH_INTERVAL = 15000;

        List<Control> adControls = new List<Control>();
        object lockForQueue = new object();
        Queue<Control> adQueue = new Queue<Control>();

        /// <summary>
        /// Auto-reset, so one Set releases a single WaitOne; only EnsureDisplay sets it.
        /// </summary>
        AutoResetEvent displayNext = new AutoResetEvent(false);
        object initDisplayLock = new object();
        volatile bool runAds = true;
        /// <summary>
        /// Never cleared, so only the first ad shortens a wait; every later cycle waits the full
        /// interval.
        /// </summary>
        volatile bool adDisplayed = false;

        public AdControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loaded can be raised again when the control re-enters the visual tree; the count check
        /// stops a second worker thread and duplicate list entries.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (adControls.Count > 0)
            {
                return;
            }

            adControls.Add(MicrosoftAdControl1);
            adControls.Add(MicrosoftAdControl2);
            adControls.Add(MicrosoftAdControl3);

            new Thread(DoWork) { IsBackground = true }.Start();
        }

        private void DoWork()
        {
            while (runAds)
            {
                // With an empty queue the display step is skipped but the refresh still runs, so
                // early cycles only request ads.
                if (adQueue.Count > 0)
                {
                    Control currentAdControl = null;

                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(lockForQueue, ref lockTaken);

                        currentAdControl = adQueue.Dequeue();
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(lockForQueue);
                        }
                    }

                    // Visibility can only be set on the UI thread, so the switch is posted with
                    // the dequeued control captured; when it runs, just that control is left
                    // visible.
                    Dispatcher.BeginInvoke(() =>
                    {
                        foreach (var ad in adControls)
                        {
                            ad.Visibility = Visibility.Collapsed;
                        }

                        foreach (var ad in adControls)
                        {
                            if (ad == currentAdControl)
                            {
                                ad.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                ad.Visibility = Visibility.Collapsed;
                            }
                        }
                    });
                }

                // Posted as well, so the refresh runs on the UI thread after the visibility
                // switch.
                Dispatcher.BeginInvoke(() => { RefreshAds(); });
                // Wakes early only on EnsureDisplay's Set: a first ad arriving 2 s into the first
                // wait is shown at 2 s, and later steps come 15 s apart.
                displayNext.WaitOne(AD_REFRESH_INTERVAL);
            }
        }

        /// <summary>
        /// In the locked pass, controls still waiting in the queue are skipped so the ad they hold
        /// is not requested again, and each refresh failure is swallowed on its own.
        /// </summary>
        private void RefreshAds()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(lockForQueue, ref lockTaken);

                bool queued = false;
                foreach (var ad in adControls)
                {
                    queued = false;
                    foreach (var adInQueue in adQueue)
                    {
                        if (adInQueue == ad)
                        {
                            queued = true;
                            break;
                        }
                    }

                    if (!queued)
                    {
                        try
                        {
                            (ad as Microsoft.Advertising.Mobile.UI.AdControl).Refresh();
                        }
                        catch
                        {
                            // referesh has a habit of bombing out all the time, just ignore this
                        }
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(lockForQueue);
                }
            }

            // ...and the MS do another refresh
            try
            {
                // Unlike the pass above, this one includes queued controls; each call has its own
                // try so one failure does not skip the next.
                MicrosoftAdControl1.Refresh();
            }
            catch
            {
                // don't care if this fails, ignore
            }
            try
            {
                MicrosoftAdControl2.Refresh();
            }
            catch
            {
                // don't care if this fails, ignore
            }
            try
            {
                MicrosoftAdControl3.Refresh();
            }
            catch
            {
                // don't care if this fails, ignore
            }
        }



        /// <summary>
        /// Queues the reporting control, then wakes the worker if this is the first ad; a sender
        /// that is not a Control is ignored. A control that refreshes twice before being shown is
        /// queued twice.
        /// </summary>
        private void MicrosoftAdControl_AdRefreshed(object sender, EventArgs e)
        {
            Control adControl = sender as Control;
            if (adControl != null)
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(lockForQueue, ref lockTaken);
                    adQueue.Enqueue(adControl);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockForQueue);
                    }
                }

                EnsureDisplay();
            }
        }

        private void GoogleAdControl_AdReceived(object sender, RoutedEventArgs e)
        {
            Control adControl = sender as Control;
            if (adControl != null)
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(lockForQueue, ref lockTaken);
                    adQueue.Enqueue(adControl);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(lockForQueue);
                    }
                }

                EnsureDisplay();
            }
        }

        /// <summary>
        /// Double-checked: the unlocked read skips the lock once an ad has shown, and the read
        /// under initDisplayLock lets only one of two simultaneous first ads set the event.
        /// </summary>
        private void EnsureDisplay()
        {
            if (!adDisplayed)
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(initDisplayLock, ref lockTaken);
                    if (!adDisplayed)
                    {
                        adDisplayed = true;
                        displayNext.Set();
                    }
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(initDisplayLock);
                    }
                }
            }
        }
    }
}
