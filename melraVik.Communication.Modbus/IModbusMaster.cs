/*
 * Declares the operations a Modbus master offers against a slave. It covers single and bulk reads
 * and writes of coils and holding registers, plus reads of input registers and discrete inputs.
 * ModbusTcpMaster implements it over TCP, and IDisposable lets callers release the connection.
 */
using System;

namespace melraVik.Communication.Modbus
{
    public interface IModbusMaster:IDisposable
    {
        /// <summary>
        /// Each single-item read returns one value; ModbusTcpMaster throws instead of returning a
        /// default when the reply does not hold exactly one item.
        /// </summary>
        bool ReadCoil(byte slaveAddress, UInt16 registerAddress);
        bool[] ReadCoils(byte slaveAddress, UInt16 registerAddress, UInt16 count);
        void WriteCoil(byte slaveAddress, UInt16 registerAddress, bool value);
        void WriteCoils(byte slaveAddress, UInt16 registerAddress, bool[] data);

        UInt16 ReadHoldingRegister(byte slaveAddress, UInt16 registerAddress);
        UInt16[] ReadHoldingRegisters(byte slaveAddress, UInt16 registerAddress, UInt16 count);
        void WriteHoldingRegister(byte slaveAddress, UInt16 registerAddress, UInt16 value);
        void WriteHoldingRegisters(byte slaveAddress, UInt16 registerAddress, UInt16[] data);

        UInt16 ReadInputRegister(byte slaveAddress, UInt16 registerAddress);
        UInt16[] ReadInputRegisters(byte slaveAddress, UInt16 registerAddress, UInt16 count);
        bool ReadDiscreteRegister(byte slaveAddress, UInt16 registerAddress);
        bool[] ReadDiscreteRegisters(byte slaveAddress, UInt16 registerAddress, UInt16 count);
    }
}
