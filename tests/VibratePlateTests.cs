using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using IXVADOR.VibratePlate;
using Xunit;
using static IXVADOR.VibratePlate.cVibratePlate;

namespace Tests
{
    /// <summary>
    /// cVibratePlate against the device stand-in. Each transport writes its own values, so a send
    /// that fails cannot pass on what the other transport left in the device.
    /// </summary>
    public class VibratePlateTests : IDisposable
    {
        public VibratePlateTests()
        {
            mVibrateData = new VibrateData();
        }

        public void Dispose()
        {
            // Both closes run because a test may have opened either transport.
            CloseTcp();
            DisConnect();
        }

        private static ushort Connect(string transport)
        {
            if (transport == "tcp")
            {
                Assert.True(ConnectTcp(Device.Ip, Device.TcpPort.ToString()));
                return 1000;
            }
            Assert.True(cVibratePlate.Connect(Device.Serial));
            return 2000;
        }

        /// <summary>
        /// Resets coils to a known value before a call that should set them, so the later check
        /// shows that call's effect.
        /// </summary>
        private static void Coils(bool value, params ushort[] addresses)
        {
            foreach (ushort address in addresses) Device.SetCoil(address, value);
        }

        private static void AssertCoils(params ushort[] addresses)
        {
            Assert.All(addresses, address => Assert.True(Device.Coil(address), "coil " + address));
        }

        /// <summary>
        /// Gives mode i of mVibrateData, on motor 0, frequency b + 3i, amplitude b + 3i + 1 and
        /// time b + 3i + 2, and returns the 36 registers that SendAllModelParam and
        /// SendDefaultModelParam must write from it.
        /// </summary>
        private static ushort[] FillModes(ushort b)
        {
            for (int i = 0; i < 13; i++)
            {
                VibrMotor motor = mVibrateData.ArryVibrMode[i].ArryVibrMotor[0];
                motor.Frequency = (ushort)(b + 3 * i);
                motor.Amplitude = (ushort)(b + 3 * i + 1);
                motor.Time = (ushort)(b + 3 * i + 2);
            }
            ushort[] block = Enumerable.Range(0, 36).Select(i => (ushort)(b + i)).ToArray();
            block[33] = 5;
            block[34] = 5;
            return block;
        }

        /// <summary>
        /// Checks all four motors of the mode, so a load must give every motor the values read,
        /// even though FillModes set only motor 0.
        /// </summary>
        private static void AssertMode(int mode, ushort frequency, ushort amplitude, ushort time)
        {
            Assert.All(mVibrateData.ArryVibrMode[mode].ArryVibrMotor, motor =>
                Assert.Equal(new[] { frequency, amplitude, time }, new[] { motor.Frequency, motor.Amplitude, motor.Time }));
        }

        /// <summary>
        /// Modes 11 and 12 follow other rules and are checked separately by each caller.
        /// </summary>
        private static void AssertModes0To10(ushort[] block)
        {
            for (int i = 0; i < 11; i++)
                AssertMode(i, block[3 * i], block[3 * i + 1], block[3 * i + 2]);
        }

        [Fact]
        public void ConnectsOverSerialAndTcpAndDisconnects()
        {
            Assert.True(cVibratePlate.Connect(Device.Serial));
            Assert.True(bConnect);
            ModbusRtuMasterIs(false, 1);
            var master = mModbusRtuMaster;
            // Connecting to a missing tty while already connected still returns true and keeps the
            // existing master.
            Assert.True(cVibratePlate.Connect("/nonexistent/tty"));
            Assert.Same(master, mModbusRtuMaster);
            DisConnect();
            Assert.False(bConnect);
            Assert.Null(mModbusRtuMaster);

            Assert.True(ConnectTcp(Device.Ip, Device.TcpPort.ToString()));
            Assert.True(bConnect);
            ModbusRtuMasterIs(true, 2);
            CloseTcp();
            Assert.Null(mModbusRtuMaster);
        }

        private static void ModbusRtuMasterIs(bool network, byte slave)
        {
            Assert.Equal(network, mModbusRtuMaster.IsNetwork);
            Assert.Equal(slave, mModbusRtuMaster.SlaveAddress);
        }

