using System;
using System.Threading.Tasks;
using Eel.Core.Licensing;
using Grasshopper;
using Microsoft.Win32;

namespace Eel.Gh.Licensing
{
    /// <summary>Everything to do with proving Eel is licensed, for one process.
    ///
    /// The <b>status</b> — what decides whether work is allowed — is a function of a stored record and
    /// the clock, so reading it never waits on the network; when the record needs a check, the server is
    /// asked in the background, at most every six hours.
    /// The <b>record</b> is the activation, loaded from and saved to the licence vault.</summary>
    public static class Licence
    {
        /// <summary>
        /// Gate guards _record; the status fields are written outside it.
        /// </summary>
        private static readonly object Gate = new object();

        private static LicenceRecord _record = new LicenceRecord();
        private static LicenceStatus _status;
        private static DateTime _evaluated;
        private static DateTime _lastCheck;
        /// <summary>
        /// _busy is volatile so that a background task clearing it is seen by later reads on the UI
        /// thread.
        /// </summary>
        private static volatile bool _busy;
        private static string _machine = string.Empty;

        /// <summary>Fired on the UI thread when the status changes, so listeners that paint from the
        /// status know to repaint.</summary>
        public static event Action Changed;

        public static bool Busy => _busy;

        //
        // Status
        //

        /// <summary>The current standing, re-evaluated when it is more than a minute old. Code that
        /// refuses anything should ask <see cref="Allows"/> instead.</summary>
        public static LicenceStatus Status
        {
            get
            {
                // The cached status is reused for up to one minute before it is evaluated again.
                if (_status == null || (DateTime.UtcNow - _evaluated) > TimeSpan.FromMinutes(1))
                    Evaluate();
                return _status;
            }
        }

        /// <summary>Whether working in Eel is permitted right now.</summary>
        public static bool Allows
        {
            get
            {
                // When licensing isn't configured, or evaluation throws, work is allowed.
                if (!LicenceConfig.Configured) return true;
                try { return Status?.Allows ?? true; }
                catch { return true; }
            }
        }

        /// <summary>The one line the about panel states.</summary>
        public static string Summary
        {
            get
            {
                if (!LicenceConfig.Configured) return "Licensing not set up";
                try { return Status?.Summary ?? string.Empty; }
                catch { return string.Empty; }
            }
        }

        public static string Email
        {
            get { lock (Gate) { return _record.Email; } }
        }

        public static string CustomerName
        {
            get { lock (Gate) { return _record.CustomerName; } }
        }

        public static bool HasActivation
        {
            get { lock (Gate) { return _record.HasActivation; } }
        }

        //
        // Lifecycle
        //

        /// <summary>Reads the activation and works out where things stand. Called once, when Eel is
        /// loaded. Never throws: a licence problem must not be a way to stop Grasshopper loading.</summary>
        public static void Initialise()
        {
            try
            {
                _machine = MachineId();
                LicenceRecord record = LicenceVault.Load();
                // The record is swapped under the lock. Evaluate then takes the lock itself.
                lock (Gate) { _record = record; }
                Evaluate();
            }
            catch { _status = null; }
        }

        /// <summary>Checks a pasted key against the server and, if it accepts it, remembers it.
        /// <paramref name="done"/> gets a message for the user, or null on success, and is called on the
        /// UI thread.</summary>
        public static void Activate(string pasted, Action<string> done)
        {
            // A null key means the pasted text isn't shaped like a key, so the server is never
            // asked.
            string key = LicencePolicy.NormaliseKey(pasted);
            if (key == null)
            {
                done?.Invoke("That doesn't look like a licence key. Copy it from your receipt email and try again.");
                return;
            }

            if (!LicenceConfig.Configured)
            {
                done?.Invoke("Licensing isn't set up in this build of Eel yet.");
                return;
            }

            // Activation, deactivation and the background check share one busy flag, so only one
            // server call is started from each entry point at a time.
            if (_busy) { done?.Invoke("Still waiting on the licence server."); return; }
            _busy = true;

            Task.Run(() =>
            {
                string message;
                try
                {
                    // The network call is made outside the lock, so readers of Email and similar
                    // properties don't wait on it.
                    LicenceReply reply = LicenceServer.Activate(key, InstanceName());

                    lock (Gate)
                    {
                        LicenceRecord record = LicencePolicy.AfterActivation(
                            _record, reply, key, _machine, DateTime.UtcNow,
                            LicenceConfig.StoreId, LicenceConfig.ProductId, out message);

                        // Only keep a record the policy accepts.
                        if (message == null)
                        {
                            _record = record;
                            LicenceVault.Save(record);
                        }
                    }

                    // A refused activation the server still counted is released again, so it doesn't
                    // use up one of the key's activations.
                    if (message != null && reply.Kind == LicenceReplyKind.Accepted &&
                        !string.IsNullOrEmpty(reply.InstanceId))
                        LicenceServer.Deactivate(key, reply.InstanceId);
                }
                catch { message = "Something went wrong while activating. Please try again."; }
                finally { _busy = false; }

                // The evaluation is forced so Changed fires even if the kind of status is
                // unchanged. The callback then runs on the UI thread.
                OnUi(() => { Evaluate(force: true); done?.Invoke(message); });
            });
        }

