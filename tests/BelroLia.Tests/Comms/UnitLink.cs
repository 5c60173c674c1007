/*
 * Joins pseudo-terminal pairs from socat to the program's serial comms. It adds the host end to
 * the listed ports and builds UsbSerialComms over in-process device and port services, one Prism
 * event aggregator, and a dialog service that records alerts into Alerts. When a table is given, a
 * UnitController is started on the unit end from a CSV in Resources. Tests call ConnectAsync and
 * await Next to observe published events. Dispose disconnects, stops the unit, ends socat and
 * removes the temporary folder.
 */
extern alias standin;
using BelroLia.DataAccess.Comms;
using BelroLia.DataAccess.DeviceModel;
using BelroLia.UI.Communications.Serial.UsbSerial;
using BelroLia.UI.DataServices;
using BelroLia.UI.Views.Services;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using UnitController = standin::BelroLia.Stubs.UnitController.UnitController;

namespace BelroLia.Tests.Comms
{
    /// <summary>
    /// The program's comms as MainViewModel joins them (UsbSerialComms over the data services and
    /// repositories, one event aggregator), talking over a socat pty pair to the unit controller
    /// stand-in, or to nothing for a silent unit.
    /// </summary>
    public sealed class UnitLink : IDisposable
    {
        public static readonly string ResourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");

        private readonly Process _socat;
        /// <summary>
        /// A fresh GUID in "N" form (32 hex digits, no hyphens) gives each link its own folder, so
        /// links created side by side never share pty link paths.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "belrolia-" + Guid.NewGuid().ToString("N"));

        public string HostPort { get; }
        public string UnitPort { get; }
        public EventAggregator Events { get; } = new EventAggregator();
        public DeviceDataService Device { get; } = new DeviceDataService(new DeviceRepository());
        public SerialCommsDataService Ports { get; } = new SerialCommsDataService(new SerialCommsRepository());
        public UsbSerialComms Comms { get; }
        public UnitController Unit { get; private set; }
        public List<string> Alerts { get; } = new List<string>();

        public UnitLink(string table = "UV_GidTable_03.00.00.csv", params int[] alarms)
        {
            Directory.CreateDirectory(_folder);
            HostPort = Path.Combine(_folder, "host");
            UnitPort = Path.Combine(_folder, "unit");
            // Socat joins two raw ptys with echo off and creates symlinks at HostPort and
            // UnitPort, so bytes pass unaltered and are not echoed back to the writer.
            _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={HostPort} pty,raw,echo=0,link={UnitPort}") { UseShellExecute = false });
            // Polls at most 100 times at 50 ms each, about 5 seconds, for both symlinks; if they
            // never appear the loop simply ends and construction goes on.
            for (int i = 0; i < 100 && !(File.Exists(HostPort) && File.Exists(UnitPort)); i++)
            {
                Thread.Sleep(50);
            }
            // Stands in for the WMI scan, which lists nothing here.
            Ports.GetAllCommPortsAsync().Result.Add(new BelroLia.Model.SerialCommPort { PortName = "USB Serial Port (" + HostPort + ")", PortNumber = HostPort });
            Comms = new UsbSerialComms(Ports, new Dialogs(Alerts), Device, Events);
            // A null table leaves Unit null and nothing attached to UnitPort, giving a unit that
            // never answers.
            if (table != null)
            {
                Unit = new UnitController(Path.Combine(ResourcesFolder, table), alarms);
                Unit.Start(UnitPort);
            }
        }

        public void StopUnit()
        {
            // The null-conditional call and the reset to null let StopUnit run with no unit or
            // more than once, including again from Dispose.
            Unit?.Dispose();
            Unit = null;
        }

        public async Task ConnectAsync()
        {
            await Comms.ConnectToDeviceAsync(HostPort);
        }

        /// <summary>
        /// Waits for the next publication of a payload event that passes the filter.
        /// </summary>
        public Task<T> Next<TEvent, T>(Func<T, bool> filter = null) where TEvent : PubSubEvent<T>, new()
        {
            // Asynchronous continuations keep the awaiting test from running inline on the
            // publisher's thread inside TrySetResult.
            var received = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            var handler = new Handler<T>(received, filter);
            // The subscription starts only now, so Next must be called before the action that
            // publishes; earlier publications are missed, and later ones after completion find the
            // task already set.
            Events.GetEvent<TEvent>().Subscribe(handler.On);
            _handlers.Add(handler);
            // WaitAsync throws TimeoutException after 20 seconds while the completion source
            // itself stays pending.
            return received.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }

        /// <summary>
        /// Waits for the next publication of an event without payload.
        /// </summary>
        public Task Next<TEvent>() where TEvent : PubSubEvent, new()
        {
            var received = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var handler = new Handler<bool>(received, null);
            Events.GetEvent<TEvent>().Subscribe(handler.OnPlain);
            _handlers.Add(handler);
            return received.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }

        // Subscribers are held weakly, so the link keeps its handlers alive.
        private readonly List<object> _handlers = new List<object>();

        private sealed class Handler<T>
        {
            private readonly TaskCompletionSource<T> _received;
            private readonly Func<T, bool> _filter;

            public Handler(TaskCompletionSource<T> received, Func<T, bool> filter)
            {
                _received = received;
                _filter = filter;
            }

            public void On(T payload)
            {
                // With no filter the first payload completes the task; a payload the filter
                // rejects is ignored and the handler keeps waiting.
                if (_filter == null || _filter(payload))
                {
                    // TrySetResult makes only the first matching payload count and lets later ones
                    // pass without throwing.
                    _received.TrySetResult(payload);
                }
            }

            public void OnPlain() => _received.TrySetResult(default);
        }

        public void Dispose()
        {
            // Teardown runs in order: the host port is disconnected and the unit stopped while
            // socat still joins them, then socat ends, then its symlinks' folder goes.
            Comms.DisconnectAsync(HostPort).Wait();
            StopUnit();
            if (!_socat.HasExited)
            {
                _socat.Kill();
            }
            // Waiting for exit after Kill makes sure socat has ended before its folder is deleted.
            _socat.WaitForExit();
            Directory.Delete(_folder, true);
        }

        internal sealed class Dialogs : IMessageDialogService
        {
            private readonly List<string> _alerts;

            public Dialogs(List<string> alerts) => _alerts = alerts;

            public MessageDialogResult ShowAlertDialog(string text, string title, MessageIcon icon)
            {
                // Each alert is recorded as "title: text"; for example title "Error" and text
                // "Port busy" give "Error: Port busy". The other dialogs record nothing and return
                // fixed answers.
                _alerts.Add(title + ": " + text);
                return MessageDialogResult.OK;
            }

            public MessageDialogResult ShowOkCancel(string text, string title, MessageIcon icon) => MessageDialogResult.OK;
            public string ShowOpenFile(string title, string filter = "All files (*.*)|*.*") => "";
            public MessageDialogResult ShowYesNoCancel(string text, string title, MessageIcon icon) => MessageDialogResult.Yes;
            public MessageDialogResult ShowYesNoDialog(string text, string title, MessageIcon icon) => MessageDialogResult.Yes;
            public MessageDialogResult ShowShutdown(string text, string title, MessageIcon icon) => MessageDialogResult.Cancel;
            public string ShowSaveFile(string title, string defaultExt, string filter = "All files (*.*)|*.*", string defaultFileName = "") => "";
        }
    }
}