        [Fact]
        public void ConnectToNothingGivesFalseAndNoMaster()
        {
            // Port 0 lets the OS choose a free port. Stopping the listener right away leaves a
            // port that nothing listens on, so the TCP connect must fail.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string closedPort = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();

            Assert.False(cVibratePlate.Connect("/nonexistent/tty"));
            Assert.Null(mModbusRtuMaster);
            Assert.False(ConnectTcp(Device.Ip, closedPort));
            Assert.Null(mModbusRtuMaster);
            Assert.False(bConnect);
            // With no connection, reading the voltage returns false.
            Assert.False(GetVibrateVoltage());
        }

        [Theory, InlineData("tcp"), InlineData("serial")]
        public async Task ControlsModeAndRun(string transport)
        {
            Connect(transport);
            // The preset sets the upper bits of register 15. SendModel puts GATHER's code 7 into
            // bits 0 to 3 and leaves the rest, giving 0xABC7.
            Device.SetRegisters(15, 0xABC0);
            mModel = MODEL.GATHER;
            SendModel();
            Assert.Equal(0xABC7, Device.Register(15));

            // Enabled(true) sets coil 8 and ClearError sets coil 9; Enabled(false) then clears
            // coil 8 only.
            Coils(false, 8, 9);
            Enabled(true);
            ClearError();
            AssertCoils(8, 9);
            Enabled(false);
            Assert.False(Device.Coil(8));

            // The value 5 has bits 0 and 2 set, and bStateArry gets exactly those indexes. The
            // value 4 keeps bit 2 but clears bit 0, and the vibrate state turns false, so that
            // state follows bit 0.
            Device.SetRegisters(1, 5);
            Assert.True(GetVibrateState());
            Assert.True(GetState());
            Assert.Equal(new[] { 0, 2 }, Enumerable.Range(0, 16).Where(i => bStateArry[i]));
            Device.SetRegisters(1, 4);
            Assert.False(GetVibrateState());

            Device.SetRegisters(2, 245);
            Assert.True(GetVibrateVoltage());
            // The raw value 245 becomes 24.5, so register 2 holds tenths of a volt.
            Assert.Equal(24.5f, VibrateVoltage);

            // Bit 0 of register 1 stays set until the delayed task clears it after 500 ms, so
            // WaitStop must block until then. The 400 ms bound leaves room for timer slack.
            Device.SetRegisters(1, 1, 244);
            Task clear = Task.Delay(500).ContinueWith(_ => Device.SetRegisters(1, 0));
            var watch = System.Diagnostics.Stopwatch.StartNew();
            WaitStop();
            Assert.True(watch.ElapsedMilliseconds >= 400);
            // Awaiting the clear makes sure the delayed write finishes inside this test rather
            // than leaking into the next one.
            await clear;

            Device.SetCoil(100, true);
            // Coil 100 is set beforehand; the test only requires that Test does not throw.
            Test();
        }

        [Theory]
        [InlineData(MODEL.UP, 0)]
        [InlineData(MODEL.RIGHTDOWM, 8)]
        [InlineData(MODEL.DISPERSE1, 12)]
        [InlineData(MODEL.NONE, 15)]
        public void SendModelWritesItsCodeInBits0To3AndKeepsTheRest(MODEL model, int code)
        {
            Connect("tcp");
            // All four low bits are preset to 1, so a code of 0, as for UP, shows up as bits that
            // were cleared.
            Device.SetRegisters(15, 0x5A5F);
            mModel = model;
            SendModel();
            Assert.Equal(0x5A50 | code, Device.Register(15));
        }

        [Fact]
        public void BoolArrayConversionsMapBitNToElementN()
        {
            // 0x8005 has bits 0, 2 and 15 set, and they appear at the same array indexes.
            Assert.Equal(new[] { 0, 2, 15 }, Enumerable.Range(0, 16).Where(i => UshortToBoolArray(0x8005)[i]));
            bool[] bits = new bool[16];
            bits[1] = bits[2] = bits[3] = bits[4] = true;
            // Bits 1 to 4 give 2 + 4 + 8 + 16 = 30.
            Assert.Equal(30, BoolArrayToUshort(bits));
            Assert.Equal(0x8005, BoolArrayToUshort(UshortToBoolArray(0x8005)));
            // A 15-element array throws, so BoolArrayToUshort reads all 16 elements.
            Assert.Throws<IndexOutOfRangeException>(() => BoolArrayToUshort(new bool[15]));
        }

