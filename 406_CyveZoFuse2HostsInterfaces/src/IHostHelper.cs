using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using CyveZo.Fuse3.Domain.Interfaces;

namespace CyveZo.Fuse2.Hosts.Interfaces
{
    /// <summary>
    /// Turns the fitting data a host stores into persistable objects and back, and compresses it.
    /// </summary>
    public interface IHostHelper
    {
        Task<byte[]> CompressToGZipBytes(string text);
        Task<string> DecompressFromGZipBytes(byte[] data);
        string IPersistToString(IPersistableHostObject obj);
        List<IPersistableHostObject> StringToIPersist(string strObj);
        List<IPersistableHostObject> ListCombine(params List<IPersistableHostObject>[] items);
        IFittingDataFactory CreateFittingDataFactory(List<IPersistableHostObject> list);
        IFittingDataFactory CreateFittingDataFactory(XElement fittingDataElement);
        IPersistableHostObject CreatePersistableObject();
        XElement ConvertFittingDataToXElement(IFittingDataFactory fittingDataFactory);
    }
}
