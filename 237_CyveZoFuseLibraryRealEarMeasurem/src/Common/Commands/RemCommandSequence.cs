/*
 * An ordered list of IImcCommand objects that are run one at a time against an IIMCClientCtrl.
 * Subclasses fill the list in BuildSequence, usually from their constructor. ExecuteAll stops at
 * the first command that does not report SuccessOrReady.
 */
namespace CyveZo.Fuse.Library.RealEarMeasurement.Common.Commands
{
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;

  using PrileNor;

  using CyveZo.Fuse.Common.Validation;
  using PublicApi.Enums;

  internal class RemCommandSequence
  {
    private readonly ArgumentValidator _Validator = new ArgumentValidator();
    private readonly List<IImcCommand> _Commands = new List<IImcCommand>();

    protected ArgumentValidator Validator { get { return _Validator; } }
    /// <summary>
    /// Subclasses can enumerate the commands through this read-only wrapper but must change the
    /// list through Add and Clear.
    /// </summary>
    protected IList<IImcCommand> Commands { get { return _Commands.AsReadOnly(); } }

    [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
    internal RemCommandSequence()
    {
    }

    /// <summary>
    /// The base sequence stays empty, and the default case of MeasurementSequenceFactory returns
    /// it.
    /// </summary>
    internal virtual void BuildSequence() {}

    internal void Add(IImcCommand command)
    {
      _Commands.Add(command);
    }

    internal void Clear()
    {
      _Commands.Clear();
    }

    internal int GetCount()
    {
      return _Commands.Count;
    }

    [SuppressMessage("Microsoft.Design",
      "CA1062:Validate arguments of public methods", MessageId = "1",
      Justification = "Validator is used.")]
    internal virtual RemOperationResult ExecuteAll(IIMCClientCtrl imcClient)
    {
      // An empty sequence returns SuccessOrReady.
      RemOperationResult result = RemOperationResult.SuccessOrReady;

      _Validator.VerifyNonNull(imcClient);

      foreach (var command in _Commands)
      {
        result = command.Execute(imcClient);
        // Later commands are skipped, and the failing result is what the caller receives.
        if (result != RemOperationResult.SuccessOrReady)
        {
          break;
        }
      }

      return result;
    }
  }
}