        [Theory, InlineData("tcp"), InlineData("serial")]
        public void SendsAndLoadsModeParameters(string transport)
        {
            ushort b = Connect(transport);
            ushort[] block = FillModes(b);
            // RIGHT uses slot 3, so its three values, b+9 to b+11, are expected at registers 25 to
            // 27.
            mModel = MODEL.RIGHT;
            SendFrequency();
            SendAmplitude();
            SendTime();
            Assert.Equal(new[] { (ushort)(b + 9), (ushort)(b + 10), (ushort)(b + 11) }, Device.Registers(25, 3));

            SendAllModelParam();
            Assert.Equal(block, Device.Registers(16, 36));

            // Registers 52 to 54 are preset to 7, 8 and 9 for mode 12. The fresh VibrateData makes
            // sure that loaded values cannot be leftovers from FillModes.
            Device.SetRegisters(52, 7, 8, 9);
            mVibrateData = new VibrateData();
            LoadAllModelParam();
            AssertModes0To10(block);
            // Mode 11's frequency and amplitude come back as 5 from registers 49 and 50, where
            // SendAllModelParam wrote 5.
            AssertMode(11, 5, 5, block[35]);
            AssertMode(12, 7, 8, 9);
        }

        [Fact]
        public void PerModeSendsUseTheModesOwnSlotsAndSkipGathersFrequencyAndAmplitude()
        {
            ushort b = Connect("tcp");
            FillModes(b);
            // Registers 49 to 54 are zeroed first. GATHER, slot 11, is expected to write only its
            // time, b+35, to register 51. DISPERSE1, slot 12, writes b+36 to b+38 to registers 52
            // to 54. NONE writes nothing in this range, so 49 and 50 stay 0.
            Device.SetRegisters(49, 0, 0, 0, 0, 0, 0);
            foreach (MODEL model in new[] { MODEL.GATHER, MODEL.DISPERSE1, MODEL.NONE })
            {
                mModel = model;
                SendFrequency();
                SendAmplitude();
                SendTime();
            }
            Assert.Equal(new ushort[] { 0, 0, (ushort)(b + 35), (ushort)(b + 36), (ushort)(b + 37), (ushort)(b + 38) },
                Device.Registers(49, 6));
        }

        [Theory, InlineData("tcp"), InlineData("serial")]
        public void SendsAndLoadsMotorsLightsAndFeeder(string transport)
        {
            ushort b = Connect(transport);
            VibrateData d = mVibrateData;
            // The motors are expected at registers 64 to 67. Distinct values for each call show
            // that each single send writes only its own register.
            d.LeftUpMotor = b; d.RightUpMotor = (ushort)(b + 1); d.LeftDowmMotor = (ushort)(b + 2); d.RightDowmMotor = (ushort)(b + 3);
            SendAllMotorParam();
            Assert.Equal(new[] { b, (ushort)(b + 1), (ushort)(b + 2), (ushort)(b + 3) }, Device.Registers(64, 4));
            d.LeftUpMotor = 11; d.RightUpMotor = 12; d.LeftDowmMotor = 13; d.RightDowmMotor = 14;
            SendLeftUpMotorParam(); SendRightUpMotorParam(); SendLeftDowmMotorParam(); SendRightDowmMotorParam();
            Assert.Equal(new ushort[] { 11, 12, 13, 14 }, Device.Registers(64, 4));
            Device.SetRegisters(64, b, 22, 23, 24);
            LoadAllMotorParam();
            Assert.Equal(new ushort[] { b, 22, 23, 24 }, new[] { d.LeftUpMotor, d.RightUpMotor, d.LeftDowmMotor, d.RightDowmMotor });

            // Lights A and B are at registers 80 and 81; the XL values of lights A and B are at 82
            // and 83.
            d.LightA = b; d.LightB = (ushort)(b + 1);
            SendLightParam();
            Assert.Equal(new[] { b, (ushort)(b + 1) }, Device.Registers(80, 2));
            d.LightA = 31; d.LightB = 32; d.LaghtXLA = b; d.LaghtXLB = 34;
            SendLightAParam(); SendLightBParam(); SendLightAXLParam(); SendLightBXLParam();
            Assert.Equal(new ushort[] { 31, 32, b, 34 }, Device.Registers(80, 4));
            Device.SetRegisters(80, 41, b, 43, 44);
            LoadLightParam();
            Assert.Equal(new ushort[] { 41, b, 43, 44 }, new[] { d.LightA, d.LightB, d.LaghtXLA, d.LaghtXLB });

            d.FeederVoltage = b; d.FeederFrequency = (ushort)(b + 1);
            SendFeederParam();
            Assert.Equal(new[] { b, (ushort)(b + 1) }, Device.Registers(192, 2));
            // The feeder's voltage and frequency are at registers 192 and 193, while its time and
            // model are at 176 and 177.
            d.FeederVoltage = 51; d.FeederFrequency = 52; d.FeederTime = b; d.FeederModel = 54;
            SendFeederVoltageParam(); SendFeederFrequencyParam(); SendFeederTimeParam(); SendFeederModelParam();
            Assert.Equal(new ushort[] { 51, 52 }, Device.Registers(192, 2));
            Assert.Equal(new ushort[] { b, 54 }, Device.Registers(176, 2));
            Device.SetRegisters(192, 61, b);
            LoadFeederParam();
            Assert.Equal(new ushort[] { 61, b }, new[] { d.FeederVoltage, d.FeederFrequency });

            // All five coils are reset first. The check only shows that the five calls together
            // set them, not which call sets which coil.
            Coils(false, 5, 6, 7, 86, 87);
            d.LigthAAuto = d.LigthBAuto = true;
            LightAControl(true); LightBControl(true); SendLightAAutoParam(); SendLightBAutoParam(); FeederControl(true);
            AssertCoils(5, 6, 7, 86, 87);
        }

