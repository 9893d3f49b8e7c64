/*
 * Backs the serial connection toolbar: it offers port, baud rate, parity, stop bit, data bit and
 * Modbus address choices, restores them from the saved application settings, and drives one shared
 * SerialPort to talk Modbus to the device held in the MainProbe. Connect copies the chosen
 * settings into the probe and, on a worker task, reads a fixed list of holding-register blocks by
 * publishing "ModbusCommsTx"; the link counts as made only if every block gets a reply, after
 * which the settings are saved. ModbusCommsTx lets the packet encoder fill Probe.TxBuff, writes
 * each packet, polls for the reply into Probe.RxBuff, retries up to the configured attempt count
 * and reports through Probe.MsgRxd and Probe.ActiveError. Probe.Status is the state every path
 * reads and writes, and each connect or disconnect ends by publishing six GUI refresh messages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Manager.Models;
using Manager.Operations;
using CommunityToolkit.Mvvm.Input;

namespace Manager.ViewModels
{
    public class CommsViewModel : ViewModelBase
    {
        #region Private properties
        /// <summary>
        /// Rebuilt from scratch by each port scan; each item's Id is its index in that scan.
        /// </summary>
        private ObservableCollection<ComPort> _com_ports;
        private ComPort _selected_com_port;

        private ObservableCollection<ComPortOpt_BaudRate> _baud_rates;
        private ComPortOpt_BaudRate _selected_baud_rate;

        private ObservableCollection<ComPortOpt_Parity> _parities;
        private ComPortOpt_Parity _selected_parity;

        private ObservableCollection<ComPortOpt_StopBits> _stop_bits;
        private ComPortOpt_StopBits _selected_stop_bit;

        private ObservableCollection<string> _data_bits;
        private string _selected_data_bits;

        /// <summary>
        /// Starts at 1, the value every out-of-range address falls back to.
        /// </summary>
        private int _selected_modbus_addr = 1;

        /// <summary>
        /// Button caption; besides Connect and Disconnect it shows the busy text while Probe.Status
        /// is COMMUNICATING, so it follows Probe.Status rather than only the connected state.
        /// </summary>
        private string _connect_disconnect = Resources.Languages.Language.Connect;
        private string _firmware_version;
        private string _device_name;
        private string _access_level;
        private string _serial_number;
        private string _product_type;
        private Visibility _connected = Visibility.Hidden;

        /// <summary>
        /// The Probe property returns this same field, so the code below uses Probe and _probe
        /// interchangeably; its Status, buffers, MsgRxd and ActiveError are the state shared by the
        /// connection code, the packet encoder and the mediator handlers.
        /// </summary>
        private MainProbe _probe;

        /// <summary>
        /// One port object for the life of the view model: ModbusCommsTx opens it lazily, and it is
        /// closed after idle replies, errors, reboot requests and disconnects, then reopened on the
        /// next send.
        /// </summary>
        private SerialPort _serialPort = new SerialPort();
        /// <summary>
        /// Writes request packets into Probe.TxBuff and decodes replies from Probe.RxBuff;
        /// BuildModbusMessage returns how many packets a request became.
        /// </summary>
        private ModbusPacketEncoder _modbus_packet_encoder = new ModbusPacketEncoder();
        #endregion
        #region Accessors
        public ObservableCollection<ComPort> ComPorts
        {
            get { return _com_ports; }
            set
            {
                // ScanComPorts replaces the whole collection, so this setter must raise the change
                // for the view to pick up the new list.
                _com_ports = value;
                NotifyPropertyChanged("ComPorts");
            }
        }
        public ComPort SelectedComPort
        {
            get { return _selected_com_port; }
            set
            {
                _selected_com_port = value;
                NotifyPropertyChanged("SelectedComPort");
            }
        }

        public ObservableCollection<ComPortOpt_BaudRate> BaudRates
        {
            get { return _baud_rates; }
            set
            {
                _baud_rates = value;
            }
        }
        public ComPortOpt_BaudRate SelectedBaudRate
        {
            get { return _selected_baud_rate; }
            set
            {
                _selected_baud_rate = value;
                NotifyPropertyChanged("SelectedBaudRate");
            }
        }

        public ObservableCollection<ComPortOpt_Parity> Parities
        {
            get { return _parities; }
            set
            {
                _parities = value;
            }
        }
        public ComPortOpt_Parity SelectedParity
        {
            get { return _selected_parity; }
            set
            {
                _selected_parity = value;
                NotifyPropertyChanged("SelectedParity");

                // Auto update stop bit combobox depending on the selected parity
                switch (_selected_parity.Parity)
                {
                    // The cases compare against the same localised text as the list items.
                    case var parity when parity == Resources.Languages.Language.None:
                        // StopBits is still null when the constructor sets the parity, because the
                        // stop-bit list is built afterwards, so the automatic choice is skipped
                        // there.
                        if (StopBits != null)
                        {
                            // Index 1 is the "2" entry, so no parity pairs with two stop bits,
                            // while odd and even below take index 0, the "1" entry. Code that
                            // restores saved settings sets the stop bit after the parity, so the
                            // saved value overrides this pairing.
                            SelectedStopBit = StopBits[1];
                            NotifyPropertyChanged("SelectedStopBit");
                            NotifyPropertyChanged("ComboBoxStopBits");
                        }
                        break;
                    case var parity when parity == Resources.Languages.Language.Odd ||
                                         parity == Resources.Languages.Language.Even:
                        if (StopBits != null)
                        {
                            SelectedStopBit = StopBits[0];
                            NotifyPropertyChanged("SelectedStopBit");
                            NotifyPropertyChanged("ComboBoxStopBits");
                        }
                        break;
                    // A parity text matching none of the labels leaves the stop bit as it was.
                    default:
                        break;
                }
            }
        }

        public ObservableCollection<ComPortOpt_StopBits> StopBits
        {
            get { return _stop_bits; }
            set
            {
                _stop_bits = value;
            }
        }
        public ComPortOpt_StopBits SelectedStopBit
        {
            get { return _selected_stop_bit; }
            set
            {
                _selected_stop_bit = value;
                NotifyPropertyChanged("SelectedStopBit");
            }
        }

        public ObservableCollection<string> DataBits
        {
            get { return _data_bits; }
            set
            {
                _data_bits = value;
            }
        }
        public string SelectedDataBits
        {
            get { return _selected_data_bits; }
            set
            {
                _selected_data_bits = value;
                NotifyPropertyChanged("SelectedDataBits");
            }
        }

        public int ModbusAddr
        {
            get { return _selected_modbus_addr; }
            set
            {
                // Accepts 1 to 254 and turns anything else, including 0 and negatives, into 1;
                // e.g. 0 gives 1, 200 stays 200, 255 gives 1. Saved settings are held to the
                // narrower 1 to 247 range before they reach this setter.
                if (value > 0 && value < 255)
                    _selected_modbus_addr = value;
                else
                    _selected_modbus_addr = 1;

                NotifyPropertyChanged("ModbusAddr");
            }
        }

        public string ConnectDisconnect
        {
            get { return _connect_disconnect; }
            set
            {
                _connect_disconnect = value;
                NotifyPropertyChanged("ConnectDisconnect");
            }
        }

        public string FirmwareVersion
        {
            get { return _firmware_version; }
            set
            {
                _firmware_version = value;
                NotifyPropertyChanged("FirmwareVersion");
            }
        }

        public string DeviceName
        {
            get { return _device_name; }
            set
            {
                _device_name = value;
                NotifyPropertyChanged("DeviceName");
            }
        }

        public string AccessLevel
        {
            get { return _access_level; }
            set
            {
                _access_level = value;
                NotifyPropertyChanged("AccessLevel");
            }
        }

        public string SerialNumber
        {
            get { return _serial_number; }
            set
            {
                _serial_number = value;
                NotifyPropertyChanged("SerialNumber");
            }
        }

        public string ProductType
        {
            get { return _product_type; }
            set
            {
                _product_type = value;
                NotifyPropertyChanged("ProductType");
            }
        }

        public Visibility Connected
        {
            get { return _connected; }
            set
            {
                _connected = value;
                NotifyPropertyChanged("Connected");
            }
        }

        public MainProbe Probe
        {
            get { return _probe; }
            set
            {
                _probe = value;
                NotifyPropertyChanged("Probe");
            }
        }

        public bool IsEnabled
        {
            get
            {
                // False while a request or firmware update is in progress. The value is computed,
                // so each status change must be followed by NotifyPropertyChanged("IsEnabled") for
                // the view to update, as Connect and CommsViewModelUpdateGUI do.
                switch (Probe.Status)
                {
                    case MainProbe.State.COMMUNICATING:
                    case MainProbe.State.UPDATING:
                        return false;
                    default:
                        return true;
                }
            }
        }

        public ICommand Button_RefreshComPorts
        {
            get; set;
        }

        public AsyncRelayCommand Button_Connect
        {
            get; set;
        }
        #endregion
        #region Constructor
        public CommsViewModel(MainProbe a_probe)
        {
            // Order matters: each option list is filled before its default and saved choice are
            // picked, and the parity is chosen before the stop-bit list exists, so the saved stop
            // bit, not the parity pairing, decides the initial stop bit. Mediator subscriptions
            // come last, after every list a handler reads is in place.
            _probe = a_probe;

            #region Initialise Com Port Options
            // Selects the saved port if it is among those found; otherwise no port is selected and
            // Connect returns at once until one is picked.
            ScanComPorts();

            BaudRates = new ObservableCollection<ComPortOpt_BaudRate>
            {
                new ComPortOpt_BaudRate()
                {
                    Baud = "2400"
                },
                new ComPortOpt_BaudRate()
                {
                    Baud = "4800"
                },
                new ComPortOpt_BaudRate()
                {
                    Baud = "9600"
                },
                new ComPortOpt_BaudRate()
                {
                    Baud = "19200"
                },
                new ComPortOpt_BaudRate()
                {
                    Baud = "38400"
                },
                new ComPortOpt_BaudRate()
                {
                    Baud = "57600"
                },
                new ComPortOpt_BaudRate()
                {
                    Baud = "115200"
                }
            };

            // Default is index 3, "19200"; the loop replaces it only when the saved rate's text
            // equals an entry, e.g. a saved 9600 selects index 2 and a saved 12345 keeps 19200.
            SelectedBaudRate = BaudRates[3];
            for (int i = 0; i < BaudRates.Count; i++)
            {
                if (Properties.Settings.Default.baudRate.ToString() == BaudRates[i].Baud)
                {
                    SelectedBaudRate = BaudRates[i];
                }
            }

            // Only eight data bits are offered, so the saved-value loop can only reselect "8".
            DataBits = new ObservableCollection<string>
                {
                    "8"
                };
            SelectedDataBits = DataBits[0];
            for (int i = 0; i < DataBits.Count; i++)
            {
                if (Properties.Settings.Default.databits.ToString() == DataBits[i])
                {
                    SelectedDataBits = DataBits[i];
                }
            }

            Parities = new ObservableCollection<ComPortOpt_Parity>
                {
                    new ComPortOpt_Parity()
                    {
                        Parity = Resources.Languages.Language.Odd
                    },
                    new ComPortOpt_Parity()
                    {
                        Parity = Resources.Languages.Language.Even
                    },
                    new ComPortOpt_Parity()
                    {
                        Parity = Resources.Languages.Language.None
                    }
                };

            // Even parity is the default. The saved parity is stored as the localised label text,
            // so a value saved under another display language matches no entry and leaves Even
            // selected.
            SelectedParity = Parities[1];
            for (int i = 0; i < Parities.Count; i++)
            {
                if (Properties.Settings.Default.parity.ToString() == Parities[i].Parity)
                {
                    SelectedParity = Parities[i];
                }
            }

            StopBits = new ObservableCollection<ComPortOpt_StopBits>
            {
                new ComPortOpt_StopBits()
                {
                    StopBits = "1"
                },
                new ComPortOpt_StopBits()
                {
                    StopBits = "2"
                }
            };

            // Default is one stop bit; the saved integer is compared as text, so 1 selects "1" and
            // 2 selects "2".
            SelectedStopBit = StopBits[0];
            for (int i = 0; i < StopBits.Count; i++)
            {
                if (Properties.Settings.Default.stopBits.ToString() == StopBits[i].StopBits)
                {
                    SelectedStopBit = StopBits[i];
                }
            }

            // Saved addresses outside 1 to 247 fall back to 1, though the setter alone would
            // accept up to 254.
            if (Properties.Settings.Default.modbusAddress >= 1 && Properties.Settings.Default.modbusAddress <= 247)
            {
                ModbusAddr = Properties.Settings.Default.modbusAddress;
            }
            else
            {
                ModbusAddr = 1;
            }
            #endregion
            #region Main toolbar behaviours
            // ButtonIsEnabled always returns true, so a rescan can be requested in any state.
            Button_RefreshComPorts = new RelayCommand(ScanComPorts, ButtonIsEnabled);
            // Connect has no can-execute check of its own; it decides from Probe.Status whether to
            // connect or disconnect.
            Button_Connect = new AsyncRelayCommand(Connect);
            #endregion
            #region Events
            // ModbusCommsTx is how every request, including those from GetModbusFiles, reaches the
            // serial port; ForceDisconnect and CommsViewModelUpdateGUI let other parts of the
            // program drop the link or refresh this toolbar.
            Mediator.Subscribe("ModbusCommsTx", ModbusCommsTx);
            Mediator.Subscribe("ForceDisconnect", ForceDisconnect);
            Mediator.Subscribe("CommsViewModelUpdateGUI", CommsViewModelUpdateGUI);
            #endregion
        }
        #endregion
        #region Methods
        private bool ButtonIsEnabled()
        {
            return true;
        }

        // Retrieve com port names and store into observable collection
        private void ScanComPorts()
        {
            // A fresh collection each scan, so Id restarts at 0 and matches the index used for
            // selection below.
            ComPorts = new ObservableCollection<ComPort>();

            string[] portNames = SerialPort.GetPortNames();

            for (int i = 0; i < portNames.Length; i++)
            {
                ComPorts.Add(new ComPort()
                {
                    Id = i,
                    Number = portNames[i]
                });
                Trace.WriteLine("Add com port " + portNames[i]);

                // If the saved port is not found, SelectedComPort keeps whatever it held before
                // the scan.
                if (portNames[i] == Properties.Settings.Default.comPort)
                {
                    SelectedComPort = ComPorts[i];
                }
            }
        }

        // Try to connect to selected com port
        async private Task Connect()
        {
            // Any state other than CONNECTED starts a connection attempt; only CONNECTED takes the
            // disconnect branch.
            if (Probe.Status != MainProbe.State.CONNECTED)
            {
                // Without a chosen port the method returns before changing state and before the
                // refresh messages at the end are published.
                if (_selected_com_port == null)
                    return;

                // Set before the slow work so IsEnabled turns false and the busy caption shows
                // while the register reads run.
                Probe.Status = MainProbe.State.COMMUNICATING;
                ConnectDisconnect = Resources.Languages.Language.Communicating;
                NotifyPropertyChanged("IsEnabled");

                // Set search parameters
                _probe.ComPort = _selected_com_port.Number;
                // int.Parse on the entry text; the lists hold only numeric strings, so any
                // selectable item parses.
                _probe.BaudRate = int.Parse(_selected_baud_rate.Baud);
                _probe.DataBits = int.Parse(_selected_data_bits);

                // Parity is chosen by comparing the localised label text, the same text the list
                // items hold, and mapped to the System.IO.Ports Parity value.
                if (_selected_parity.Parity == Resources.Languages.Language.Odd)
                    _probe.Parity = Parity.Odd;
                else if (_selected_parity.Parity == Resources.Languages.Language.Even)
                    _probe.Parity = Parity.Even;
                else if (_selected_parity.Parity == Resources.Languages.Language.None)
                    _probe.Parity = Parity.None;
                else
                    throw new Exception("Cannot parse selected comm port parity.");

                _probe.StopBits = _selected_stop_bit.StopBits switch
                {
                    "1" => System.IO.Ports.StopBits.One,
                    "2" => System.IO.Ports.StopBits.Two,
                    _ => throw new Exception("Cannot parse selected comm port stop bits."),
                };
                _probe.ModbusAddr = _selected_modbus_addr;
                bool connected = false;
                // GetModbusFiles blocks on every serial read, so it runs on a thread-pool task and
                // the UI thread stays free during the attempt; its bool result is captured through
                // the lambda.
                await Task.Run(() => connected = GetModbusFiles());
                if (!connected)
                {
                    // A failed attempt leaves the saved settings untouched and restores the
                    // Connect caption.
                    Probe.Status = MainProbe.State.DISCONNECTED;
                    ConnectDisconnect = Resources.Languages.Language.Connect;
                    NotifyPropertyChanged("IsEnabled");
                }
                else
                {
                    Probe.Status = MainProbe.State.CONNECTED;
                    ConnectDisconnect = Resources.Languages.Language.Disconnect;
                    NotifyPropertyChanged("IsEnabled");

                    // Settings are saved only after a successful connect, so the next start
                    // restores a combination that connected.
                    Properties.Settings.Default.comPort = SelectedComPort.Number;
                    // If any parse in this block throws, the assignments after it are skipped, but
                    // Save below still stores what was assigned before, including the port name.
                    try
                    {
                        Properties.Settings.Default.baudRate = int.Parse(SelectedBaudRate.Baud);
                        Properties.Settings.Default.databits = int.Parse(SelectedDataBits);
                        Properties.Settings.Default.parity = SelectedParity.Parity;
                        Properties.Settings.Default.stopBits = int.Parse(SelectedStopBit.StopBits);
                        Properties.Settings.Default.modbusAddress = _selected_modbus_addr;
                    }
                    catch (Exception)
                    {
                        Trace.WriteLine("Failed to parse baud rate to an int.");
                    }
                    Properties.Settings.Default.Save();

                    // Connected becomes visible only here, after all register blocks were read.
                    Connected = Visibility.Visible;
                }
            }
            else
            {
                // Disconnect closes the shared port, hides the device details and calls
                // Probe.Reset; ForceDisconnect performs the same teardown.
                _serialPort.Close();
                Probe.Status = MainProbe.State.DISCONNECTED;
                ConnectDisconnect = Resources.Languages.Language.Connect;
                Connected = Visibility.Hidden;

                Probe.Reset();
            }
            // Both branches end by asking this and five other view models to refresh from the new
            // Probe.Status.
            Mediator.Publish("CommsViewModelUpdateGUI", null);
            Mediator.Publish("HomeViewModelUpdateGUI", null);
            Mediator.Publish("ConfigViewModelUpdateGUI", null);
            Mediator.Publish("ModbusViewModelUpdateGUI", null);
            Mediator.Publish("MeasurementViewModelUpdateGUI", null);
            Mediator.Publish("FirmwareUpdateViewModelUpdateGUI", null);
        }

        private void ForceDisconnect(object a_dictionary)
        {
            // Mediator handler that drops the link from outside the toolbar. When nothing is
            // connected it only logs a "No device connected." error; otherwise it repeats the
            // disconnect branch of Connect. The refresh messages go out in both cases.
            if (Probe.Status == MainProbe.State.DISCONNECTED)
            {
                Dictionary<string, string> dictionary = new()
                {
                    { "Source", "CommsToolbar" },
                    { "Object", "Disconnect" },
                    { "Error", "No device connected." }
                };
                Mediator.Publish("LogError", dictionary);
            }
            else
            {
                _serialPort.Close();
                Probe.Status = MainProbe.State.DISCONNECTED;
                ConnectDisconnect = Resources.Languages.Language.Connect;
                Connected = Visibility.Hidden;

                Probe.Reset();
            }

            Mediator.Publish("CommsViewModelUpdateGUI", null);
            Mediator.Publish("HomeViewModelUpdateGUI", null);
            Mediator.Publish("ConfigViewModelUpdateGUI", null);
            Mediator.Publish("ModbusViewModelUpdateGUI", null);
            Mediator.Publish("MeasurementViewModelUpdateGUI", null);
            Mediator.Publish("FirmwareUpdateViewModelUpdateGUI", null);
        }

        public void ModbusCommsTx(object a_dictionary)
        {
            // Handles one request described by the dictionary: "ControlChar" is required and also
            // decides the reply length the listener waits for, "Register" is optional and checked
            // for the reboot request, and the encoder reads the rest. GetModbusFiles reads
            // Probe.MsgRxd and Probe.ActiveError after publishing, so those two fields are this
            // method's result.
            Dictionary<string, object> dictionary = (Dictionary<string, object>)a_dictionary;
            int packetsToSend = 0;

            // No "ControlChar" key means no request; Status, MsgRxd and ActiveError are left
            // unchanged.
            if (!dictionary.ContainsKey("ControlChar"))
                return;

            Trace.WriteLine($"ModbusCommsTx, {dictionary["ControlChar"]}");

            // Cleared per request so an error seen afterwards belongs to this request.
            Probe.ActiveError = MainProbe.ErrorCodes.NONE;

            // The encoder fills Probe.TxBuff and returns the packet count, which the loop below
            // uses to index TxBuff.
            packetsToSend = _modbus_packet_encoder.BuildModbusMessage(Probe, dictionary);

            // With zero packets nothing is sent, and Status and MsgRxd keep their previous values.
            if (packetsToSend == 0)
                return;

            // A firmware update keeps the UPDATING status throughout, so its progress logging and
            // longer reply wait below stay active; every other request shows COMMUNICATING.
            if (Probe.Status != MainProbe.State.UPDATING)
            {
                Probe.Status = MainProbe.State.COMMUNICATING;
                Mediator.Publish("CommsViewModelUpdateGUI", null);
            }

            // payload may have been fragmented
            for (int i = 0; i < packetsToSend; i++)
            {
                if (Probe.Status == MainProbe.State.UPDATING)
                {
                    Mediator.Publish("UpdateFirmwareUpdateCommsLog", "Sending packet " + (i + 1) + " out of " + packetsToSend);
                }
                // Each packet gets up to txAttempts tries; a try ends the loop early only when its
                // reply parses.
                for (int j = 0; j < Properties.Settings.Default.txAttempts; j++)
                {
                    // The port is opened lazily because the listener and the error paths close it
                    // after an exchange. OpenSerialPort is only called on a closed port, which
                    // matters because SerialPort refuses a PortName change while open.
                    if (!_serialPort.IsOpen)
                    {
                        // A port that cannot be opened ends the whole request at once, with no
                        // further tries.
                        if (!OpenSerialPort())
                        {
                            Mediator.Publish("BackAndForthComms", "Cannot open serial port " + _probe.ComPort);
                            // MsgRxd may still hold an earlier request's reply.
                            Probe.MsgRxd = false;
                            Probe.Status = MainProbe.State.CONNECTED;
                            Mediator.Publish("CommsViewModelUpdateGUI", null);
                            return;
                        }
                    }
                    // A failed write is only reported; the method still listens, so the try
                    // normally ends with no data and the next try writes the packet again.
                    if (!WriteToSerialPort(Probe.TxBuff[i]))
                    {
                        Mediator.Publish("BackAndForthComms", "Cannot write to serial port " + _probe.ComPort);
                    }

                    if (dictionary.ContainsKey("Register"))
                    {
                        // A reboot request gets no reply, so after writing it the port is closed
                        // and the method returns at once. The == compares an object with a
                        // ModbusRegister, which C# resolves as reference equality, so it matches
                        // only when the caller passed the very instance GetModbusRegisterInfo
                        // returns.
                        ModbusRegister reboot = _probe.ModbusMemory.GetModbusRegisterInfo("Reboot_Product");
                        if (dictionary["Register"] == reboot)
                        {
                            _serialPort.Close();
                            Probe.Status = MainProbe.State.CONNECTED;
                            Mediator.Publish("CommsViewModelUpdateGUI", null);
                            return;
                        }
                    }
                    // Cleared before each listen because the listener writes from offset 0 upward
                    // and the parser reads from the start; leftover bytes from an earlier reply
                    // would otherwise be parsed.
                    Array.Clear(Probe.RxBuff, 0, Probe.RxBuff.Length);
                    Probe.MsgRxd = false;

                    int BytesRecvd = 0;

                    // During a firmware update up to 30 listens are made, each lasting at least
                    // 600 ms when nothing arrives, about 18 s in all. The listener closes the port
                    // when it gives up, so it is reopened before the next listen.
                    if (Probe.Status == MainProbe.State.UPDATING)
                    {
                        for (int retry_counter = 0; retry_counter < 30; retry_counter++)
                        {
                            BytesRecvd = ListenToSerialPort((MainProbe.ModbusControlChars)dictionary["ControlChar"]);
                            if (BytesRecvd > 0)
                            {
                                break;
                            }

                            if (!_serialPort.IsOpen)
                            {
                                OpenSerialPort();
                            }
                        }
                    }
                    else
                    {
                        BytesRecvd = ListenToSerialPort((MainProbe.ModbusControlChars)dictionary["ControlChar"]);
                    }

                    // No bytes: the port is closed so the next try starts on a freshly opened
                    // port.
                    if (BytesRecvd == 0)
                    {
                        Mediator.Publish("BackAndForthComms", "No Data Recieved.");
                        _serialPort.Close();
                    }
                    else
                    {
                        // The listener left only the last poll's count in BytesRxd; this stores
                        // the total, which the parser and the hex logs use as the reply length.
                        _probe.BytesRxd = BytesRecvd;
                        // Byte 1 is the Modbus function code, and a device signals an exception
                        // reply by setting its high bit, so a value below 0x80 is a normal reply.
                        // E.g. a reply starting 01 03 is parsed, one starting 01 83 02 is an
                        // exception.
                        if (Probe.RxBuff[1] < 0x80)
                        {
                            try
                            {
                                if (!_modbus_packet_encoder.ParseModbusMessage(Probe, dictionary, _probe.BytesRxd))
                                {
                                    Trace.WriteLine("Rx: " + BitConverter.ToString(new ArraySegment<byte>(_probe.RxBuff, 0, _probe.BytesRxd).ToArray()));
                                    Dictionary<string, string> errorDictionary = new()
                                    {
                                        { "Source", "CommsToolbar" },
                                        { "Object", "Probe" },
                                        { "Error", Probe.ActiveError.ToString() }
                                    };
                                    Mediator.Publish("LogError", errorDictionary);
                                    // A reply that fails to parse skips to the next attempt while
                                    // MsgRxd is still false. If all attempts fail this way, the
                                    // request ends with the parse error.
                                    continue;
                                }
                            }
                            catch (Exception)
                            {
                                Mediator.Publish("BackAndForthComms", "Parse Modbus Message threw a critical error.");
                                // A reply that was not decoded is not counted as received.
                                Probe.ActiveError = MainProbe.ErrorCodes.INVALID_RESPONSE;
                                continue;
                            }

                            // Only a reply that parsed sets MsgRxd, and the break ends the tries
                            // for this packet so the outer loop moves on to the next one.
                            Probe.MsgRxd = true;

                            if (Probe.Status != MainProbe.State.UPDATING)
                            {
                                Mediator.Publish("BackAndForthComms", "Rx: " + BitConverter.ToString(new ArraySegment<byte>(_probe.RxBuff, 0, _probe.BytesRxd).ToArray()));
                            }
                            else
                            {
                                Mediator.Publish("UpdateFirmwareUpdateCommsLog", "Rx: " + BitConverter.ToString(new ArraySegment<byte>(_probe.RxBuff, 0, _probe.BytesRxd).ToArray()));
                            }
                            break;
                        }
                        else
                        {
                            Mediator.Publish("BackAndForthComms", "Rx: " + BitConverter.ToString(new ArraySegment<byte>(_probe.RxBuff, 0, _probe.BytesRxd).ToArray()));

                            // Byte 2 holds the exception code and only its low four bits are used;
                            // e.g. 01 83 02 gives 2 and ILLEGAL_DATA_FLAG, and low bits other than
                            // 1 to 3 leave ActiveError as it was. The try does not count as a
                            // reply, so the packet is resent while tries remain.
                            switch (Probe.RxBuff[2] & 0x0F)
                            {
                                case 0x01:
                                    Probe.ActiveError = MainProbe.ErrorCodes.INVALID_FUNCTION_CODE;
                                    break;
                                case 0x02:
                                    Probe.ActiveError = MainProbe.ErrorCodes.ILLEGAL_DATA_FLAG;
                                    break;
                                case 0x03:
                                    Probe.ActiveError = MainProbe.ErrorCodes.INSUFFICIENT_PERMISSIONS;
                                    break;
                                default:
                                    break;
                            }
                            _serialPort.Close();
                        }
                    }
                }
                // An exception reply or a silent device uses up every attempt and leaves MsgRxd
                // false. The whole payload is then abandoned at this packet, and later packets are
                // never sent. An error already set by a refused or exception reply is kept.
                if (!Probe.MsgRxd)
                {
                    if (Probe.ActiveError == MainProbe.ErrorCodes.NONE)
                        Probe.ActiveError = MainProbe.ErrorCodes.NO_RESPONSE;
                    Probe.Status = MainProbe.State.CONNECTED;
                    Mediator.Publish("CommsViewModelUpdateGUI", null);
                    return;
                }
            }
            // Reached after every packet passed the MsgRxd check.
            Probe.Status = MainProbe.State.CONNECTED;
            Mediator.Publish("CommsViewModelUpdateGUI", null);
        }

        public void CommsViewModelUpdateGUI(object arg)
        {
            // Mediator handler that brings the toolbar in line with Probe.Status. On DISCONNECTED
            // it re-selects the saved options with no defaults, so an option whose saved value
            // matches no entry keeps its current selection; parity is restored before stop bits so
            // the saved stop bit overrides the pairing SelectedParity applies.
            switch (Probe.Status)
            {
                case MainProbe.State.CONNECTED:
                    ConnectDisconnect = Resources.Languages.Language.Disconnect;
                    break;
                case MainProbe.State.DISCONNECTED:
                    ConnectDisconnect = Resources.Languages.Language.Connect;
                    for (int i = 0; i < BaudRates.Count; i++)
                    {
                        if (Properties.Settings.Default.baudRate.ToString() == BaudRates[i].Baud)
                        {
                            SelectedBaudRate = BaudRates[i];
                        }
                    }

                    for (int i = 0; i < DataBits.Count; i++)
                    {
                        if (Properties.Settings.Default.databits.ToString() == DataBits[i])
                        {
                            SelectedDataBits = DataBits[i];
                        }
                    }

                    for (int i = 0; i < Parities.Count; i++)
                    {
                        if (Properties.Settings.Default.parity.ToString() == Parities[i].Parity)
                        {
                            SelectedParity = Parities[i];
                        }
                    }

                    for (int i = 0; i < StopBits.Count; i++)
                    {
                        if (Properties.Settings.Default.stopBits.ToString() == StopBits[i].StopBits)
                        {
                            SelectedStopBit = StopBits[i];
                        }
                    }

                    if (Properties.Settings.Default.modbusAddress >= 1 &&
                        Properties.Settings.Default.modbusAddress <= 247)
                    {
                        ModbusAddr = Properties.Settings.Default.modbusAddress;
                    }
                    else
                    {
                        ModbusAddr = 1;
                    }

                    break;
                case MainProbe.State.COMMUNICATING:
                    ConnectDisconnect = Resources.Languages.Language.Communicating;
                    break;
                case MainProbe.State.UPDATING:
                    ConnectDisconnect = "Updating";
                    break;
                default:
                    break;
            }
            // IsEnabled is computed from Probe.Status, so it is raised on every refresh whatever
            // the state.
            NotifyPropertyChanged("IsEnabled");

            // The identity fields are refreshed only while connected; in other states they keep
            // their last values.
            if (Probe.Status == MainProbe.State.CONNECTED)
            {
                ProductType = Probe.ModbusMemory.GetModbusRegisterValue("Product_Type");
                switch (Probe.Access)
                {
                    case AccessLevels.USER:
                        AccessLevel = Resources.Languages.Language.ReadOnly;
                        break;
                    case AccessLevels.ENGINEER:
                        AccessLevel = Resources.Languages.Language.Basic;
                        break;
                    case AccessLevels.ADMIN:
                        AccessLevel = Resources.Languages.Language.Advanced;
                        break;
                    case AccessLevels.SERVICE:
                        AccessLevel = Resources.Languages.Language.Service;
                        break;
                    case AccessLevels.PRODUCTION:
                        AccessLevel = Resources.Languages.Language.Production;
                        break;
                    default:
                        AccessLevel = "Unknown";
                        break;
                }
                SerialNumber = Probe.ModbusMemory.GetModbusRegisterValue("Serial_Number");
                DeviceName = Probe.ModbusMemory.GetModbusRegisterValue("Device_Name");
                FirmwareVersion = Probe.ModbusMemory.GetModbusRegisterValue("Firmware_Version");

                // The guard covers a null name from the register store; TrimEnd removes trailing
                // whitespace.
                if (DeviceName != null)
                    DeviceName = DeviceName.TrimEnd();
            }
        }

        private bool GetModbusFiles()
        {
            // Used by Connect as the connection test: ten fixed blocks are read in list order,
            // each pair passed as "Offset" and "Len" in a READ_HOLDING_REGISTERS request. The
            // first block without a parsed reply logs Probe.ActiveError and stops the rest.
            int[][] verificationAddressList = new int[][]
                {
                    new int[2] { 40034, 22 },   // Device_Name and Firmware_Version
                    new int[2] { 40714, 20 },   // Header info and ENV
                    new int[2] { 40732, 2 },    // ADC_Stat_1
                    new int[2] { 40990, 34 },   // AI_Range_List
                    new int[2] { 41136, 10 },   // Starting from Com_timeout
                    new int[2] { 41156, 4 },    // Available_Pipe_Lengths
                    new int[2] { 41334, 2 },    // ALM_DB_SAMP_type
                    new int[2] { 41338, 4 },    // Starting from ALM_DB_AI_0
                    new int[2] { 41344, 2 },    // Output_Mode
                    new int[2] { 41352, 6 }     // Serial_Number, Manufacturing_Year etc
                };

            foreach (int[] verificationAddress in verificationAddressList)
            {
                Dictionary<string, object> dictionary = new()
                {
                    { "ControlChar", MainProbe.ModbusControlChars.READ_HOLDING_REGISTERS },
                    { "Offset", verificationAddress[0] },
                    { "Len", verificationAddress[1] }
                };

                Mediator.Publish("ModbusCommsTx", dictionary);

                // This check is meaningful only if the ModbusCommsTx handler has finished by the
                // time Publish returns, since MsgRxd is read straight after.
                if (!Probe.MsgRxd)
                {
                    Dictionary<string, string> errorDictionary = new()
                    {
                        { "Source", "CommsToolbar" },
                        { "Object", "Probe" },
                        { "Error", Probe.ActiveError.ToString() }
                    };
                    Mediator.Publish("LogError", errorDictionary);
                    return false;
                }
            }
            return true;
        }

        private bool OpenSerialPort()
        {
            try
            {
                // Applies the probe's settings to the shared port and opens it; any failure, such
                // as a missing or busy port, becomes a logged error and false.
                _serialPort.PortName = _probe.ComPort;
                _serialPort.BaudRate = _probe.BaudRate;
                _serialPort.Parity = _probe.Parity;
                _serialPort.StopBits = _probe.StopBits;
                // Write blocks for at most ten seconds before throwing, which WriteToSerialPort
                // turns into a logged false.
                _serialPort.WriteTimeout = 10000;
                _serialPort.ReadTimeout = 10000;
                _serialPort.WriteBufferSize = 4200; // found how firmware is supporting
                _serialPort.DataBits = _probe.DataBits;
                _serialPort.Open();
            }
            catch (Exception ex)
            {
                Dictionary<string, string> dictionary = new()
                {
                        { "Source", "CommsToolbar" },
                        { "Object", "SerialPort" },
                        { "Error", ex.Message }
                };
                Mediator.Publish("LogError", dictionary);
                return false;
            }
            return true;
        }

        private bool WriteToSerialPort(byte[] a_tx_buff)
        {
            try
            {
                // Writes the whole packet and logs its bytes as dash-separated hex, e.g.
                // 01-03-00-0A, to the firmware update log during an update and to the comms log
                // otherwise. Any exception, such as a write timeout or a closed port, is logged
                // and returns false.
                _serialPort.Write(a_tx_buff, 0, a_tx_buff.Length);

                if (Probe.Status != MainProbe.State.UPDATING)
                {
                    Mediator.Publish("BackAndForthComms", "Tx: " + BitConverter.ToString(a_tx_buff));
                }
                else
                {
                    Mediator.Publish("UpdateFirmwareUpdateCommsLog", "Tx: " + BitConverter.ToString(a_tx_buff));
                }
            }
            catch (Exception ex)
            {
                Dictionary<string, string> dictionary = new()
                {
                        { "Source", "CommsToolbar" },
                        { "Object", "SerialPort" },
                        { "Error", ex.Message }
                };
                Mediator.Publish("LogError", dictionary);

                return false; // Generic Error
            }
            return true;
        }

        private int ReadFromSerialPort(byte[] a_rx_buffer, int a_rx_buff_index)
        {
            int bytesRead = 0;

            // Reads only what already waits in the driver and never waits for more: with nothing
            // pending it returns 0 at once. Bytes go into a_rx_buffer from a_rx_buff_index, so
            // repeated calls append.
            int bytesToRead = _serialPort.BytesToRead;
            if (bytesToRead == 0)
                return bytesToRead;

            // A 25 ms limit on the read, passed as the cancellation token.
            using (var cts = new CancellationTokenSource(new TimeSpan(0, 0, 0, 0, 25)))
            {
                try
                {
                    var task = _serialPort.BaseStream.ReadAsync(a_rx_buffer, a_rx_buff_index, bytesToRead, cts.Token);
                    task.Wait();
                    // The read may return fewer bytes than BytesToRead reported.
                    bytesRead = task.Result;
                }
                catch (Exception ex)
                {
                    // A failed or cancelled read surfaces from Wait as an exception, is logged and
                    // returns 0, which the listener treats as a quiet poll.
                    Dictionary<string, string> dictionary = new()
                {
                        { "Source", "CommsToolbar" },
                        { "Object", "SerialPort" },
                        { "Error", ex.Message }
                };
                    Mediator.Publish("LogError", dictionary);
                    return 0;
                }
            }
            return bytesRead;
        }

        private int ListenToSerialPort(MainProbe.ModbusControlChars a_ctrl_char)
        {
            // The stop length for all but firmware writes; it is large enough that those listens
            // end through the idle check instead.
            int MaxNbBytes = 100000;
            int BytesRecvd = 0;
            int passCount = 0;

            // Read the data from the serial buffer
            do
            {
                // Polls every 100 ms and returns the total received. It stops when the port is
                // found closed (returning 0 even if bytes arrived earlier), when a poll after the
                // fifth brings nothing (closing the port and returning the total), or when the
                // total reaches MaxNbBytes. E.g. a reply arriving whole in the first 100 ms is
                // read on pass 1, passes 2 to 5 read nothing but continue, and pass 6 ends the
                // loop, so a normal exchange takes at least 600 ms and leaves the port closed.
                Thread.Sleep(100); // How long this goes on for depends on the write buffer size and baud rate
                passCount++;

                if (!_serialPort.IsOpen)
                {
                    Dictionary<string, string> dictionary = new()
                        {
                                { "Source", "CommsToolbar" },
                                { "Object", "Serial Port" },
                                { "Error", "Port timed out and closed." }
                        };
                    Mediator.Publish("LogError", dictionary);
                    return 0; // Probe Timed Out
                }
                else
                {
                    // BytesRxd holds only this poll's count; the running total is BytesRecvd,
                    // which also sets where the next poll writes.
                    Probe.BytesRxd = ReadFromSerialPort(Probe.RxBuff, BytesRecvd);
                    BytesRecvd += Probe.BytesRxd;
                }
                if (_serialPort == null)
                {
                    return 0; // We were trying to read when suddenly disconnected
                }
                else
                {
                    // The idle check counts only after five passes, so a device gets at least 600
                    // ms before silence ends the listen, and any later quiet poll ends it even
                    // mid-reply.
                    if (_probe.BytesRxd == 0 && passCount > 5)
                    {
                        // Something isn't working
                        _serialPort.Close();
                        break; // Could be power cycling
                    }
                }

                //Depending on Control Char type, expected length changes
                if (a_ctrl_char == MainProbe.ModbusControlChars.WRITE_FIRMWARE)
                {
                    // A firmware write reply is expected to be 7 bytes, so the loop ends as soon
                    // as 7 or more have arrived, often after one pass and with the port still
                    // open. The limit is set at the end of the first pass, before the loop
                    // condition is first tested.
                    MaxNbBytes = 7;
                }
            } while (BytesRecvd < MaxNbBytes);

            return BytesRecvd;
        }
        #endregion
    }
}
