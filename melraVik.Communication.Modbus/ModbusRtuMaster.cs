/*
 * A Modbus master that reaches slaves either over a serial line in RTU framing or over one TCP
 * connection, the choice fixed by which constructor is used. The serial constructor only stores
 * line settings: every read or write then opens a new SerialPort, wraps it in an NModbus adapter,
 * builds an RTU master, sends one request and closes the port when its using block ends. The TCP
 * constructor connects at once and keeps a single NModbus master in _Master, which every later
 * call reuses while IsNetwork is true. All calls on one instance are serialized on _modbusLock.
 * The generic Read<T>, ReadInput<T> and Write<T> map .NET numeric types onto one, two or four
 * 16-bit registers through BitConverter and address the slave given by the SlaveAddress property.
 */
using NModbus;
using NModbus.Serial;
using System;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;

namespace melraVik.Communication.Modbus
{
    /// <summary>
    /// 创建主站
    /// </summary>
    public class ModbusRtuMaster : IModbusMaster, IDisposable
    {
        /// <summary>
        /// 串口名
        /// </summary>
        public string PortName { get; set; } = "COM1";
        /// <summary>
        /// 波特率
        /// </summary>
        public int BaudRate { get; set; } = 9600;
        /// <summary>
        /// 从站地址
        /// </summary>
        public byte SlaveAddress { get; set; } = 1;
        /// <summary>
        /// 发送超时
        /// </summary>
        public int WriteTimeout { get; set; } = 500;
        /// <summary>
        /// 接收超时
        /// </summary>
        public int ReadTimeout { get; set; } = 500;

        /// <summary>
        /// Serial mode: nothing is opened here. The values are only stored and are read again by
        /// each request when it opens the port. Changing PortName, BaudRate or the other line
        /// settings later therefore takes effect on the next call.
        /// </summary>
        public ModbusRtuMaster(string portName = "COM1", int baudRate = 9600, Parity parity = Parity.None, int dataBits = 8, StopBits stopBits = StopBits.One)
        {
            this.PortName = portName;
            this.BaudRate = baudRate;
            this.Parity = parity;
            this.DataBits = dataBits;
            this.StopBits = stopBits;
        }
        /// <summary>
        /// TCP使用
        /// </summary>
        /// <param name="ip">IP地址</param>
        /// <param name="port">端口</param>
        public ModbusRtuMaster(string ip, string port)
        {
            // Ip and Prot keep the values passed in for callers to read. Only the parameters are
            // used to connect, so setting these properties later does not reconnect.
            this.Ip = ip;
            this.Prot = port;
            // int.Parse throws FormatException when port is not a number. This TcpClient
            // constructor connects synchronously, so an unreachable host makes construction itself
            // throw instead of the first request.
            _tcpClient = new TcpClient(ip, int.Parse(port));

            ModbusFactory tcpFactory = new ModbusFactory();

            // CreateMaster on a TcpClient gives a Modbus TCP master. It lives as long as the
            // connection and is shared by every method, unlike the per-call masters of serial
            // mode.
            _Master = tcpFactory.CreateMaster(_tcpClient);
            // These TCP timeouts are in milliseconds and are separate from the ReadTimeout and
            // WriteTimeout properties, which only reach the serial adapters.
            _Master.Transport.ReadTimeout = 2000;
            _Master.Transport.WriteTimeout = 2000;
            // NModbus repeats a failed request up to this many times before the exception reaches
            // the caller, so an unresponsive slave can block a call for much longer than the 2000
            // ms timeout.
            _Master.Transport.Retries = 10;
            // Set only here. Every request method tests this flag to skip serial setup and use
            // _Master.
            this.IsNetwork = true;

        }
        /// <summary>
        /// Assigned only by the TCP constructor, so it stays null for a serial-mode instance.
        /// </summary>
        TcpClient _tcpClient;
        /// <summary>
        /// 关闭TCP连接
        /// </summary>
        public void CloseTcp()
        {
            // The null check lets CloseTcp and Dispose run on a serial-mode instance, which has no
            // connection to close.
            if (_tcpClient != null)
                _tcpClient.Close();

            // Once cleared, a network-mode instance has no master left. Nothing in this class
            // creates a new one, so the object is not meant for further requests after this.
            _Master = null;
        }

        /// <summary>
        /// Stored copy of the host passed to the TCP constructor; not used to connect.
        /// </summary>
        public string Ip { get; set; }
        public string Prot { get; set; }

