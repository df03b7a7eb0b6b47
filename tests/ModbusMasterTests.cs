using System;
using melraVik.Communication.Modbus;
using Xunit;

namespace Tests
{
    public class ModbusMasterTests
    {
        /// <summary>
        /// Writes coils and holding registers through the master and reads them back, also as the
        /// discrete inputs and input registers that the device stand-in keeps in the same memory.
        /// </summary>
        private static void ReadsBackWhatItWrote(IModbusMaster master, ushort address)
        {
            master.WriteCoil(1, address, true);
            Assert.True(master.ReadCoil(1, address));
            bool[] coils = { true, false, true, true, false, false, true, false, true, true };
            master.WriteCoils(1, (ushort)(address + 1), coils);
            Assert.Equal(coils, master.ReadCoils(1, (ushort)(address + 1), 10));
            Assert.Equal(coils, master.ReadDiscreteRegisters(1, (ushort)(address + 1), 10));
            // Coil address was set true by the first write, before the ten-coil block that starts
            // one address above it.
            Assert.True(master.ReadDiscreteRegister(1, address));

            master.WriteHoldingRegister(1, address, 0xBEEF);
            Assert.Equal(0xBEEF, master.ReadHoldingRegister(1, address));
            // The value 65535 checks that the top of the ushort range comes back intact rather
            // than sign-flipped.
            master.WriteHoldingRegisters(1, (ushort)(address + 1), new ushort[] { 1, 65535, 300 });
            // Reading four registers from address shows that the single write and the
            // three-register write landed next to each other.
            Assert.Equal(new ushort[] { 0xBEEF, 1, 65535, 300 }, master.ReadHoldingRegisters(1, address, 4));
            Assert.Equal(new ushort[] { 0xBEEF, 1, 65535, 300 }, master.ReadInputRegisters(1, address, 4));
            Assert.Equal(0xBEEF, master.ReadInputRegister(1, address));
        }

        [Fact]
        public void TcpMasterReadsBackWhatItWroteUntilDisposed()
        {
            var master = new ModbusTcpMaster(Device.Ip, Device.TcpPort);
            ReadsBackWhatItWrote(master, 1000);
            master.Dispose();
            // ThrowsAny accepts any exception type, so this only checks that the disposed master
            // refuses to read.
            Assert.ThrowsAny<Exception>(() => master.ReadCoil(1, 1000));
        }

        [Fact]
        public void RtuMasterOverSerialReadsBackWhatItWrote()
        {
            var master = new ModbusRtuMaster(Device.Serial, 115200);
            ReadsBackWhatItWrote(master, 1100);
            // Coil 1100 was set true by the first write. Coil 1102 holds coils[1], which is false,
            // so Test is expected to report each coil's state.
            Assert.True(master.Test(1, 1100));
            Assert.False(master.Test(1, 1102));
        }

        [Fact]
        public void RtuMasterOverTcpReadsBackWhatItWroteUntilCloseTcp()
        {
            var master = new ModbusRtuMaster(Device.Ip, Device.TcpPort.ToString());
            ReadsBackWhatItWrote(master, 1200);
            master.CloseTcp();
            Assert.ThrowsAny<Exception>(() => master.ReadCoil(1, 1200));

            // The reassigned variable means the lambda below refers to this second master. After
            // the using block disposes it, reads must fail again.
            using (master = new ModbusRtuMaster(Device.Ip, Device.TcpPort.ToString()))
                Assert.True(master.ReadCoil(1, 1200));
            Assert.ThrowsAny<Exception>(() => master.ReadCoil(1, 1200));
        }

        /// <summary>
        /// Every call reuses address 1300, so each wider type overwrites what the narrower one
        /// before it left there.
        /// </summary>
        private static void ReadsBackAs<T>(ModbusRtuMaster master, ushort address, T value)
        {
            Assert.True(master.Write<T>(address, value));
            Assert.Equal(value, master.Read<T>(address));
            Assert.Equal(value, master.ReadInput<T>(address));
        }

        [Fact]
        public void TypedValuesReadBackAsWrittenAndOtherTypesThrow()
        {
            var master = new ModbusRtuMaster(Device.Serial, 115200);
            ReadsBackAs(master, 1300, true);
            ReadsBackAs(master, 1300, (short)-12345);
            ReadsBackAs(master, 1300, (ushort)54321);
            ReadsBackAs(master, 1300, -123456789);
            ReadsBackAs(master, 1300, 3000000000u);
            ReadsBackAs(master, 1300, -1234567890123456789L);
            ReadsBackAs(master, 1300, 18000000000000000000UL);
            ReadsBackAs(master, 1300, 3.5f);
            ReadsBackAs(master, 1300, -2.25e100);

            // Assert.Throws, unlike ThrowsAny, passes only for exactly System.Exception, so
            // unsupported types must throw that type and not a subclass.
            Assert.Throws<Exception>(() => master.Write<decimal>(1300, 1m));
            Assert.Throws<Exception>(() => master.Read<string>(1300));
            Assert.Throws<Exception>(() => master.ReadInput<byte>(1300));
        }

        [Fact]
        public void MultiRegisterValuesAreWrittenLowWordFirst()
        {
            var master = new ModbusRtuMaster(Device.Ip, Device.TcpPort.ToString());
            // The check reads through the Device side channel, not through the master, so it sees
            // the true layout: 0x12345678 puts 0x5678 at 1310 and 0x1234 at 1311.
            master.Write<int>(1310, 0x12345678);
            Assert.Equal(new ushort[] { 0x5678, 0x1234 }, Device.Registers(1310, 2));
            master.Write<long>(1310, 0x1111222233334444L);
            Assert.Equal(new ushort[] { 0x4444, 0x3333, 0x2222, 0x1111 }, Device.Registers(1310, 4));
        }

        [Fact]
        public void ReadPastTheDevicesRegistersThrowsAndTheMasterGoesOn()
        {
            using (var master = new ModbusTcpMaster(Device.Ip, Device.TcpPort))
            {
                Assert.ThrowsAny<Exception>(() => master.ReadHoldingRegisters(1, 2079, 2));
                Assert.ThrowsAny<Exception>(() => master.ReadCoil(1, 5000));
                master.WriteHoldingRegister(1, 2079, 9);
                Assert.Equal(9, master.ReadHoldingRegister(1, 2079));
            }
        }
    }
}
