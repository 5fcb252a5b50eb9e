-- The stand-alone database (version 1.2) as the domain's mapped records read and write it:
-- one table per record (TPatient, TSession, TAudiogram, TCurve, TCurvePoint, TFittingStorage) and MetaData's version.
CREATE TABLE MetaData (Version NVARCHAR(20) NOT NULL);
INSERT INTO MetaData (Version) VALUES ('1.2.0.0');
CREATE TABLE TPatient (ID INTEGER PRIMARY KEY AUTOINCREMENT, CreateDate DATETIME, LastModifiedDate DATETIME, LastVisitDate DATETIME,
  NextVisitDate DATETIME, PatientNumber NVARCHAR(50), FirstName NVARCHAR(50), MiddleName NVARCHAR(50), LastName NVARCHAR(50),
  Gender SMALLINT, BirthDate DATETIME, Address1 NVARCHAR(255), Address2 NVARCHAR(255), City NVARCHAR(50), Province NVARCHAR(50),
  PostalCode NVARCHAR(20), PhoneHome NVARCHAR(50), PhoneWork NVARCHAR(50), InsuranceCompany NVARCHAR(100),
  InsuranceNumber NVARCHAR(50), Audiologist NVARCHAR(100), MedicalHistory NTEXT);
CREATE TABLE TSession (ID INTEGER PRIMARY KEY AUTOINCREMENT, CreateDate DATETIME, LastModifiedDate DATETIME, PatientID INT,
  Name NVARCHAR(255), NotesSubject NTEXT, Notes NTEXT, AudiogramID INT NOT NULL DEFAULT 0);
CREATE TABLE TAudiogram (ID INTEGER PRIMARY KEY AUTOINCREMENT, CreateDate DATETIME, LastModifiedDate DATETIME);
CREATE TABLE TCurve (ID INTEGER PRIMARY KEY AUTOINCREMENT, AudiogramID INT, CurveType INT, EarSide INT);
CREATE TABLE TCurvePoint (ID INTEGER PRIMARY KEY AUTOINCREMENT, CurveID INT, HearingLevel INT, Frequency INT, Mask INT,
  NoResponse BIT NOT NULL DEFAULT 0, MaskedPoint BIT NOT NULL DEFAULT 0);
CREATE TABLE TFittingStorage (ID INTEGER PRIMARY KEY AUTOINCREMENT, CreateDate DATETIME NOT NULL, LastModifiedDate DATETIME NOT NULL,
  SessionID INT, StorageType INT, AudiogramID INT, DisplayString NVARCHAR(50), FittingStorageValue IMAGE);