        /// <summary>
        /// Parity, DataBits and StopBits are copied onto a fresh SerialPort at the start of every
        /// serial request. A TCP-mode instance leaves them at their defaults, since its branch
        /// never reads them.
        /// </summary>
        public Parity Parity { get; set; }
        public int DataBits { get; set; }
        public StopBits StopBits { get; set; }
        /// <summary>
        /// Public field, false unless the TCP constructor ran. It decides, per call, whether a
        /// serial port is opened or _Master is used.
        /// </summary>
        public bool IsNetwork = false;

        /// <summary>
        /// Holds the TCP master only. Serial requests build their own local master and never touch
        /// this field.
        /// </summary>
        protected NModbus.IModbusMaster _Master;


        /// <summary>
        /// 测试连接
        /// </summary>
        /// <param name="slaveAddress"></param>
        /// <param name="registerAddress"></param>
        /// <returns></returns>
        public bool Test(byte slaveAddress, ushort registerAddress)
        {
            // Returns the coil's state, not whether the link works: false can mean a reachable
            // slave with the coil off. A failed connection shows up as an exception from ReadCoil.
            return this.ReadCoil(slaveAddress, registerAddress);
        }

        /// <summary>
        /// One lock per instance. Two instances pointed at the same serial port or TCP slave do not
        /// block each other.
        /// </summary>
        private object _modbusLock = new object();
        /// <summary>
        /// 读线圈
        /// </summary>
        /// <param name="slaveAddress">从站地址</param>
        /// <param name="registerAddress">地址</param>
        /// <returns></returns>
        public bool ReadCoil(byte slaveAddress, ushort registerAddress)
        {
            // The lock is taken before the port is created. The port is disposed, and so closed,
            // when the using block ends, which is still inside the lock. In network mode a
            // SerialPort object is still created here but never opened, so PortName has no effect
            // there.
            lock (this._modbusLock)
            using (var Masterserialport = new SerialPort(this.PortName))
            {
                // Local master for this one request. In serial mode it is discarded together with
                // the port when the call returns.
                NModbus.IModbusMaster Master;
                if (!this.IsNetwork)
                {
                    Masterserialport.BaudRate = this.BaudRate;
                    Masterserialport.DataBits = this.DataBits;
                    Masterserialport.Parity = this.Parity;
                    Masterserialport.StopBits = this.StopBits;
                    // Open fails if another program holds the port, because the port is opened
                    // anew for every request. The lock taken above keeps this instance's other
                    // calls out until the port is closed again. Line settings are applied before
                    // opening so the port opens with them.
                    Masterserialport.Open();
                    // The adapter gives NModbus access to the opened port. Its timeouts, 500 ms by
                    // default, are the limits one request waits to write the frame and to receive
                    // the reply.
                    var adapter = new SerialPortAdapter(Masterserialport);
                    adapter.ReadTimeout = this.ReadTimeout;
                    adapter.WriteTimeout = this.WriteTimeout;
                    var factory = new ModbusFactory();
                    // A new factory and RTU master are built on every serial call, so no framing
                    // state carries over from one request to the next.
                    Master = factory.CreateRtuMaster(adapter);
                }
                else
                {
                    Master = _Master;
                }

                // In network mode every call goes through the single _Master and its one TCP
                // connection, so the lock taken above keeps requests on that connection one at a
                // time.
                bool[] values = Master.ReadCoils(slaveAddress, registerAddress, 1);
                // Any result other than exactly one value becomes an exception. The caller gets
                // either a real coil state or a throw, never a default false.
                if (values != null && values.Length == 1)
                    return values[0];
                else
                    throw new Exception("数据异常");
            }
        }

        /// <summary>
        /// 读线圈
        /// </summary>
        /// <param name="slaveAddress">从站地址</param>
        /// <param name="registerAddress">地址</param>
        /// <param name="count">数量</param>
        /// <returns></returns>
        public bool[] ReadCoils(byte slaveAddress, ushort registerAddress, ushort count)
        {
            // Same per-request setup as ReadCoil. The only difference is that the caller chooses
            // count.
            lock (this._modbusLock)
            using (var Masterserialport = new SerialPort(this.PortName))
            {
                NModbus.IModbusMaster Master;
                if (!this.IsNetwork)
                {
                    Masterserialport.BaudRate = this.BaudRate;
                    Masterserialport.DataBits = this.DataBits;
                    Masterserialport.Parity = this.Parity;
                    Masterserialport.StopBits = this.StopBits;
                    Masterserialport.Open();
                    var adapter = new SerialPortAdapter(Masterserialport);

                    adapter.ReadTimeout = this.ReadTimeout;
                    adapter.WriteTimeout = this.WriteTimeout;

                    var factory = new ModbusFactory();
                    Master = factory.CreateRtuMaster(adapter);
                }
                else
                {
                    Master = _Master;

                }
                // count is passed on without a check here, so which range is accepted is up to
                // NModbus and the slave. The returned array comes straight from the library.
                return Master.ReadCoils(slaveAddress, registerAddress, count);
            }
        }


