/*
 * Copies binaurally shared program properties from one hearing instrument side to the other, and
 * wraps synchronization actions so that failures surface as SynchronizeException.
 * SideToSideSynchronization reads the template program's PropertiesForBinauralSynchronization and
 * writes them into the other program. With Side.Both it first copies right into left, then reads
 * the now-updated left back into right. Synchronize checks the two instruments, works out which
 * side an error should name, and runs the caller's action. It maps AggregateException,
 * WorkFlowBusyException and any other error to SynchronizeException, and logs an existing
 * SynchronizeException before rethrowing it unchanged.
 */
using NLog;
using CyveZo.Ratatosk.Fitting.FittingSessionExceptions;
using CyveZo.Ratatosk.Fitting.Workflows;
using CyveZo.Ratatosk.NvramLayout;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.Properties;
using CyveZo.Ratatosk.Product.Workflows;
using System;
using System.Linq;

namespace CyveZo.Ratatosk.Fitting
{
    public static class SynchronizationHelper
    {
        private static readonly Logger Logger = LogManager.GetLogger("Ratatosk.HearingInstrument.Synchronize");

        /// <summary>
        /// synchronizeSide names the program that gets overwritten: Left means left receives
        /// right's values, Right means right receives left's values, and Both does the two in that
        /// order.
        /// </summary>
        public static void SideToSideSynchronization(HearingInstrumentProgram leftProgram, HearingInstrumentProgram rightProgram, Side synchronizeSide)
        {
            // Continue only if both programs are set
            if (leftProgram == null || rightProgram == null)
            {
                // A null program on either side is a silent no-op, not an error.
                return;
            }

            // programs need to be of the same type
            if (leftProgram.ProgramType != rightProgram.ProgramType)
            {
                // Mismatched program types are also skipped without throwing; only a debug message
                // records it.
                Logger.Debug($"I SideToSideSynchronization skipped, different Program Type ({leftProgram.ProgramType} and {rightProgram.ProgramType})");
                return;
            }

            if (synchronizeSide == Side.Left || synchronizeSide == Side.Both)
            {
                // Get the properties from the program that should be the template
                var propertiesForBinauralSynchronization = rightProgram.PropertiesForBinauralSynchronization;
                Logger.Debug($"I SideToSideSynchronization: Synchronizing Right -> Left ({propertiesForBinauralSynchronization.Count} properties)");
                // Synchronize the leftProgram program with the rightProgram.
                try
                {
                    // Any failure is rethrown as a SynchronizeException tagged with Side.Left, the
                    // side being written, with the original kept as the inner exception.
                    leftProgram.SetPropertyValues(propertiesForBinauralSynchronization);
                }
                catch (Exception e)
                {
                    throw new SynchronizeException(e.Message, Side.Left, SynchronizeErrorCode.SetPropertyValuesException, e);
                }
            }

            if (synchronizeSide == Side.Right || synchronizeSide == Side.Both)
            {
                // This is read after the left block has run, so with Side.Both the left values
                // already contain the properties copied from the right.
                var propertiesForBinauralSynchronization = leftProgram.PropertiesForBinauralSynchronization;
                Logger.Debug($"I SideToSideSynchronization: Synchronizing Left -> Right ({propertiesForBinauralSynchronization.Count} properties)");
                try
                {
                    rightProgram.SetPropertyValues(propertiesForBinauralSynchronization);
                }
                catch (Exception e)
                {
                    throw new SynchronizeException(e.Message, Side.Right, SynchronizeErrorCode.SetPropertyValuesException, e);
                }
            }
        }

        /// <summary>
        /// The action does the actual work; the instruments are used only for validation and for
        /// choosing the side that a failure reports.
        /// </summary>
        internal static void Synchronize(Action synchronizeAction, HearingInstrument leftInstrument, HearingInstrument rightInstrument)
        {
            // At least one HI is required
            if (leftInstrument == null && rightInstrument == null)
            {
                throw new ArgumentException(Resources.AtLeastOneHIMustBeConnected);
            }

            if (leftInstrument != null && leftInstrument.IsDisposed)
            {
                throw new ObjectDisposedException($"{nameof(leftInstrument)} ({leftInstrument}) is disposed");
            }

            if (rightInstrument != null && rightInstrument.IsDisposed)
            {
                throw new ObjectDisposedException($"{nameof(rightInstrument)} ({rightInstrument}) is disposed");
            }

            // Get the Side of the current simple leg instrument
            Side side;
            // Both-null was rejected above, so the else-if only sees a null left with a set right,
            // giving Right; when both are present the side is Both.
            if (leftInstrument != null && rightInstrument == null)
            {
                side = Side.Left;
            }
            else if (leftInstrument == null)
            {
                side = Side.Right;
            }
            else
            {
                side = Side.Both;
            }

            try
            {
                synchronizeAction.Invoke();
            }
            catch (FittingSessionExceptions.SynchronizeException e)
            {
                Logger.Error(e, "SynchronizeException : " + e.Message);
                // A bare throw keeps the original stack trace and the side the exception already
                // carries.
                throw;
            }
            catch (AggregateException e)
            {
                Logger.Error(e, "AggregateException : " + e.Message);
                throw new FittingSessionExceptions.SynchronizeException(e, side);
            }
            catch (WorkFlowBusyException e)
            {
                Logger.Error(e, "WorkFlowBusyException : " + e.Message);
                throw new FittingSessionExceptions.SynchronizeException("WorkFlowBusyException",
                    side, SynchronizeErrorCode.WorkflowBusy, e);
            }
            catch (Exception e)
            {
                // This catch-all comes last so that the specific handlers above take precedence;
                // its message is prefixed with "Unknown error :".
                var message = $"Unknown error : {e.Message}";
                Logger.Error(e, message);
                throw new FittingSessionExceptions.SynchronizeException(message,
                    side, SynchronizeErrorCode.Unknown, e);
            }
            
        }
    }
}
