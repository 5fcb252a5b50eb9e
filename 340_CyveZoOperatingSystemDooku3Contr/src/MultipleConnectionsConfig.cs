/*
 * Maps the MultipleConnectionConfig property to and from the firmware variable
 * osMultipleConnectionConfig. The encoder wraps a value in that variable, and the decoder picks it
 * out of a variable list.
 */
namespace CyveZo.OperatingSystem.Dooku3.Controls
{
    using System.Collections.ObjectModel;
    using System.Linq;
    using CyveZo.Ratatosk.Product;

    [Property("MultipleConnectionConfig", typeof(short), FromConfiguration = true, DefaultValue = 0, IsVisibleOn = "GlobalPropertiesProgram")]
    public class MultipleConnectionsConfig : BlackboardComponent
    {
        const string EnableMultipleConnectionFirmwareVariableName = "osMultipleConnectionConfig";

        [PropertyEncoder("MultipleConnectionConfig")]
        public static FirmwareVariable MultipleConnectionConfigEncoder(short value)
        {
            return new FirmwareVariable(EnableMultipleConnectionFirmwareVariableName, value);
        }

        [PropertyDecoder("MultipleConnectionConfig")]
        public static short MultipleConnectionConfigDecoder(ReadOnlyCollection<FirmwareVariable> vars)
        {
            // Returns 0, the property's default, when the list lacks the variable; a variable that
            // is present is unboxed as short.
            var var = vars.FirstOrDefault(va => va.Name == EnableMultipleConnectionFirmwareVariableName);
            return var == null ?  (short)0 : (short)var.Value;
        }
    }
}
