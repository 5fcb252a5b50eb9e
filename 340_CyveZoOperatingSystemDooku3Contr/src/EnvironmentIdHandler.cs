/*
 * Maps environment names to numeric ids and back, per brand, using tables read from Ratatosk
 * configuration settings. CreateHandler picks a subclass by brand string, and each subclass
 * constructor sets Brand and then calls SetMapping, so Mapping is filled before any lookup can
 * run. SetMapping tries a platform-plus-brand settings key, then a brand-only key, and
 * ParseMapping turns the found value into the dictionary. The Fenvora handler retries with the
 * CyveZo keys when the Fenvora lookup fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Ratatosk;

namespace CyveZo.OperatingSystem.Dooku3.Controls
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
        
        /// <summary>
        /// Exact, case-sensitive lookup, since ToDictionary is given no comparer; an unknown name
        /// raises ArgumentException rather than returning a default id.
        /// </summary>
        public virtual long CalculateLongId(string environmentName)
        {
            if (Mapping.ContainsKey(environmentName)) return Mapping[environmentName];
            throw new ArgumentException(String.Format("Unknown Environment '{0}' for Brand = '{1}'", environmentName, Brand));
        }

        /// <summary>
        /// Reverse lookup scans every entry; if several names share one id, First returns whichever
        /// comes first in the dictionary's enumeration order.
        /// </summary>
        public string GetNameFromId(long environmentId)
        {
            if (Mapping.ContainsValue(environmentId))
                return Mapping.Keys.First(n => Mapping[n] == environmentId);
            throw new ArgumentException(String.Format("Unknown Environment Id {0} for Brand '{1}'", environmentId, Brand));
        }

        /// <summary>
        /// Brand matching is exact and case-sensitive, so "obrirex" gets the CyveZo handler. With
        /// the default empty platform name, SetMapping's first key is the same as the brand-only
        /// key.
        /// </summary>
        public static EnvironmentIdMappingHandler CreateHandler(string brand, string platformName = "")
        {
            switch (brand)
            {
                case "Obrirex":
                    return new ObrirexEnvironmentHandler(platformName);

                case "Fenvora":
                    return new FenvoraEnvironmentHandler(platformName);

                default:
                    // Unknown brands fall back to the CyveZo mapping.
                    return new DefaultEnvironmentHandler(platformName); // default is brand=CyveZo to support SDK-brands
            }
        }

        protected virtual void SetMapping()
        {
            var settings = RatatoskConfiguration.GetSettings();
            // A platform-specific key such as PlatformName + "ObrirexEnvironments" wins over the
            // brand-only key.
            var platformBrandKey = PlatformName + Brand + "Environments";
            if (settings.ContainsKey(platformBrandKey))
            {
                var environmentsString = settings.Value<string>(platformBrandKey);
                ParseMapping(environmentsString);
            }            
            else if (settings.ContainsKey(Brand + "Environments"))
            {
                var environmentsString = settings.Value<string>(Brand + "Environments");
                ParseMapping(environmentsString);
            }
            else
            {
                // Both keys were tried by this point; the message shows only the
                // platform-plus-brand one.
                throw new ArgumentException(String.Format("Cannot find any environments for Brand '{0}'", platformBrandKey));
            }
        }

        /// <summary>
        /// Rows are split on '§' and each row is "name;id", so "Prod;1§Test;2" gives Prod→1 and
        /// Test→2. Names and ids are trimmed; an empty row (e.g. from a trailing '§') or a row
        /// without ';' throws IndexOutOfRangeException, a non-numeric id throws FormatException
        /// from long.Parse, and a duplicate name makes ToDictionary throw ArgumentException.
        /// </summary>
        private void ParseMapping(string first)
        {
            var environments = from x in first.Split('§') // multiple rows
                               let a = new { x, v = x.Split(';') }
                               select new KeyValuePair<string, long>(a.v[0].Trim(), long.Parse(a.v[1].Trim()));

            Mapping = environments.ToDictionary(k => k.Key, k => k.Value);
        }
    }


    internal sealed class ObrirexEnvironmentHandler : EnvironmentIdMappingHandler
    {
        internal ObrirexEnvironmentHandler(string platformName) : base(platformName)
        {
            Brand = "Obrirex";
            SetMapping();
        }
    }


    internal sealed class FenvoraEnvironmentHandler : EnvironmentIdMappingHandler
    {
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.EnvironmentIdMappingHandler");

        internal FenvoraEnvironmentHandler(string platformName) : base(platformName)
        {
            Brand = "Fenvora";
            SetMapping();
        }

        /// <summary>
        /// Every ArgumentException from the base lookup starts the CyveZo retry, including one
        /// raised by a duplicate name inside a Fenvora table that was found; a FormatException is
        /// not caught.
        /// </summary>
        protected override void SetMapping()
        {
            try
            {
                base.SetMapping();
            }
            catch (ArgumentException)
            {
                // we couldn't find mapping for Fenvora, try Cyvezo instead (probably only used in SDK)
                Logger.Trace("I Couldn't find mapping for Fenvora. Will try using CyveZo instead.");
                // Brand is changed only so the base lookup reads the CyveZo keys; the finally
                // block restores it even if this second attempt also throws.
                Brand = "CyveZo";
                base.SetMapping();
            }
            finally
            {
                Brand = "Fenvora";
            }
        }
    }

    internal sealed class DefaultEnvironmentHandler : EnvironmentIdMappingHandler
    {
        internal DefaultEnvironmentHandler(string platformName) : base(platformName)
        {
            Brand = "CyveZo";
            SetMapping();
        }
    }
}
