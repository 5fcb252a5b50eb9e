// Stand-in for the NOAHlink driver's I2C COM library (HI_I2C2Lib): one object per side of the
// programmer. No instrument is behind it: the bytes sent to an I2C address are kept, and a
// receive from that address gives them back, in the reply layout of the driver (element 0 fixed
// to 10, element 2 the last operation status, the data from element 3 on).
using System;
using System.Collections.Generic;
using NOAHlinkDRVLib;

namespace HI_I2C2Lib
{
    public enum MPEG_Options { MPEG_Undefined }
    public enum SIDE { Left, Right }
    public enum IOState { IOState_0, IOState_1, IOState_2, IOState_3, IOState_4, IOState_5 }
    public enum LevelSelect { _1200mV_Level, _3000mV_Level }
    public enum Pull { MIN_ALWAYSPULL, MAX_ALWAYSPULL }
    public enum PIN { _0_Clock_Pin, _1_Data_Pin }
    public enum CLOCK_TYPE { Push_Pull }
    public enum CLOCK_TERMINATION { None }
    public enum LEVEL { Logic_Level_Low, Logic_Level_High }

    public interface I2C2
    {
        void Login(MPEG_Options options, int p1, int p2, SIDE side, int p3, ref int startAddress, ref int entryPointOffset, ref byte id);
        void BeginMultiCmd(int multiCommandId);
        void EndMultiCmd(byte id, int execute, out Array data);
        void SendUserEvent(byte senderTask);
        void SetOutputVoltage(byte id, int millivolt);
        void SetIOSpecification(byte id, IOState state, LevelSelect level, Pull pull);
        void SetClockSpecification(byte id, PIN pin, CLOCK_TYPE type, CLOCK_TERMINATION termination);
        void SetI2CTiming(byte id, int transmitMode, byte transmitTiming, int transmitTimeout, int receiveMode, byte receiveTiming, int receiveTimeout, int initialTimeout);
        void SetOutputDataLines(byte id, PIN pin, LEVEL level);
        void EnableIO(byte id, int enable);
        void AllocateInputBuffer(byte id, int size);
        void EnableBattVoltage(byte id, int enable);
        void SetupI2C(byte id, int port, int read, byte address);
        void ReceiveData(byte id, int port, int numBits, byte register);
        void GetInputBuffer(byte id, out Array buffer);
        void SendData(byte id, byte register, int numBits, ref Array buffer);
        string GetErrorString(int errorCode);
    }

    public class I2C2Class : I2C2
    {
        private readonly Dictionary<byte, byte[]> _memory = new Dictionary<byte, byte[]>();
        private byte _address;
        private int _receiveCount;
        private readonly List<byte> _userEvents = new List<byte>();

        public void Login(MPEG_Options options, int p1, int p2, SIDE side, int p3, ref int startAddress, ref int entryPointOffset, ref byte id)
        {
            id = 1;
        }

        public void BeginMultiCmd(int multiCommandId)
        {
        }

        public void EndMultiCmd(byte id, int execute, out Array data)
        {
            var reply = new byte[3 + _receiveCount];
            reply[0] = 10;
            if (_receiveCount > 0)
            {
                _memory.TryGetValue(_address, out var stored);
                Array.Copy(stored ?? new byte[0], 0, reply, 3, Math.Min(_receiveCount, stored?.Length ?? 0));
            }
            _receiveCount = 0;
            data = reply;

            var userEvents = _userEvents.ToArray();
            _userEvents.Clear();
            foreach (var senderTask in userEvents)
            {
                UserEvents.Raise(senderTask);
            }
        }

        public void SendUserEvent(byte senderTask) => _userEvents.Add(senderTask);

        public void SetOutputVoltage(byte id, int millivolt)
        {
        }

        public void SetIOSpecification(byte id, IOState state, LevelSelect level, Pull pull)
        {
        }

        public void SetClockSpecification(byte id, PIN pin, CLOCK_TYPE type, CLOCK_TERMINATION termination)
        {
        }

        public void SetI2CTiming(byte id, int transmitMode, byte transmitTiming, int transmitTimeout, int receiveMode, byte receiveTiming, int receiveTimeout, int initialTimeout)
        {
        }

        public void SetOutputDataLines(byte id, PIN pin, LEVEL level)
        {
        }

        public void EnableIO(byte id, int enable)
        {
        }

        public void AllocateInputBuffer(byte id, int size)
        {
        }

        public void EnableBattVoltage(byte id, int enable)
        {
        }

        public void SetupI2C(byte id, int port, int read, byte address) => _address = address;

        public void ReceiveData(byte id, int port, int numBits, byte register) => _receiveCount = numBits / 8;

        public void GetInputBuffer(byte id, out Array buffer)
        {
            _memory.TryGetValue(_address, out var stored);
            buffer = (byte[])(stored ?? new byte[0]).Clone();
        }

        public void SendData(byte id, byte register, int numBits, ref Array buffer)
        {
            var data = new byte[numBits / 8];
            Array.Copy(buffer, data, Math.Min(data.Length, buffer.Length));
            _memory[_address] = data;
        }

        public string GetErrorString(int errorCode) => $"Error 0x{errorCode:X8}";
    }
}
