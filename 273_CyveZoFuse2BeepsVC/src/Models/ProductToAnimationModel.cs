/*
 * A serializable record that pairs a set of product attributes (custom or not, rechargeable or
 * not, form factor, algorithm package, ear side) and a button action event with a filename. Every
 * property maps to a JSON key of the same name.
 */
using CyveZo.XPlatform.Common;
using System;
using Newtonsoft.Json;
using CyveZo.XPlatform.BleIdentifier;

namespace CyveZo.Fuse2.BeepsVC.Models
{
    [Serializable]
    public class ProductToAnimationModel
    {
        [JsonProperty("IsCustomDevice")]
        public bool IsCustomDevice { get; set; }

        [JsonProperty("IsRechargeable")]
        public bool IsRechargeable { get; set; }

        [JsonProperty("AlgoPackage")]
        public AlgoPackage AlgoPackage { get; set; }

        [JsonProperty("FormFactor")]
        public FormFactor FormFactor { get; set; }

        [JsonProperty("EarSide")]
        public EarSide EarSide { get; set; }

        [JsonProperty("ButtonActionEvent")]
        public string? ButtonActionEvent { get; set; }

        [JsonProperty("Filename")]
        public string? Filename { get; set; }

        /// <summary>
        /// Parameterless constructor so a deserializer can create the object and then fill its
        /// properties.
        /// </summary>
        public ProductToAnimationModel()
        {}

        /// <summary>
        /// The argument order puts formFactor before algoPackage, which differs from the property
        /// order.
        /// </summary>
        public ProductToAnimationModel(bool isCustomDevice, bool isRechargeable, FormFactor formFactor, AlgoPackage algoPackage,
            EarSide side, string buttonAction,string filename)
        {
            IsCustomDevice = isCustomDevice;
            IsRechargeable = isRechargeable;
            FormFactor = formFactor;
            AlgoPackage = algoPackage;
            EarSide = side;
            ButtonActionEvent = buttonAction;
            Filename = filename;
        }   
    }
}
