/*
 * Maps environment names to numeric ids per brand, loading the table from the Ratatosk settings.
 * CreateHandler picks a subclass by brand name. Each subclass constructor sets Brand and then
 * calls SetMapping, which finds a settings string and hands it to ParseMapping to fill Mapping.
 * CalculateLongId and GetNameFromId then look up in either direction and throw ArgumentException
 * for unknown values.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1
{
  public abstract class EnvironmentIdMappingHandler
  {
    protected string Brand { get; set; }

    protected string PlatformName { get; set; }

    protected Dictionary<string, long> Mapping { get; set; }

    // The platform name is set before the subclass constructor calls SetMapping, which reads it.
    protected EnvironmentIdMappingHandler(string platformName)
    {
      PlatformName = platformName;
    }

    public virtual long CalculateLongId(string environmentName)
    {
      if (Mapping.ContainsKey(environmentName))
        return Mapping[environmentName];
      throw new ArgumentException(string.Format("Unknown Environment '{0}' for Brand = '{1}'", environmentName, Brand));
    }

    public string GetNameFromId(long environmentId)
    {
      // If several names share an id, the first key in dictionary enumeration order is returned.
      if (Mapping.ContainsValue(environmentId))
        return Mapping.Keys.First((string n) => Mapping[n] == environmentId);
      throw new ArgumentException(string.Format("Unknown Environment Id {0} for Brand '{1}'",  environmentId, Brand));
    }

    public static EnvironmentIdMappingHandler CreateHandler(string brand, string platformName = "")
    {
      // Unknown brands, including null, fall through to the default handler, which uses the CyveZo
      // brand.
      switch (brand)
      {
        case "Obrirex":
          return new ObrirexEnvironmentHandler(platformName);
        case "Fenvora":
          return new FenvoraEnvironmentHandler(platformName);
        default:
          return new DefaultEnvironmentHandler(platformName);
      }
    }

    protected virtual void SetMapping()
    {
      RatatoskSettings settings = RatatoskConfiguration.GetSettings();
      // A platform-specific key wins over the brand-only one, e.g. PlatformName "X" with Brand
      // "Obrirex" tries "XObrirexEnvironments" before "ObrirexEnvironments".
      string platformKey = PlatformName + Brand + "Environments";
      if (settings.ContainsKey(platformKey))
      {
        string first = settings.Value<string>(platformKey);
        ParseMapping(first);
      }
      else if (settings.ContainsKey(Brand + "Environments"))
      {
        string first = settings.Value<string>(Brand + "Environments");
        ParseMapping(first);
      }
      else
        throw new ArgumentException(string.Format("Cannot find any environments for Brand '{0}'", platformKey));
    }
    
    private void ParseMapping(string first)
    {
      // Entries are split on '§', and each entry into name and id on ';', with whitespace trimmed;
      // e.g. "A; 1§B;2" gives A=1 and B=2.
      IEnumerable<KeyValuePair<string, long>> source = first.Split('§')
        .Select(x => new { val = x, parts = x.Split(';') })
        .Select(a => new KeyValuePair<string, long>(a.parts[0].Trim(), long.Parse(a.parts[1].Trim())));
      // A duplicate name makes ToDictionary throw, an entry without ';' fails at parts[1], and a
      // non-numeric id throws FormatException.
      this.Mapping = source.ToDictionary(k => k.Key, k => k.Value);
    }
  }
}
