/*
 * Lists the result codes a command can return; OcerOk is zero, so an unset IMC2RetParam reads as
 * success.
 */
namespace Privevex.IMC2.DataDefinitions
{
    public enum IMC2RetParam : int
    {
        OcerOk                  = 0,
        OcerRunning             = 1,
        OcerNotSupported        = 2,
        OcerCommunication       = 3,
        OcerOther               = 4,
        OcerShown               = 5,
        OcerNotShown            = 6,
        OcerCalibrationMissing  = 7,
        OcerError               = 8,
    }
}
