/*
 * Drives a vibration plate controller over Modbus through one static master object, which either
 * Connect (serial) or ConnectTcp (network) creates. The shared mVibrateData model sits between the
 * user interface and the device. Load methods read blocks of holding registers into it, and Send
 * methods write its fields back, either as whole blocks or as single registers. Coils switch the
 * plate, the lights and the feeder. Register 15 selects the vibration mode or a combined sequence,
 * and register 1 reports the running bit that WaitStop and GetVibrateState poll. A connect call
 * must come first, because every other call goes through mModbusRtuMaster. Most methods catch
 * exceptions, show the message in a MessageBox and return normally, so their callers cannot tell
 * that a transfer failed.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using melraVik.Communication.Modbus;

namespace IXVADOR.VibratePlate
{
    /// <summary>
    /// Every member is static, so the process has a single device connection, a single parameter
    /// model and a single selected mode. No method here takes a lock, so calls from different
    /// threads use the same master object with no coordination between them.
    /// </summary>
    public class cVibratePlate
    {
        /// <summary>
        /// 振动模式
        /// </summary>
        public enum MODEL
        {
            /// <summary>
            /// A member's numeric value indexes mVibrateData.ArryVibrMode and picks the register
            /// triple 16 + 3 × value (frequency, amplitude, time) that SendFrequency, SendAmplitude
            /// and SendTime use. For UP that is 16, 17 and 18. The 4-bit code that SendModel writes
            /// to register 15 equals the value for UP through LEFTDOWM and for DISPERSE1, but
            /// differs for the other members.
            /// </summary>
            UP = 0,
            DOWM = 1,
            LEFT = 2,
            RIGHT = 3,
            LEFTUP = 4,
            RIGHTUP = 5,
            LEFTDOWM = 6,
            /// <summary>
            /// RIGHTDOWM has value 7, so its parameters go to registers 37 to 39. SendModel writes
            /// code 8 for it, which is bit 3 alone.
            /// </summary>
            RIGHTDOWM = 7,
            /// <summary>
            /// LEFTRIGHTCENTER has value 8, so its parameters go to registers 40 to 42. SendModel
            /// writes code 9 for it (bits 0 and 3).
            /// </summary>
            LEFTRIGHTCENTER = 8,
            UPDOWMCENTER = 9,
            DISPERSE = 10,
            /// <summary>
            /// GATHER has value 11, but SendModel writes code 7 for it (bits 0 to 2). SendFrequency
            /// and SendAmplitude write nothing for it, and SendAllModelParam sends fixed values of
            /// 5 in its frequency and amplitude slots (registers 49 and 50). Only its time, at
            /// register 51, comes from the model.
            /// </summary>
            GATHER = 11,
            DISPERSE1 = 12,
            /// <summary>
            /// NONE is 16, outside the 0 to 12 range the switches handle. It falls to their default
            /// branches: SendModel writes code 15 (all four low bits set), and the frequency,
            /// amplitude and time senders write nothing.
            /// </summary>
            NONE = 16
        };

        /// <summary>
        /// 振动数据
        /// </summary>
        public static VibrateData mVibrateData = new VibrateData();

        /// <summary>
        /// 连接标志
        /// </summary>
        public static bool bConnect = false;

        /// <summary>
        /// 电压值
        /// </summary>
        public static float VibrateVoltage = 24.0f;

        /// <summary>
        /// GetState fills this array, and index i holds bit i of register 1. GetState assigns a new
        /// array rather than writing into this one, so a reference taken before the call keeps the
        /// old values.
        /// </summary>
        public static bool[] bStateArry = new bool[16];

        /// <summary>
        /// This is the mode that SendModel, SendFrequency, SendAmplitude and SendTime act on, so
        /// set it before calling them. It starts at NONE, which makes those senders write either
        /// the all-ones code or nothing at all.
        /// </summary>
        public static MODEL mModel = MODEL.NONE;

        /// <summary>
        /// 联合振动选择
        /// </summary>
        public static int CombinedModel = 0;

        /// <summary>
        /// Modbus——RTU连接件
        /// </summary>
        public static ModbusRtuMaster mModbusRtuMaster;

        /// <summary>
        /// Modbus——TCP连接件
        /// </summary>
        public static ModbusTcpMaster mModbusTcpMaster;

        /// <summary>
        /// UShort转换BoolArray
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool[] UshortToBoolArray(ushort value)
        {
            // Bit i of the value goes to index i, least significant bit first. For example, 5
            // (binary 101) gives true at indices 0 and 2 and false at the other 14.
            bool[] boolArray = new bool[16];
            // The loop runs exactly 16 times, so every bit of the ushort is covered and the array
            // length is always 16.
            for (ushort i = 0; i < 16; i++)
            {
                // 1 << i is computed as an int, and for i from 0 to 15 it stays within the ushort
                // range, so the mask test never overflows.
                if ((value & (1 << i)) != 0)
                {
                    boolArray[i] = true;
                }
                else
                {
                    boolArray[i] = false;
                }
            }
            return boolArray;
        }

        /// <summary>
        /// BoolArray转换UShort
        /// </summary>
        /// <param name="boolArray"></param>
        /// <returns></returns>
        public static ushort BoolArrayToUshort(bool[] boolArray)
        {
            // This is the inverse of UshortToBoolArray: index i becomes bit i. For example, true
            // at indices 0 and 2 gives 5.
            ushort value = 0;
            // Only indices 0 to 15 are read. An array shorter than 16 throws
            // IndexOutOfRangeException, and any elements past 15 are ignored.
            for (int i = 0; i < 16; i++)
            {
                if (boolArray[i])
                {
                    // The cast to ushort is needed because 1 << i is an int. For i = 15 the mask
                    // is 32768, which still fits.
                    value |= (ushort)(1 << i);
                }
                else
                {
                    value &= (ushort)~(1 << i);
                }
            }
            return value;
        }

        /// <summary>
        /// 串口连接
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="SlaveStation"></param>
        /// <param name="aBaudRate"></param>
        /// <returns></returns>
        public static bool Connect(string portName, Byte SlaveStation = 1, int aBaudRate = 115200)
        {
            // Any exception from opening the port or from the probe read falls to the catch block,
            // which turns it into a false result instead of letting it propagate.
            try
            {
                // When a master already exists, whether it was opened here or by ConnectTcp, the
                // method returns true without opening portName. A call with a different port or
                // baud rate therefore keeps the existing connection; call DisConnect first to
                // switch.
                if (mModbusRtuMaster == null)
                {
                    // Line is 8 data bits, one stop bit, no parity.
                    mModbusRtuMaster = new ModbusRtuMaster(portName, aBaudRate, Parity.None, 8, StopBits.One);
                    // WriteTimeout is set before the probe read so that a stalled write fails
                    // within 2000 ms instead of blocking.
                    mModbusRtuMaster.WriteTimeout = 2000;
                    // SlaveAddress must be set before the probe, because the probe and every later
                    // call pass this field as the station number.
                    mModbusRtuMaster.SlaveAddress = SlaveStation;
                    // This read of register 1 is the connection check: the value is thrown away,
                    // and only the absence of an exception matters. It also runs before IsNetwork
                    // is set to false.
                    mModbusRtuMaster.ReadHoldingRegister(mModbusRtuMaster.SlaveAddress, 1);
                    mModbusRtuMaster.IsNetwork = false;
                    // bConnect is set only after the probe succeeds. On failure it keeps whatever
                    // value it had before this call.
                    bConnect = true;
                }
                return true;
            }
            catch (Exception)
            {
                // The null-conditional operator covers the case where the constructor itself
                // threw, leaving the field null. Clearing the field afterwards lets the next
                // Connect or ConnectTcp create a fresh master.
                mModbusRtuMaster?.Dispose();
                mModbusRtuMaster = null;
                return false;
            }
        }

        /// <summary>
        /// 断开TCP/IP连接
        /// </summary>
        /// <returns></returns>
        public static void CloseTcp()
        {
            // This calls CloseTcp on the master and drops the reference, but bConnect keeps its
            // value. DisConnect is the method that clears that flag. With no master, the call does
            // nothing.
            mModbusRtuMaster?.CloseTcp();
            mModbusRtuMaster = null;
        }

        /// <summary>
        /// TCP/IP连接
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public static bool ConnectTcp(string ip, String port = "502", Byte SlaveStation = 2)
        {
            try
            {
                // TCP uses the same mModbusRtuMaster field as the serial path, so serial and TCP
                // connections exclude each other. An existing master of either kind makes this
                // return true without connecting to ip.
                if (mModbusRtuMaster == null)
                {
                    // The port is passed as a string, defaulting to "502". The default station is
                    // 2, whereas Connect defaults to 1.
                    mModbusRtuMaster = new ModbusRtuMaster(ip, port);
                    mModbusRtuMaster.IsNetwork = true;
                    mModbusRtuMaster.SlaveAddress = SlaveStation;
                    // The same register 1 probe as the serial path. Here IsNetwork is already true
                    // before the probe runs.
                    mModbusRtuMaster.ReadHoldingRegister(mModbusRtuMaster.SlaveAddress, 1);
                    // As in Connect, bConnect is set only after the probe read returns.
                    bConnect = true;
                }
                return true;
            }
            catch (Exception)
            {
                mModbusRtuMaster?.Dispose();
                mModbusRtuMaster = null;
                return false;
            }
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        public static void DisConnect()
        {
            // Disposing and nulling the master lets a later Connect or ConnectTcp create a new
            // one. Without a master, only the flag is cleared.
            if (mModbusRtuMaster != null)
            {
                mModbusRtuMaster.Dispose();
                mModbusRtuMaster = null;
            }
            // This is the only method here that sets bConnect back to false.
            bConnect = false;
        }

        public static void Test()
        {
            // This passes the current station and 100 to the master's Test method. There is no
            // null check and no try/catch, so it throws if no connection exists.
            mModbusRtuMaster.Test(mModbusRtuMaster.SlaveAddress, 100);
        }

        public static void SendModel()
        {
            try
            {
                // SendModel does a read-modify-write of register 15. It reads the register first
                // so that bits 4 to 15 go back unchanged, and the switch replaces only bits 0 to
                // 3.
                ushort value = mModbusRtuMaster.ReadHoldingRegister(mModbusRtuMaster.SlaveAddress, 15);
                bool[] bArry = UshortToBoolArray(value);
                // Bits 0 to 3 form a binary code, with bit 0 as the least significant. For
                // example, RIGHT sets bits 0 and 1, which is code 3. The code follows the enum
                // value for UP through LEFTDOWM and for DISPERSE1 only.
                switch (mModel)
                {
                    case MODEL.UP:
                        {
                            // UP clears all four bits, which is code 0.
                            bArry[0] = false;
                            bArry[1] = false;
                            bArry[2] = false;
                            bArry[3] = false;
                            break;
                        }
                    // DOWM sets bit 0 only, which is code 1.
                    case MODEL.DOWM:
                        {
                            bArry[0] = true;
                            bArry[1] = false;
                            bArry[2] = false;
                            bArry[3] = false;
                            break;
                        }
                    case MODEL.LEFT:
                        {
                            bArry[0] = false;
                            bArry[1] = true;
                            bArry[2] = false;
                            bArry[3] = false;
                            break;
                        }
                    // RIGHT sets bits 0 and 1, which is code 3.
                    case MODEL.RIGHT:
                        {
                            bArry[0] = true;
                            bArry[1] = true;
                            bArry[2] = false;
                            bArry[3] = false;
                            break;
                        }
                    // LEFTUP sets bit 2 only, which is code 4.
                    case MODEL.LEFTUP:
                        {
                            bArry[0] = false;
                            bArry[1] = false;
                            bArry[2] = true;
                            bArry[3] = false;
                            break;
                        }
                    case MODEL.RIGHTUP:
                        {
                            bArry[0] = true;
                            bArry[1] = false;
                            bArry[2] = true;
                            bArry[3] = false;
                            break;
                        }
                    case MODEL.LEFTDOWM:
                        {
                            bArry[0] = false;
                            bArry[1] = true;
                            bArry[2] = true;
                            bArry[3] = false;
                            break;
                        }
                    // GATHER takes code 7 (bits 0, 1 and 2), the next code after LEFTDOWM, even
                    // though its enum value is 11.
                    case MODEL.GATHER:
                        {
                            bArry[0] = true;
                            bArry[1] = true;
                            bArry[2] = true;
                            bArry[3] = false;
                            break;
                        }
                    // RIGHTDOWM takes code 8 (bit 3 alone), one higher than its enum value of 7.
                    // LEFTRIGHTCENTER, UPDOWMCENTER and DISPERSE follow with codes 9, 10 and 11.
                    case MODEL.RIGHTDOWM:
                        {
                            bArry[0] = false;
                            bArry[1] = false;
                            bArry[2] = false;
                            bArry[3] = true;
                            break;
                        }
                    case MODEL.LEFTRIGHTCENTER:
                        {
                            bArry[0] = true;
                            bArry[1] = false;
                            bArry[2] = false;
                            bArry[3] = true;
                            break;
                        }
                    case MODEL.UPDOWMCENTER:
                        {
                            bArry[0] = false;
                            bArry[1] = true;
                            bArry[2] = false;
                            bArry[3] = true;
                            break;
                        }
                    case MODEL.DISPERSE:
                        {
                            bArry[0] = true;
                            bArry[1] = true;
                            bArry[2] = false;
                            bArry[3] = true;
                            break;
                        }
                    // DISPERSE1 sets bits 2 and 3, which is code 12, equal to its enum value.
                    case MODEL.DISPERSE1:
                        {
                            bArry[0] = false;
                            bArry[1] = false;
                            bArry[2] = true;
                            bArry[3] = true;
                            break;
                        }
                    // NONE and any value not listed set all four bits, which is code 15.
                    default:
                        {
                            bArry[0] = true;
                            bArry[1] = true;
                            bArry[2] = true;
                            bArry[3] = true;
                            break;
                        }
                }
                // The whole 16-bit register is written back, so bits that changed on the device
                // between the read and this write are overwritten with the values read above.
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 15, BoolArrayToUshort(bArry));
            }
            catch (Exception ex)
            {
                // A failure in either the read or the write is reported here. If the read fails,
                // nothing is written.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 发送当前模式的频率数据到下位机
        /// </summary>
        public static void SendFrequency()
        {
            // The index is used only inside the handled cases, so NONE (16) is never used as an
            // array index here. Only motor 0's frequency is sent, because LoadAllModelParam keeps
            // all four motors of a mode at the same values.
            int ModelIndex = (int)mModel;
           // Frequency sits at 16 + 3 × mode. For example, LEFT (2) goes to register 22 and
           // DISPERSE1 (12) to 52. There is no try/catch, so a null master or a failed write
           // throws to the caller.
           switch (mModel)
            {
                case MODEL.UP:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 16, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Frequency);
                        break;
                    }
                case MODEL.DOWM:
                    {
                        // 发送下位机当前振动模式频率值
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 19, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Frequency);
                        break;
                    }
                case MODEL.LEFT:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 22, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Frequency);
                        break;
                    }
                case MODEL.RIGHT:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 25, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Frequency);
                        break;
                    }
                case MODEL.LEFTUP:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 28, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Frequency);
                        break;
                    }
                case MODEL.RIGHTUP:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 31, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Frequency);
                        break;
                    }
                case MODEL.LEFTDOWM:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 34, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Frequency);
                        break;
                    }
                case MODEL.RIGHTDOWM:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 37, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Frequency);
                        break;
                    }
                case MODEL.LEFTRIGHTCENTER:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 40, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Frequency);
                        break;
                    }
                case MODEL.UPDOWMCENTER:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 43, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Frequency);
                        break;
                    }
                case MODEL.DISPERSE:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 46, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Frequency);
                        break;
                    }
                // GATHER sends no frequency. Its frequency slot, register 49, receives only the
                // fixed 5 from SendAllModelParam.
                case MODEL.GATHER:
                    {
                        break;
                    }
                case MODEL.DISPERSE1:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 52, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Frequency);
                        break;
                    }
                // NONE writes nothing, so calling this with no mode selected has no effect on the
                // device.
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// 发送当前模式的振幅数据到下位机
        /// </summary>
        public static void SendAmplitude()
        {
            // Amplitude sits at 16 + 3 × mode + 1. For example, UP goes to 17 and DISPERSE (10) to
            // 47. As with SendFrequency, motor 0's value stands for the whole mode, and exceptions
            // are not caught.
            int ModelIndex = (int)mModel;
            switch (mModel)
            {
                case MODEL.UP:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 17, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Amplitude);
                        break;
                    }
                case MODEL.DOWM:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 20, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Amplitude);
                        break;
                    }
                case MODEL.LEFT:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 23, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Amplitude);
                        break;
                    }
                case MODEL.RIGHT:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 26, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Amplitude);
                        break;
                    }
                case MODEL.LEFTUP:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 29, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Amplitude);
                        break;
                    }
                case MODEL.RIGHTUP:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 32, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Amplitude);
                        break;
                    }
                case MODEL.LEFTDOWM:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 35, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Amplitude);
                        break;
                    }
                case MODEL.RIGHTDOWM:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 38, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Amplitude);
                        break;
                    }
                case MODEL.LEFTRIGHTCENTER:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 41, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Amplitude);
                        break;
                    }
                case MODEL.UPDOWMCENTER:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 44, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Amplitude);
                        break;
                    }
                case MODEL.DISPERSE:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 47, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Amplitude);
                        break;
                    }
                // GATHER sends no amplitude, matching the fixed value of 5 that SendAllModelParam
                // puts in register 50.
                case MODEL.GATHER:
                    {
                        break;
                    }
                case MODEL.DISPERSE1:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 53, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Amplitude);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// 发送当前模式的时间数据到下位机
        /// </summary>
        public static void SendTime()
        {
            // Time sits at 16 + 3 × mode + 2. For example, RIGHTDOWM (7) goes to 39. GATHER is
            // handled in this method, unlike in the frequency and amplitude senders.
            int ModelIndex = (int)mModel;
            switch (mModel)
            {
                case MODEL.UP:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 18, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Time);
                        break;
                    }
                case MODEL.DOWM:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 21, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Time);
                        break;
                    }
                case MODEL.LEFT:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 24, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Time);
                        break;
                    }
                case MODEL.RIGHT:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 27, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Time);
                        break;
                    }
                case MODEL.LEFTUP:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 30, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Time);
                        break;
                    }
                case MODEL.RIGHTUP:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 33, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Time);
                        break;
                    }
                case MODEL.LEFTDOWM:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 36, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Time);
                        break;
                    }
                case MODEL.RIGHTDOWM:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 39, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Time);
                        break;
                    }
                case MODEL.LEFTRIGHTCENTER:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 42, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Time);
                        break;
                    }
                case MODEL.UPDOWMCENTER:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 45, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Time);
                        break;
                    }
                case MODEL.DISPERSE:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 48, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Time);
                        break;
                    }
                // GATHER's time goes to register 51, which is 16 + 3 × 11 + 2. That is the same
                // slot SendAllModelParam fills from mode 11.
                case MODEL.GATHER:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 51, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Time);
                        break;
                    }
                case MODEL.DISPERSE1:
                    {
                        mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 54, mVibrateData.ArryVibrMode[ModelIndex].ArryVibrMotor[0].Time);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        //  中断
        public static void Enabled(bool bEnabled)
        {
            try
            {
                // Coil 8 is set to the given state. Errors are shown rather than thrown, so the
                // caller cannot tell whether the coil changed.
                mModbusRtuMaster.WriteCoil(mModbusRtuMaster.SlaveAddress, 8, bEnabled);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 等待运动完成
        /// </summary>
        public static void WaitStop()
        {
            try
            {
                // Polls bit 0 of register 1 (running) every 200 ms until it clears. There is no
                // timeout, so the calling thread blocks for as long as the bit stays set. On the UI
                // thread, that freezes the form.
                while (true)
                {
                    ushort ushValue = mModbusRtuMaster.ReadHoldingRegister(mModbusRtuMaster.SlaveAddress, 1);
                    bool[] bArry = UshortToBoolArray(ushValue);
                    if (!bArry[0])
                    {
                        break;
                    }
                    Thread.Sleep(200);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// 获取振动状态
        /// </summary>
        public static bool GetVibrateState()
        {
            // Bit 0 of register 1 is the running bit that WaitStop also polls. This method has no
            // try/catch and no null check, so it throws when no connection exists or the read
            // fails.
            ushort ushValue = mModbusRtuMaster.ReadHoldingRegister(mModbusRtuMaster.SlaveAddress, 1);
            // The returned bit is true while the plate is running.
            bool[] bArry = UshortToBoolArray(ushValue);
            // 运动中 屏蔽其他操作
            return bArry[0];
        }

        /// <summary>
        /// 读取电压值
        /// </summary>
        /// <returns>结果(失败:false 成功:true)</returns>
        public static bool GetVibrateVoltage()
        {
            // Without a master the method returns false and VibrateVoltage keeps its previous
            // value, initially 24.0. A failed read is not caught and throws to the caller.
            if (mModbusRtuMaster == null) return false;
            ushort ushValue = mModbusRtuMaster.ReadHoldingRegister(mModbusRtuMaster.SlaveAddress, 2);
            // Register 2 holds the voltage in tenths of a volt: a raw value of 245 becomes 24.5f.
            // The division is in float, so the fractional part is kept.
            VibrateVoltage = ushValue / 10.0f;
            return true;
        }

        /// <summary>
        /// 获取振动盘状态
        /// </summary>
        /// <returns></returns>
        public static bool GetState()
        {
            // Like GetVibrateState, this reads register 1, but it keeps all 16 bits in bStateArry
            // rather than only bit 0.
            ushort ushValue = mModbusRtuMaster.ReadHoldingRegister(mModbusRtuMaster.SlaveAddress, 1);
            bStateArry = UshortToBoolArray(ushValue);
            // The result is true whenever the method returns. A failed read throws instead of
            // returning false.
            return true;
        }

        public static void SenAllParam()
        {
            try
            {
                // Each of these methods catches and shows its own exceptions, so one failing block
                // does not stop the later ones, and the user may see several message boxes.
                // Combined sequences and resonance settings are not part of this batch.
                SendAllModelParam();
                SendAllMotorParam();
                SendFeederParam();
                SendLightParam();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void LoadAllParam()
        {
            try
            {
                // Each loader catches its own errors, so a failed block leaves its part of
                // mVibrateData unchanged while the other parts still load. The loaders write to
                // separate fields, so their order does not change the result.
                LoadAllModelParam();
                LoadAllMotorParam();
                LoadLightParam();
                LoadFeederParam();
                LoadCombinedParam();
                LoadResonanceAngle();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendAllModelParam()
        {
            try
            {
                // The block covers registers 16 to 51: three values (frequency, amplitude, time)
                // for each mode from UP (0) to DISPERSE (10), then the GATHER slots. DISPERSE1's
                // registers, 52 to 54, are outside this block and reach the device only through
                // the single-mode senders.
                ushort[] usArray = new ushort[36];
                // Mode i fills indices 3i to 3i+2. For example, i = 10 fills 30, 31 and 32, which
                // are registers 46 to 48.
                for (int i = 0; i < 11; i++)
                {
                    usArray[i * 3] = mVibrateData.ArryVibrMode[i].ArryVibrMotor[0].Frequency;
                    usArray[i * 3 + 1] = mVibrateData.ArryVibrMode[i].ArryVibrMotor[0].Amplitude;
                    usArray[i * 3 + 2] = mVibrateData.ArryVibrMode[i].ArryVibrMotor[0].Time;
                }
                // GATHER's frequency and amplitude slots get a fixed 5 instead of model values.
                usArray[33] = 5;
                usArray[34] = 5;
                usArray[35] = mVibrateData.ArryVibrMode[11].ArryVibrMotor[0].Time;
                // One multi-register write sends all 36 values, so the whole block is either sent
                // in one request or the error is shown.
                mModbusRtuMaster.WriteHoldingRegisters(mModbusRtuMaster.SlaveAddress, 16, usArray);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void LoadAllModelParam()
        {
            try
            {
                // The read covers 39 registers, 16 to 54, which includes DISPERSE1's triple at 52
                // to 54 that SendAllModelParam does not write. If the device returns fewer values,
                // the indexing below throws, and the catch shows the error with part of the model
                // already overwritten.
                ushort[] usArray = mModbusRtuMaster.ReadHoldingRegisters(mModbusRtuMaster.SlaveAddress, 16, 39);
                // All 13 modes, 0 to 12, are loaded. Each value is copied into motors 0 to 3,
                // which keeps the invariant the senders rely on when they read motor 0 alone.
                for (int i = 0; i < 13; i++)
                {
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[0].Frequency = usArray[i * 3];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[1].Frequency = usArray[i * 3];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[2].Frequency = usArray[i * 3];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[3].Frequency = usArray[i * 3];

                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[0].Amplitude = usArray[i * 3 + 1];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[1].Amplitude = usArray[i * 3 + 1];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[2].Amplitude = usArray[i * 3 + 1];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[3].Amplitude = usArray[i * 3 + 1];

                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[0].Time = usArray[i * 3 + 2];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[1].Time = usArray[i * 3 + 2];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[2].Time = usArray[i * 3 + 2];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[3].Time = usArray[i * 3 + 2];
                }
                // Index 35 is register 51, GATHER's time: 3 × 11 + 2. These lines store it again
                // into all four motors of mode 11.
                mVibrateData.ArryVibrMode[11].ArryVibrMotor[0].Time = usArray[35];
                mVibrateData.ArryVibrMode[11].ArryVibrMotor[1].Time = usArray[35];
                mVibrateData.ArryVibrMode[11].ArryVibrMotor[2].Time = usArray[35];
                mVibrateData.ArryVibrMode[11].ArryVibrMotor[3].Time = usArray[35];
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendAllMotorParam()
        {
            try
            {
                // The four motor values go in the order LeftUp, RightUp, LeftDowm, RightDowm, to
                // registers 64 to 67. The single-motor senders below use the same addresses.
                ushort[] usArray = new ushort[4];
                usArray[0] = mVibrateData.LeftUpMotor;
                usArray[1] = mVibrateData.RightUpMotor;
                usArray[2] = mVibrateData.LeftDowmMotor;
                usArray[3] = mVibrateData.RightDowmMotor;
                mModbusRtuMaster.WriteHoldingRegisters(mModbusRtuMaster.SlaveAddress, 64, usArray);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendLeftUpMotorParam()
        {
            try
            {
                // Register 64 is LeftUpMotor, the first slot of the block that SendAllMotorParam
                // writes.
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 64, mVibrateData.LeftUpMotor);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendRightUpMotorParam()
        {
            try
            {
                // Register 65 is RightUpMotor.
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 65, mVibrateData.RightUpMotor);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendLeftDowmMotorParam()
        {
            try
            {
                // Register 66 is LeftDowmMotor.
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 66, mVibrateData.LeftDowmMotor);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public static void SendRightDowmMotorParam()
        {
            try
            {
                // Register 67 is RightDowmMotor.
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 67, mVibrateData.RightDowmMotor);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        public static void LoadAllMotorParam()
        {
            try
            {
                // The read uses the same four-register layout as SendAllMotorParam, so a save
                // followed by a load returns the same values.
                ushort[] usArray = mModbusRtuMaster.ReadHoldingRegisters(mModbusRtuMaster.SlaveAddress, 64, 4);
                mVibrateData.LeftUpMotor = usArray[0];
                mVibrateData.RightUpMotor = usArray[1];
                mVibrateData.LeftDowmMotor = usArray[2];
                mVibrateData.RightDowmMotor = usArray[3];
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendLightParam()
        {
            try
            {
                // Only LightA and LightB are sent here, to registers 80 and 81. LaghtXLA and
                // LaghtXLB, at registers 82 and 83, are sent only by their single-value senders.
                ushort[] usArray = new ushort[2];
                usArray[0] = mVibrateData.LightA;
                usArray[1] = mVibrateData.LightB;
                mModbusRtuMaster.WriteHoldingRegisters(mModbusRtuMaster.SlaveAddress, 80, usArray);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendLightAParam()
        {
            try
            {
                // Register 80 is the first slot of the block that SendLightParam writes.
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 80, mVibrateData.LightA);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendLightBParam()
        {
            try
            {
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 81, mVibrateData.LightB);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendLightAXLParam()
        {
            try
            {
                // Register 82 holds LaghtXLA, and LoadLightParam reads it back in its second
                // request.
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 82, mVibrateData.LaghtXLA);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendLightBXLParam()
        {
            try
            {
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 83, mVibrateData.LaghtXLB);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        public static void LoadLightParam()
        {
            try
            {
                // The light settings load in two separate requests, 80 to 81 and then 82 to 83. If
                // the second request fails, LightA and LightB have already been updated.
                ushort[] usArray = mModbusRtuMaster.ReadHoldingRegisters(mModbusRtuMaster.SlaveAddress, 80, 2);
                mVibrateData.LightA = usArray[0];
                mVibrateData.LightB = usArray[1];

                ushort[] usArray1 = mModbusRtuMaster.ReadHoldingRegisters(mModbusRtuMaster.SlaveAddress, 82, 2);
                mVibrateData.LaghtXLA = usArray1[0];
                mVibrateData.LaghtXLB = usArray1[1];
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void LightAControl(bool bEnabled)
        {
            try
            {
                // Coil 6 switches light A and coil 7 switches light B. The auto-off settings use
                // the separate coils 86 and 87.
                mModbusRtuMaster.WriteCoil(mModbusRtuMaster.SlaveAddress, 6, bEnabled);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void LightBControl(bool bEnabled)
        {
            try
            {
                mModbusRtuMaster.WriteCoil(mModbusRtuMaster.SlaveAddress, 7, bEnabled);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendFeederParam()
        {
            try
            {
                ushort[] usArry = new ushort[2];
                usArry[0] = mVibrateData.FeederVoltage;
                usArry[1] = mVibrateData.FeederFrequency;
                // Voltage goes to register 192 and frequency to 193 in one write. FeederTime (176)
                // and FeederModel (177) are not part of this block, and LoadFeederParam does not
                // read them either.
                mModbusRtuMaster.WriteHoldingRegisters(mModbusRtuMaster.SlaveAddress, 192, usArry);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendFeederFrequencyParam()
        {
            try
            {
                // Register 193 is the frequency slot of the block that SendFeederParam writes.
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 193, mVibrateData.FeederFrequency);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendFeederVoltageParam()
        {
            try
            {
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 192, mVibrateData.FeederVoltage);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendFeederTimeParam()
        {
            try
            {
                // FeederTime and FeederModel, at registers 176 and 177, are write-only from this
                // class: no loader reads them back into mVibrateData.
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 176, mVibrateData.FeederTime);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendFeederModelParam()
        {
            try
            {
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 177, mVibrateData.FeederModel);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// This writes the LigthAAuto flag to coil 86. Errors are shown, not thrown.
        /// </summary>
        public static void SendLightAAutoParam()
        {
            try
            {
                //A自动关灯
                mModbusRtuMaster.WriteCoil(mModbusRtuMaster.SlaveAddress, 86, mVibrateData.LigthAAuto);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// This writes the LigthBAuto flag to coil 87, next to light A's coil 86.
        /// </summary>
        public static void SendLightBAutoParam()
        {
            try
            {
                //B自动关灯
                mModbusRtuMaster.WriteCoil(mModbusRtuMaster.SlaveAddress, 87, mVibrateData.LigthBAuto);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void LoadFeederParam()
        {
            try
            {
                // The read mirrors SendFeederParam: register 192 is voltage and register 193 is
                // frequency.
                ushort[] usArry = mModbusRtuMaster.ReadHoldingRegisters(mModbusRtuMaster.SlaveAddress, 192, 2);
                mVibrateData.FeederVoltage = usArry[0];
                mVibrateData.FeederFrequency = usArry[1];
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public static void FeederControl(bool bEnabled)
        {
            try
            {
                // Coil 5 switches the feeder. The plate uses coil 8 and the lights use coils 6 and
                // 7.
                mModbusRtuMaster.WriteCoil(mModbusRtuMaster.SlaveAddress, 5, bEnabled);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void ClearError()
        {
            try
            {
                // Coil 9 is only ever set to true here. Nothing in this class writes false to it.
                mModbusRtuMaster.WriteCoil(mModbusRtuMaster.SlaveAddress, 9, true);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        public static void SendCombindSyntonyParam()
        {
            // Angle and intensity for each of the 8 steps are interleaved from 160 to 175. This
            // method sends them from sequence 0, which LoadResonanceAngle fills, as 16 single
            // writes, and it has no try/catch, so a failure part-way leaves some registers updated.
            ushort[] usIndex = new ushort[8] { 160, 162, 164, 166, 168, 170, 172, 174 };
            ushort[] usIntensity = new ushort[8] { 161, 163, 165, 167, 169, 171, 173, 175 };
            // i selects a step. For example, step 3 sends its angle to register 166 and its
            // intensity to 167.
            for (int i = 0; i < 8; i++)
            {
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, usIndex[i], mVibrateData.CombinedVibrate[0].ArryProcess[i].Syntonyangle);
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, usIntensity[i], mVibrateData.CombinedVibrate[0].ArryProcess[i].Syntonyintensity);
            }
        }

        public static void SenCombinedParam()
        {
            try
            {
                // Sequence 0 is packed as eight (Mode, Time) pairs: step i takes indices 2i and 2i
                // + 1, which are registers 96 + 2i and 97 + 2i.
                ushort[] usArry = new ushort[16];
                for (int i = 0; i < 8; i++)
                {
                    usArry[2 * i] = mVibrateData.CombinedVibrate[0].ArryProcess[i].Mode;
                    usArry[2 * i + 1] = mVibrateData.CombinedVibrate[0].ArryProcess[i].Time;
                }
                // Sequence 0 covers registers 96 to 111, and sequence 1 follows at 112 to 127.
                mModbusRtuMaster.WriteHoldingRegisters(mModbusRtuMaster.SlaveAddress, 96, usArry);

                ushort[] usArry1 = new ushort[16];
                for (int i = 0; i < 8; i++)
                {
                    usArry1[2 * i] = mVibrateData.CombinedVibrate[1].ArryProcess[i].Mode;
                    usArry1[2 * i + 1] = mVibrateData.CombinedVibrate[1].ArryProcess[i].Time;
                }
                // This is a separate write, so if it fails after the first one succeeded, the
                // device holds the new sequence 0 with the old sequence 1.
                mModbusRtuMaster.WriteHoldingRegisters(mModbusRtuMaster.SlaveAddress, 112, usArry1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void LoadResonanceAngle()
        {
            try
            {
                // All eight angle and intensity pairs, registers 160 to 175, are read in one
                // request. Only sequence 0 receives them, which matches what
                // SendCombindSyntonyParam sends.
                ushort[] usArray = mModbusRtuMaster.ReadHoldingRegisters(mModbusRtuMaster.SlaveAddress, 160, 16);
                for (int i = 0; i < 8; i++)
                {
                    // Even indices are angles and odd indices are intensities. Step 2, for
                    // example, reads indices 4 and 5, which are registers 164 and 165.
                    mVibrateData.CombinedVibrate[0].ArryProcess[i].Syntonyangle = usArray[2 * i];
                    mVibrateData.CombinedVibrate[0].ArryProcess[i].Syntonyintensity = usArray[2 * i + 1];
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void LoadCombinedParam()
        {
            try
            {
                // One 32-register read covers both sequences, 96 to 127, with the same pair layout
                // that SenCombinedParam writes in two requests.
                ushort[] usArry = mModbusRtuMaster.ReadHoldingRegisters(mModbusRtuMaster.SlaveAddress, 96, 32);

                for (int i = 0; i < 8; i++)
                {
                    mVibrateData.CombinedVibrate[0].ArryProcess[i].Mode = usArry[2 * i];
                    mVibrateData.CombinedVibrate[0].ArryProcess[i].Time = usArry[2 * i + 1];
                }

                for (int i = 0; i < 8; i++)
                {
                    // Sequence 1 starts 16 values in: for step i the index is 2 × (i + 8). Step 0
                    // reads index 16, which is register 112.
                    mVibrateData.CombinedVibrate[1].ArryProcess[i].Mode = usArry[2 * (i + 8)];
                    mVibrateData.CombinedVibrate[1].ArryProcess[i].Time = usArry[2 * (i + 8) + 1];
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void Combined1_Enabled()
        {
            try
            {
                // This writes register 15 in full rather than by read-modify-write: bits 1 to 4
                // are set, which is the value 30 (low 4 bits 14, bit 4 set). Any mode bits are
                // replaced.
                bool[] bArry = new bool[16] { false, true, true, true, true, false, false, false, false, false, false, false, false, false, false, false };
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 15, BoolArrayToUshort(bArry));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void Combined2_Enabled()
        {
            try
            {
                // Bits 0, 2, 3 and 4 are set, which is the value 29, again overwriting all of
                // register 15.
                bool[] bArry = new bool[16] { true, false, true, true, true, false, false, false, false, false, false, false, false, false, false, false };
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 15, BoolArrayToUshort(bArry));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void Combined3_Enabled()
        {
            try
            {
                // Bits 2, 3 and 4 are set, which is the value 28. The low nibble, 12, is the same
                // one SendModel uses for DISPERSE1, and bit 4 is what tells the two apart.
                bool[] bArry = new bool[16] { false, false, true, true, true, false, false, false, false, false, false, false, false, false, false, false };
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 15, BoolArrayToUshort(bArry));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SenAllDefaultParam()
        {
            try
            {
                // This writes one fixed value to register 2064 and sends no model data.
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 2064, 43605);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void RecoverDefaultParam()
        {
            try
            {
                // This writes 0 to register 2079, a command register separate from the one
                // SenAllDefaultParam uses.
                mModbusRtuMaster.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 2079, 0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendDefaultModelParam()
        {
            try
            {
                // The layout is the same as SendAllModelParam, including the fixed 5s for GATHER,
                // but the block starts at register 272, 256 above the working block at 16.
                ushort[] usArray = new ushort[36];
                for (int i = 0; i < 11; i++)
                {
                    usArray[i * 3] = mVibrateData.ArryVibrMode[i].ArryVibrMotor[0].Frequency;
                    usArray[i * 3 + 1] = mVibrateData.ArryVibrMode[i].ArryVibrMotor[0].Amplitude;
                    usArray[i * 3 + 2] = mVibrateData.ArryVibrMode[i].ArryVibrMotor[0].Time;
                }
                usArray[33] = 5;
                usArray[34] = 5;
                usArray[35] = mVibrateData.ArryVibrMode[11].ArryVibrMotor[0].Time;
                // The 36 values land in registers 272 to 307. DISPERSE1 has no slot in this block.
                mModbusRtuMaster.WriteHoldingRegisters(mModbusRtuMaster.SlaveAddress, 272, usArray);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public static void SendDefaultMotorParam()
        {
            try
            {
                ushort[] usArray = new ushort[4];
                usArray[0] = mVibrateData.LeftUpMotor;
                usArray[1] = mVibrateData.RightUpMotor;
                usArray[2] = mVibrateData.LeftDowmMotor;
                usArray[3] = mVibrateData.RightDowmMotor;

                // The motor values go to registers 320 to 323, 256 above the working motor block
                // at 64, in the same LeftUp, RightUp, LeftDowm, RightDowm order.
                mModbusRtuMaster.WriteHoldingRegisters(mModbusRtuMaster.SlaveAddress, 320, usArray);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public static void SendDefaultFeederParam()
        {
            try
            {
                ushort[] usArry = new ushort[2];
                usArry[0] = mVibrateData.FeederVoltage;
                usArry[1] = mVibrateData.FeederFrequency;
                // The feeder values go to registers 384 and 385 in the same voltage then frequency
                // order as the working block at 192.
                mModbusRtuMaster.WriteHoldingRegisters(mModbusRtuMaster.SlaveAddress, 384, usArry);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void LoadAllDefaultParam()
        {
            try
            {
                // Only the model, motor and feeder default blocks load. Lights, combined sequences
                // and resonance settings keep their current values, and each loader catches its
                // own errors.
                LoadDefaultModelParam();
                LoadDefaultMotorParam();
                LoadDefaultFeederParam();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public static void LoadDefaultModelParam()
        {
            try
            {
                // Only 36 registers are read, 272 to 307, unlike the 39 that LoadAllModelParam
                // reads. DISPERSE1 (mode 12) keeps its current values.
                ushort[] usArray = mModbusRtuMaster.ReadHoldingRegisters(mModbusRtuMaster.SlaveAddress, 272, 36);
                // The loop covers modes 0 to 10. Mode 11 (GATHER) keeps its frequency and
                // amplitude, and only its time is set, by the lines below.
                for (int i = 0; i < 11; i++)
                {
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[0].Frequency = usArray[i * 3];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[1].Frequency = usArray[i * 3];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[2].Frequency = usArray[i * 3];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[3].Frequency = usArray[i * 3];

                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[0].Amplitude = usArray[i * 3 + 1];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[1].Amplitude = usArray[i * 3 + 1];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[2].Amplitude = usArray[i * 3 + 1];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[3].Amplitude = usArray[i * 3 + 1];

                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[0].Time = usArray[i * 3 + 2];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[1].Time = usArray[i * 3 + 2];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[2].Time = usArray[i * 3 + 2];
                    mVibrateData.ArryVibrMode[i].ArryVibrMotor[3].Time = usArray[i * 3 + 2];
                }
                // Index 35 is register 307, the GATHER time slot of the default block. It is
                // copied into all four motors of mode 11.
                mVibrateData.ArryVibrMode[11].ArryVibrMotor[0].Time = usArray[35];
                mVibrateData.ArryVibrMode[11].ArryVibrMotor[1].Time = usArray[35];
                mVibrateData.ArryVibrMode[11].ArryVibrMotor[2].Time = usArray[35];
                mVibrateData.ArryVibrMode[11].ArryVibrMotor[3].Time = usArray[35];
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void LoadDefaultMotorParam()
        {
            try
            {
                // This reads the four default motor values from registers 320 to 323 into the same
                // fields the working loader fills, so the active model now holds the defaults.
                ushort[] usArray = mModbusRtuMaster.ReadHoldingRegisters(mModbusRtuMaster.SlaveAddress, 320, 4);
                mVibrateData.LeftUpMotor = usArray[0];
                mVibrateData.RightUpMotor = usArray[1];
                mVibrateData.LeftDowmMotor = usArray[2];
                mVibrateData.RightDowmMotor = usArray[3];
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void LoadDefaultFeederParam()
        {
            try
            {
                // This reads the default feeder voltage and frequency from 384 and 385 into the
                // working fields.
                ushort[] usArry = mModbusRtuMaster.ReadHoldingRegisters(mModbusRtuMaster.SlaveAddress, 384, 2);
                mVibrateData.FeederVoltage = usArry[0];
                mVibrateData.FeederFrequency = usArry[1];
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        public static void SendDefaultSyntony()
        {
            // The layout is the same as LoadResonanceAngle: step i's angle at index 2i and its
            // intensity at 2i + 1. The source sequence, however, is chosen by CombinedModel rather
            // than fixed at 0.
            ushort[] data = new ushort[16];
            // CombinedModel must be a valid index into CombinedVibrate. The other methods here
            // fill only indices 0 and 1.
            data[0] = mVibrateData.CombinedVibrate[CombinedModel].ArryProcess[0].Syntonyangle;
            data[1] = mVibrateData.CombinedVibrate[CombinedModel].ArryProcess[0].Syntonyintensity;
            data[2] = mVibrateData.CombinedVibrate[CombinedModel].ArryProcess[1].Syntonyangle;
            data[3] = mVibrateData.CombinedVibrate[CombinedModel].ArryProcess[1].Syntonyintensity;
            data[4] = mVibrateData.CombinedVibrate[CombinedModel].ArryProcess[2].Syntonyangle;
            data[5] = mVibrateData.CombinedVibrate[CombinedModel].ArryProcess[2].Syntonyintensity;
            data[6] = mVibrateData.CombinedVibrate[CombinedModel].ArryProcess[3].Syntonyangle;
            data[7] = mVibrateData.CombinedVibrate[CombinedModel].ArryProcess[3].Syntonyintensity;

            data[8] = mVibrateData.CombinedVibrate[CombinedModel].ArryProcess[4].Syntonyangle;
            data[9] = mVibrateData.CombinedVibrate[CombinedModel].ArryProcess[4].Syntonyintensity;
            data[10] = mVibrateData.CombinedVibrate[CombinedModel].ArryProcess[5].Syntonyangle;
            data[11] = mVibrateData.CombinedVibrate[CombinedModel].ArryProcess[5].Syntonyintensity;
            data[12] = mVibrateData.CombinedVibrate[CombinedModel].ArryProcess[6].Syntonyangle;
            data[13] = mVibrateData.CombinedVibrate[CombinedModel].ArryProcess[6].Syntonyintensity;
            data[14] = mVibrateData.CombinedVibrate[CombinedModel].ArryProcess[7].Syntonyangle;
            data[15] = mVibrateData.CombinedVibrate[CombinedModel].ArryProcess[7].Syntonyintensity;

            // The data goes to the working resonance registers, 160 to 175, in a single write, not
            // to a separate default block. There is no try/catch, so failures reach the caller.
            mModbusRtuMaster.WriteHoldingRegisters(mModbusRtuMaster.SlaveAddress, 160, data);
        }

        public static void ChangeSerial(int iBaud)
        {
            // When no master exists, the whole call is skipped, including the SlaveAddress
            // argument. In C#'s default unchecked context, the cast keeps the low 16 bits: 9600 is
            // sent as 9600, while 115200 becomes 115200 − 65536 = 49664.
            mModbusRtuMaster?.WriteHoldingRegister(mModbusRtuMaster.SlaveAddress, 209, (ushort)iBaud);
        }
    }
}
