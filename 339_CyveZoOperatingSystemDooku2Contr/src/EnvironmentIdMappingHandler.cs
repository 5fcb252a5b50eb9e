/*
 * Translates environment names to numeric ids and back for one brand, using a table read from
 * Ratatosk settings. CreateHandler picks a subclass by brand string. Each subclass constructor
 * sets Brand and then calls SetMapping, which builds its configuration key from PlatformName (set
 * by the base constructor) and Brand, so Mapping is filled before any lookup. SetMapping prefers
 * the platform-specific key over the brand-only key and throws ArgumentException when neither
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Ratatosk;

namespace CyveZo.OperatingSystem.Dooku2.Controls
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
            throw new ArgumentException(string.Format("Unknown Environment '{0}' for Brand = '{1}'",environmentName, Brand));
        }

        public string GetNameFromId(long environmentId)
        {
            if (Mapping.ContainsValue(environmentId))
                return Mapping.Keys.First(n => Mapping[n] == environmentId);
            throw new ArgumentException(string.Format("Unknown Environment Id {0} for Brand '{1}'", environmentId, Brand));
        }

        public static EnvironmentIdMappingHandler CreateHandler(string brand, string platformName = "")
        {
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
            RatatoskSettings configuration = RatatoskConfiguration.GetSettings();
            // For example, PlatformName "X" with Brand "CyveZo" gives "XCyveZoEnvironments"; with
            // the default empty PlatformName this equals the brand-only fallback key.
            var configKey = $"{PlatformName}{Brand}Environments";
            if (configuration.ContainsKey(configKey))
            {
                var value = configuration.Value<string>(configKey);
                ParseMapping(value);
            }
            else if (configuration.ContainsKey($"{Brand}Environments"))
            {
                var value = configuration.Value<string>($"{Brand}Environments");
                ParseMapping(value);
            }
            else
                throw new ArgumentException($"Cannot find any environments for Brand '{configKey}'");
        }

        private void ParseMapping(string first)
        {
            // Expects entries of the form "name;id" separated by '§'. An entry without ';' or with
            // a non-numeric id throws, and a repeated name makes ToDictionary throw.
            var Pairs = first.Split('§').Select(x => new{ x, v = x.Split(';') })
                .Select(a => new KeyValuePair<string, long>(a.v[0].Trim(),
                    long.Parse(a.v[1].Trim())));
            Mapping = Pairs.ToDictionary(k => k.Key, k => k.Value);
        }
    }
}