        /// <summary>
        /// 写线圈
        /// </summary>
        /// <param name="slaveAddress">从站地址</param>
        /// <param name="registerAddress">地址</param>
        /// <param name="value">值</param> 
        public void WriteCoil(byte slaveAddress, ushort registerAddress, bool value)
        {
            lock (this._modbusLock)
            using (var Masterserialport = new SerialPort(this.PortName))
            {
                NModbus.IModbusMaster Master;
                if (!this.IsNetwork)
                {
                    Masterserialport.BaudRate = this.BaudRate;
                    Masterserialport.DataBits = this.DataBits;
                    Masterserialport.Parity = this.Parity;
                    Masterserialport.StopBits = this.StopBits;
                    Masterserialport.Open();
                    var adapter = new SerialPortAdapter(Masterserialport);

                    adapter.ReadTimeout = this.ReadTimeout;
                    adapter.WriteTimeout = this.WriteTimeout;

                    var factory = new ModbusFactory();
                    Master = factory.CreateRtuMaster(adapter);
                }
                else
                {
                    Master = _Master;
                }
                // Sends a single-coil write. Nothing is returned, and a failed write surfaces only
                // as an exception from NModbus.
                Master.WriteSingleCoil(slaveAddress, registerAddress, value);
            }
        }

        /// <summary>
        /// 写线圈
        /// </summary>
        /// <param name="slaveAddress">从站地址</param>
        /// <param name="registerAddress">地址</param>
        /// <param name="data">值</param> 
        public void WriteCoils(byte slaveAddress, ushort registerAddress, bool[] data)
        {
            lock (this._modbusLock)
            using (var Masterserialport = new SerialPort(this.PortName))
            {
                NModbus.IModbusMaster Master;
                if (!this.IsNetwork)
                {
                    Masterserialport.BaudRate = this.BaudRate;
                    Masterserialport.DataBits = this.DataBits;
                    Masterserialport.Parity = this.Parity;
                    Masterserialport.StopBits = this.StopBits;
                    Masterserialport.Open();
                    var adapter = new SerialPortAdapter(Masterserialport);
                    adapter.ReadTimeout = this.ReadTimeout;
                    adapter.WriteTimeout = this.WriteTimeout;
                    var factory = new ModbusFactory();
                    Master = factory.CreateRtuMaster(adapter);
                }
                else
                {
                    Master = _Master;
                }
                // The length of data sets how many coils are written, starting at registerAddress.
                Master.WriteMultipleCoils(slaveAddress, registerAddress, data);
            }
        }

        /// <summary>
        /// 读保持寄存器
        /// </summary>
        /// <param name="slaveAddress">从站地址</param>
        /// <param name="registerAddress">地址</param> 
        /// <returns></returns>
        public ushort ReadHoldingRegister(byte slaveAddress, ushort registerAddress)
        {
            // The single-register read follows the same lock, open and dispose order as the coil
            // methods.
            lock (this._modbusLock)
            using (var Masterserialport = new SerialPort(this.PortName))
            {
                NModbus.IModbusMaster Master;
                if (!this.IsNetwork)
                {
                    Masterserialport.BaudRate = this.BaudRate;
                    Masterserialport.DataBits = this.DataBits;
                    Masterserialport.Parity = this.Parity;
                    Masterserialport.StopBits = this.StopBits;
                    Masterserialport.Open();
                    var adapter = new SerialPortAdapter(Masterserialport);
                    adapter.ReadTimeout = this.ReadTimeout;
                    adapter.WriteTimeout = this.WriteTimeout;
                    var factory = new ModbusFactory();
                    Master = factory.CreateRtuMaster(adapter);
                }
                else
                {
                    Master = _Master;

                }
                // Reads exactly one holding register and, like ReadCoil, throws unless exactly one
                // value comes back.
                ushort[] values = Master.ReadHoldingRegisters(slaveAddress, registerAddress, 1);
                if (values != null && values.Length == 1)
                    return values[0];
                else
                    throw new Exception("数据异常");
            }
        }

