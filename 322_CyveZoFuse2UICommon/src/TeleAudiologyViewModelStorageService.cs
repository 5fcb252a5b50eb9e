/*
 * Holds one ITeleAudiologyViewModel in a settable property so that callers can share it.
 */
namespace CyveZo.Fuse2.UICommon
{

    public class TeleAudiologyViewModelStorageService : ITypeInstanceStorageService<ITeleAudiologyViewModel>
    {
        public ITeleAudiologyViewModel Instance { get; set; }
    }
}
