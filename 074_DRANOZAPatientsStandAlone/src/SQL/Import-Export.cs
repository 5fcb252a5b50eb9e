/*
 * XmlSerializer model for a stand-alone patient data export. It has one class per table: patients,
 * audiograms, curves, curve points, sessions and fitting storages. StandAloneXmlPatientData is the
 * root and holds a list of each. Integer ID fields carry row keys between the lists. Helpers in
 * ImportExportExtensions map these records to and from the domain Patient, AudiogramPoint and
 * Session types.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using DRANOZA.Patients.Interfaces;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.SQLite.Encryption.OpenSQLCipher.Extensions;

namespace DRANOZA.Patients.StandAlone.SQL;

/// <summary>
/// One patient row; Gender stays a plain int here and is cast to the gender enum only when mapped
/// to Patient.
/// </summary>
[XmlRoot(ElementName = "TPatient")]
public class TPatient
{
    [XmlElement(ElementName = "ID")]
    public int ID { get; set; }

    [XmlElement(ElementName = "Guid")]
    public string Guid { get; set; }

    [XmlElement(ElementName = "CreateDate")]
    public DateTime CreateDate { get; set; }

    [XmlElement(ElementName = "Gender")]
    public int Gender { get; set; }

    [XmlElement(ElementName = "FirstName")]
    public string FirstName { get; set; }

    [XmlElement(ElementName = "LastName")]
    public string LastName { get; set; }

    [XmlElement(ElementName = "MiddleName")]
    public string MiddleName { get; set; }

    [XmlElement(ElementName = "PatientNumber")]
    public string PatientNumber { get; set; }

    /// <summary>
    /// A null value is written by XmlSerializer as a nil element, not omitted, because the property
    /// is a nullable value type.
    /// </summary>
    [XmlElement(ElementName = "BirthDate")]
    public DateTime? BirthDate { get; set; }

    [XmlElement(ElementName = "Address1")]
    public string Address1 { get; set; }

    [XmlElement(ElementName = "Address2")]
    public string Address2 { get; set; }

    [XmlElement(ElementName = "Address3")]
    public string Address3 { get; set; }

    [XmlElement(ElementName = "Province")]
    public string Province { get; set; }

    [XmlElement(ElementName = "PostalCode")]
    public string PostalCode { get; set; }

    [XmlElement(ElementName = "City")]
    public string City { get; set; }

    [XmlElement(ElementName = "PhoneHome")]
    public string PhoneHome { get; set; }

    [XmlElement(ElementName = "PhoneWork")]
    public string PhoneWork { get; set; }

    [XmlElement(ElementName = "PhoneCell")]
    public string PhoneCell { get; set; }

    [XmlElement(ElementName = "MedicalHistory")]
    public string MedicalHistory { get; set; }

    [XmlElement(ElementName = "InsuranceNumber")]
    public string InsuranceNumber { get; set; }

    [XmlElement(ElementName = "InsuranceCompany")]
    public string InsuranceCompany { get; set; }

    [XmlElement(ElementName = "Audiologist")]
    public string Audiologist { get; set; }

    /// <summary>
    /// XmlSerializer writes byte arrays as base64 text inside this element.
    /// </summary>
    [XmlElement(ElementName = "Picture")]
    public byte[] Picture { get; set; }

    [XmlElement(ElementName = "Email")]
    public string Email { get; set; }

    [XmlElement(ElementName = "NextVisitDate")]
    public DateTime? NextVisitDate { get; set; }

    /// <summary>
    /// Serialized by enum member name, so the names in the XML must match the enum members when
    /// reading.
    /// </summary>
    [XmlElement(ElementName = "ExperienceLevel")]
    public CyveZo.XPlatform.Common.ExperienceLevels ExperienceLevel { get; set; }

    [XmlElement(ElementName = "ExperienceLevelName")]
    public string ExperienceLevelName { get; set; }

    [XmlElement(ElementName = "LastVisitDate")]
    public DateTime LastVisitDate { get; set; }

    [XmlElement(ElementName = "Notes")] public string Notes { get; set; }
}

/// <summary>
/// Audiogram row carrying only its key and creation date.
/// </summary>
[XmlRoot(ElementName = "TAudiogram")]
public class TAudiogram
{
    [XmlElement(ElementName = "ID")]
    public int ID { get; set; }

    [XmlElement(ElementName = "CreateDate")]
    public DateTime CreateDate { get; set; }

    /// <summary>
    /// Never written to or read from XML, so it is 0 after deserialization until code sets it.
    /// </summary>
    [XmlIgnore]
    public int NewId { get; set; }
}

/// <summary>
/// Curve row; CurveType and EarSide stay plain integers in the XML.
/// </summary>
[XmlRoot(ElementName = "TCurve")]
public class TCurve
{
    [XmlElement(ElementName = "ID")]
    public int ID { get; set; }

    [XmlElement(ElementName = "AudiogramID")]
    public int AudiogramID { get; set; }

    [XmlElement(ElementName = "CurveType")]
    public int CurveType { get; set; }

    [XmlElement(ElementName = "EarSide")]
    public int EarSide { get; set; }
}

/// <summary>
/// Single measured point; ToCurvePoint maps it to AudiogramPoint, renaming HearingLevel to
/// Intensity and Mask to MaskingIntensity.
/// </summary>
[XmlRoot(ElementName = "TCurvePoint")]
public class TCurvePoint
{
    [XmlElement(ElementName = "ID")]
    public int ID { get; set; }

    [XmlElement(ElementName = "CurveID")]
    public int CurveID { get; set; }

    [XmlElement(ElementName = "HearingLevel")]
    public double HearingLevel { get; set; }

    /// <summary>
    /// Declared as short, so XML values outside -32768..32767 fail to deserialize.
    /// </summary>
    [XmlElement(ElementName = "Frequency")]
    public short Frequency { get; set; }

    [XmlElement(ElementName = "Mask")]
    public double Mask { get; set; }

    [XmlElement(ElementName = "NoResponse")]
    public bool NoResponse { get; set; }

    [XmlElement(ElementName = "MaskedPoint")]
    public bool MaskedPoint { get; set; }
}

/// <summary>
/// Session row; ToTSession fills only the key, audiogram, patient and date fields.
/// </summary>
[XmlRoot(ElementName = "TSession")]
public class TSession
{
    [XmlElement(ElementName = "ID")]
    public int ID { get; set; }

    [XmlElement(ElementName = "AudiogramID")]
    public int AudiogramID { get; set; }

    [XmlElement(ElementName = "PatientID")]
    public int PatientID { get; set; }

    [XmlElement(ElementName = "CreateDate")]
    public DateTime CreateDate { get; set; }

    [XmlElement(ElementName = "LastModifiedDate")]
    public DateTime LastModifiedDate { get; set; }

    [XmlElement(ElementName = "NotesSubject")]
    public string NotesSubject { get; set; }

    [XmlElement(ElementName = "Notes")]
    public string Notes { get; set; }

    /// <summary>
    /// Ignored by XmlSerializer, like TAudiogram.NewId, so it holds no value from the file.
    /// </summary>
    [XmlIgnore]
    public int NewId { get; set; }
}

/// <summary>
/// Fitting storage row whose FittingStorageValue travels as plain text in the XML.
/// </summary>
[XmlRoot(ElementName = "TFittingStorage")]
public class TFittingStorage
{
    [XmlElement(ElementName = "ID")]
    public int ID { get; set; }

    [XmlElement(ElementName = "CreateDate")]
    public DateTime CreateDate { get; set; }

    [XmlElement(ElementName = "DisplayString")]
    public string DisplayString { get; set; }

    [XmlElement(ElementName = "SessionID")]
    public int SessionID { get; set; }

    [XmlElement(ElementName = "StorageType")]
    public int StorageType { get; set; }

    [XmlElement(ElementName = "FittingStorageValue")]
    public string FittingStorageValue { get; set; }
}

/// <summary>
/// Root element bound to the dataset's own XML namespace; child elements must carry that namespace
/// to deserialize.
/// </summary>
[XmlRoot(ElementName = "dsSADataUpdated", Namespace = "http://tempuri.org/dsSADataUpdated.xsd")]
public class StandAloneXmlPatientData
{
    /// <summary>
    /// All lists start empty, so a freshly built export object or a file missing some table still
    /// exposes non-null lists.
    /// </summary>
    public StandAloneXmlPatientData()
    {
        TPatients = new List<TPatient>();
        TAudiograms = new List<TAudiogram>();
        TCurves = new List<TCurve>();
        TCurvePoints = new List<TCurvePoint>();
        TSessions = new List<TSession>();
        TFittingStorages = new List<TFittingStorage>();
    }

    /// <summary>
    /// XmlElement on a list makes each item a repeated sibling element directly under the root,
    /// with no wrapping collection element.
    /// </summary>
    [XmlElement(ElementName = "TPatient")] public List<TPatient> TPatients { get; set; }

    [XmlElement(ElementName = "TAudiogram")]
    public List<TAudiogram> TAudiograms { get; set; }

    [XmlElement(ElementName = "TCurve")] public List<TCurve> TCurves { get; set; }

    [XmlElement(ElementName = "TCurvePoint")]
    public List<TCurvePoint> TCurvePoints { get; set; }

    [XmlElement(ElementName = "TSession")] public List<TSession> TSessions { get; set; }

    [XmlElement(ElementName = "TFittingStorage")]
    public List<TFittingStorage> TFittingStorages { get; set; }
}
