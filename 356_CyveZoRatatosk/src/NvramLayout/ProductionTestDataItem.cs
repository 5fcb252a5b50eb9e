using System;
using System.Globalization;
using CyveZo.Ratatosk;

namespace CyveZo.Ratatosk.NvramLayout
{
    /// <summary>
    /// Test data production memory layout of the NVRAM
    /// </summary>
    public sealed class ProductionTestDataItem : FixedSizeLayoutItem
    {
        /// <summary>
        /// Overall size
        /// </summary>
        private const short SIZE = 74;

        /// <summary>
        /// Start marker
        /// </summary>
        private const int START = 128;

        /// <summary>
        /// Start for TestDate
        /// </summary>
        private const int TestDateOffset = 0; // Start at beginning of production test and use 20 bytes

        /// <summary>
        /// Start for FacilityId
        /// </summary>
        private const int FacilityIdOffset = 20;

        /// <summary>
        /// Start for Station Id
        /// </summary>
        private const int StationIdOffset = 24;

        /// <summary>
        /// Station Id Size
        /// </summary>
        private const int StationIdSize = 10;

        /// <summary>
        /// ModelVerificationId start
        /// </summary>
        private const int ModelVerificationIdOffset = 34;

        /// <summary>
        /// TPIReleaseCode start
        /// </summary>
        private const int TPIReleaseCodeOffset = ModelVerificationIdOffset + 4;

        /// <summary>
        /// TPIReleaseCode Size
        /// </summary>
        private const int TPIReleaseCodeSize = 14;

        /// <summary>
        /// GenericFaceplateTag start
        /// </summary>
        private const int GenericFaceplateTagOffset = TPIReleaseCodeOffset + TPIReleaseCodeSize;

        /// <summary>
        /// GenericFaceplateTag Size
        /// </summary>
        private const int GenericFaceplateTagSize = 20;


        /// <summary>
        /// Defaults
        /// </summary>
        public ProductionTestDataItem() : base("ProductionTestData", START, SIZE, false)
        {
            // The date is stored as 20 characters in "u" form. Unlike the product identification
            // date, it is read back with an invariant culture but without a UTC assumption.
            TestDate = new DateTimeOffset(DateTime.Now);
            FacilityId = 0;
            StationId = "";
            ModelVerificationId = 0;
            TPIReleaseCode = "";
            GenericFaceplateTag = "";
        }

        /// <summary>
        /// Gets/sets the test date.
        /// </summary>
        public DateTimeOffset TestDate
        {
            // Parsing uses the invariant culture. Text written in "u" form, for example "2020-01-31
            // 12:00:00Z", still parses as a fixed pattern.
            get { return DateTimeOffset.Parse(GetString(TestDateOffset, 20), CultureInfo.InvariantCulture); }
            set { SetData(TestDateOffset, value.ToString("u"), 20); }
        }

        /// <summary>
        /// Gets/sets the facility id.
        /// </summary>
        public int FacilityId
        {
            get { return GetInt32(FacilityIdOffset); }
            set { SetData(FacilityIdOffset, value); }
        }

        /// <summary>
        /// Gets/sets the station id.
        /// </summary>
        public string StationId
        {
            get { return GetString(StationIdOffset, StationIdSize); }
            set
            {
                if (value == null)
                {
                    // Null clears the field, while other strings longer than 10 characters are
                    // rejected. The getter may return the field with its padding or fill
                    // characters left in.
                    SetData(StationIdOffset, String.Empty, StationIdSize);
                    return;
                }
                // The length is checked in characters rather than bytes, so multi-byte text within
                // 10 characters is not caught here.
                if (value.Length > StationIdSize) throw new LayoutException("StationId max {0}", StationIdSize);
                SetData(StationIdOffset, value, StationIdSize);
            }
        }

        /// <summary>
        /// Gets/sets the model verification id.
        /// </summary>
        public int ModelVerificationId
        {
            get { return GetInt32(ModelVerificationIdOffset); }
            set { SetData(ModelVerificationIdOffset, value); }
        }

        /// <summary>
        /// Gets/sets the TPI Release Code.
        /// </summary>
        public string TPIReleaseCode
        {
            // The release code starts at offset 38, right after the four-byte ModelVerificationId,
            // and runs for 14 bytes.
            get { return GetString(TPIReleaseCodeOffset, TPIReleaseCodeSize); }
            set
            {
                if (value == null)
                {
                    SetData(TPIReleaseCodeOffset, String.Empty, TPIReleaseCodeSize);
                    return;
                }
                if (value.Length > TPIReleaseCodeSize) throw new LayoutException("TPIReleaseCode max {0}", TPIReleaseCodeSize);
                SetData(TPIReleaseCodeOffset, value, TPIReleaseCodeSize);
            }
        }

        /// <summary>
        /// Gets/sets the Generic Faceplate Tag.
        /// </summary>
        public string GenericFaceplateTag
        {
            // The tag spans offsets 52 to 71, ending two bytes before the 74-byte size of this
            // item.
            get { return GetString(GenericFaceplateTagOffset, GenericFaceplateTagSize); }
            set
            {
                if (value == null)
                {
                    SetData(GenericFaceplateTagOffset, String.Empty, GenericFaceplateTagSize);
                    return;
                }
                if (value.Length > GenericFaceplateTagSize) throw new LayoutException("GenericFaceplateTag max {0}", GenericFaceplateTagSize);
                SetData(GenericFaceplateTagOffset, value, GenericFaceplateTagSize);
            }
        }

        /// <summary>
        /// This lets a stored record pass a check against either the new or the old CRC form.
        /// </summary>
        protected override bool AllowForCheckingAgainstBothNewAndOldCrc => true;
    }
}
