/*
 * Describes one available update: its brand and market with their abbreviations, id, description,
 * display name, version and data version, release date, file names and size.
 */
using DRANOZA.DevOps.Common.API.Constants;
using System;

namespace DRANOZA.DevOps.Common.API.Models
{
    public class UpdateInfo
    {
        /// <summary>
        /// Type defaults to Web, not Unknown, so an object built without setting Type reports a web
        /// update.
        /// </summary>
        public UpdateType Type { get; set; } = UpdateType.Web;

        public string Brand { get; set; }

        public int Id { get; set; }

        public string Description { get; set; }

        public string FileName { get; set; }

        public int Size { get; set; }

        public string Market { get; set; }

        public string MarketAbbrev { get; set; }

        public string DisplayName { get; set; }

        public string Version { get; set; }

        public DateTime ReleaseDate { get; set; }

        public string LocalFileName { get; set; }

        public string BrandAbbrev { get; set; }

        public string DataVersion { get; set; }
    }
}
