using System;

namespace CyveZo.Ratatosk.Product {
  public class BinauralHearingInstrumentFinalProgrammingProgressEventArgs : HearingInstrumentFinalProgrammingProgressEventArgs {
    /// <summary>
    /// The private constructor ensures a side is always given.
    /// </summary>
    private BinauralHearingInstrumentFinalProgrammingProgressEventArgs() { }

    /// <summary>
    /// Initializes a new instance of the BinauralHearingInstrumentFinalProgrammingProgressEventArgs. Should only be called by code programming the hearing instrument.
    /// </summary>
    /// <param name="side">Side of hearing instrument doing final programming</param>
    /// <param name="args">Args passed from monaural hearing instrument implementation of final programming</param>
    public BinauralHearingInstrumentFinalProgrammingProgressEventArgs(Side side, HearingInstrumentFinalProgrammingProgressEventArgs args) : base(args.TotalNumberOfOperations, args.CurrentOperationNumber, args.WhatAmIDoing) {
      Side = side;
    }

    /// <summary>
    /// The side of the hearing instrument doing final programming
    /// </summary>
    public Side Side {
      get;
      private set;
    }
  }

  /// <summary>
  /// Contains progress information in relation to final programming such as number of operations, 
  /// index of current operation, and a descriptive text of what happens
  /// </summary>
  public class HearingInstrumentFinalProgrammingProgressEventArgs : EventArgs {
    /// <summary>
    /// Initializes a new instance of the HearingInstrumentFinalProgrammingProgressEventArgs class.
    /// </summary>
    protected internal HearingInstrumentFinalProgrammingProgressEventArgs() {
    }

    /// <summary>
    /// Internal so only this library creates progress reports; the values are not range checked.
    /// </summary>
    internal HearingInstrumentFinalProgrammingProgressEventArgs(int totalNumberOfOperations, int currentOperationNumber, string whatAmIDoing) : this() {
      TotalNumberOfOperations = totalNumberOfOperations;
      CurrentOperationNumber = currentOperationNumber;
      WhatAmIDoing = whatAmIDoing;
    }

    /// <summary>
    /// The total number of programming operations
    /// </summary>
    public int TotalNumberOfOperations {
      get;
      private set;
    }

    /// <summary>
    /// The current operation number
    /// </summary>
    public int CurrentOperationNumber {
      get;
      private set;
    }

    /// <summary>
    /// A descriptive text of what happens
    /// </summary>
    public string WhatAmIDoing {
      get;
      private set;
    }
  }
}
