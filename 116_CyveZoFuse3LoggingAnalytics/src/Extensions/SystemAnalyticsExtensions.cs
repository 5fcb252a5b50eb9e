namespace CyveZo.Fuse3.Logging.Analytics.Extensions
{
  using System.Collections.Generic;
  using CyveZo.Fuse3.Analytics.System.Models;

  /// <summary>
  /// Encapsulates extensions for <see cref="CyveZo.Fuse3.Analytics.System.Models"/> values into <see cref="SystemAnalyticsItem"/> equivalent.
  /// </summary>
  public static class SystemAnalyticsExtensions
  {
    /// <summary>
    /// Encapsulates conversion from <see cref="ComputerSystemAnalyticsItem"/> instance to a <see cref="SystemAnalyticsItem"/> item.
    /// </summary>
    /// <param name="analytics">The source instance.</param>
    /// <returns>A <see cref="SystemAnalyticsItem"/> result.</returns>
    public static IList<SystemAnalyticsItem> ToComputerSystemValuesAsSystemAnalyticsItem(this IList<ComputerSystemAnalyticsItem> analytics)
    {
      // Returns an empty list rather than null for null input, so the caller's Count and loop
      // checks never hit null.
      IList<SystemAnalyticsItem> result = new List<SystemAnalyticsItem>();
      if (analytics != null)
      {
        foreach (var item in analytics)
        {
          // Null entries are dropped, so the result can be shorter than the input and positions no
          // longer match.
          if (item != null)
          {
            // The source object itself becomes Value, so everything it exposes is serialized
            // later; Name is only a label and may be null.
            SystemAnalyticsItem systemAnalyticsItem = new SystemAnalyticsItem
            {
              Name = item.Name,
              Value = item
            };
            result.Add(systemAnalyticsItem);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Encapsulates conversion from <see cref="OperatingSystemAnalyticsItem"/> instance to a <see cref="SystemAnalyticsItem"/> item.
    /// </summary>
    /// <param name="analytics">The source instance.</param>
    /// <returns>A <see cref="SystemAnalyticsItem"/> result.</returns>
    public static IList<SystemAnalyticsItem> ToOperatingSystemValuesAsSystemAnalyticsItem(this IList<OperatingSystemAnalyticsItem> analytics)
    {
      IList<SystemAnalyticsItem> result = new List<SystemAnalyticsItem>();
      if (analytics != null)
      {
        foreach (var item in analytics)
        {
          if (item != null)
          {
            // Operating system entries are labelled by Caption rather than Name.
            SystemAnalyticsItem systemAnalyticsItem = new SystemAnalyticsItem
            {
              Name = item.Caption,
              Value = item
            };
            result.Add(systemAnalyticsItem);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Encapsulates conversion from <see cref="DiskDriveAnalyticsItem"/> instance to a <see cref="SystemAnalyticsItem"/> item.
    /// </summary>
    /// <param name="analytics">The source instance.</param>
    /// <returns>A <see cref="SystemAnalyticsItem"/> result.</returns>
    public static IList<SystemAnalyticsItem> ToDiskDriveValuesAsSystemAnalyticsItem(this IList<DiskDriveAnalyticsItem> analytics)
    {
      IList<SystemAnalyticsItem> result = new List<SystemAnalyticsItem>();
      if (analytics != null)
      {
        foreach (var item in analytics)
        {
          if (item != null)
          {
            // Disk drives are also labelled by Caption.
            SystemAnalyticsItem systemAnalyticsItem = new SystemAnalyticsItem
            {
              Name = item.Caption,
              Value = item
            };
            result.Add(systemAnalyticsItem);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Encapsulates conversion from <see cref="NetworkAdapterAnalyticsItem"/> instance to a <see cref="SystemAnalyticsItem"/> item.
    /// </summary>
    /// <param name="analytics">The source instance.</param>
    /// <returns>A <see cref="SystemAnalyticsItem"/> result.</returns>
    public static IList<SystemAnalyticsItem> ToNetworkAdapterValuesAsSystemAnalyticsItem(this IList<NetworkAdapterAnalyticsItem> analytics)
    {
      IList<SystemAnalyticsItem> result = new List<SystemAnalyticsItem>();
      if (analytics != null)
      {
        foreach (var item in analytics)
        {
          if (item != null)
          {
            SystemAnalyticsItem systemAnalyticsItem = new SystemAnalyticsItem
            {
              Name = item.Name,
              Value = item
            };
            result.Add(systemAnalyticsItem);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Encapsulates conversion from <see cref="NetworkAdapterConfigurationAnalyticsItem"/> instance to a <see cref="SystemAnalyticsItem"/> item.
    /// </summary>
    /// <param name="analytics">The source instance.</param>
    /// <returns>A <see cref="SystemAnalyticsItem"/> result.</returns>
    public static IList<SystemAnalyticsItem> ToNetworkAdapterConfigurationValuesAsSystemAnalyticsItem(this IList<NetworkAdapterConfigurationAnalyticsItem> analytics)
    {
      IList<SystemAnalyticsItem> result = new List<SystemAnalyticsItem>();
      if (analytics != null)
      {
        foreach (var item in analytics)
        {
          if (item != null)
          {
            // Adapter configurations are labelled by Description, since this type is labelled by
            // no other field.
            SystemAnalyticsItem systemAnalyticsItem = new SystemAnalyticsItem
            {
              Name = item.Description,
              Value = item
            };
            result.Add(systemAnalyticsItem);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Encapsulates conversion from <see cref="LocationAnalyticsItem"/> instance to a <see cref="SystemAnalyticsItem"/> item.
    /// </summary>
    /// <param name="analytics">The source instance.</param>
    /// <returns>A <see cref="SystemAnalyticsItem"/> result.</returns>
    public static SystemAnalyticsItem ToLocationAnalyticsItemValuesAsSystemAnalyticsItem(this LocationAnalyticsItem analytics)
    {
      // For null input this returns an empty item, not null, so a caller gets an item with no name
      // and no value.
      SystemAnalyticsItem result = new SystemAnalyticsItem();
      if (analytics != null)
      {
        result = new SystemAnalyticsItem
        {
          Name = analytics.Latitude + ", " + analytics.Longitude,
          Value = analytics
        };
      }

      return result;
    }

    /// <summary>
    /// Encapsulates conversion from <see cref="PnpEntityAnalyticsItem"/> instance to a <see cref="SystemAnalyticsItem"/> item.
    /// </summary>
    /// <param name="analytics">The source instance.</param>
    /// <returns>A <see cref="SystemAnalyticsItem"/> result.</returns>
    public static IList<SystemAnalyticsItem> ToPnpEntityValuesAsSystemAnalyticsItem(this IList<PnpEntityAnalyticsItem> analytics)
    {
      IList<SystemAnalyticsItem> result = new List<SystemAnalyticsItem>();
      if (analytics != null)
      {
        foreach (var item in analytics)
        {
          if (item != null)
          {
            SystemAnalyticsItem systemAnalyticsItem = new SystemAnalyticsItem
            {
              Name = item.Name,
              Value = item
            };
            result.Add(systemAnalyticsItem);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Encapsulates conversion from <see cref="ProcessorAnalyticsItem"/> instance to a <see cref="SystemAnalyticsItem"/> item.
    /// </summary>
    /// <param name="analytics">The source instance.</param>
    /// <returns>A <see cref="SystemAnalyticsItem"/> result.</returns>
    public static IList<SystemAnalyticsItem> ToProcessorValuesAsSystemAnalyticsItem(this IList<ProcessorAnalyticsItem> analytics)
    {
      IList<SystemAnalyticsItem> result = new List<SystemAnalyticsItem>();
      if (analytics != null)
      {
        foreach (var item in analytics)
        {
          if (item != null)
          {
            SystemAnalyticsItem systemAnalyticsItem = new SystemAnalyticsItem
            {
              Name = item.Name,
              Value = item
            };
            result.Add(systemAnalyticsItem);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Encapsulates conversion from <see cref="ProductAnalyticsItem"/> instance to a <see cref="SystemAnalyticsItem"/> item.
    /// </summary>
    /// <param name="analytics">The source instance.</param>
    /// <returns>A <see cref="SystemAnalyticsItem"/> result.</returns>
    public static IList<SystemAnalyticsItem> ToProductValuesAsSystemAnalyticsItem(this IList<ProductAnalyticsItem> analytics)
    {
      IList<SystemAnalyticsItem> result = new List<SystemAnalyticsItem>();
      if (analytics != null)
      {
        foreach (var item in analytics)
        {
          if (item != null)
          {
            // Every product in the input is kept; any filtering happens before this is called.
            SystemAnalyticsItem systemAnalyticsItem = new SystemAnalyticsItem
            {
              Name = item.Name,
              Value = item
            };
            result.Add(systemAnalyticsItem);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Encapsulates conversion from <see cref="SoundDeviceAnalyticsItem"/> instance to a <see cref="SystemAnalyticsItem"/> item.
    /// </summary>
    /// <param name="analytics">The source instance.</param>
    /// <returns>A <see cref="SystemAnalyticsItem"/> result.</returns>
    public static IList<SystemAnalyticsItem> ToSoundDeviceValuesAsSystemAnalyticsItem(this IList<SoundDeviceAnalyticsItem> analytics)
    {
      IList<SystemAnalyticsItem> result = new List<SystemAnalyticsItem>();
      if (analytics != null)
      {
        foreach (var item in analytics)
        {
          if (item != null)
          {
            SystemAnalyticsItem systemAnalyticsItem = new SystemAnalyticsItem
            {
              Name = item.Name,
              Value = item
            };
            result.Add(systemAnalyticsItem);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Encapsulates conversion from <see cref="TimeZoneAnalyticsItem"/> instance to a <see cref="SystemAnalyticsItem"/> item.
    /// </summary>
    /// <param name="analytics">The source instance.</param>
    /// <returns>A <see cref="SystemAnalyticsItem"/> result.</returns>
    public static IList<SystemAnalyticsItem> ToTimeZoneValuesAsSystemAnalyticsItem(this IList<TimeZoneAnalyticsItem> analytics)
    {
      IList<SystemAnalyticsItem> result = new List<SystemAnalyticsItem>();
      if (analytics != null)
      {
        foreach (var item in analytics)
        {
          if (item != null)
          {
            SystemAnalyticsItem systemAnalyticsItem = new SystemAnalyticsItem
            {
              Name = item.Caption,
              Value = item
            };
            result.Add(systemAnalyticsItem);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Encapsulates conversion from <see cref="VideoControllerAnalyticsItem"/> instance to a <see cref="SystemAnalyticsItem"/> item.
    /// </summary>
    /// <param name="analytics">The source instance.</param>
    /// <returns>A <see cref="SystemAnalyticsItem"/> result.</returns>
    public static IList<SystemAnalyticsItem> ToVideoControllerValuesAsSystemAnalyticsItem(this IList<VideoControllerAnalyticsItem> analytics)
    {
      IList<SystemAnalyticsItem> result = new List<SystemAnalyticsItem>();
      if (analytics != null)
      {
        foreach (var item in analytics)
        {
          if (item != null)
          {
            SystemAnalyticsItem systemAnalyticsItem = new SystemAnalyticsItem
            {
              Name = item.Name,
              Value = item
            };
            result.Add(systemAnalyticsItem);
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Encapsulates conversion from <see cref="ScreenAnalyticsItem"/> instance to a <see cref="SystemAnalyticsItem"/> item.
    /// </summary>
    /// <param name="analytics">The source instance.</param>
    /// <returns>A <see cref="SystemAnalyticsItem"/> result.</returns>
    public static IList<SystemAnalyticsItem> ToScreenValuesAsSystemAnalyticsItem(this IList<ScreenAnalyticsItem> analytics)
    {
      IList<SystemAnalyticsItem> result = new List<SystemAnalyticsItem>();
      if (analytics != null)
      {
        foreach (var item in analytics)
        {
          if (item != null)
          {
            SystemAnalyticsItem systemAnalyticsItem = new SystemAnalyticsItem
            {
              Name = item.DeviceName,
              Value = item
            };
            result.Add(systemAnalyticsItem);
          }
        }
      }

      return result;
    }
  }
}