        /// <summary>
        /// 读保持寄存器
        /// </summary>
        /// <param name="slaveAddress">从站地址</param>
        /// <param name="registerAddress">地址</param>
        /// <param name="count">数量</param>
        /// <returns></returns>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort registerAddress, ushort count)
        {
            // Read<T> uses this method for every numeric type, asking for one, two or four
            // registers depending on the size of T.
            lock (this._modbusLock)
            using (var Masterserialport = new SerialPort(this.PortName))
            {
                NModbus.IModbusMaster Master;
                if (!this.IsNetwork)
                {
                    Masterserialport.BaudRate = this.BaudRate;
                    Masterserialport.DataBits = this.DataBits;
                    Masterserialport.Parity = this.Parity;
                    Masterserialport.StopBits = this.StopBits;
                    Masterserialport.Open();
                    var adapter = new SerialPortAdapter(Masterserialport);

                    adapter.ReadTimeout = this.ReadTimeout;
                    adapter.WriteTimeout = this.WriteTimeout;

                    var factory = new ModbusFactory();
                    Master = factory.CreateRtuMaster(adapter);
                }
                else
                {
                    Master = _Master;
                }
                // The values are returned as raw 16-bit words in the order the slave sent them,
                // and no byte swapping is done here.
                return Master.ReadHoldingRegisters(slaveAddress, registerAddress, count);
            }
        }

        /// <summary>
        /// 写保持寄存器
        /// </summary>
        /// <param name="slaveAddress">从站地址</param>
        /// <param name="registerAddress">地址</param>
        /// <param name="value">值</param> 
        public void WriteHoldingRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            lock (this._modbusLock)
            using (var Masterserialport = new SerialPort(this.PortName))
            {
                NModbus.IModbusMaster Master;
                if (!this.IsNetwork)
                {
                    Masterserialport.BaudRate = this.BaudRate;
                    Masterserialport.DataBits = this.DataBits;
                    Masterserialport.Parity = this.Parity;
                    Masterserialport.StopBits = this.StopBits;
                    Masterserialport.Open();
                    var adapter = new SerialPortAdapter(Masterserialport);
                    adapter.ReadTimeout = this.ReadTimeout;
                    adapter.WriteTimeout = this.WriteTimeout;
                    var factory = new ModbusFactory();
                    Master = factory.CreateRtuMaster(adapter);
                }
                else
                {
                    Master = _Master;
                }

                // Uses the single-register write. Write<T> does not call this; even its
                // one-register types go through WriteHoldingRegisters.
                Master.WriteSingleRegister(slaveAddress, registerAddress, value);
            }
        }

        /// <summary>
        /// 写保持寄存器
        /// </summary>
        /// <param name="slaveAddress">从站地址</param>
        /// <param name="registerAddress">地址</param>
        /// <param name="data">值</param> 
        public void WriteHoldingRegisters(byte slaveAddress, ushort registerAddress, ushort[] data)
        {
            lock (this._modbusLock)
            using (var Masterserialport = new SerialPort(this.PortName))
            {
                NModbus.IModbusMaster Master;
                if (!this.IsNetwork)
                {
                    Masterserialport.BaudRate = this.BaudRate;
                    Masterserialport.DataBits = this.DataBits;
                    Masterserialport.Parity = this.Parity;
                    Masterserialport.StopBits = this.StopBits;
                    Masterserialport.Open();
                    var adapter = new SerialPortAdapter(Masterserialport);
                    adapter.ReadTimeout = this.ReadTimeout;
                    adapter.WriteTimeout = this.WriteTimeout;
                    var factory = new ModbusFactory();
                    Master = factory.CreateRtuMaster(adapter);
                }
                else
                {
                    Master = _Master;
                }
                // Every register is written in one multi-register request starting at
                // registerAddress, so a two-word value lands at registerAddress and
                // registerAddress + 1.
                Master.WriteMultipleRegisters(slaveAddress, registerAddress, data);
            }
        }


