/*
 * Named command parameters: audiometry, autofit, extended range and fitting warning choices, plus
 * Prev, Next and Begin navigation.
 */
namespace CyveZo.Fuse2.InSitu.Models;

public enum CommandParamArgs
{
    AUDIOMETRYRECALC_COMMAND,
    AUDIOMETRYCANCEL_COMMAND,
    AUTOFITNO_COMMAND,
    AUTOFITYES_COMMAND,
    EXTENDED_RANGE_OK_COMMAND,
    EXTENDED_RANGE_CANCEL_COMMAND,
    FITTINGWARNINGREMEASURE_COMMAND,
    FITTINGWARNINGIMPORT_COMMAND,
    FITTINGWARNINGFIT_COMMAND,
    Prev,
    Next,
    Begin
}
