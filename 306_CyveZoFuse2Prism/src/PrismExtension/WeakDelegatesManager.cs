/*
 * Holds listener delegates through Prism DelegateReference with keepReferenceAlive false, so
 * listeners do not keep their targets alive. Raise first prunes entries whose target was
 * collected, then copies the live delegates under the lock, and invokes each one with
 * DynamicInvoke outside the lock, so listeners can add or remove entries during a raise.
 */
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse2.Prism.PrismExtension
{
  internal class WeakDelegatesManager
  {
    private readonly List<DelegateReference> _listeners = new List<DelegateReference>();
    private readonly object _listenersLock = new object();

    public void AddListener(Delegate listener)
    {
      lock (_listenersLock)
      {
        _listeners.Add(new DelegateReference(listener, false));
      }
    }

    public void RemoveListener(Delegate listener)
    {
      lock (_listenersLock)
      {
        // Removes every entry equal to the listener, including duplicates added more than once,
        // and also prunes collected entries.
        _listeners.RemoveAll(reference =>
        {
          Delegate inner = reference.Target;

          return listener.Equals(inner) || inner == null;
        });
      }
    }

    public void Raise(params object[] args)
    {
      Delegate[] delegates;
      lock (_listenersLock)
      {
        _listeners.RemoveAll(l => l.Target == null);
        delegates = _listeners.Select(l => l.Target).Where(d => d != null).ToArray();
      }

      foreach (var listener in delegates)
      {
        listener.DynamicInvoke(args);
      }
    }
  }
}