        /// <summary>
        /// 读输入寄存器
        /// </summary>
        /// <param name="slaveAddress">从站地址</param>
        /// <param name="registerAddress">地址</param> 
        /// <returns></returns>
        public ushort ReadInputRegister(byte slaveAddress, ushort registerAddress)
        {
            // Input registers are read-only on the slave, so this method and ReadInputRegisters
            // have no write counterpart.
            lock (this._modbusLock)
            using (var Masterserialport = new SerialPort(this.PortName))
            {
                NModbus.IModbusMaster Master;
                if (!this.IsNetwork)
                {
                    Masterserialport.BaudRate = this.BaudRate;
                    Masterserialport.DataBits = this.DataBits;
                    Masterserialport.Parity = this.Parity;
                    Masterserialport.StopBits = this.StopBits;
                    Masterserialport.Open();
                    var adapter = new SerialPortAdapter(Masterserialport);

                    adapter.ReadTimeout = this.ReadTimeout;
                    adapter.WriteTimeout = this.WriteTimeout;

                    var factory = new ModbusFactory();
                    Master = factory.CreateRtuMaster(adapter);
                }
                else
                {
                    Master = _Master;

                }
                // Asks the slave for a single input register and throws unless exactly one value
                // is returned.
                ushort[] values = Master.ReadInputRegisters(slaveAddress, registerAddress, 1);
                if (values != null && values.Length == 1)
                    return values[0];
                else
                    throw new Exception("数据异常");
            }
        }

        /// <summary>
        /// 读输入寄存器
        /// </summary>  
        /// <param name="slaveAddress">从站地址</param>
        /// <param name="registerAddress">地址</param>
        /// <param name="count">数量</param>
        /// <returns></returns>
        public ushort[] ReadInputRegisters(byte slaveAddress, ushort registerAddress, ushort count)
        {
            // Used by ReadInput<T>, with the count chosen by the size of T.
            lock (this._modbusLock)
            using (var Masterserialport = new SerialPort(this.PortName))
            {
                NModbus.IModbusMaster Master;
                if (!this.IsNetwork)
                {
                    Masterserialport.BaudRate = this.BaudRate;
                    Masterserialport.DataBits = this.DataBits;
                    Masterserialport.Parity = this.Parity;
                    Masterserialport.StopBits = this.StopBits;
                    Masterserialport.Open();
                    var adapter = new SerialPortAdapter(Masterserialport);

                    adapter.ReadTimeout = this.ReadTimeout;
                    adapter.WriteTimeout = this.WriteTimeout;

                    var factory = new ModbusFactory();
                    Master = factory.CreateRtuMaster(adapter);
                }
                else
                {
                    Master = _Master;
                }

                // The words come back unchanged, in the order the slave sent them, and are
                // returned without any check.
                return Master.ReadInputRegisters(slaveAddress, registerAddress, count);
            }
        }


        /// <summary>
        /// 读离散寄存器
        /// </summary>
        /// <param name="slaveAddress">从站地址</param>
        /// <param name="registerAddress">地址</param> 
        /// <returns></returns>
        public bool ReadDiscreteRegister(byte slaveAddress, ushort registerAddress)
        {
            // Despite the name, this reads a discrete input, the read-only bit table, through
            // NModbus ReadInputs.
            lock (this._modbusLock)
            using (var Masterserialport = new SerialPort(this.PortName))
            {
                NModbus.IModbusMaster Master;
                if (!this.IsNetwork)
                {
                    Masterserialport.BaudRate = this.BaudRate;
                    Masterserialport.DataBits = this.DataBits;
                    Masterserialport.Parity = this.Parity;
                    Masterserialport.StopBits = this.StopBits;
                    Masterserialport.Open();
                    var adapter = new SerialPortAdapter(Masterserialport);

                    adapter.ReadTimeout = this.ReadTimeout;
                    adapter.WriteTimeout = this.WriteTimeout;

                    var factory = new ModbusFactory();
                    Master = factory.CreateRtuMaster(adapter);
                }
                else
                {
                    Master = _Master;

                }
                // As with ReadCoil, a result that is not exactly one bit turns into an exception.
                bool[] values = Master.ReadInputs(slaveAddress, registerAddress, 1);
                if (values != null && values.Length == 1)
                    return values[0];
                else
                    throw new Exception("数据异常");
            }
        }

