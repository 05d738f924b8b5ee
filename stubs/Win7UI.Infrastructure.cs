// Stand-in for Win7UI.Infrastructure, the shell's own library, which no registry serves: what the
// File module calls, and what its start needs to set the device the panel is for.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Timers;
using System.Windows.Threading;
using CommApiInterop;
using Microsoft.Practices.Composite.Presentation.Events;

namespace Win7UI.Infrastructure
{
    public delegate void ProfilePropertyChanged();

    public delegate void TimerTriggered(TimerTrigger trigger);

    public static class Logging
    {
        public static void Info(string message)
        {
            Trace.TraceInformation(message);
        }
    }

    public class NotificationObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Published by the shell; the payload names the action it asks for.
    /// </summary>
    public class ViewRequestedEvent : CompositePresentationEvent<string>
    {
    }

    /// <summary>
    /// Start sets Triggered and arms a one-shot timer; when it runs out, Triggered clears and
    /// OnTriggered fires. Reset clears Triggered at once.
    /// </summary>
    public class TimerTrigger
    {
        private readonly Timer timer;
        private volatile bool triggered;

        public TimerTrigger(double interval)
        {
            timer = new Timer(interval);
            timer.AutoReset = false;
            timer.Elapsed += (sender, e) =>
            {
                triggered = false;
                TimerTriggered handler = OnTriggered;
                if (handler != null)
                {
                    handler(this);
                }
            };
        }

        public event TimerTriggered OnTriggered;

        public bool Triggered
        {
            get { return triggered; }
        }

        public void Start()
        {
            timer.Stop();
            triggered = true;
            timer.Start();
        }

        public void Reset()
        {
            timer.Stop();
            triggered = false;
        }
    }

    public static class DispatcherExtensions
    {
        /// <summary>
        /// Posts the method, unless the dispatcher is missing or shutting down.
        /// </summary>
        public static void BeginInvokeWithSecure(this Dispatcher dispatcher, DispatcherPriority priority, Delegate method)
        {
            if (dispatcher != null && !dispatcher.HasShutdownStarted)
            {
                dispatcher.BeginInvoke(priority, method);
            }
        }
    }

    /// <summary>
    /// The device the panel is for, as the shell has chosen it.
    /// </summary>
    public class ApplicationInfo
    {
        private static readonly ApplicationInfo instance = new ApplicationInfo();

        public static ApplicationInfo Instance
        {
            get { return instance; }
        }

        public CommApi.BD_ADDR Address { get; set; }

        /// <summary>
        /// The service class UUID16s that the device offers.
        /// </summary>
        public int[] Services { get; set; } = new int[0];

        public bool IsServiceSupport(int uuid16)
        {
            return Array.IndexOf(Services, uuid16) >= 0;
        }
    }

    public static class CommData
    {
        /// <summary>
        /// The shell's string table, as far as the File module reads it.
        /// </summary>
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>
        {
            { "DEVCIE_STATE_PRINT", "Print" },
            { "DEVCIE_STATE_CONNECTING", "Connecting..." },
            { "DEVCIE_STATE_SENDING", "Sending..." },
            { "STATUS_PRINTING", "Printing" },
            { "STATUS_DISCONNECTED", "Disconnected" },
            { "STATUS_CONNECTING", "Connecting" },
        };

        /// <summary>
        /// The profiles of the local stack: FTP, OPP, BIP and BPP.
        /// </summary>
        private static readonly ushort[] localServices = { 0x1106, 0x1105, 0x111B, 0x1123 };

        public static string GetStringFromResource(string id)
        {
            return strings[id];
        }

        public static bool isLocalSupport(ushort uuid16)
        {
            return Array.IndexOf(localServices, uuid16) >= 0;
        }
    }
}
