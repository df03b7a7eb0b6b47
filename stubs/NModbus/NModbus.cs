// Stand-in for the NModbus and NModbus.Serial libraries, which NuGet does not serve here. It holds
// only the members that melraVik.Communication.Modbus calls, and does the real Modbus work:
// Modbus TCP (MBAP header) on a TcpClient's stream and Modbus RTU (CRC-16) on a serial port.
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using NModbus.Serial;

namespace NModbus
{
    public interface IModbusMaster : IDisposable
    {
        ModbusTransport Transport { get; }
        bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints);
        void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value);
        void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);
        void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data);
        void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    /// <summary>
    /// A reply that carries a Modbus exception code (function code + 0x80).
    /// </summary>
    public class SlaveException : Exception
    {
        public byte FunctionCode { get; }
        public byte SlaveExceptionCode { get; }

        public SlaveException(byte functionCode, byte exceptionCode)
            : base($"Modbus exception code {exceptionCode} in reply to function code {functionCode}")
        {
            FunctionCode = functionCode;
            SlaveExceptionCode = exceptionCode;
        }
    }

    public class ModbusFactory
    {
        public IModbusMaster CreateMaster(TcpClient client)
        {
            return new ModbusMaster(new TcpTransport(client));
        }

        public IModbusMaster CreateRtuMaster(SerialPortAdapter adapter)
        {
            return new ModbusMaster(new RtuTransport(adapter));
        }
    }

    /// <summary>
    /// Carries one request PDU to a slave and brings back its reply PDU. A timeout or I/O error is
    /// tried again up to Retries times, then thrown; an exception reply is thrown at once.
    /// </summary>
    public abstract class ModbusTransport : IDisposable
    {
        public abstract int ReadTimeout { get; set; }
        public abstract int WriteTimeout { get; set; }
        /// <summary>
        /// Retries defaults to 3, as in NModbus, but this stub tries again at once, while NModbus
        /// waits WaitToRetryMilliseconds (250 ms by default) between attempts.
        /// </summary>
        public int Retries { get; set; } = 3;

        protected abstract byte[] Exchange(byte slaveAddress, byte[] pdu);
        public abstract void Dispose();

        internal byte[] Request(byte slaveAddress, byte[] pdu)
        {
            for (int attempt = 0; ; attempt++)
            {
                byte[] reply;
                try
                {
                    reply = Exchange(slaveAddress, pdu);
                }
                catch (Exception ex) when ((ex is IOException || ex is TimeoutException) && attempt < Retries)
                {
                    continue;
                }
                if (reply[0] == (pdu[0] | 0x80))
                    throw new SlaveException(pdu[0], reply[1]);
                if (reply[0] != pdu[0])
                    throw new IOException($"Reply has function code {reply[0]}, request had {pdu[0]}");
                return reply;
            }
        }

        protected static void ReadExactly(Func<byte[], int, int, int> read, byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                int n = read(buffer, offset, count);
                if (n <= 0) throw new IOException("Connection closed while reading a reply");
                offset += n;
                count -= n;
            }
        }
    }

    internal class TcpTransport : ModbusTransport
    {
        private readonly TcpClient _client;
        private readonly NetworkStream _stream;
        private ushort _transactionId;

        public TcpTransport(TcpClient client)
        {
            _client = client;
            _stream = client.GetStream();
        }

        public override int ReadTimeout { get => _stream.ReadTimeout; set => _stream.ReadTimeout = value; }
        public override int WriteTimeout { get => _stream.WriteTimeout; set => _stream.WriteTimeout = value; }

        protected override byte[] Exchange(byte slaveAddress, byte[] pdu)
        {
            ushort id = ++_transactionId;
            byte[] frame = new byte[7 + pdu.Length];
            frame[0] = (byte)(id >> 8);
            frame[1] = (byte)id;
            frame[4] = (byte)((pdu.Length + 1) >> 8);
            frame[5] = (byte)(pdu.Length + 1);
            frame[6] = slaveAddress;
            Array.Copy(pdu, 0, frame, 7, pdu.Length);
            _stream.Write(frame, 0, frame.Length);

            byte[] header = new byte[7];
            ReadExactly(_stream.Read, header, 0, 7);
            byte[] reply = new byte[((header[4] << 8) | header[5]) - 1];
            ReadExactly(_stream.Read, reply, 0, reply.Length);
            if (((header[0] << 8) | header[1]) != id || header[6] != slaveAddress)
                throw new IOException("Reply does not match the request's transaction id and unit id");
            return reply;
        }

        public override void Dispose()
        {
            _stream.Dispose();
            _client.Close();
        }
    }

    internal class RtuTransport : ModbusTransport
    {
        private readonly SerialPortAdapter _adapter;

        public RtuTransport(SerialPortAdapter adapter)
        {
            _adapter = adapter;
        }

        public override int ReadTimeout { get => _adapter.ReadTimeout; set => _adapter.ReadTimeout = value; }
        public override int WriteTimeout { get => _adapter.WriteTimeout; set => _adapter.WriteTimeout = value; }

        protected override byte[] Exchange(byte slaveAddress, byte[] pdu)
        {
            SerialPort port = _adapter.Port;
            byte[] frame = new byte[pdu.Length + 3];
            frame[0] = slaveAddress;
            Array.Copy(pdu, 0, frame, 1, pdu.Length);
            ushort crc = Crc16(frame, frame.Length - 2);
            frame[frame.Length - 2] = (byte)crc;
            frame[frame.Length - 1] = (byte)(crc >> 8);
            port.DiscardInBuffer();
            port.Write(frame, 0, frame.Length);

            byte[] head = new byte[3];
            ReadExactly(port.Read, head, 0, 3);
            int length = 4 + RemainingPduLength(head[1], head[2]);
            byte[] reply = new byte[length];
            Array.Copy(head, reply, 3);
            ReadExactly(port.Read, reply, 3, length - 3);
            crc = Crc16(reply, length - 2);
            if (reply[length - 2] != (byte)crc || reply[length - 1] != (byte)(crc >> 8))
                throw new IOException("Reply has a bad CRC");
            if (reply[0] != slaveAddress)
                throw new IOException($"Reply comes from slave {reply[0]}, request went to {slaveAddress}");
            byte[] result = new byte[length - 3];
            Array.Copy(reply, 1, result, 0, result.Length);
            return result;
        }

        /// <summary>
        /// How many PDU bytes follow the function code of a reply, known from its first bytes.
        /// </summary>
        private static int RemainingPduLength(byte functionCode, byte firstByte)
        {
            if ((functionCode & 0x80) != 0) return 1;
            if (functionCode <= 4) return 1 + firstByte;
            return 4;
        }

        /// <summary>
        /// Modbus CRC-16: initial value 0xFFFF, reflected polynomial 0xA001; sent low byte first.
        /// </summary>
        private static ushort Crc16(byte[] data, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        public override void Dispose()
        {
            _adapter.Port.Close();
        }
    }

    /// <summary>
    /// Builds the request PDUs of function codes 1 to 6, 15 and 16 and reads their replies:
    /// coils packed low bit first, registers big-endian.
    /// </summary>
    internal class ModbusMaster : IModbusMaster
    {
        public ModbusTransport Transport { get; }

        public ModbusMaster(ModbusTransport transport)
        {
            Transport = transport;
        }

        /// <summary>
        /// In this stub, any count or data length is sent as given. NModbus instead checks these
        /// first and throws an ArgumentException, for example for more than 125 registers or 2000
        /// coils in one read.
        /// </summary>
        public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints) => ReadBits(slaveAddress, 1, startAddress, numberOfPoints);
        public bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints) => ReadBits(slaveAddress, 2, startAddress, numberOfPoints);
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints) => ReadWords(slaveAddress, 3, startAddress, numberOfPoints);
        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints) => ReadWords(slaveAddress, 4, startAddress, numberOfPoints);

        public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
        {
            Transport.Request(slaveAddress, Pdu(5, coilAddress, (ushort)(value ? 0xFF00 : 0), 0));
        }

        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            Transport.Request(slaveAddress, Pdu(6, registerAddress, value, 0));
        }

        public void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data)
        {
            int byteCount = (data.Length + 7) / 8;
            byte[] pdu = Pdu(15, startAddress, (ushort)data.Length, 1 + byteCount);
            pdu[5] = (byte)byteCount;
            for (int i = 0; i < data.Length; i++)
                if (data[i]) pdu[6 + i / 8] |= (byte)(1 << (i % 8));
            Transport.Request(slaveAddress, pdu);
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            byte[] pdu = Pdu(16, startAddress, (ushort)data.Length, 1 + 2 * data.Length);
            pdu[5] = (byte)(2 * data.Length);
            for (int i = 0; i < data.Length; i++)
            {
                pdu[6 + 2 * i] = (byte)(data[i] >> 8);
                pdu[7 + 2 * i] = (byte)data[i];
            }
            Transport.Request(slaveAddress, pdu);
        }

        private bool[] ReadBits(byte slaveAddress, byte functionCode, ushort startAddress, ushort count)
        {
            byte[] reply = Transport.Request(slaveAddress, Pdu(functionCode, startAddress, count, 0));
            bool[] values = new bool[count];
            for (int i = 0; i < count; i++)
                values[i] = (reply[2 + i / 8] & (1 << (i % 8))) != 0;
            return values;
        }

        private ushort[] ReadWords(byte slaveAddress, byte functionCode, ushort startAddress, ushort count)
        {
            byte[] reply = Transport.Request(slaveAddress, Pdu(functionCode, startAddress, count, 0));
            ushort[] values = new ushort[count];
            for (int i = 0; i < count; i++)
                values[i] = (ushort)((reply[2 + 2 * i] << 8) | reply[3 + 2 * i]);
            return values;
        }

        /// <summary>
        /// Function code, then two big-endian words, then room for extra bytes.
        /// </summary>
        private static byte[] Pdu(byte functionCode, ushort first, ushort second, int extra)
        {
            byte[] pdu = new byte[5 + extra];
            pdu[0] = functionCode;
            pdu[1] = (byte)(first >> 8);
            pdu[2] = (byte)first;
            pdu[3] = (byte)(second >> 8);
            pdu[4] = (byte)second;
            return pdu;
        }

        public void Dispose()
        {
            Transport.Dispose();
        }
    }
}

namespace NModbus.Serial
{
    /// <summary>
    /// Wraps an open SerialPort for an RTU master. The timeouts are the port's own, in ms.
    /// </summary>
    public class SerialPortAdapter
    {
        public SerialPort Port { get; }

        public SerialPortAdapter(SerialPort serialPort)
        {
            Port = serialPort;
        }

        public int ReadTimeout { get => Port.ReadTimeout; set => Port.ReadTimeout = value; }
        public int WriteTimeout { get => Port.WriteTimeout; set => Port.WriteTimeout = value; }
    }
}