        /// <summary>
        /// 读离散寄存器
        /// </summary>
        /// <param name="slaveAddress">从站地址</param>
        /// <param name="registerAddress">地址</param>
        /// <param name="count">数量</param>
        /// <returns></returns>
        public bool[] ReadDiscreteRegisters(byte slaveAddress, ushort registerAddress, ushort count)
        {
            // Used by ReadInput<bool> only indirectly, through the single-bit
            // ReadDiscreteRegister.
            lock (this._modbusLock)
            using (var Masterserialport = new SerialPort(this.PortName))
            {
                NModbus.IModbusMaster Master;
                if (!this.IsNetwork)
                {
                    Masterserialport.BaudRate = this.BaudRate;
                    Masterserialport.DataBits = this.DataBits;
                    Masterserialport.Parity = this.Parity;
                    Masterserialport.StopBits = this.StopBits;
                    Masterserialport.Open();
                    var adapter = new SerialPortAdapter(Masterserialport);

                    adapter.ReadTimeout = this.ReadTimeout;
                    adapter.WriteTimeout = this.WriteTimeout;

                    var factory = new ModbusFactory();
                    Master = factory.CreateRtuMaster(adapter);
                }
                else
                {
                    Master = _Master;
                }

                // Returns the discrete input states from registerAddress onward, as the library
                // delivers them.
                return Master.ReadInputs(slaveAddress, registerAddress, count);
            }
        }

        /// <summary>
        /// Pairs consecutive bytes into 16-bit words with BitConverter, which uses the machine's
        /// byte order. On a little-endian machine, bytes 0x34, 0x12 become the word 0x1234.
        /// </summary>
        private ushort[] BytesArrayToUshortArray(byte[] bytesArray)
        {
            // Write<T> only passes arrays of 2, 4 or 8 bytes, so from there this even branch is
            // always the one taken.
            if (bytesArray.Length % 2 == 0)
            {
                ushort[] value = new ushort[bytesArray.Length / 2];
                // Each pass reads bytes i*2 and i*2+1. For an int 0x12345678 on a little-endian
                // machine, GetBytes gives 78 56 34 12 and this yields the words 0x5678 and 0x1234,
                // lowest word first.
                for (var i = 0; i < bytesArray.Length / 2; i++)
                {
                    value[i] = BitConverter.ToUInt16(bytesArray, i * 2);
                }
                return value;
            }
            else
            {
                // An odd length is padded by one zero byte so the last byte still gets a word. For
                // example, 3 bytes become 4, which gives 2 words, the second with a zero high byte
                // on little-endian.
                byte[] valueTemp = new byte[bytesArray.Length + 1];
                for (var i = 0; i < bytesArray.Length; i++)
                {
                    valueTemp[i] = bytesArray[i];
                }
                ushort[] value = new ushort[valueTemp.Length / 2];
                for (var i = 0; i < valueTemp.Length / 2; i++)
                {
                    value[i] = BitConverter.ToUInt16(valueTemp, i * 2);
                }
                return value;
            }
        }

        /// <summary>
        /// The inverse of BytesArrayToUshortArray: each word is split back into its two bytes in
        /// the machine's order. Read&lt;T&gt; and ReadInput&lt;T&gt; rely on this to rebuild
        /// values.
        /// </summary>
        private byte[] UshortArrayToBytesArray(ushort[] ushortArray)
        {
            byte[] value = new byte[ushortArray.Length * 2];
            for (var i = 0; i < ushortArray.Length; i++)
            {
                // For the words 0x5678 and 0x1234 on little-endian this produces 78 56 34 12,
                // which ToInt32 reads back as 0x12345678. A value written by Write<int> therefore
                // reads back unchanged through Read<int>.
                byte[] tem = BitConverter.GetBytes(ushortArray[i]);
                value[i * 2] = tem[0];
                value[i * 2 + 1] = tem[1];
            }
            return value;
        }

