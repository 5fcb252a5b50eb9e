/*
 * Immutable record of a device's model name and its FCC and IC identifiers, set once through the
 * constructor.
 */
namespace CyveZo.Ratatosk.FittingDongleDriver
{
    public class ElectronicLabel
    {
        public string Model { get; private set; }
        public string FccID{ get; private set; }
        public string ICID { get; private set; }

        public ElectronicLabel(string model, string fcc, string ic)
        {
            Model = model;
            FccID = fcc;
            ICID = ic;
        }
    }
}
