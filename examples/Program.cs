/*
 * Command-line example that connects to the plate over TCP or a serial port and writes one mode's
 * frequency, amplitude and time for motor 0. It then clears those fields, reloads every parameter
 * with LoadAllParam and prints what came back, together with the plate's voltage.
 */
using System;
using System.Net;
using IXVADOR.VibratePlate;

namespace PlateExample
{
    /// <summary>
    /// Usage: PlateExample.exe SERIAL_PORT MODE FREQUENCY AMPLITUDE TIME
    ///    or: PlateExample.exe IP PORT MODE FREQUENCY AMPLITUDE TIME
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // A first argument that parses as an IP address selects TCP, with the port in args[1],
            // so the mode arguments start at index 2. Anything else is taken as a serial port
            // name, and the mode arguments start at index 1.
            bool tcp = IPAddress.TryParse(args[0], out _);
            int next = tcp ? 2 : 1;
            bool connected = tcp ? cVibratePlate.ConnectTcp(args[0], args[1]) : cVibratePlate.Connect(args[0]);
            if (!connected)
            {
                // string.Join over the first next arguments prints only the address part of the
                // command line: the port name for serial, or the IP and port for TCP.
                Console.Error.WriteLine("Cannot connect to the plate at " + string.Join(" ", args, 0, next));
                return 1;
            }

            // The parse ignores case, so "gather" matches MODEL.GATHER; a name that is not in the
            // enum throws.
            cVibratePlate.mModel = (cVibratePlate.MODEL)Enum.Parse(typeof(cVibratePlate.MODEL), args[next], true);
            // VibrMotor is a class, so motor refers to the object inside mVibrateData that the
            // Send calls below read.
            VibrMotor motor = cVibratePlate.mVibrateData.ArryVibrMode[(int)cVibratePlate.mModel].ArryVibrMotor[0];
            motor.Frequency = ushort.Parse(args[next + 1]);
            motor.Amplitude = ushort.Parse(args[next + 2]);
            motor.Time = ushort.Parse(args[next + 3]);
            cVibratePlate.SendModel();
            cVibratePlate.SendFrequency();
            cVibratePlate.SendAmplitude();
            cVibratePlate.SendTime();

            // Zeroing the fields before the load means that any nonzero value printed was read
            // back from the plate, not left over from the arguments.
            motor.Frequency = motor.Amplitude = motor.Time = 0;
            cVibratePlate.LoadAllParam();
            cVibratePlate.GetVibrateVoltage();
            Console.WriteLine(StringResources.Resources.m_mode + ": " + cVibratePlate.mModel);
            Console.WriteLine("frequency {0}, amplitude {1}, time {2}, voltage {3} V",
                motor.Frequency, motor.Amplitude, motor.Time, cVibratePlate.VibrateVoltage);
            cVibratePlate.DisConnect();
            return 0;
        }
    }
}
