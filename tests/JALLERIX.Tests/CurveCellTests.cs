using CyveZo.Fuse2.Fitting.ViewModels.Support;
using Xunit;

namespace JALLERIX.Tests
{
    public class CurveCellTests
    {
        [Fact]
        public void AnEditedTargetCellRefusesTextThatIsNoNumberAndKeepsNumbersInTheOffsetRange()
        {
            var cell = new CellViewModel { Content = 5.0, IsSelected = true, IsEditing = true };

            cell.Content = "abc";
            Assert.Equal(5.0, cell.Content);
            cell.Content = "35";
            Assert.Equal(20.0, cell.Content);
            cell.Content = "-30";
            Assert.Equal(-20.0, cell.Content);
        }
    }
}