        public static void Deactivate(Action<string> done)
        {
            LicenceRecord current;
            // The task works on a snapshot taken under the lock.
            lock (Gate) { current = _record.Clone(); }

            if (!current.HasActivation) { done?.Invoke(null); return; }
            if (_busy) { done?.Invoke("Still waiting on the licence server."); return; }
            _busy = true;

            Task.Run(() =>
            {
                string message = null;
                try
                {
                    LicenceReply reply = LicenceServer.Deactivate(current.Key, current.InstanceId);
                    // Any reply other than Unreachable clears the activation locally.
                    if (reply.Kind == LicenceReplyKind.Unreachable)
                        message = "Couldn't reach the licence server, so this computer is still using " +
                                  "one of your activations. Try again when you're online.";
                    else
                    {
                        lock (Gate) { _record.ClearActivation(null); LicenceVault.Save(_record); }
                    }
                }
                catch { message = "Something went wrong while deactivating. Please try again."; }
                finally { _busy = false; }

                OnUi(() => { Evaluate(force: true); done?.Invoke(message); });
            });
        }

        /// <summary>Asks the server whether the stored key still stands, off the UI thread, and updates
        /// the record from the answer. Throttled to once every six hours.</summary>
        private static void CheckInBackground()
        {
            LicenceRecord current;
            lock (Gate) { if (_busy || !_record.HasActivation || !LicenceConfig.Configured) return; current = _record.Clone(); }
            if (DateTime.UtcNow - _lastCheck < TimeSpan.FromHours(6)) return;
            // The time is stamped before the call, so a failed attempt also waits six hours. For
            // example, after a check at 09:00 the next one comes no earlier than 15:00.
            _lastCheck = DateTime.UtcNow;
            _busy = true;

            Task.Run(() =>
            {
                try
                {
                    LicenceReply reply = LicenceServer.Validate(current.Key, current.InstanceId);
                    lock (Gate)
                    {
                        // If the activation changed while the server was asked, the reply belongs
                        // to another record and is dropped.
                        if (_record.Key != current.Key || _record.InstanceId != current.InstanceId) return;
                        _record = LicencePolicy.AfterValidation(
                            _record, reply, DateTime.UtcNow,
                            LicenceConfig.StoreId, LicenceConfig.ProductId);
                        LicenceVault.Save(_record);
                    }
                }
                catch { }
                finally { _busy = false; }

                OnUi(() => Evaluate(force: true));
            });
        }

        private static void Evaluate(bool force = false)
        {
            LicenceStatus now;
            lock (Gate)
            {
                now = LicencePolicy.Evaluate(
                    _record, _machine, DateTime.UtcNow,
                    LicenceConfig.StoreId, LicenceConfig.ProductId);
            }

            LicenceStatus before = _status;
            _status = now;
            _evaluated = DateTime.UtcNow;

            // The record can have gone stale; ask once in a while, quietly.
            if (now.NeedsCheck) CheckInBackground();

            // Without force, listeners hear only of a change in status kind or email.
            if (!force && before != null && before.Kind == now.Kind && before.Email == now.Email)
                return;

            try
            {
                Changed?.Invoke();
                Instances.ActiveCanvas?.Invalidate();
            }
            catch { }
        }

        //
        // A route back to the UI thread, falling back to running inline.
        //

        private static void OnUi(Action action)
        {
            try
            {
                var editor = Instances.DocumentEditor;
                // Without a live editor handle, the action runs inline on the calling thread.
                if (editor != null && editor.IsHandleCreated && !editor.IsDisposed)
                {
                    editor.BeginInvoke(action);
                    return;
                }
            }
            catch { }

            try { action(); } catch { }
        }

        //
        // Machine identity.
        //

        private static string InstanceName()
        {
            string host = Environment.MachineName;
            string name = "Eel on " + host;
            // The instance name is capped at 60 characters.
            return name.Length <= 60 ? name : name.Substring(0, 60);
        }

        private static string MachineId()
        {
            string installation = null;
            try
            {
                // The 64-bit registry view is opened explicitly so a 32-bit process reads the same
                // key.
                using (RegistryKey machine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (RegistryKey crypto = machine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                    installation = crypto?.GetValue("MachineGuid") as string;
            }
            catch { }

            // Without the Windows installation GUID, the machine name stands in for it.
            return MachineFingerprint.From(string.IsNullOrEmpty(installation)
                ? Environment.MachineName
                : installation);
        }
    }
}
