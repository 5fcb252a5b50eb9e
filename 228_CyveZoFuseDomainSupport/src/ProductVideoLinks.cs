/*
 * Holds a male and a female link string for a product video, fixed by the constructor and then
 * exposed read-only.
 */
namespace CyveZo.Fuse.DomainSupport
{
    public class ProductVideoLinks
    {
        private string _MaleURI;
        private string _FemaleURI;

        public ProductVideoLinks(string maleUri, string femaleUri)
        {
            _MaleURI = maleUri;
            _FemaleURI = femaleUri;
        }

        public string MaleURI { get { return _MaleURI; } }
        public string FemaleURI { get { return _FemaleURI; } }
    }
}