        /// <summary>
        /// 通用写数据
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="registerAddress">地址</param>
        /// <param name="value">值</param>
        public bool Write<T>(ushort registerAddress, object value)
        {
            // T alone chooses the encoding. value is converted with Convert, which throws on a
            // value that does not fit, for example 70000 as short. It always returns true, so
            // failures reach the caller as exceptions.
            if (typeof(T) == typeof(bool))
            {
                // bool goes to a single coil, not to a register, and no byte conversion is
                // involved.
                this.WriteCoil(SlaveAddress, registerAddress, Convert.ToBoolean(value));
            }
            else if (typeof(T) == typeof(short))
            {

                // A short gives 2 bytes and so one register. It is still sent as a multi-register
                // write with one word.
                byte[] data = BitConverter.GetBytes(Convert.ToInt16(value));
                this.WriteHoldingRegisters(SlaveAddress, registerAddress, BytesArrayToUshortArray(data));
            }
            else if (typeof(T) == typeof(ushort))
            {
                byte[] data = BitConverter.GetBytes(Convert.ToUInt16(value));
                this.WriteHoldingRegisters(SlaveAddress, registerAddress, BytesArrayToUshortArray(data));
            }
            else if (typeof(T) == typeof(int))
            {
                // An int gives 4 bytes, so two registers starting at registerAddress, low word
                // first on a little-endian machine.
                byte[] data = BitConverter.GetBytes(Convert.ToInt32(value));
                this.WriteHoldingRegisters(SlaveAddress, registerAddress, BytesArrayToUshortArray(data));
            }
            else if (typeof(T) == typeof(uint))
            {
                byte[] data = BitConverter.GetBytes(Convert.ToUInt32(value));
                this.WriteHoldingRegisters(SlaveAddress, registerAddress, BytesArrayToUshortArray(data));
            }
            else if (typeof(T) == typeof(long))
            {
                // A long or ulong gives 8 bytes and so four consecutive registers.
                byte[] data = BitConverter.GetBytes(Convert.ToInt64(value));
                this.WriteHoldingRegisters(SlaveAddress, registerAddress, BytesArrayToUshortArray(data));
            }
            else if (typeof(T) == typeof(ulong))
            {
                byte[] data = BitConverter.GetBytes(Convert.ToUInt64(value));
                this.WriteHoldingRegisters(SlaveAddress, registerAddress, BytesArrayToUshortArray(data));
            }
            else if (typeof(T) == typeof(float))
            {

                // A float gives its 4 IEEE 754 bytes and so two registers. For example, 1.0f is
                // 0x3F800000, which on little-endian is written as the words 0x0000 then 0x3F80.
                byte[] data = BitConverter.GetBytes(Convert.ToSingle(value));
                this.WriteHoldingRegisters(SlaveAddress, registerAddress, BytesArrayToUshortArray(data));
            }

            else if (typeof(T) == typeof(double))
            {
                // A double gives 8 bytes and so four registers, lowest word first on a
                // little-endian machine.
                byte[] data = BitConverter.GetBytes(Convert.ToDouble(value));
                this.WriteHoldingRegisters(SlaveAddress, registerAddress, BytesArrayToUshortArray(data));
            }
            else
            {
                // Other types, for example byte or string, throw before any request is sent.
                throw new Exception("不支持此数据类型");
            }
            // Reached only after the write call returned without throwing.
            return true;
        }


        /// <summary>
        /// 通用读数据
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="registerAddress">地址</param>
        /// <returns>返回值</returns>
        public T Read<T>(ushort registerAddress)
        {
            // result is filled as a boxed value whose runtime type is exactly T in every branch,
            // so the cast at the end unboxes without conversion.
            object result = null;
            if (typeof(T) == typeof(bool))
            {
                // bool is read from a coil, matching where Write<bool> stores it.
                result = ReadCoil(SlaveAddress, registerAddress);
            }
            else if (typeof(T) == typeof(short))
            {
                // One register for the two-byte types, read back through the same byte order that
                // Write<T> used.
                ushort[] temp = ReadHoldingRegisters(SlaveAddress, registerAddress, 1);
                result = BitConverter.ToInt16(UshortArrayToBytesArray(temp), 0);
            }
            else if (typeof(T) == typeof(ushort))
            {
                ushort[] temp = ReadHoldingRegisters(SlaveAddress, registerAddress, 1);
                result = BitConverter.ToUInt16(UshortArrayToBytesArray(temp), 0);
            }
            else if (typeof(T) == typeof(int))
            {
                // Two registers for int, uint and float, because they take four bytes, and
                // eight-byte types below take four registers.
                ushort[] temp = ReadHoldingRegisters(SlaveAddress, registerAddress, 2);
                result = BitConverter.ToInt32(UshortArrayToBytesArray(temp), 0);
            }
            else if (typeof(T) == typeof(uint))
            {
                ushort[] temp = ReadHoldingRegisters(SlaveAddress, registerAddress, 2);
                result = BitConverter.ToUInt32(UshortArrayToBytesArray(temp), 0);
            }
            else if (typeof(T) == typeof(long))
            {
                ushort[] temp = ReadHoldingRegisters(SlaveAddress, registerAddress, 4);
                result = BitConverter.ToInt64(UshortArrayToBytesArray(temp), 0);
            }
            else if (typeof(T) == typeof(ulong))
            {
                ushort[] temp = ReadHoldingRegisters(SlaveAddress, registerAddress, 4);
                result = BitConverter.ToUInt64(UshortArrayToBytesArray(temp), 0);
            }
            else if (typeof(T) == typeof(float))
            {
                ushort[] temp = ReadHoldingRegisters(SlaveAddress, registerAddress, 2);
                // The two words are reassembled into bytes and read as an IEEE 754 single, for
                // example 0x0000, 0x3F80 giving 1.0f on little-endian.
                result = BitConverter.ToSingle(UshortArrayToBytesArray(temp), 0);
            }
            else if (typeof(T) == typeof(double))
            {
                ushort[] temp = ReadHoldingRegisters(SlaveAddress, registerAddress, 4);
                result = BitConverter.ToDouble(UshortArrayToBytesArray(temp), 0);
            }
            else
            {
                // Types that are not supported throw before any request is sent.
                throw new Exception("不支持此数据类型");
            }
            // Unboxes the value of the matching branch. It cannot mismatch, because each branch
            // stores the exact type T.
            return (T)result;
        }


