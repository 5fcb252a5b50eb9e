using System;
using System.Collections.Generic;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.ADL;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.DomainSupport.Interfaces
{
    public interface IADL
    {
        ADLMode Mode { get; set; }

        DateTime ResetDate { get; set; }

        List<IADLProgram> Programs { get; set; }

        ADLResetMode ResetMode { get; set; }

        EarSide Side { get; set; }

        ADLSourceType SourceType { get; set; }

        ADLPropertiesBase Properties { get; set; }

        int DaysSinceReset { get; }

        double TotalUseTime { get; set; }

        bool IsDataValid { get; }
    }
}
