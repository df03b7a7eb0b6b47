using System;
using melraVik.Communication.Modbus;
using Xunit;

// cVibratePlate is static and all tests share one device, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The device stand-in that tests/run.sh starts: TCP port and serial pty from the environment,
    /// and a side channel (the project's own ModbusTcpMaster) to set and check its memory.
    /// </summary>
    internal static class Device
    {
        public static readonly string Ip = "127.0.0.1";
        public static readonly ushort TcpPort = ushort.Parse(Environment.GetEnvironmentVariable("PLATE_TCP_PORT"));
        public static readonly string Serial = Environment.GetEnvironmentVariable("PLATE_SERIAL");
        private static readonly Lazy<ModbusTcpMaster> side = new Lazy<ModbusTcpMaster>(() => new ModbusTcpMaster(Ip, TcpPort));

        public static ushort[] Registers(ushort address, ushort count) => side.Value.ReadHoldingRegisters(1, address, count);
        public static ushort Register(ushort address) => side.Value.ReadHoldingRegister(1, address);
        public static void SetRegisters(ushort address, params ushort[] values) => side.Value.WriteHoldingRegisters(1, address, values);
        public static bool Coil(ushort address) => side.Value.ReadCoil(1, address);
        public static void SetCoil(ushort address, bool value) => side.Value.WriteCoil(1, address, value);
    }
}
