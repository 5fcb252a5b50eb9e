using System;

namespace CyveZo.Fuse.Common
{
    public class FuseAccessory
    {
        #region Private Fields

        /// <summary>
        /// Holds the last result computed by the IsPaired getter, which overwrites it on every
        /// read.
        /// </summary>
        private bool _IsPaired = false;

        #endregion

        #region Public Properties

        public FuseAccessoryType Type { get; private set; }
        public UInt16 Generation { get; private set; }
        public Int32 SerialNumber { get; private set; }

        /// <summary>
        /// Only -1 marks an accessory invalid, so a new accessory with SerialNumber still 0 counts
        /// as valid but not paired.
        /// </summary>
        public bool IsValid
        {
            get { return SerialNumber != -1; }
        }

        public bool IsPaired
        {
            // The result is worked out again on each read: a non-BLE accessory is paired unless
            // SerialNumber is -1 or 0, and a BLE accessory is paired unless BleAddress is 0,
            // whatever its serial number. For example, a BLE accessory with address 0 and serial 5
            // reads as not paired.
            get
            {
                _IsPaired = true;

                if (this.Type != FuseAccessoryType.BLE)
                {
                    if ((-1 == this.SerialNumber) || (0 == this.SerialNumber))
                    {
                        _IsPaired = false;
                    }
                }
                else
                {
                    if (0 == this.BleAddress)
                    {
                        _IsPaired = false;
                    }
                }

                return _IsPaired;
            }
            private set
            {
                _IsPaired = value;
            }
        }

        public int Status { get; private set; }

        // BLE info
        public string BleDeviceName { get; private set; }
        public Int64 BleAddress { get; private set; }

        public byte[] BleInfo { get; private set; }

        #endregion

        #region Constructors And Destructors

        public FuseAccessory(FuseAccessoryType type)
        {
            this.Type = type;
        }

        public FuseAccessory(FuseAccessoryType type, UInt16 generation)
        {
            this.Type = type;
            this.Generation = generation;
        }

        public FuseAccessory(FuseAccessoryType type, UInt16 generation, int status)
        {
            this.Type = type;
            this.Generation = generation;
            this.Status = status;
        }

        /// <summary>
        /// Throws for any type other than BLE; Generation, Status and SerialNumber stay at 0.
        /// </summary>
        public FuseAccessory(FuseAccessoryType type, string bleDeviceName, Int64 bleAddress, byte[] bleInfo)
        {
            if (type != FuseAccessoryType.BLE)
            {
                throw new Exception("This FuseAccessory constructor only work with BLE type");
            }

            this.Type = type;

            this.BleAddress = bleAddress;
            this.BleDeviceName = bleDeviceName;
            this.BleInfo = bleInfo;
        }

        #endregion

        #region Public Methods

        public void Pair(Int32 serialNumber)
        {
            this.SerialNumber = serialNumber;
        }

        /// <summary>
        /// isPaired goes through the setter, but the getter recomputes from BleAddress, so a
        /// nonzero bleAdress reads as paired even when isPaired is false.
        /// </summary>
        public void PairBle(Int32 serialNumber, Int64 bleAdress, bool isPaired, byte[] bleInfo)
        {
            this.SerialNumber = serialNumber;
            this.BleAddress = bleAdress;
            this.IsPaired = isPaired;
            this.BleInfo = bleInfo;
        }

        /// <summary>
        /// Zeroing both SerialNumber and BleAddress makes IsPaired read false for every type, while
        /// IsValid stays true.
        /// </summary>
        public void UnPair()
        {
            this.SerialNumber = 0;
            this.IsPaired = false;
            this.BleAddress = 0;
        }

        /// <summary>
        /// After this IsValid is false; a later Pair or PairBle with another serial makes it valid
        /// again.
        /// </summary>
        public void MarkAsInvalid()
        {
            this.SerialNumber = -1;
        }

        /// <summary>
        /// Accessories built without a status have Status 0, so they never match this constant.
        /// </summary>
        public bool PairingFailed()
        {
            return this.Status == 0x55555555;
        }

        #endregion
    }
}
