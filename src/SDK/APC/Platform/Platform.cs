/*
 * Manages a set of networked power units listed by address and optional port, each wrapped in its
 * own CPLLCAPC instance. Loading or saving the configuration parses the address list, tests the
 * login against the first entry, reconciles known units, registers new ones and links each
 * available unit on the thread pool. A unit's add and status callbacks pair it once outlets are
 * known, as either a power controller model or a relay list depending on useNativePower, and later
 * updates are pushed into whichever was built. Shared state is guarded by three locks: the address
 * map, a per-unit locker for linking, and a pairing lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.SDK.Platform;
using SOLNOTEC.BaseClass;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using SOLNOTEC.Support;
using SOLNOTEC.BaseClass.EntityModel;
using SOLNOTEC.Devices;
using System.Threading;
using SOLNOTEC.SDK.Definitions;
using SOLNOTEC.SDK.Platform.Interfaces;

namespace SOLNOTEC.SDK.APC.Platform
{
    public class Platform : CPLLCSDKPlatform
    {
        #region Props, Vars, Ctor

        /// <summary>
        /// Holds the trimmed username and the password as one array, replaced as a whole on each
        /// applied configuration so readers never see a mixed pair. It stays null until the first
        /// successful apply, and _setDevicePair treats null as not ready.
        /// </summary>
        private volatile string[] _username_password;
        /// <summary>
        /// Set at the start of Dispose and checked by the linking, pairing, update and power-cycle
        /// paths, so that late callbacks and pool work stop instead of touching released units.
        /// </summary>
        private volatile bool _is_disposed;

        /// <summary>
        /// Keyed by the address without its port, so one address listed twice with two ports yields
        /// a single entry. This class only adds entries here; an address dropped from the list is
        /// marked unavailable instead.
        /// </summary>
        private readonly Dictionary<string, _Device_Info_> _devicesByIp = new Dictionary<string, _Device_Info_>();
        /// <summary>
        /// Serializes first pairing in _pairDevice with re-pairing in pairAgain, so two threads
        /// cannot create extensions for the same unit.
        /// </summary>
        private readonly object _lockPairedRelays = new object();

        // Applied templates
        private readonly CPLLCAPC _detailsTemplate = new CPLLCAPC();
        /// <summary>
        /// Starts at 30 and is overwritten from the driver's polling setting on each applied
        /// configuration; it is part of the setup fingerprint, so changing it relinks every unit.
        /// </summary>
        private volatile int _pollingSeconds = 30;

        /// <summary>
        /// A single static base device is shared by every Platform instance; it is handed to the
        /// base constructor, and its URL is registered with addLM.
        /// </summary>
        private static SOLNOTECBaseDevice _baseDevice = new SOLNOTECBaseDevice()
        {
            Name = nameof(Platform),
            URL = nameof(SOLNOTEC.SDK.APC)
        };

        /// <summary>
        /// Any exception from initialize is routed to onException, so construction itself does not
        /// throw.
        /// </summary>
        public Platform(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources, _baseDevice, Name, Revision)
        {
            try
            {
                initialize();
            }
            catch (Exception ex) { onException(nameof(Platform), ex); }
        }

        #endregion Constructor

        #region Dispose

        /// <summary>
        /// The flag is set before the units are released so that in-flight link, pairing and cycle
        /// work sees it. The loop walks a snapshot copy, which lets other threads keep using the
        /// map meanwhile.
        /// </summary>
        public override void Dispose()
        {
            onConsole?.Invoke(nameof(Dispose));
            _is_disposed = true;

            foreach (var device in _devices())
            {
                device.apc.Dispose();
                _disposeMonitors(device);
            }

            base.Dispose();
        }

        #endregion Dispose

        #region Handlers

        /// <summary>
        /// Returns a copy taken under the lock, so callers can iterate it while another thread adds
        /// units.
        /// </summary>
        private List<_Device_Info_> _devices()
        {
            onConsole?.Invoke(nameof(_devices));
            lock (_devicesByIp)
            {
                return _devicesByIp.Values.ToList();
            }
        }

        /// <summary>
        /// Searches by the generated id rather than by the address key; it returns null when no
        /// unit matches.
        /// </summary>
        private _Device_Info_ _device(string id)
        {
            onConsole?.Invoke($"[{nameof(_device)}] {nameof(id)}:{id}");
            lock (_devicesByIp)
            {
                return _devicesByIp.Values.FirstOrDefault(d => d.id == id);
            }
        }

        /// <summary>
        /// Re-applies the current console callback to the login template and to every unit's
        /// instance.
        /// </summary>
        protected override void handleDebug()
        {
            onConsole?.Invoke(nameof(handleDebug));
            base.handleDebug();
            try
            {
                _detailsTemplate.setConsole(onConsole);

                foreach (var device in _devices())
                {
                    device.apc.setConsole(onConsole);
                }
            }
            catch (Exception ex) { onException(nameof(handleDebug), ex); }
        }

        /// <summary>
        /// Registers the "Gateway" step with the address list, username and password items, ties
        /// the sign-in error to both credential fields, and adds the polling and native power
        /// settings. It then creates the configuration controller that calls
        /// ApplyConfigurationItems.
        /// </summary>
        private void initialize()
        {
            onConsole?.Invoke(nameof(initialize));
            IO = new CPLLCIO(hasPhysicalIO, resources);

            if (hasNative)
            {
                // Console output is forwarded from the driver only when hasNative is set;
                // exceptions are forwarded in every case.
                Driver.onConsole = toConsole;
            }

            Driver.onException = onException;

            Driver.addStep("Gateway");
            Driver.addLM(_baseDevice.URL);

            Driver.addString("IpIdList",
                             "Ip Address List",
                             toolTips.IpIdList,
                             string.Empty,
                             true,
                             false);

            Driver.addString("Username",
                             "Username",
                             toolTips.Username,
                             string.Empty,
                             false,
                             false);

            Driver.addString("Password",
                             "Password",
                             toolTips.Password,
                             string.Empty,
                             false,
                             false);

            Driver.errorsOn("Unable to sign in to APC device", new string[] { "Username", "Password" });

            Driver.addPollingSeconds(30, 30, 3600, "Polling interval in seconds", null);

            Driver.addNativePower();

            CPLLCIO.fillIn(Driver.Args.Definition.Items);
            // From this point on, configuration loads and saves arrive through
            // ApplyConfigurationItems.
            ConfigurationController = new DelegateDataDrivenConfigurationController(Driver.Args, ApplyConfigurationItems, null, null);
            Driver.ConfigurationController = ConfigurationController;
        }

        /// <summary>
        /// Does its work only on Load, or on Save of the "Gateway" step, and only when the base
        /// pass recorded no errors. A failed login stops the apply before any stored setting
        /// changes. Otherwise it stores the settings, reconciles existing units, adds new ones and
        /// queues a link for each available unit. It always returns
        /// handleApplyConfigurationItemsReturn, which reports the collected errors.
        /// </summary>
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            onConsole?.Invoke($"[{Name}] {nameof(action)}:{action} {nameof(stepId)}:{stepId}");
            try
            {
                if (stepId == "StateModified")
                {
                    return null; // Save Changes Button Clicked
                }

                base.ApplyConfigurationItems(action, stepId, values);

                if ((action == DataDrivenConfigurationController.ApplyConfigurationAction.Load
                    || (action == DataDrivenConfigurationController.ApplyConfigurationAction.Save && stepId == "Gateway"))
                    && errors.Count == 0)
                {
                    // The username is trimmed but the password is kept as typed, so leading or
                    // trailing spaces in a password still count.
                    var username = Driver.getString("Username")?.Trim() ?? string.Empty;
                    var password = Driver.getString("Password") ?? string.Empty;

                    var ips = _ip_and_port(Driver.getString("IpIdList") ?? string.Empty);
                    // With an empty list the login test is skipped, and _updateDevices then marks
                    // every known unit unavailable.
                    if (ips.Count > 0)
                    {
                        // Only the first entry is tested. For "hostA:2222, hostB" the check uses
                        // hostA on port 2222, and hostB is accepted without a test.
                        if (_detailsTemplate.checkLogin(ips[0].Key, username, password, ips[0].Value) == false)
                        {
                            CPLLCIO.invalidUsernamePassword(errors, Driver);
                            return handleApplyConfigurationItemsReturn();
                        }
                    }

                    // Credentials and the polling interval are stored before any link is queued,
                    // so the pool work below reads the new values.
                    _pollingSeconds = Driver.getPollingSeconds(null);
                    _username_password = new string[] { username, password };
                    _updateDevices(ips);

                    foreach (var item in ips)
                    {
                        _addPairedDevice(item.Key, item.Value);
                    }

                    onEnd();

                    // Each available unit is linked on a pool thread. The per-unit lock and the
                    // setup fingerprint make a repeated apply a no-op when nothing has changed.
                    foreach (var device in _devices().Where(d => d.isAvailable))
                    {
                        ThreadPool.QueueUserWorkItem(o => { _setDevicePair(device); });
                    }
                }
            }
            catch (Exception ex) { onException("Exception in ApplyConfigurationItem." + nameof(ApplyConfigurationItems), ex); }

            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Units still listed get their port refreshed and are marked available. Units no longer
        /// listed are made unavailable, their connection is released and their cycle timers are
        /// disposed.
        /// </summary>
        private void _updateDevices(List<KeyValuePair<string, int>> validIpAddressList)
        {
            onConsole?.Invoke($"[{Name}] {nameof(validIpAddressList)}:{validIpAddressList.Count}");

            foreach (var device in _devices())
            {
                if (validIpAddressList.Any(d => d.Key == device.ipAddress))
                {
                    // When an address appears more than once, the port of its first occurrence
                    // wins.
                    var newport = validIpAddressList.First(d => d.Key == device.ipAddress).Value;
                    // A changed port, or a device coming back into the list, clears setup so that
                    // _setDevicePair links it again.
                    var change = newport != device.port || !device.isAvailable;
                    device.port = newport;
                    device.isAvailable = true;
                    if (change)
                    {
                        device.setup = null;
                    }
                }
                else if (device.isAvailable)
                {
                    // New list removed that device
                    lock (device.locker)
                    {
                        // This is done under the unit's locker, so a concurrent _setDevicePair
                        // cannot link the unit between these steps. Clearing setup makes a later
                        // return to the list link it again.
                        device.isAvailable = false;
                        device.setup = null;
                        device.apc.Dispose();
                    }
                    _disposeMonitors(device);
                }
            }
        }

        /// <summary>
        /// Splits on commas, semicolons and spaces, then splits each entry on a colon. For
        /// "hostA:2222; hostB ,hostC:x" the result is (hostA,2222), (hostB,0) and (hostC,0). An
        /// entry such as ":80" has an empty address and is skipped, and duplicate entries are kept.
        /// </summary>
        private List<KeyValuePair<string, int>> _ip_and_port(string v)
        {
            onConsole?.Invoke($"[{nameof(_ip_and_port)}] {nameof(v)}:{v}");

            var result = new List<KeyValuePair<string, int>>();

            var list = v.Split(new char[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var item in list)
            {
                var ipport = item.Trim().Split(new char[] { ':' });
                var ip = ipport[0].Trim();
                var port = 0;

                if (ip == string.Empty)
                {
                    continue;
                }

                // A missing or unparsable port becomes 0, which _setDevicePair later turns into
                // SSH port 22.
                if (ipport.Length > 1 && !int.TryParse(ipport[1], out port))
                {
                    port = 0;
                }

                result.Add(new KeyValuePair<string, int>(ip, port));
            }
            return result;
        }

        /// <summary>
        /// Registers a new unit and wires its callbacks. An address that is already known is left
        /// alone, because its port changes are handled by _updateDevices.
        /// </summary>
        private void _addPairedDevice(string ip, int port)
        {
            onConsole?.Invoke($"[{Name}] {nameof(ip)}:{ip} {nameof(port)}:{port}");

            try
            {
                lock (_devicesByIp)
                {
                    if (_devicesByIp.ContainsKey(ip))
                    {
                        return; // Known paired device to nothing here
                    }
                }

                var device = new _Device_Info_
                {
                    ipAddress = ip,
                    port = port
                };
                // Builds the id from the address by replacing dots and colons, so "a.b.c.d"
                // becomes "pdu_a_b_c_d".
                device.id = $"pdu_{ip.Replace('.', '_').Replace(':', '_')}";
                device.apc = new CPLLCAPC();
                device.apc.onException = onException;
                device.apc.onError = onError;
                device.apc.onInvalidIP = invalidIpAddress;
                device.apc.onInvalidLogin = invalidUsernamePassword;
                // Both the add and status callbacks go to _pairDevice, which pairs once and
                // afterwards only restores availability; an added outlet then goes on to updateDevice.
                device.apc.onAdd = d => { _pairDevice(device); updateDevice(device, d); };
                device.apc.onUpdate = d => updateDevice(device, d);
                device.apc.onStatus = d => _pairDevice(device);
                device.apc.setConsole(onConsole);
                lock (_devicesByIp)
                {
                    _devicesByIp[ip] = device;
                }
            } catch (Exception ex) { onException("Exception in Add Device.", ex); }
        }

        /// <summary>
        /// Links one unit on a pool thread. It returns early when the platform is disposed, no
        /// credentials are stored yet, or the unit has been removed from the list.
        /// </summary>
        private void _setDevicePair(_Device_Info_ device)
        {
            onConsole?.Invoke($"[{nameof(_setDevicePair)}] {nameof(device.ipAddress)}:{device.ipAddress}");

            try
            {
                lock (device.locker) // Only one thread per device
                {
                    var args = _username_password;

                    if (_is_disposed || args == null || device.isAvailable == false)
                    {
                        return; // Disposed, Removed, Null or Simulated
                    }

                    // Any change in username, password or polling interval changes this
                    // fingerprint and forces a new Link. A port change forces one through
                    // _updateDevices clearing setup.
                    var setup = $"{args[0]}:{args[1]}:{_pollingSeconds}";
                    if (setup == device.setup) // Do not setup device again
                    {
                        return;
                    }
                    // The fingerprint is recorded before Link, so if Link throws the same settings
                    // are not tried again until the credentials, polling interval or port change.
                    device.setup = setup;

                    device.apc.pollingSeconds = _pollingSeconds;
                    // A port of 0, meaning none was given, is sent as SSH port 22.
                    device.apc.SshPort = device.port > 0 ? device.port : 22;
                    device.apc.Link(device.ipAddress, args[0], args[1], device.port);

                    // Dispose can run while Link is still in progress; this second check releases
                    // a connection that was opened after disposal began.
                    if (_is_disposed)
                    {
                        device.apc.Dispose();
                    }
                }
            } catch (Exception ex) { onException("Exception setting paired device.", ex); }
        }

        /// <summary>
        /// Runs on the unit's add and status callbacks. It does nothing until the unit reports
        /// outlets, and it keeps the latest outlet list for an offline re-pair. A paired unit only
        /// regains availability here. Otherwise it pairs under the pairing lock, and a null
        /// extension leaves the unit unpaired so the next callback tries again.
        /// </summary>
        private void _pairDevice(_Device_Info_ info)
        {
            onConsole?.Invoke($"[{Name}] {nameof(info.ipAddress)}:{info.ipAddress} {nameof(info.isPaired)}:{info.isPaired}");

            var outlets = info.apc.Outlets.Values.OrderBy(d => d.Number).ToList();
            if (outlets.Count == 0)
            {
                return;
            }

            info.outletsAtPair = outlets;

            // A lock-free fast path; the same flag is checked again inside the lock, because two
            // callbacks can both get past this point.
            if (info.isPaired)
            {
                _setAvailable(info);
                return;
            }

            try
            {
                lock (_lockPairedRelays)
                {
                    if (_is_disposed || info.isPaired)
                    {
                        return;
                    }

                    // When the base filter claims this id, the unit is marked paired without
                    // building an extension.
                    if (filterPairedDevice(new SOLNOTECBaseDevice { ID = info.id }))
                    {
                        info.isPaired = true;
                        return;
                    }

                    var extension = _setPairedDevice(info);
                    if (extension == null)
                    {
                        return;
                    }

                    // The model extension is registered with the power controller device, and the
                    // relay list with the parent device.
                    var device = extension is CPLLCSDKPairedModel ? info.deviceListById : info.deviceParent;
                    establishPairedDevice(extension, device, DeviceUxCategory.PowerController);
                    onEnd();
                    info.isPaired = true;
                }
            }
            catch (Exception ex) { onException("Exception pairing device.", ex); }
        }

        /// <summary>
        /// Only turns an unavailable paired device back to available and pushes that one update.
        /// This method never sets availability to false.
        /// </summary>
        private void _setAvailable(_Device_Info_ info)
        {
            onConsole?.Invoke($"[{nameof(_setAvailable)}] {nameof(info.ipAddress)}:{info.ipAddress}");

            try
            {
                var device = info.pairedModel != null ? info.deviceListById : info.deviceParent;
                if (_is_disposed || device == null || device.isAvailable)
                {
                    return;
                }

                device.isAvailable = true;
                onUpdate(device);
            }
            catch (Exception ex) { onException("Exception set available device.", ex); }
        }

        /// <summary>
        /// Builds the extension for a unit and records it on the info object. When the unit
        /// currently reports no outlets, as during an offline re-pair, the list kept at pairing
        /// time is used instead. The display name comes from the instance's string form.
        /// </summary>
        private IPlatformExtension _setPairedDevice(_Device_Info_ info)
        {
            onConsole?.Invoke($"[{Name}] {nameof(info.ipAddress)}:'{info.ipAddress}' {nameof(useNativePower)}:{useNativePower}");

            var outlets = info.apc.Outlets.Values.OrderBy(d => d.Number).ToList(); // APC list
            if (outlets.Count == 0)
            {
                outlets = info.outletsAtPair; // APC's last known list (off-line)
            }

            CPLLCSDKPairedListRelays relays;
            var newHostname = $"{info.apc}";
            SOLNOTECBaseDevice pairedDevice;

            if (useNativePower)
            {
                var powerController = createPowerController(info, newHostname, outlets);
                var pairedExtension = new CPLLCSDKPairedModel(this, powerController, DeviceUxCategory.PowerController, pgx => powerController, hasNative);

                info.deviceListById = powerController;
                info.pairedModel = pairedExtension;
                // The unused field of the other mode is cleared, because updateDevice chooses its
                // branch by checking pairedModel first and then deviceListByIndex.
                info.deviceListByIndex = null;

                return pairedExtension;
            }

            pairedDevice = new SOLNOTECBaseDevice
            {
                ID = info.id,
                Name = newHostname,
                Manufacturer = CPLLCAPC.Manufacturer,
                Model = info.apc.Model
            };

            // The relay list has 48 slots; setRelay ignores outlets numbered outside 1 to 48.
            relays = new CPLLCSDKPairedListRelays(this, pairedDevice, "Outlet", 48, hasNative, null, true);

            foreach (var outlet in outlets)
            {
                setRelay(relays, outlet);
            }

            info.deviceParent = pairedDevice;
            info.deviceListByIndex = relays;
            info.pairedModel = null;

            return relays;
        }

        /// <summary>
        /// Builds one power bank per outlet. The bank callbacks capture the unit and the outlet
        /// number rather than the outlet object, so toggling reads the live state from Outlets.
        /// </summary>
        private SOLNOTECPowerControllerDevice createPowerController(_Device_Info_ info, string newHostname, List<APCOutlet> outlets)
        {
            onConsole?.Invoke($"[{Name}] {nameof(info.ipAddress)}:'{info.ipAddress}' {nameof(outlets)}.Count:{outlets.Count}");

            var pwr = new SOLNOTECPowerControllerDevice
            {
                ID = info.id,
                Name = newHostname,
                Manufacturer = CPLLCAPC.Manufacturer,
                Model = info.apc.Model,
                isAvailable = info.apc.isOnline
            };

            var cbank = pwr.Capabilities.powerBankContainer;
            cbank.hasPowerOnSequence = false; // This device does not have PowerOnSequence
            cbank.hasSetPowerOnSequence = false;

            foreach (var outlet in outlets)
            {
                var number = outlet.Number;
                var bank = new SOLNOTECPowerBankDevice
                {
                    ID = outlet.ID,
                    Name = outlet.Name,
                    Manufacturer = CPLLCAPC.Manufacturer,
                    Model = info.apc.Model,
                    isAvailable = outlet.isAvailable
                };

                var powerBank = bank.Capabilities.powerBank;
                powerBank.isOn = outlet.isOn;
                powerBank.numberOfLoads = 1; // If something device control more then one load, UI can pair those together (Power and Projector Lift)
                powerBank.controlMode = SOLNOTECPowerBankControlMode.FullControl;
                powerBank.hasSetControlMode = false; // This device does not have different control mode to set
                // The cycle delay defaults to 5 and is limited to 1 to 300 in steps of 1.
                powerBank.cyclePowerDelay = 5;
                powerBank.cyclePowerDelayRange = new SOLNOTECRange { min = 1, max = 300, step = 1 };
                powerBank.onOn = () => setOutlet(info, number, true);
                powerBank.onOff = () => setOutlet(info, number, false);
                // getState treats an unknown outlet as off, so toggling such an outlet turns it
                // on.
                powerBank.onToggle = () => setOutlet(info, number, !getState(info, number));
                // The bank itself is passed in, so the delay is read when the cycle starts and
                // picks up any change made after pairing.
                powerBank.onCyclePower = () => cyclePowerDelay(info, number, powerBank);

                var dcl = bank.Capabilities.deviceComponentLabel;
                dcl.number = number;
                dcl.text = outlet.Name;

                cbank.banks.Add(bank);
            }

            return pwr;
        }

        /// <summary>
        /// Any pending cycle is cancelled first, so its timer cannot later turn the outlet back on
        /// against this explicit command.
        /// </summary>
        private void setOutlet(_Device_Info_ info, int number, bool state)
        {
            onConsole?.Invoke($"[{Name}] {nameof(info.ipAddress)}:'{info.ipAddress}' {nameof(number)}:{number} {nameof(state)}:{state}");

            cancelCycle(info, number);
            ThreadPool.QueueUserWorkItem(o => { info.apc.setOutlet(number, state); }); // Avoid deadlock
        }

        private bool getState(_Device_Info_ info, int number)
        {
            onConsole?.Invoke($"[{Name}] {nameof(info.ipAddress)}:'{info.ipAddress}' {nameof(number)}:{number}");

            return info.apc.Outlets.TryGetValue(number, out var outlet) && outlet.isOn;
        }

        /// <summary>
        /// Each cycle gets a fresh token that replaces any earlier one for the same outlet and
        /// disposes its timer; the older cycle's later checks then fail. For outlet 3 with delay 5,
        /// token T1 is stored, the outlet is switched off, and a timer of 5 runs stopCycle to
        /// switch it back on. A second request before that replaces T1 with T2 and starts over.
        /// </summary>
        private void cyclePowerDelay(_Device_Info_ info, int number, SOLNOTECPowerBank bank)
        {
            onConsole?.Invoke($"[{Name}] {nameof(info.ipAddress)}:'{info.ipAddress}' {nameof(number)}:{number} {nameof(bank.cyclePowerDelay)}:{bank.cyclePowerDelay}");

            var ts = new _Power_Cycle_();

            lock (info.cycleTimers)
            {
                if (info.cycleTimers.TryGetValue(number, out var lastTS))
                {
                    lastTS.timer?.Dispose();
                }

                info.cycleTimers[number] = ts;
            }

            ThreadPool.QueueUserWorkItem(s =>
            {
                // The delay is clamped to at least 1, so a delay of 0 or less still waits 1.
                cyclePowerDelayExt(info, number, ts, Math.Max(1, bank.cyclePowerDelay));
            });
        }

        private void cyclePowerDelayExt(_Device_Info_ info, int number, _Power_Cycle_ ts, double delay)
        {
            onConsole?.Invoke($"[{Name}] {nameof(info.ipAddress)}:'{info.ipAddress}' {nameof(number)}:{number} {nameof(delay)}:{delay}");

            if (!isCycleValid(info, number, ts))
            {
                return;
            }

            info.apc.setOutlet(number, false);

            lock (info.cycleTimers)
            {
                // Checked again after the off command, because a cancel or a newer cycle can
                // arrive while that command is running; in that case no timer is started.
                if (_is_disposed || !info.cycleTimers.TryGetValue(number, out var lastTS) || lastTS != ts)
                {
                    return; // Cycle Cancelled
                }

                // The timer is created under the lock, so cancelCycle or a new cycle always finds it
                // and can dispose it.
                ts.timer = new SOLNOTECTimer(() =>
                {
                    stopCycle(info, number, ts);
                }, delay, false, false) { onException = onException };
            }
        }

        /// <summary>
        /// Only the token that is still current restores power. It removes its own entry and timer
        /// under the lock, then switches the outlet on outside the lock.
        /// </summary>
        private void stopCycle(_Device_Info_ info, int number, _Power_Cycle_ ts)
        {
            onConsole?.Invoke($"[{Name}] {nameof(info.ipAddress)}:'{info.ipAddress}' {nameof(number)}:{number}");

            lock (info.cycleTimers)
            {
                if (!info.cycleTimers.TryGetValue(number, out var lastTS) || lastTS != ts)
                {
                    return; // Cycle Cancelled
                }

                info.cycleTimers.Remove(number);
                ts.timer?.Dispose();
            }

            info.apc.setOutlet(number, true); // Reset outlet back to on
        }

        /// <summary>
        /// Compares the tokens by reference, so a newer cycle for the same outlet makes this one
        /// invalid.
        /// </summary>
        private bool isCycleValid(_Device_Info_ info, int number, _Power_Cycle_ ts)
        {
            onConsole?.Invoke($"[{Name}] {nameof(info.ipAddress)}:'{info.ipAddress}' {nameof(number)}:{number}");

            lock (info.cycleTimers)
            {
                return info.cycleTimers.TryGetValue(number, out var lastTS) && lastTS == ts;
            }
        }

        /// <summary>
        /// Disposes the timer and drops the entry, so a pending cycle for this outlet fails its
        /// next check and does not turn the outlet back on.
        /// </summary>
        private void cancelCycle(_Device_Info_ info, int number)
        {
            onConsole?.Invoke($"[{Name}] {nameof(info.ipAddress)}:'{info.ipAddress}' {nameof(number)}:{number}");

            lock (info.cycleTimers)
            {
                if (info.cycleTimers.TryGetValue(number, out var lastTS))
                {
                    lastTS.timer?.Dispose();
                }

                info.cycleTimers.Remove(number);
            }
        }

        /// <summary>
        /// Disposes every pending cycle timer and clears the map. If a timer still fires, stopCycle
        /// finds no entry, so an outlet already switched off by a cycle stays off.
        /// </summary>
        private void _disposeMonitors(_Device_Info_ device)
        {
            onConsole?.Invoke($"[{nameof(_disposeMonitors)}] {nameof(device.ipAddress)}:{device.ipAddress}");

            lock (device.cycleTimers)
            {
                foreach (var ts in device.cycleTimers.Values)
                {
                    ts.timer?.Dispose();
                }
                device.cycleTimers.Clear();
            }
        }

        /// <summary>
        /// Ignores models that are not outlets. In model mode it matches the bank by outlet ID; in
        /// relay mode it writes the slot for the outlet's number. In both modes the parent's
        /// availability follows the connection's online state before the update is pushed.
        /// </summary>
        private void updateDevice(_Device_Info_ info, SOLNOTECBaseDevice deviceModel)
        {
            onConsole?.Invoke($"[{nameof(updateDevice)}] {info.ipAddress} {deviceModel?.ID}");

            if (_is_disposed) return;

            try
            {
                var device = deviceModel as APCOutlet;
                if (device == null) return;

                var pairedListByIndex = info.deviceListByIndex;

                if (info.pairedModel != null)
                {
                    var pairedListById = info.deviceListById;
                    // An outlet that did not exist at pairing time has no bank, so its updates are
                    // dropped until the unit is paired again.
                    var bank = pairedListById.Capabilities.powerBankContainer.banks.FirstOrDefault(d => d.ID == device.ID);
                    if (bank == null) return;

                    bank.isAvailable = device.isAvailable;
                    bank.Capabilities.powerBank.isOn = device.isOn;

                    bank.Capabilities.deviceComponentLabel.text = device.Name;
                    pairedListById.isAvailable = info.apc.isOnline;

                    onUpdate(pairedListById);
                }
                else if (pairedListByIndex != null)
                {
                    setRelay(pairedListByIndex, device);
                    info.deviceParent.isAvailable = info.apc.isOnline;
                    onUpdate(info.deviceParent);
                }
            }
            catch (Exception ex) { onException("Exception update device status.", ex); }
        }

        /// <summary>
        /// Outlet numbers 1 to 48 map to slots 0 to 47, so outlet 1 goes to slot 0. Names are
        /// refreshed only when setDeviceName reports a change.
        /// </summary>
        private void setRelay(CPLLCSDKPairedListRelays list, APCOutlet outlet)
        {
            onConsole?.Invoke($"[{Name}] {nameof(outlet.Number)}:{outlet.Number} {nameof(outlet.isOn)}:{outlet.isOn} {nameof(outlet.Name)}:{outlet.Name}");

            if (outlet.Number < 1 || outlet.Number > 48)
            {
                return;
            }

            list.setRelay(outlet.Number - 1, outlet);
            if (list.setDeviceName(outlet.Number - 1, outlet.Name))
            {
                list.refreshNames();
            }
        }

        #endregion Handlers

        #region Overrides

        /// <summary>
        /// For this class's own extension types, the extension is rebuilt through _setPairedDevice
        /// under the pairing lock. An unknown device or a foreign extension falls through to the
        /// base behaviour.
        /// </summary>
        protected override IPlatformExtension pairAgain(IPlatformExtension old, SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"[{nameof(pairAgain)}] {device?.ID}");

            try
            {
                var info = device == null ? null : _device(device.ID);
                if (info != null)
                {
                    if (old is CPLLCSDKPairedListRelays || old is CPLLCSDKPairedModel)
                    {
                        lock (_lockPairedRelays) // Only one thread, we can avoid duplicate names in pairs
                        {
                            return _setPairedDevice(info);
                        }
                    }
                }
            } catch (Exception ex) { onException(nameof(pairAgain), ex); }

            return base.pairAgain(old, device);
        }

        /// <summary>
        /// Stores whichever fresh extension the base produced, so that updateDevice targets it
        /// instead of the old one.
        /// </summary>
        protected override void onPairedAgain(IPlatformExtension old, IPlatformExtension fresh, SOLNOTECBaseDevice device)
        {
            onConsole?.Invoke($"[{nameof(onPairedAgain)}] {device?.ID}");

            try
            {
                base.onPairedAgain(old, fresh, device);
                var info = device == null ? null : _device(device.ID);
                if (info == null)
                {
                    return;
                }

                if (fresh is CPLLCSDKPairedListRelays)
                {
                    info.deviceListByIndex = (CPLLCSDKPairedListRelays)fresh;
                }
                if (fresh is CPLLCSDKPairedModel)
                {
                    info.pairedModel = (CPLLCSDKPairedModel)fresh;
                }
            }
            catch (Exception ex) { onException(nameof(onPairedAgain), ex); }
        }

        #endregion Overrides

        /// <summary>
        /// A per-cycle token that is compared by identity; its timer is assigned only after the
        /// outlet has been switched off.
        /// </summary>
        private sealed class _Power_Cycle_
        {
            public SOLNOTECTimer timer;
        }

        /// <summary>
        /// Per-address state. deviceParent and deviceListByIndex serve relay mode, while
        /// deviceListById and pairedModel serve model mode.
        /// </summary>
        private sealed class _Device_Info_
        {
            public string ipAddress;
            public volatile int port;
            public string id;
            public CPLLCAPC apc;
            public volatile SOLNOTECBaseDevice deviceParent;
            public volatile SOLNOTECPowerControllerDevice deviceListById;
            public volatile CPLLCSDKPairedListRelays deviceListByIndex;
            public volatile CPLLCSDKPairedModel pairedModel;
            public bool isPaired;
            /// <summary>
            /// The "user:password:polling" fingerprint of the last link; null forces the next
            /// _setDevicePair to link again.
            /// </summary>
            public volatile string setup;
            /// <summary>
            /// The last non-empty outlet list seen at pairing, used when re-pairing while the unit
            /// reports no outlets.
            /// </summary>
            public volatile List<APCOutlet> outletsAtPair = new List<APCOutlet>();
            /// <summary>
            /// New units start as available; _updateDevices clears this when the address leaves the
            /// list.
            /// </summary>
            public volatile bool isAvailable = true;
            public readonly object locker = new object();
            /// <summary>
            /// Pending power cycles keyed by outlet number; every access locks on the dictionary
            /// itself.
            /// </summary>
            public readonly Dictionary<int, _Power_Cycle_> cycleTimers = new Dictionary<int, _Power_Cycle_>();
        }
    }
}
