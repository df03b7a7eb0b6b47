using System;
using System.Text;
using System.Threading;
using IXVADOR.VibratePlate;
using Xunit;

namespace Tests
{
    public class SerialPortTests
    {
        private static string Exchange(IXVADORSerialPort port, byte[] request, Func<string> read)
        {
            port.Write(request, 0, request.Length);
            // Polls up to 100 times, 20 ms apart (about 2 s), until the seven reply bytes are
            // waiting: address, function, byte count, two data bytes and two CRC bytes. Reading
            // earlier could return only part of the reply.
            for (int i = 0; i < 100 && port.com.BytesToRead < 7; i++) Thread.Sleep(20);
            return read();
        }

        [Fact]
        public void TerminalSendsAFrameAndShowsTheReplyAsHexOrText()
        {
            Device.SetRegisters(1, 0x4A3F);
            var port = new IXVADORSerialPort();
            Assert.NotNull(port.GetPortNames());
            port.InitPort(Device.Serial, 115200, 8, 0, 0);
            Assert.True(port.OpenSerial());
            try
            {
                Assert.True(port.IsOpen());
                // Opening a port that is already open must throw exactly Exception.
                Assert.Throws<Exception>(() => port.OpenSerial());
                // Modbus RTU: read holding register 1 of slave 1; the reply holds 0x4A3F.
                byte[] request = port.GetBytesFromString("01 03 00 01 00 01 D5 CA");
                port.RecHex = true;
                Assert.Equal("01 03 02 4A 3F CF 34", Exchange(port, request, port.Received));
                port.RecHex = false;
                // With RecHex off, the same seven reply bytes are expected as text decoded with
                // Encoding.Default.
                string text = Encoding.Default.GetString(new byte[] { 1, 3, 2, 0x4A, 0x3F, 0xCF, 0x34 });
                Assert.Equal(text, Exchange(port, request, port.ReadSerial));
            }
            finally
            {
                port.Close();
            }
            Assert.False(port.IsOpen());
        }

        [Fact]
        public void GetBytesFromStringThrowsOnEmptyDoubledSpaceOrOverlargeToken()
        {
            var port = new IXVADORSerialPort();
            Assert.ThrowsAny<Exception>(() => port.GetBytesFromString(""));
            Assert.ThrowsAny<Exception>(() => port.GetBytesFromString("0A  FF"));
            // The token "100" is above 0xFF, so it cannot fit in one byte.
            Assert.ThrowsAny<Exception>(() => port.GetBytesFromString("100"));
        }
    }
}
