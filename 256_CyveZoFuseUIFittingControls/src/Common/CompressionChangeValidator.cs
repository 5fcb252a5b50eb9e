using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls;

namespace CyveZo.Fuse.UI.FittingControls.Common
{
   /// <summary>
   /// Performs validation check based on satisfy state for compression channel change feature
   /// </summary>
   public class CompressionChangeValidator
   {
      private ISession _Session;
      private IStringServiceManager _StringService;

      private EarSide _Side;

      /// <summary>
      /// Initializes the validator with Session, StringService and Side
      /// </summary>
      /// <param name="session">domain session object</param>
      /// <param name="side">side no</param>      
      /// <param name="stringService">string service object</param>      
      /// <exception cref="ArgumentException">throws when any parameters are null or if side is not applicable</exception>
      public CompressionChangeValidator(ISession session, EarSide side, IStringServiceManager stringService)
      {
         // Only Left or Right is accepted, because the linked-ear check swaps one single ear for
         // the other; null arguments also give ArgumentException.
         if (session == null || side == EarSide.NO_EARS || side == EarSide.BOTH_EARS || stringService == null)
         {
            throw new ArgumentException(" passed arguments to CompressionChangeValidator are not valid!");
         }

         _Session = session;
         _Side = side;
         _StringService = stringService;
      }
      

      /// <summary>
      /// Checks whether compression channel change operation is possible based on satisfy state
      /// </summary>      
      public bool IsCompressionChangePossible()
      {
         // At most one warning is shown: the marked ear is checked first, and the linked other ear
         // only when the marked ear is clear.
         bool result = true;
         
         //Check Satisfy Happening for the Marked Side
         if (IsSatisfyInProgress(_Side))
         {
            string warningMessage = _StringService.GetString(LocalStrings.SatisfyOnWarningMessage).ToString();
            MessageBoxDialog.ShowGeneralMessage(warningMessage, _StringService.GetString(LocalStrings.Header), MessageBoxButtonOptions.OK, DialogImages.Warning);
            result = false;
         }
         else
         {
            //Check whether other side is linked
            if(_Session.IsUILinked)
            {
               // This is safe only because the constructor rules out None and Binaural.
               EarSide otherEar = (_Side == EarSide.LEFT_EAR) ? EarSide.RIGHT_EAR : EarSide.LEFT_EAR;

               if(IsSatisfyInProgress(otherEar))
               {
                  //ask to unlink
                  string message = _StringService.GetString(LocalStrings.AskToUnlinkMessage).ToString();

                  // The message asks for unlinking, but the change is still refused this time.
                  MessageBoxDialog.ShowGeneralMessage(message, _StringService.GetString(LocalStrings.Header), MessageBoxButtonOptions.OK, DialogImages.Warning);
                  result = false;
               }               
            }
         }         

         return result;
      }
      
      #region Private Methods

      /// <summary>
      /// Checks if satisfy is in progress for the given side
      /// </summary>
      /// <param name="side">ear side</param>
      private bool IsSatisfyInProgress(EarSide side)
      {
         bool isOn = false;

         // A side with no active product counts as having no automatic adjustment running.
         ActiveProduct activeProduct = _Session.GetActiveProduct(side);
         
         if (activeProduct != null)
         {
            if (activeProduct.IsSatisfyEnabled)
            {
               isOn = true;
            }
         }
         return isOn;
      }
      #endregion
      
      /// <summary>
      /// string resource ids
      /// </summary>
      private static class LocalStrings
      {
         /// <summary>
         /// These are resource ids passed to the string service, not display text.
         /// </summary>
         public const string SatisfyOnWarningMessage = "8099";

         public const string AskToUnlinkMessage = "8100";

         public const string Header = "8101";
      }

   }
}
