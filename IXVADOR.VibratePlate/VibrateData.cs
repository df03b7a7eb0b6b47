using System.Linq;

namespace IXVADOR.VibratePlate
{
    /// <summary>
    /// 振动数据. All plate parameters that cVibratePlate sends and loads. Every array comes filled
    /// with its objects.
    /// </summary>
    public class VibrateData
    {
        /// <summary>
        /// One entry per MODEL slot, 0 to 12.
        /// </summary>
        public VibrMode[] ArryVibrMode = Enumerable.Range(0, 13).Select(i => new VibrMode()).ToArray();

        public ushort LeftUpMotor;
        public ushort RightUpMotor;
        public ushort LeftDowmMotor;
        public ushort RightDowmMotor;

        public ushort LightA;
        public ushort LightB;
        public ushort LaghtXLA;
        public ushort LaghtXLB;
        public bool LigthAAuto;
        public bool LigthBAuto;

        public ushort FeederVoltage;
        public ushort FeederFrequency;
        public ushort FeederTime;
        public ushort FeederModel;

        /// <summary>
        /// 联合振动: two sequences, chosen by index or by cVibratePlate.CombinedModel.
        /// </summary>
        public CombinedVibrate[] CombinedVibrate = Enumerable.Range(0, 2).Select(i => new CombinedVibrate()).ToArray();
    }

    /// <summary>
    /// 振动模式: the four motors of one mode.
    /// </summary>
    public class VibrMode
    {
        public VibrMotor[] ArryVibrMotor = Enumerable.Range(0, 4).Select(i => new VibrMotor()).ToArray();
    }

    public class VibrMotor
    {
        public ushort Frequency;
        public ushort Amplitude;
        public ushort Time;
    }

    /// <summary>
    /// One combined-vibration sequence of 8 steps.
    /// </summary>
    public class CombinedVibrate
    {
        public Process[] ArryProcess = Enumerable.Range(0, 8).Select(i => new Process()).ToArray();
    }

    public class Process
    {
        public ushort Mode;
        public ushort Time;
        public ushort Syntonyangle;
        public ushort Syntonyintensity;
    }
}