        [Theory, InlineData("tcp"), InlineData("serial")]
        public void SendsAndLoadsCombinedVibration(string transport)
        {
            ushort b = Connect(transport);
            for (int s = 0; s < 2; s++)
                for (int i = 0; i < 8; i++)
                {
                    Process step = mVibrateData.CombinedVibrate[s].ArryProcess[i];
                    // Step i of sequence s is expected with its mode at register 96+16s+2i and its
                    // time right after it. The syntony angle and intensity values are offset by
                    // 100 so they cannot be confused with mode and time values.
                    step.Mode = (ushort)(b + 16 * s + 2 * i);
                    step.Time = (ushort)(b + 16 * s + 2 * i + 1);
                    step.Syntonyangle = (ushort)(b + 100 + 16 * s + 2 * i);
                    step.Syntonyintensity = (ushort)(b + 100 + 16 * s + 2 * i + 1);
                }
            SenCombinedParam();
            // SenCombinedParam is expected to write both sequences' mode and time pairs, 32
            // registers from 96.
            Assert.Equal(Enumerable.Range(b, 32).Select(v => (ushort)v), Device.Registers(96, 32));
            SendCombindSyntonyParam();
            Assert.Equal(Enumerable.Range(b + 100, 16).Select(v => (ushort)v), Device.Registers(160, 16));
            // SendCombindSyntonyParam wrote the first sequence's angle and intensity pairs to
            // registers 160 to 175. With CombinedModel set to 1, SendDefaultSyntony is expected to
            // put the second sequence's pairs, b+116 to b+131, into the same registers.
            CombinedModel = 1;
            SendDefaultSyntony();
            Assert.Equal(Enumerable.Range(b + 116, 16).Select(v => (ushort)v), Device.Registers(160, 16));

            Device.SetRegisters(96, Enumerable.Range(b + 200, 32).Select(v => (ushort)v).ToArray());
            Device.SetRegisters(160, Enumerable.Range(b + 300, 16).Select(v => (ushort)v).ToArray());
            mVibrateData = new VibrateData();
            LoadCombinedParam();
            LoadResonanceAngle();
            Process[] first = mVibrateData.CombinedVibrate[0].ArryProcess, second = mVibrateData.CombinedVibrate[1].ArryProcess;
            // Examples traced from the presets: first[7].Mode comes from register 110 (b+214),
            // second[0].Mode from register 112 (b+216) and second[7].Time from register 127
            // (b+231). The syntony values fill the first sequence from register 160 (b+300) to 175
            // (b+315).
            Assert.Equal(new[] { b + 200, b + 201, b + 214, b + 215, b + 216, b + 231, b + 300, b + 301, b + 315 },
                new int[] { first[0].Mode, first[0].Time, first[7].Mode, first[7].Time, second[0].Mode, second[7].Time,
                    first[0].Syntonyangle, first[0].Syntonyintensity, first[7].Syntonyintensity });

            // Unlike SendModel, each Combined call replaces the whole register, so the 0xFF00
            // preset does not survive. The expected values are 30, 29 and 28.
            Device.SetRegisters(15, 0xFF00);
            Combined1_Enabled();
            Assert.Equal(30, Device.Register(15));
            Combined2_Enabled();
            Assert.Equal(29, Device.Register(15));
            Combined3_Enabled();
            Assert.Equal(28, Device.Register(15));
        }

