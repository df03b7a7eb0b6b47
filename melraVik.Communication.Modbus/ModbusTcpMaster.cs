/*
 * Wraps an NModbus master around one TCP connection, opened in the constructor, and exposes the
 * IModbusMaster reads and writes through it. Every call takes the same lock, so requests from
 * several threads go out one at a time over the shared transport. Single-item reads ask for a
 * count of one and check the reply length, turning a missing or wrong-sized reply into an
 * exception. Dispose closes the socket and the NModbus master once, and later calls do nothing.
 */
using NModbus;
using System;
using System.Net.Sockets;

namespace melraVik.Communication.Modbus
{
    public class ModbusTcpMaster:IModbusMaster, IDisposable
    {
        #region 字段与属性
        protected NModbus.IModbusMaster _Master;
        private TcpClient _tcpClient;
        /// <summary>
        /// Taken by every read and write so that only one request and its reply are in flight on
        /// the connection at a time.
        /// </summary>
        private object _modbusLock = new object();
        public byte SlaveAddress { get; set; } = 1;       
        public string IP { get; private set; }
        public ushort Port { get; private set; }
        /// <summary>
        /// Both timeout properties pass straight through to the NModbus transport in milliseconds,
        /// replacing the 2000 set in the constructor.
        /// </summary>
        public int WriteTimeout { get => _Master.Transport.WriteTimeout; set => _Master.Transport.WriteTimeout = value; }
        public int ReadTimeout { get => _Master.Transport.ReadTimeout; set => _Master.Transport.ReadTimeout = value; }
        #endregion

        /// <summary>
        /// TCP Master
        /// </summary>
        /// <param name="ip">目标服务器IP</param>
        /// <param name="port">目标服务器端口</param>
        public ModbusTcpMaster(string ip, UInt16 port)
        {
            IP = ip;
            Port = port;
            // This TcpClient constructor connects at once, so creating the object throws if the
            // server cannot be reached.
            _tcpClient = new TcpClient(ip, port);
            var factory = new NModbus.ModbusFactory();
            _Master = factory.CreateMaster(_tcpClient);
            // These defaults apply to every call until changed through ReadTimeout and
            // WriteTimeout; Retries has no property here and stays 10.
            _Master.Transport.ReadTimeout = 2000;//接收超时(ms)
            _Master.Transport.WriteTimeout = 2000;//发送超时(ms)
            _Master.Transport.Retries = 10;//发送失败重试次数
        }

        #region 读写

        /// <summary>
        /// 读取单个线圈状态
        /// </summary>
        /// <param name="slaveAddress">从站地址</param>
        /// <param name="registerAddress">线圈地址</param>
        /// <returns></returns>
        public bool ReadCoil(byte slaveAddress, UInt16 registerAddress)
        {
            lock (_modbusLock)
            {
                // Asks for exactly one coil; a null reply or one of any other length becomes an
                // exception, so callers never get a default false for a bad read.
                var res = _Master.ReadCoils(slaveAddress, registerAddress, 1);
                if (res != null && res.Length == 1) return res[0];
                throw new Exception("数据异常");
            }
        }

        public bool[] ReadCoils(byte slaveAddress, UInt16 registerAddress, UInt16 count)
        {
            lock (_modbusLock)
            {
                // Returns the NModbus array as is, without the length check that the single-item
                // reads make.
                return _Master.ReadCoils(slaveAddress, registerAddress, count);
            }
        }

        public void WriteCoil(byte slaveAddress, UInt16 registerAddress, bool value)
        {
            lock (_modbusLock)
            {
                _Master.WriteSingleCoil(slaveAddress, registerAddress, value);
            }
        }

        public void WriteCoils(byte slaveAddress, UInt16 registerAddress, bool[] data)
        {
            lock (_modbusLock)
            {
                _Master.WriteMultipleCoils(slaveAddress, registerAddress, data);
            }
        }

        public ushort ReadHoldingRegister(byte slaveAddress, ushort registerAddress)
        {
            lock (_modbusLock)
            {
                // Same one-item pattern as ReadCoil, applied to holding registers.
                var res = _Master.ReadHoldingRegisters(slaveAddress, registerAddress, 1);
                if (res != null && res.Length == 1) return res[0];
                throw new Exception("数据异常");
            }
        }

        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort registerAddress, ushort count)
        {
            lock (_modbusLock)
            {
                return _Master.ReadHoldingRegisters(slaveAddress, registerAddress, count);
            }
        }

        public void WriteHoldingRegister(byte slaveAddress, ushort registerAddress, ushort value)
        {
            lock (_modbusLock)
            {
                _Master.WriteSingleRegister(slaveAddress, registerAddress, value);
            }
        }

        public void WriteHoldingRegisters(byte slaveAddress, ushort registerAddress, ushort[] data)
        {
            lock (_modbusLock)
            {
                _Master.WriteMultipleRegisters(slaveAddress, registerAddress, data);
            }
        }

        public ushort ReadInputRegister(byte slaveAddress, ushort registerAddress)
        {
            lock (_modbusLock)
            {
                // Same one-item pattern, applied to the read-only input registers.
                var res = _Master.ReadInputRegisters(slaveAddress, registerAddress, 1);
                if (res != null && res.Length == 1) return res[0];
                throw new Exception("数据异常");
            }
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort registerAddress, ushort count)
        {
            lock (_modbusLock)
            {
                return _Master.ReadInputRegisters(slaveAddress, registerAddress, count);
            }
        }

        public bool ReadDiscreteRegister(byte slaveAddress, ushort registerAddress)
        {
            lock (_modbusLock)
            {
                // ReadInputs reads discrete inputs, the read-only bit table, which this class
                // exposes under the name DiscreteRegister.
                var res = _Master.ReadInputs(slaveAddress, registerAddress, 1);
                if (res != null && res.Length == 1) return res[0];
                throw new Exception("数据异常");
            }
        }

        public bool[] ReadDiscreteRegisters(byte slaveAddress, ushort registerAddress, ushort count)
        {
            lock (_modbusLock)
            {
                return _Master.ReadInputs(slaveAddress, registerAddress, count);
            }
        }
        #endregion
        #region IDisposable Support
        /// <summary>
        /// Set after the first cleanup so that a second Dispose call does nothing.
        /// </summary>
        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                }
                // Closes the socket before disposing the NModbus master. Any exception from either
                // is swallowed so Dispose does not throw, and disposedValue is still set
                // afterwards.
                try
                {
                    _tcpClient?.Close();
                    _Master?.Dispose();
                }
                catch (Exception)
                {
                }
                disposedValue = true;
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
