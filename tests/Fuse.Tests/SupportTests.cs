using System;
using System.IO;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.Support;
using Xunit;

namespace Fuse.Tests
{
    [Collection("Logger")]
    public class SupportTests
    {
        public class Slot
        {
            public int Gain { get; set; }
        }

        [Fact]
        public void UndoAndRedoOfARecordedChange()
        {
            UndoRedo.StackName = nameof(UndoAndRedoOfARecordedChange);
            var slot = new Slot { Gain = 10 };

            bool started = UndoRedo.StartTransaction("Gain", slot, nameof(Slot.Gain));
            slot.Gain = 14;
            UndoRedo.EndTransaction(started);
            Assert.True(UndoRedo.Instance.CanUndo);

            UndoRedo.UndoChange();
            Assert.Equal(10, slot.Gain);

            UndoRedo.RedoChange();
            Assert.Equal(14, slot.Gain);
        }

        [Fact]
        public void UndoOfAChangeRecordedTwiceRestoresTheFirstValue()
        {
            UndoRedo.StackName = nameof(UndoOfAChangeRecordedTwiceRestoresTheFirstValue);
            var slot = new Slot { Gain = 10 };

            bool started = UndoRedo.StartTransaction("Gain", slot, nameof(Slot.Gain));
            slot.Gain = 12;
            UndoRedo.Record(slot, nameof(Slot.Gain));
            slot.Gain = 14;
            UndoRedo.EndTransaction(started);

            UndoRedo.UndoChange();
            Assert.Equal(10, slot.Gain);
        }

        [Fact]
        public void TheExceptionHandlerLogsAnError()
        {
            Logger.Initialize("FuseTests");

            ExceptionHandler.HandleException(new InvalidOperationException("curve lost"));
            ExceptionHandler.HandleException(new DFuseException("rule failed", ExceptionSeverity.Warning));

            string log = ReadShared(Log.fileName);
            Assert.Contains("[Unhandled] CyveZo.Fuse.Support.DFuseException: curve lost", log);
            Assert.Contains("System.InvalidOperationException: curve lost", log);
            Assert.Contains("[Warning] CyveZo.Fuse.Support.DFuseException: rule failed", log);
        }

        private static string ReadShared(string fileName)
        {
            using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
