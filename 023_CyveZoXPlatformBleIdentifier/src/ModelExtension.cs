/*
 * Lists model extensions as byte values, each with a short code and a descriptive label;
 * Extension_None (0) is the default. Each extension A to O maps to the value of its letter's
 * position in the alphabet, so Extension_A is 1 and Extension_O is 15. Every code is a single
 * character except "Essentials".
 */
namespace CyveZo.XPlatform.BleIdentifier {
    using CyveZo.XPlatform.BleIdentifier.Attributes;

    public enum ModelExtension : byte {
        /// <summary>
        /// The code is a single space, not a letter, so it still takes one character where a letter
        /// code would.
        /// </summary>
        [BlePropertyInformation(" ", "No Extension")]
        Extension_None = 0,

        [BlePropertyInformation("A", "A - Tinnitus Supported / De Featured")]
        Extension_A = 1,

        [BlePropertyInformation("B", "B - ZPower Batteries")]
        Extension_B = 2,

        [BlePropertyInformation("C", "C - Alreza Vida Tinnitus Supported / De Featured")]
        Extension_C = 3,

        /// <summary>
        /// Extensions D and F to J are labelled "Not Assigned yet", yet each already takes a letter
        /// and a number.
        /// </summary>
        [BlePropertyInformation("D", "D - Not Assigned yet")]
        Extension_D = 4,

        [BlePropertyInformation("E", "E - Ear 2 Ear Supported / De Featured")]
        Extension_E = 5,

        [BlePropertyInformation("F", "F - Not Assigned yet")]
        Extension_F = 6,

        [BlePropertyInformation("G", "G - Not Assigned yet")]
        Extension_G = 7,

        [BlePropertyInformation("H", "H - Not Assigned yet")]
        Extension_H = 8,

        [BlePropertyInformation("I", "I - Not Assigned yet")]
        Extension_I = 9,

        [BlePropertyInformation("J", "J - Not Assigned yet")]
        Extension_J = 10,

        [BlePropertyInformation("K", "K - Alreza Forte ZPower Batteries with No TSG Supported")]
        Extension_K = 11,

        [BlePropertyInformation("L", "L - Led Supported / De Featured")]
        Extension_L = 12,

        [BlePropertyInformation("M", "M - MFI Supported / De Featured")]
        Extension_M = 13,

        [BlePropertyInformation("N", "N - No Remote Optimization Services")]
        Extension_N = 14,

        [BlePropertyInformation("O", "O - ZPower Batteries with No TSG Supported")]
        Extension_O = 15,

        /// <summary>
        /// Receiver follows Extension_O at 16 and skips P and Q. Its member name drops the
        /// Extension_ prefix.
        /// </summary>
        [BlePropertyInformation("R", "R - Receiver")]
        Receiver = 16,

        /// <summary>
        /// "Essentials" is the only multi-character code here, so a reader that expects one
        /// character per code will not match it.
        /// </summary>
        [BlePropertyInformation("Essentials", "Essentials")]
        Essentials = 17
    }
}
