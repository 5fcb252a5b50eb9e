using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.CustomControls;
using Xunit;

namespace Fuse.Tests
{
    [Collection("Logger")]
    public class MessageBoxTests
    {
        [Fact]
        public void TheMessageBoxButtonsComeInTheirFixedOrderWithTheDefaultAndDisabledOnesMarked()
        {
            // The buttons a message box shows, captioned through ConfigMan's string service as the program starts it.
            Logger.Initialize("FuseTests");
            Environment.CurrentDirectory = AppContext.BaseDirectory;
            var builder = new ButtonBuilder(ConfigMan.Instance.StrServiceManager);

            IList<ButtonWrapper> okCancel = builder.BuildButtons(MessageBoxButtonOptions.OKCancel, null);
            Assert.Equal(new[] { MessageBoxButtonOptions.OK, MessageBoxButtonOptions.Cancel }, okCancel.Select(b => b.Action));
            Assert.Equal(new[] { true, false }, okCancel.Select(b => b.IsDefault));

            // No comes before Yes (the builder's fixed order, not the flags'); the asked-for default is marked.
            IList<ButtonWrapper> yesNo = builder.BuildButtons(MessageBoxButtonOptions.YesNo, MessageBoxButtonOptions.No);
            Assert.Equal(new[] { MessageBoxButtonOptions.No, MessageBoxButtonOptions.Yes }, yesNo.Select(b => b.Action));
            Assert.True(yesNo.Single(b => b.Action == MessageBoxButtonOptions.No).IsDefault);

            // A custom button takes its caption by position; the buttons to be acknowledged first start disabled.
            var caption = new ObjectName(0, "Later");
            IList<ButtonWrapper> custom = builder.BuildButtons(MessageBoxButtonOptions.OK | MessageBoxButtonOptions.CustomAction1,
                new List<ObjectName> { caption }, null, MessageBoxButtonOptions.OK);
            Assert.Same(caption, custom.Single(b => b.Action == MessageBoxButtonOptions.CustomAction1).Name);
            Assert.False(custom.Single(b => b.Action == MessageBoxButtonOptions.OK).IsEnabled);
            Assert.True(custom.Single(b => b.Action == MessageBoxButtonOptions.CustomAction1).IsEnabled);
        }
    }
}
