using CyveZo.Ratatosk;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;

namespace CyveZo.Algorithm.Dooku2
{
    /// <summary>
    /// The fitting-block item that holds the DFS calibration record (padded to an even length):
    /// read, it parses the record; written, it packs the calibration first.
    /// </summary>
    public class DfsInitLayoutItem : FixedSizeLayoutItem
    {
        private DfsCalibration _dfsCalibration = new DfsCalibration();

        private DfsInitLayoutItem() :
            base(typeof(DfsInitLayoutItem).Name, 0, DfsCalibration.Size % 2 == 1 ? DfsCalibration.Size + 1 : DfsCalibration.Size, true)
        {
        }

        public DfsCalibration GetDfsCalibration()
        {
            return _dfsCalibration.ShallowCopy();
        }

        public void SetDfsCalibration(DfsCalibration dfsCalibration)
        {
            _dfsCalibration = dfsCalibration;
        }

        public override void AfterRead()
        {
            _dfsCalibration.DeSerialization(GetRange(0, DfsCalibration.Size));
            base.AfterRead();
        }

        public override void BeforeWrite()
        {
            SetRange(0, _dfsCalibration.Serialization());
            base.BeforeWrite();
        }
    }

    public static class DfsInitLayoutItemExtension
    {
        public static DfsInitLayoutItem DfsLayoutItem(this ReadOnlyDictionary<string, LayoutItem> layoutItem)
        {
            return (DfsInitLayoutItem)layoutItem["DfsInitLayoutItem"];
        }
    }
}
