namespace DRANOZA.Business.Packages.Common
{
  /// <summary>
  /// Defaults to false, so services are not registered as singletons unless set.
  /// </summary>
  public class RegistrationOptions
    {
        /// <summary>
        /// If true, register service as singleton
        /// </summary>
        public bool ServiceAsSingleton { get; set; }
    }
}
