/*
 * Memberless marker attribute placed on classes such as GattVariableSynchronizer and
 * GlobalPresetHandler.
 */
using System;

namespace CyveZo.Ratatosk.Product {
  /// <summary>
  /// Inherited=false means derived classes do not carry the marker; each must declare it itself.
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, AllowMultiple=false, Inherited=false)]
  public sealed class HasManualStateMaintenanceAttribute : Attribute {
  }
}
