using System.Collections.Generic;

namespace CyveZo.Ratatosk.HiCommandingService
{
    /// <summary>
    /// A command that writes data: the write operation cuts its raw data into the segments the
    /// link can carry before the command is executed.
    /// </summary>
    internal interface IWriteHiCommandingServiceOperationCommand
    {
        IReadOnlyList<byte> RawData { get; }

        IReadOnlyList<IReadOnlyList<byte>> Segments { get; set; }
    }
}
