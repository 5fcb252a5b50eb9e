using System;
using System.Threading.Tasks;

namespace ApolloInterface
{
  /// <summary>
  /// Runs one side of a loopback transfer on its own task.
  /// </summary>
  public class LoopbackWorker
  {
    private readonly Func<byte[]> work;
    private Task<byte[]> task;

    public LoopbackWorker(Func<byte[]> work)
    {
      this.work = work;
    }

    public void Start()
    {
      task = Task.Run(work);
    }

    public bool IsCompleted()
    {
      return task != null && task.IsCompleted;
    }

    public byte[] Result()
    {
      return (task != null && task.Status == TaskStatus.RanToCompletion) ? task.Result : null;
    }
  }
}