        [Theory, InlineData("tcp"), InlineData("serial")]
        public void SendsAndLoadsAllParametersAtOnce(string transport)
        {
            ushort b = Connect(transport);
            ushort[] block = FillModes(b);
            VibrateData d = mVibrateData;
            d.LeftUpMotor = b; d.RightDowmMotor = (ushort)(b + 1);
            d.FeederVoltage = (ushort)(b + 2); d.FeederFrequency = (ushort)(b + 3);
            d.LightA = (ushort)(b + 4); d.LightB = (ushort)(b + 5);
            SenAllParam();
            // These three registers are set outside SenAllParam: light A's XL value, the first
            // combined mode and the first sequence's last syntony intensity. Seeing them after
            // LoadAllParam shows that the load reads those areas too.
            Device.SetRegisters(82, (ushort)(b + 6));
            Device.SetRegisters(96, (ushort)(b + 7));
            Device.SetRegisters(175, (ushort)(b + 8));

            mVibrateData = new VibrateData();
            LoadAllParam();
            d = mVibrateData;
            AssertMode(0, b, (ushort)(b + 1), (ushort)(b + 2));
            // As in the per-area load, mode 11's frequency and amplitude come back as 5.
            AssertMode(11, 5, 5, block[35]);
            Assert.Equal(Enumerable.Range(b, 9).Select(v => (ushort)v), new[] { d.LeftUpMotor, d.RightDowmMotor,
                d.FeederVoltage, d.FeederFrequency, d.LightA, d.LightB, d.LaghtXLA,
                d.CombinedVibrate[0].ArryProcess[0].Mode, d.CombinedVibrate[0].ArryProcess[7].Syntonyintensity });
        }

        [Theory, InlineData("tcp"), InlineData("serial")]
        public void SendsRecoversAndLoadsFactoryDefaults(string transport)
        {
            ushort b = Connect(transport);
            // After register 2064 is zeroed, SenAllDefaultParam is expected to write 43605 there.
            // RecoverDefaultParam is expected to reset register 2079 from 1 to 0.
            Device.SetRegisters(2064, 0);
            SenAllDefaultParam();
            Assert.Equal(43605, Device.Register(2064));
            Device.SetRegisters(2079, 1);
            RecoverDefaultParam();
            Assert.Equal(0, Device.Register(2079));

            ushort[] block = FillModes(b);
            VibrateData d = mVibrateData;
            d.LeftUpMotor = b; d.RightUpMotor = 1; d.LeftDowmMotor = 2; d.RightDowmMotor = 3;
            d.FeederVoltage = 4; d.FeederFrequency = b;
            // The default blocks are expected at registers 272 (modes), 320 (motors) and 384
            // (feeder voltage and frequency).
            SendDefaultModelParam();
            SendDefaultMotorParam();
            SendDefaultFeederParam();
            Assert.Equal(block, Device.Registers(272, 36));
            Assert.Equal(new ushort[] { b, 1, 2, 3 }, Device.Registers(320, 4));
            Assert.Equal(new ushort[] { 4, b }, Device.Registers(384, 2));

            mVibrateData = new VibrateData();
            LoadAllDefaultParam();
            AssertModes0To10(block);
            // Unlike LoadAllModelParam, the default load leaves mode 11's frequency and amplitude
            // at 0 and all of mode 12 at 0, even though 5 was written to the default block.
            AssertMode(11, 0, 0, block[35]);
            AssertMode(12, 0, 0, 0);
            Assert.Equal(new ushort[] { b, 1, 2, 3, 4, b }, new[] { mVibrateData.LeftUpMotor, mVibrateData.RightUpMotor,
                mVibrateData.LeftDowmMotor, mVibrateData.RightDowmMotor, mVibrateData.FeederVoltage, mVibrateData.FeederFrequency });
        }

        [Theory, InlineData("tcp"), InlineData("serial")]
        public void ChangeSerialWritesTheBaudOnlyWithAMaster(string transport)
        {
            Connect(transport);
            ChangeSerial(9600);
            Assert.Equal(9600, Device.Register(209));
            DisConnect();
            // After DisConnect there is no master, so the second call must leave register 209 at
            // 9600.
            ChangeSerial(19200);
            Assert.Equal(9600, Device.Register(209));
        }
    }
}
