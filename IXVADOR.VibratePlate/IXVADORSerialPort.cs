/*
 * Wraps one System.IO.Ports.SerialPort, held in com, that every method uses: InitPort sets the
 * port's settings from integer codes, OpenSerial opens it, Write sends raw bytes, and Received or
 * ReadSerial drain whatever bytes are already buffered. The RecHex flag picks how those bytes come
 * back: as space-separated hex text or decoded with Encoding.Default. GetStringFromBytes and
 * GetBytesFromString convert between byte arrays and that hex text. Call InitPort before
 * OpenSerial, since SerialPort does not allow PortName to change while the port is open.
 */
using System;
using System.Text;
using System.IO.Ports;

namespace IXVADOR.VibratePlate
{
    public class IXVADORSerialPort
    {
        /// <summary>
        /// The single port instance shared by every method here; it is public, so callers can also
        /// reach it directly.
        /// </summary>
        public System.IO.Ports.SerialPort com = new System.IO.Ports.SerialPort();
        private int m_AnswerMode;
        /// <summary>
        /// True makes Received and ReadSerial return hex text; false decodes the bytes with
        /// Encoding.Default.
        /// </summary>
        private bool m_RecHex;

        public int AnswerMode
        {
            get
            {
                return m_AnswerMode;
            }

            set
            {
                m_AnswerMode = value;
            }
        }
        public bool RecHex
        {
            get
            {
                return m_RecHex;
            }

            set
            {
                m_RecHex = value;
            }
        }


        public bool IsOpen()
        {
            return com.IsOpen;
        }

        public void Close()
        {
            try
            {
                com.Close();
            }
            catch (Exception ex)
            {
                
                throw ex;
            }
        }
        public void Write(byte[] data, int offset, int length)
        {
            try
            {
                com.Write(data, offset, length);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public string[] GetPortNames()
        {
            return System.IO.Ports.SerialPort.GetPortNames();
        }

        /// <summary>
        /// Stop-bit codes 0 to 3 map to One, Two, OnePointFive and None, and parity codes 0 to 2
        /// map to None, Odd and Even; any other code leaves that setting as it was.
        /// </summary>
        public void InitPort(string port, int baudrate, int databits, int stopbits, int parity)
        {
            try
            {
                com.PortName = port;
                com.BaudRate = baudrate;
                com.DataBits = databits;
                switch (stopbits)
                {
                    case 0:
                        com.StopBits = StopBits.One;
                        break;
                    case 1:
                        com.StopBits = StopBits.Two;
                        break;
                    case 2:
                        com.StopBits = StopBits.OnePointFive;
                        break;
                    case 3:
                        com.StopBits = StopBits.None;
                        break;
                }
                switch (parity)
                {
                    case 0:
                        com.Parity = Parity.None;
                        break;
                    case 1:
                        com.Parity = Parity.Odd;
                        break;
                    case 2:
                        com.Parity = Parity.Even;
                        break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public string Received()
        {
            try
            {
                // Only bytes already in the receive buffer are read, with no waiting; if none have
                // arrived, n is 0 and the result is an empty string.
                int n = com.BytesToRead;
                byte[] buf = new byte[n];
                com.Read(buf, 0, n);
                string result = "";
                if (RecHex)
                {
                    result = GetStringFromBytes(buf);
                }
                else
                {
                    result = System.Text.Encoding.Default.GetString(buf);
                }
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        public delegate void showReceiveDelegate(string text);

        /// <summary>
        /// Same steps and result as Received: read the buffered bytes, then format them by RecHex.
        /// </summary>
        public string ReadSerial()
        {
            try
            {
                string result = "";
                

                int count = com.BytesToRead;

                byte[] readBuffer = new byte[count];

                com.Read(readBuffer, 0, count);


                if (RecHex)
                {
                    result = GetStringFromBytes(readBuffer);
                }
                else
                {
                    result = System.Text.Encoding.Default.GetString(readBuffer);
                }

                return result;

            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        public byte[] GetBytesFromString(string pString)
        {
            // Tokens must be hex numbers separated by single spaces, for example "0A FF 3" gives
            // 0x0A, 0xFF, 0x03. A double or trailing space makes an empty token, and
            // Convert.ToInt32 throws on it.
            string[] sa = pString.Split(' ');
            byte[] bret = new byte[sa.Length];
            for (int i = 0; i < sa.Length; i++)
            {
                // Convert.ToByte throws OverflowException for a token above FF, such as "100".
                bret[i] = Convert.ToByte(Convert.ToInt32(sa[i], 16));//直接把ASC码或16进制 转成16进制 byte 根据个数转成byte数组

            }
            return bret;
        }

        public string GetStringFromBytes(byte[] readBuffer)
        {
            string strRead = "";
            for (int i = 0; i < readBuffer.Length; i++)
            {
                // Each byte becomes uppercase hex padded to two digits plus a space, for example
                // 10 gives "0A "; an empty array yields "".
                strRead += readBuffer[i].ToString("X").PadLeft(2, '0') + " ";
            }
            //去除最后一个空格
            strRead = strRead.TrimEnd(' ');
            return strRead;
        }

        /// <summary>
        /// Returns true after opening; opening a port that is already open throws instead, so it
        /// never returns false.
        /// </summary>
        public bool OpenSerial()
        {


            try
            {
                if (!com.IsOpen)
                {
                    com.Open();
                    return true;
                }
                else
                {
                    throw new Exception("串口重复打开");
                }

            }
            catch (Exception ex)
            {

                throw ex;
            }


        }
    }

    public delegate void InvokeDelegate();
}
