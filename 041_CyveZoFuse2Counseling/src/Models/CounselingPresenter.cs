/*
 * XML serialization root that maps a Counseling element's VideoPresenters/VideoPresenter items
 * into Presenters.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyveZo.Fuse2.Counseling.Models
{
  [XmlRoot("Counseling")]
  [System.Serializable]
  public class CounselingPresenter
  {
    public CounselingPresenter() { }

    [XmlArray("VideoPresenters")]
    [XmlArrayItem("VideoPresenter")]
    public List<VideoPresenter> Presenters { get; set; }
  }
}