        /// <summary>
        /// 通用读输入数据
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="registerAddress">地址</param>
        /// <returns>返回值</returns>
        public T ReadInput<T>(ushort registerAddress)
        {
            // The same type mapping as Read<T>, but it reads the slave's read-only tables:
            // discrete inputs for bool and input registers for numbers.
            object result = null;
            if (typeof(T) == typeof(bool))
            {
                // bool comes from a discrete input here, not from a coil as in Read<T>.
                result = ReadDiscreteRegister(SlaveAddress, registerAddress);
            }
            else if (typeof(T) == typeof(short))
            {
                // The register counts per type match Read<T>: one for short and ushort, two for
                // int, uint and float, four for long, ulong and double.
                ushort[] temp = ReadInputRegisters(SlaveAddress, registerAddress, 1);
                result = BitConverter.ToInt16(UshortArrayToBytesArray(temp), 0);
            }
            else if (typeof(T) == typeof(ushort))
            {
                ushort[] temp = ReadInputRegisters(SlaveAddress, registerAddress, 1);
                result = BitConverter.ToUInt16(UshortArrayToBytesArray(temp), 0);
            }
            else if (typeof(T) == typeof(int))
            {
                ushort[] temp = ReadInputRegisters(SlaveAddress, registerAddress, 2);
                result = BitConverter.ToInt32(UshortArrayToBytesArray(temp), 0);
            }
            else if (typeof(T) == typeof(uint))
            {
                ushort[] temp = ReadInputRegisters(SlaveAddress, registerAddress, 2);
                result = BitConverter.ToUInt32(UshortArrayToBytesArray(temp), 0);
            }
            else if (typeof(T) == typeof(long))
            {
                ushort[] temp = ReadInputRegisters(SlaveAddress, registerAddress, 4);
                result = BitConverter.ToInt64(UshortArrayToBytesArray(temp), 0);
            }
            else if (typeof(T) == typeof(ulong))
            {
                ushort[] temp = ReadInputRegisters(SlaveAddress, registerAddress, 4);
                result = BitConverter.ToUInt64(UshortArrayToBytesArray(temp), 0);
            }
            else if (typeof(T) == typeof(float))
            {
                ushort[] temp = ReadInputRegisters(SlaveAddress, registerAddress, 2);
                result = BitConverter.ToSingle(UshortArrayToBytesArray(temp), 0);
            }
            else if (typeof(T) == typeof(double))
            {
                ushort[] temp = ReadInputRegisters(SlaveAddress, registerAddress, 4);
                // Four input registers are rebuilt into 8 bytes and read as an IEEE 754 double.
                result = BitConverter.ToDouble(UshortArrayToBytesArray(temp), 0);
            }
            else
            {
                // Unsupported types throw here, as in Read<T>.
                throw new Exception("不支持此数据类型");
            }
            return (T)result;
        }


        #region IDisposable Support
        /// <summary>
        /// Makes repeated Dispose calls do nothing after the first.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// With disposing true the TCP connection is closed. Serial mode holds no port between
        /// calls, so there is nothing else to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Clears _Master as well, so a disposed network-mode instance cannot send
                    // further requests.
                    CloseTcp();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Runs the cleanup once, then SuppressFinalize tells the runtime that no finalizer
            // needs to run for this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
