/*
 * Bridges the in-memory fitting session (the shared Session singleton) and a standalone patient
 * database reached through the SADomain singleton. Load takes the domain's current patient, copies
 * patient details and notes into the session, turns the stored audiogram into left and right
 * Audiogram objects for the domain, then finds the fitting storage items and decompresses them
 * into host objects. Save works the other way: it first writes changed audiograms, creating a
 * same-day session and audiogram when needed, then compresses four serialized blobs (left, right,
 * questionnaire, other) into storage items linked to that audiogram. _PreviousAudiograms holds the
 * audiograms last loaded or saved, so unchanged ears are not written again. Save, SaveAction and
 * SaveAudiograms read _Patient, which only Load or HasValidFittingSession assign, so one of those
 * must run first.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Hosts.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.StandaloneDomain;
using CyveZo.Fuse.StandaloneDomain.Data;
using CyveZo.Fuse.Support;

#endregion

namespace CyveZo.Fuse.Hosts
{
    /// <summary>
    /// IHost implementation over the standalone store; keeps the chosen patient and the timestamp
    /// that tags every item written by one Save.
    /// </summary>
    public class StandAloneHost : IHost
    {
        public event EventHandler AudiogramChanged;
        public event EventHandler HostClosing;
        public event EventHandler HostItemRemoved;

        /// <summary>
        /// Assigned from SADomain.CurrentPatient by Load and HasValidFittingSession; the save paths
        /// dereference it directly.
        /// </summary>
        private SAPatient _Patient;
        /// <summary>
        /// Local time of the session's save timestamp, set at the start of Save; SaveAction matches
        /// existing items by its calendar date and stamps new or updated items with it.
        /// </summary>
        private DateTime _TimeStamp;
        /// <summary>
        /// Static, so every host instance reads and writes the same session singleton.
        /// </summary>
        private static Session _Session = Session.Instance;
        /// <summary>
        /// Snapshot used by ShouldSaveAudiogram; when null there is nothing to compare against, so
        /// any present ear audiogram counts as changed.
        /// </summary>
        private List<Audiogram> _PreviousAudiograms;
        private readonly IStringServiceManager _StringServiceManager;
        private SADomain _SaDomain = SADomain.Instance;
        /// <summary>
        /// Running application's product name, placed first in each storage item's DisplayString.
        /// </summary>
        private string _Brand = Application.ProductName;

        #region LocalConstants

        private static class LocalConstants
        {
            #region NATIVE CONSTANTS

            /// <summary>
            /// 1024*1024*1024 - 1 = 1,073,741,823 bytes; SaveAction throws OverflowException when a
            /// compressed blob is longer than this.
            /// </summary>
            public const int MaxPrivateDataSize = ((1024*1024*1024) - 1);

            /// <summary>
            /// Sentinel for a NaN masking intensity, because the stored MaskLevel is an int;
            /// ConvertSysCurveToSACurve writes it and ConvertSACurveToSysCurve maps it back to
            /// double.NaN.
            /// </summary>
            public const int NaN = int.MinValue;

            #endregion // NATIVE CONSTANTS
        }

        #endregion // LocalConstants

        #region constructors

        public StandAloneHost()
        {
            // Source of the localized texts looked up by ID for the notes subject and the storage
            // display strings.
            _StringServiceManager = ConfigMan.Instance.StrServiceManager;
        }

        #endregion

        /// <summary>
        /// Returns true when the database exists and its version equals RequiredVersion; on a
        /// different version the result is whatever UpgradeDatabase returns. A missing database, a
        /// null version or any exception yields false, and the exception message is logged.
        /// </summary>
        public bool OpenHost()
        {
            try
            {
                if (!StandaloneManager.DatabaseExists())
                    return false;

                var catalogueVersion = StandaloneManager.GetDatabaseVersion();

                if (catalogueVersion == null)
                    return false;

                if (!catalogueVersion.Equals(StandaloneManager.RequiredVersion))
                    return StandaloneManager.UpgradeDatabase();
            }
            catch (Exception ex)
            {
                Logger.LogData(ex.Message, false);
                return false;
            }
            return true;
        }

        public void CloseHost() 
        {
            _SaDomain.CloseHost();
        }

        public void ResetPreviousAudiograms()
        {
            // Null-conditional because the field stays null until audiograms are loaded or saved.
            _PreviousAudiograms?.Clear();
        }

        /// <summary>
        /// Returns false as soon as the audiogram save or any of the four SaveAction calls fails,
        /// or on any exception; true only after the patient has been saved.
        /// </summary>
        public bool Save()
        {
            // Set only on the first save of a session, so later saves reuse the same instant and
            // therefore keep matching the same day's items in SaveAction.
            if (!_Session.TimestampSave.HasValue)
            {
                _Session.TimestampSave = DateTimeOffset.UtcNow;
            }
            _TimeStamp = _Session.TimestampSave.Value.LocalDateTime;
            
            try
            {
                // Audiograms go first because SaveAction throws when the patient has no current
                // audiogram and links each item to that audiogram's ID.
                if (!SaveAudiograms(_TimeStamp))
                    return false;

                #region Populate Host Objects

                // Each object carries the raw data, its type and the matching version from
                // HostFittingData; the type later selects the storage item and its display string.
                var fh_Left = new PersistableObject();
                var fh_Right = new PersistableObject();
                var q = new PersistableObject();
                var o = new PersistableObject();
                var fd = _Session.HostFittingData;

                fh_Left.XMLData = fd.LeftProduct;
                fh_Left.DataType = HostObjectTypes.FittingData_Left;
                fh_Left.Version = fd.ProductDataVersion.ToString();

                fh_Right.XMLData = fd.RightProduct;
                fh_Right.DataType = HostObjectTypes.FittingData_Right;
                fh_Right.Version = fd.ProductDataVersion.ToString();

                q.XMLData = fd.Questions;
                q.DataType = HostObjectTypes.QuestionaireData;
                q.Version = fd.QuestionDataVersion.ToString();

                o.XMLData = fd.Others;
                o.DataType = HostObjectTypes.OtherData;
                o.Version = fd.OthersDataVersion.ToString();

                #endregion

                // Copies the session subject and notes into the standalone session before the
                // items are written; they are persisted by the _Patient.Save call below.
                UpdateNotes();

                // Stops at the first failing SaveAction, in which case the patient save at the end
                // is not reached.
                if (!SaveAction(HostsCommon.IPersistToString(fh_Left), fh_Left.DataType))
                    return false;

                if (!SaveAction(HostsCommon.IPersistToString(fh_Right), fh_Right.DataType))
                    return false;

                if (!SaveAction(HostsCommon.IPersistToString(q), q.DataType))
                    return false;

                if (!SaveAction(HostsCommon.IPersistToString(o), o.DataType))
                    return false;

                // Last visit date and the session's last-modified date receive the same timestamp.
                _Patient.LastVisitDate = _Patient.CurrentSession.LastModifiedDate = _TimeStamp;
                _Patient.Save();

                return true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Reloads the current or latest stored audiogram into the domain and reconciles
        /// timestamps; it returns true whenever it finishes, since exceptions are not caught here.
        /// </summary>
        public  bool LoadAudiograms()
        {
            var audlist = ReadAudiograms();
            RefreshDomainAudiograms(audlist);
            HostsCommon.ReconcileHostDataTimestamp();
            return true;
        }

        /// <summary>
        /// Uses the current UTC instant as the audiogram timestamp and ignores the private method's
        /// result. The host-data timestamp is advanced only when it already has a value older than
        /// now.
        /// </summary>
        public void SaveAudiograms()
        {
            var now = DateTimeOffset.UtcNow;
            SaveAudiograms(now.UtcDateTime);
            if (_Session.TimestampHostData.HasValue  &&  now > _Session.TimestampHostData.GetValueOrDefault())
            {
                _Session.TimestampHostData = now;
            }
        }

        /// <summary>
        /// Returns true without reading anything when no patient is selected. Otherwise patient
        /// data and audiograms are read before the try block, so failures there propagate; failures
        /// while locating or decoding fitting items are handled and give false.
        /// </summary>
        public bool Load()
        {
            var retVal = false;

            if (_SaDomain.CurrentPatient == null)
                return true;

            _Patient = _SaDomain.CurrentPatient;
            ReadPatient();
            
            var audlist = ReadAudiograms();
            RefreshDomainAudiograms(audlist);
            
            try
            {
                #region Load Fittings

                // A current storage item means a specific fitting was chosen; its siblings are the
                // items grouped under its create date in the current session.
                var storageItem = _Patient.CurrentStorageItem;
                SAStorageItem leftItem = null;         // call the one currently in use
                SAStorageItem rightItem = null;
                SAStorageItem fitQuestions = null;
                SAStorageItem otherHostData = null;

                var notes = string.Empty;
                var subject = string.Empty;

                if (storageItem != null)
                {
                    var currentSession = _Patient.CurrentSession;
                    // CreateDate.Value throws for an item without a create date; the catch below
                    // turns that into a false result.
                    var groupedItems = currentSession.GetGroupedItems(storageItem.CreateDate.Value).ToList();

                    // The first item of each type wins; a type missing from the group leaves its
                    // variable null.
                    leftItem = groupedItems.FirstOrDefault(i => i.StorageType == (int)HostObjectTypes.FittingData_Left);
                    rightItem = groupedItems.FirstOrDefault(i => i.StorageType == (int)HostObjectTypes.FittingData_Right);
                    fitQuestions = groupedItems.FirstOrDefault(i => i.StorageType == (int)HostObjectTypes.QuestionaireData);
                    otherHostData = groupedItems.FirstOrDefault(i => i.StorageType == (int)HostObjectTypes.OtherData);

                    // Notes and subject are only taken from the current session in this branch;
                    // without a current item they stay empty.
                    notes = currentSession.Notes;
                    subject = currentSession.NotesSubject;
                }
                else
                {

                    //  get the latest was plan A but may lead to mixed data since left and right might have different session id's
                    //  latest use of fittings

                    leftItem = _Patient.GetLatestItem(HostObjectTypes.FittingData_Left);
                    // Without a current item the latest left and right fittings are taken
                    // independently, which is why their dates are compared below.
                    rightItem = _Patient.GetLatestItem(HostObjectTypes.FittingData_Right);
                    // A mismatch is reported through the exception handler, not thrown, and the
                    // code then continues with both items.
                    if (leftItem != null  &&  rightItem != null)
                    {
                        //  Ensure that the monaural fittings match
                        if (leftItem.LastModifiedDate != rightItem.LastModifiedDate)
                        {
                            ExceptionHandler.HandleException(new DFuseException("Mismatched Fitting Data", ExceptionSeverity.Critical, 42));
                        }
                    }
                }

                // Questionnaire and other data fall back to the patient's latest items, also in
                // the grouped branch when the group lacked them.
                if (fitQuestions == null)
                    fitQuestions = _Patient.GetLatestItem(HostObjectTypes.QuestionaireData);
                if (otherHostData == null)
                    otherHostData = _Patient.GetLatestItem(HostObjectTypes.OtherData);

                #endregion

                List<IPersistableHostObject> o = new List<IPersistableHostObject>();
                // Each item decompresses to a list, or to null when the item is null or holds no
                // objects; the combined list replaces the empty one created just above.
                o = HostsCommon.ListCombine(SAItemToHostObjects(leftItem), SAItemToHostObjects(rightItem),
                                            SAItemToHostObjects(fitQuestions),
                                            SAItemToHostObjects(otherHostData));
                HostsCommon.SetActiveProduct(o, notes, subject);
                HostsCommon.ReconcileHostDataTimestamp();
                retVal = true;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Returns true when a left or right fitting item can be found by the same lookup Load
        /// uses; false when no patient is selected, both are missing, or the lookup throws. As a
        /// side effect it assigns _Patient.
        /// </summary>
        public bool HasValidFittingSession()
        {
            var retVal = true;

            if (_SaDomain.CurrentPatient == null)
                return false;

            try
            {
                _Patient = _SaDomain.CurrentPatient;

                //  wrapped in an outer try block because key empty fields through exception...so went unhandled
                //  when switching between products 

                SAStorageItem leftItem = null;         // call the one currently in use
                SAStorageItem rightItem = null;

                var storageItem = _Patient.CurrentStorageItem;
                if (storageItem != null)
                {
                    var groupedItems = _Patient.CurrentSession.GetGroupedItems(storageItem.CreateDate.Value).ToList();
                    leftItem = groupedItems.FirstOrDefault(i => i.StorageType == (int)HostObjectTypes.FittingData_Left);
                    rightItem = groupedItems.FirstOrDefault(i => i.StorageType == (int)HostObjectTypes.FittingData_Right);
                }
                else
                {
                    //  get the latest was plan A but may lead to mixed data since left and right might have different session id's
                    //  latest use of fittings
                    leftItem = _Patient.GetLatestItem(HostObjectTypes.FittingData_Left);
                    rightItem = _Patient.GetLatestItem(HostObjectTypes.FittingData_Right);
                }

                // One ear alone is enough for a valid session.
                if ((leftItem == null) && (rightItem == null))
                {
                    retVal = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Picks the subject rule from the "IsJournalSubjectEditable" preference: when it is
        /// present and true the session subject is copied as is, otherwise the standard subject
        /// text is merged in. Note content is copied in both cases.
        /// </summary>
        private void UpdateNotes()
        {

            // Reads the domain's current patient, not _Patient; a patient without a current
            // session gets no notes update.
            var standaloneSession = _SaDomain.CurrentPatient.CurrentSession;
            if (standaloneSession == null)
                return;

            var cascade = _Session.FindPreference("IsJournalSubjectEditable") as PreferenceBool;
            if (cascade != null  &&  cascade.Value)
            {
                EditSubject(standaloneSession);
            }
            else
            {
                SetSubject(standaloneSession);
            }

            SetNoteContent(standaloneSession);
        }

        /// <summary>
        /// Fills an empty standalone subject from the session subject, or failing that with the
        /// standard text. A non-empty subject gets the standard text appended after four spaces
        /// unless already present, e.g. "Follow-up" becomes "Follow-up    " plus the text, and a
        /// second save leaves it unchanged.
        /// </summary>
        private void SetSubject(SASession standaloneSession)
        {
            var strObj = _StringServiceManager.GetString("3409");
            var notesSubject = string.Empty;
            // When the string is not found the standard text stays empty, and since every string
            // contains the empty string nothing is appended below.
            if (strObj != null)
            {
                notesSubject = strObj.StringValue;
            }
            if (string.IsNullOrEmpty(standaloneSession.NotesSubject)  &&  !string.IsNullOrEmpty(_Session.NotesSubject))
            {
                standaloneSession.NotesSubject = _Session.NotesSubject;
            }
            if (string.IsNullOrEmpty(standaloneSession.NotesSubject))
            {
                standaloneSession.NotesSubject = notesSubject;
            }
            else if (!standaloneSession.NotesSubject.Contains(notesSubject))
            {
                standaloneSession.NotesSubject += "    " + notesSubject;
            }
        }

        /// <summary>
        /// Session notes overwrite the standalone notes whenever they differ, including when the
        /// session value is null.
        /// </summary>
        private static void SetNoteContent(SASession standaloneSession)
        {
            if (standaloneSession.Notes != _Session.NotesContent)
            {
                standaloneSession.Notes = _Session.NotesContent;
            }
        }
        /// <summary>
        /// Editable subjects are taken verbatim from the session, with null turned into an empty
        /// string.
        /// </summary>
        private void EditSubject(SASession standaloneSession)
        {
            standaloneSession.NotesSubject = _Session.NotesSubject ?? string.Empty;
        }

        /// <summary>
        /// Writes one serialized host object into the current session's storage item of the given
        /// type for _TimeStamp's date, creating, updating or removing that item. Returns false on
        /// any exception, which goes to the handler.
        /// </summary>
        private bool SaveAction(String xmlPrivateData, HostObjectTypes hosttype)
        {
            try
            {
                var standaloneSession = _Patient.CurrentSession;
                var standaloneAudiogram = _Patient.CurrentAudiogram;
                
                // Thrown here and caught below, so Save reports false when no audiogram exists.
                if (_Patient.CurrentAudiogram == null)
                {
                    throw new Exception("An audiogram needs to be saved first");
                }

                // Matches by calendar date, not exact time: a second save on the same day updates
                // that day's item instead of adding a new one.
                var existingItem = standaloneSession.FittingStorages.FirstOrDefault(i => i.CreateDate.Value.Date == _TimeStamp.Date  &&  i.StorageType == (int)hosttype);

                // Empty serialized data means nothing of this type; an existing item for the day
                // is removed from the session and the call still succeeds.
                if (xmlPrivateData.Equals(string.Empty))
                {
                    if (existingItem != null)
                    {
                        _Patient.CurrentSession.Children.Remove(existingItem);
                    }
                    return true;
                }

                // The size limit is checked on the compressed bytes, not on the XML string.
                var primaryStorage = HostsCommon.GZIPObjectToByteArray(xmlPrivateData);
                if (primaryStorage.Length > LocalConstants.MaxPrivateDataSize)
                    throw new OverflowException();

                if (existingItem == null)
                {
                    // New items are created in the current session and stamped with the save
                    // timestamp.
                    existingItem = standaloneSession.CreateItem(hosttype, _TimeStamp);
                }
                // Relinks the item to the current audiogram, which SaveAudiograms may just have
                // created.
                if (existingItem.AudiogramID != standaloneAudiogram.ID)
                {
                    existingItem.AudiogramID = standaloneAudiogram.ID;
                }

                existingItem.FittingStorageValue = primaryStorage;
                existingItem.LastModifiedDate = _TimeStamp;

                #region storageItem.DisplayString
                //  storageItem.DisplayString is a field that can be used to hold human-readable infomation
                //  to be used by an external application
                //  this is optional
                //  HostObjectTypes.FittingData_Left ==> instrumentProductSide = EarSide.LEFT_EAR
                //  HostObjectTypes.FittingData_Right ==> instrumentProductSide = EarSide.RIGHT_EAR
                #endregion

                if (hosttype == HostObjectTypes.FittingData_Left)
                {
                    // An empty product name (no active product or lookup failure) leaves
                    // DisplayString as it was.
                    var instrumentProductName = GetProductNameForFitting(EarSide.LEFT_EAR);
                    if (!string.IsNullOrEmpty(instrumentProductName))
                    {
                        // Joins brand, the looked-up text and product name with single spaces.
                        existingItem.DisplayString = string.Format("{0} {1} {2}",
                            _Brand, _StringServiceManager.GetString("3410"), instrumentProductName);
                    }
                }
                if (hosttype == HostObjectTypes.FittingData_Right)
                {
                    var instrumentProductName = GetProductNameForFitting(EarSide.RIGHT_EAR);
                    if (!string.IsNullOrEmpty(instrumentProductName))
                    {
                        existingItem.DisplayString = string.Format("{0} {1} {2}",
                            _Brand, _StringServiceManager.GetString("3411"), instrumentProductName);
                    }
                }
                if (hosttype == HostObjectTypes.QuestionaireData)
                {
                    existingItem.DisplayString = string.Format("{0} {1}",
                        _Brand, _StringServiceManager.GetString("3412"));
                }

                if (hosttype == HostObjectTypes.OtherData)
                {
                    existingItem.DisplayString = string.Format("{0} {1}",
                        _Brand, _StringServiceManager.GetString("3413"));
                }
                return true;

            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                return false;
            }
        }

        /// <summary>
        /// Any exception on the path to the product name, such as no active product for that ear,
        /// yields an empty string.
        /// </summary>
        private string GetProductNameForFitting(EarSide es)
        {
            try
            {
                return _Session.GetActiveProduct(es).ProductStore.ProductName;
            }
            catch(Exception)
            {
            }
            return "";
        }

        /// <summary>
        /// Returns true without writing when neither ear needs saving. Otherwise it makes sure a
        /// usable audiogram exists for today, copies the session curves into it, saves the patient
        /// and remembers what was written. Returns false only when an exception is handled.
        /// </summary>
        private bool SaveAudiograms(DateTime timestamp)
        {
            bool retVal = false;

            // If the left ear needs saving the right ear is not checked here; both ears are still
            // written below when present.
            if (!ShouldSaveAudiogram(EarSide.LEFT_EAR) && !ShouldSaveAudiogram(EarSide.RIGHT_EAR))
                return true;

            try
            {
                #region create a new audiogram

                //  create a new Patient Audiogram if necessary
                //  so that Audiogram (and Notes) data is saved against the available session

                var isNewAudiogram = false;

                // if there is no audiogram
                isNewAudiogram = _Patient.CurrentAudiogram == null;

                // Modified if empty audiogram
                if (!isNewAudiogram)
                {
                    // An existing audiogram with no curves is replaced rather than filled.
                    var isEmptyAudiogram = _Patient.CurrentAudiogram.Curves == null
                                            || (_Patient.CurrentAudiogram.Curves != null
                                                && _Patient.CurrentAudiogram.Curves.Count == 0);
                    if (isEmptyAudiogram)
                    {
                        isNewAudiogram = true;
                    }
                }

                // if a new day
                if (!isNewAudiogram
                    && _Patient.CurrentAudiogram.SessionID > 0
                    && _SaDomain.GetSession(_Patient.CurrentAudiogram.SessionID) != null
                    && _SaDomain.GetSession(_Patient.CurrentAudiogram.SessionID).CreateDate.HasValue
                    && _SaDomain.GetSession(_Patient.CurrentAudiogram.SessionID).CreateDate.HasValue
                    && _SaDomain.GetSession(_Patient.CurrentAudiogram.SessionID).CreateDate.Value.Date != DateTime.Now.Date)
                {
                    isNewAudiogram = true;
                }

                if (isNewAudiogram)
                {
                    // A new session is created only when none exists or the current one is from
                    // another day; a same-day session is reused.
                    if (_SaDomain.CurrentPatient.CurrentSession == null
                        || (_SaDomain.CurrentPatient.CurrentSession.CreateDate.HasValue && _SaDomain.CurrentPatient.CurrentSession.CreateDate.HasValue && _SaDomain.CurrentPatient.CurrentSession.CreateDate.Value.Date != DateTime.Now.Date))
                    {
                        _SaDomain.CurrentPatient.CreateSession();
                    }
                    _SaDomain.CurrentPatient.CurrentSession.LastModifiedDate = timestamp;
                    var audiogram = _SaDomain.CurrentPatient.CurrentSession.CreateAudiogram(timestamp, false);
                    _Patient.CurrentAudiogram = audiogram;
                    // The patient is saved so the new audiogram is stored before its curves are
                    // written; a still-missing audiogram afterwards aborts through the catch.
                    _SaDomain.CurrentPatient.Save();
                    if (_SaDomain.CurrentPatient.CurrentAudiogram == null)
                    {
                        throw new Exception("StandAloneHost.SaveAudiograms: Unable to create new Audiogram in SA Host");
                    }
                }
                #endregion create a new audiogram

                //  save the audiograms from fuse to the patient audiogram
                var left = _Session.Audiograms[EarSide.LEFT_EAR]; // host Left
                var right = _Session.Audiograms[EarSide.RIGHT_EAR]; // host right

                if ((left != null) || (right != null))
                {
                    var audList = new List<Audiogram>();

                    if (left != null)
                    {
                        // The live session audiogram gets the save timestamp before cloning, so
                        // the clone carries it.
                        left.CreationDate = timestamp;
                        var leftClone = this.GetSessionAudiogramClone(EarSide.LEFT_EAR);
                        audList.Add(leftClone);
                    }
                    if (right != null)
                    {
                        right.CreationDate = timestamp;

                        var rightClone = this.GetSessionAudiogramClone(EarSide.RIGHT_EAR);
                        audList.Add(rightClone);
                    }

                    // Replaces all curves of the current audiogram with those of the clones.
                    ConvertAudiogramsToSAAudiogram(audList);
                    _SaDomain.CurrentPatient.CurrentAudiogram.LastModifiedDate = timestamp;
                    _SaDomain.CurrentPatient.Save();
                    // The clones become the comparison snapshot for the next ShouldSaveAudiogram
                    // call.
                    _PreviousAudiograms = (audList.Count > 0) ? audList : null;
                }

                retVal = true;
            }
            catch (Exception ex)
            {
                // Handled here; retVal stays false, so Save stops before writing fitting data.
                ExceptionHandler.HandleException(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Only single ears are accepted; BOTH_EARS or NO_EARS, or a clone that is not an
        /// Audiogram, throw InvalidOperationException.
        /// </summary>
        private Audiogram GetSessionAudiogramClone(EarSide side)
        {
            if (side == EarSide.BOTH_EARS || side == EarSide.NO_EARS)
                throw new InvalidOperationException("StandAloneHost.GetSessionAudiogramClone: Only handles calls to left or right");
            var aud = ((DomainBase)_Session.Audiograms[side]).Clone() as Audiogram;
            if (aud == null)
            {
                throw new InvalidOperationException(string.Format("StandAloneHost.GetSessionAudiogramClone: Could not clone {0} audiogram!", side.ToString()));
            }
            return aud;
        }

        /// <summary>
        /// True when the ear has a session audiogram that differs from the snapshot (or has none to
        /// compare with), unless the ear has no active product and the audiogram is all 0 dB.
        /// </summary>
        private bool ShouldSaveAudiogram(EarSide side)
        {
            var which = false;

            var aud = _Session.Audiograms[side];
            if (aud != null)
            {
                Audiogram prev = null;
                if (_PreviousAudiograms != null)
                {
                    prev = _PreviousAudiograms.FirstOrDefault(p => p.EarSide == side);
                }
                if (prev == null || !aud.Equals(prev))
                {
                    var ap = _Session.GetActiveProduct(side);
                    if (ap == null && aud.IsZeroDBAudiogram())
                    {
                        // do not want to save this
                        which = false;
                    }
                    else
                    {
                        which = true;
                    }
                }
            }
            return which;
        }

        /// <summary>
        /// An empty or null list is a no-op; otherwise the current audiogram's curves are cleared
        /// and refilled with the left curves, then the right, with null entries dropped.
        /// </summary>
        private void ConvertAudiogramsToSAAudiogram(List<Audiogram> audiograms)
        {
            if (audiograms == null || audiograms.Count == 0)
                return;

            if (_Patient.CurrentAudiogram == null)
                throw new NullReferenceException("Patient audiogram cannot be null!");

            var l = audiograms.FirstOrDefault(p => p.EarSide == EarSide.LEFT_EAR);
            var r = audiograms.FirstOrDefault(p => p.EarSide == EarSide.RIGHT_EAR);

            //  clear any existing curves and start fresh
            ((SAAudiogram)_Patient.CurrentAudiogram).Curves.Clear();

            ((SAAudiogram)_Patient.CurrentAudiogram).Curves.AddRange(GetSessionCurves(l).Where(c => c != null));
            ((SAAudiogram)_Patient.CurrentAudiogram).Curves.AddRange(GetSessionCurves(r).Where(c => c != null));
        }

        /// <summary>
        /// For a single-ear audiogram produces six entries in fixed order: conventional AC, in-situ
        /// AC, bone conduction, conventional LDL, in-situ LDL, MCL. Entries are null where a curve
        /// is absent; null or non-monaural input gives an empty list.
        /// </summary>
        private List<SAAudiogramCurve> GetSessionCurves(Audiogram sessionAG)
        {
            var retVal = new List<SAAudiogramCurve>();

            if (sessionAG != null && sessionAG.EarSide.IsMonaural())
            {
                var side = sessionAG.EarSide;
                var which = sessionAG.GetConventionalACCurve();
                var inSitu = sessionAG.GetInSituACCurve();
                var ldlWhich = sessionAG.GetConventionalLDLCurve();
                var ldlInSitu = sessionAG.GetInSituLDLCurve();
               

                retVal.Add(ConvertSysCurveToSACurve(which, side));
                retVal.Add(ConvertSysCurveToSACurve(inSitu, side));
                retVal.Add(ConvertSysCurveToSACurve(sessionAG.BoneConduction, side));
                retVal.Add(ConvertSysCurveToSACurve(ldlWhich, side));
                retVal.Add(ConvertSysCurveToSACurve(ldlInSitu, side));
                retVal.Add(ConvertSysCurveToSACurve(sessionAG.MostComfortable, side));
            }
            return retVal;
        }

        /// <summary>
        /// Returns null for a missing curve, missing pairs or no assigned frequencies. Frequency
        /// and intensity are truncated by the int casts, e.g. 1000.0 Hz at 35.5 dB is stored as
        /// 1000 and 35.
        /// </summary>
        private SAAudiogramCurve ConvertSysCurveToSACurve(SysCurve curve, EarSide side)
        {
            if (curve == null || curve.Pairs == null)
                return null;

            var saCurve = new SAAudiogramCurve();
            saCurve.CurveType = (int)curve.Type;
            saCurve.EarSide = (int)side;

            foreach (var freQ in curve.AssignedFrequencies)
            {
                var pair = curve.Pairs[freQ];
                var curveFreq = (int)freQ;
                var hearingLevel = (int)pair.Intensity;
                var saPoint = new SAAudiogramCurvePoint
                {
                    Frequency = curveFreq,
                    HearingLevel = hearingLevel,
                    MaskLevel = double.IsNaN(pair.MaskingIntensity) ? LocalConstants.NaN : (int)pair.MaskingIntensity,
                    MaskedPoint = pair.IsMasked,
                    NoResponse = pair.IsNoResponse,
                };

                saCurve.CurvePoints.Add(saPoint);
            }
            return ((saCurve.CurvePoints != null && saCurve.CurvePoints.Count > 0) ? saCurve : null);
        }

        /// <summary>
        /// Prefers the audiogram linked to the current storage item (when it has a non-zero ID),
        /// otherwise the patient's latest. An audiogram with no curves is treated as none, and null
        /// is returned.
        /// </summary>
        private List<Audiogram> ReadAudiograms()
        {
            var item = _Patient.CurrentStorageItem;
            if (item != null && item.ID != 0)
            {
                _Patient.CurrentAudiogram = _SaDomain.GetAudiogram(item.AudiogramID);
            }
            if (_Patient.CurrentAudiogram == null)
            {
                _Patient.CurrentAudiogram = _Patient.GetLatestAudiogram();
            }
            if (_Patient.CurrentAudiogram != null)
            {
                if (_Patient.CurrentAudiogram.Curves == null || (_Patient.CurrentAudiogram.Curves != null &&  _Patient.CurrentAudiogram.Curves.Count == 0))
                    _Patient.CurrentAudiogram = null;
            }


            return ConvertSAAudiogramToAudiograms(_Patient.CurrentAudiogram);
        }
        
        /// <summary>
        /// Always builds one left and one right audiogram, even when a side has no stored curves,
        /// and stamps both with the stored create date (Value throws if it is null). Each stored
        /// curve type is converted into the matching slot.
        /// </summary>
        private List<Audiogram> ConvertSAAudiogramToAudiograms(SAAudiogram saAudiogram)
        {
            if (saAudiogram == null)
                return null;

            var retAudiograms = new List<Audiogram>();
            var l = new Audiogram(EarSide.LEFT_EAR);  // ConventionalData
            l.CreationDate = saAudiogram.CreateDate.Value;
            var r = new Audiogram(EarSide.RIGHT_EAR);
            r.CreationDate = saAudiogram.CreateDate.Value;
            var lWC = saAudiogram.GetCurve(CurveTypes.AirConduction, EarSide.LEFT_EAR);
            var lWCInSitu = saAudiogram.GetCurve(CurveTypes.InSituAirConduction, EarSide.LEFT_EAR);
            var lBC = saAudiogram.GetCurve(CurveTypes.BoneConduction, EarSide.LEFT_EAR);
            var lLDL = saAudiogram.GetCurve(CurveTypes.LDL, EarSide.LEFT_EAR);
            var lLDLInSitu = saAudiogram.GetCurve(CurveTypes.InSituUCL, EarSide.LEFT_EAR);
            var lMCL = saAudiogram.GetCurve(CurveTypes.MCL, EarSide.LEFT_EAR);
            var rWC = saAudiogram.GetCurve(CurveTypes.AirConduction, EarSide.RIGHT_EAR);
            var rWCInSitu = saAudiogram.GetCurve(CurveTypes.InSituAirConduction, EarSide.RIGHT_EAR);
            var rBC = saAudiogram.GetCurve(CurveTypes.BoneConduction, EarSide.RIGHT_EAR);
            var rLDL = saAudiogram.GetCurve(CurveTypes.LDL, EarSide.RIGHT_EAR);
            var rLDLInSitu = saAudiogram.GetCurve(CurveTypes.InSituUCL, EarSide.RIGHT_EAR);
            var rMCL = saAudiogram.GetCurve(CurveTypes.MCL, EarSide.RIGHT_EAR);

            if (lWC != null)
            {
                var lWCSyn = ConvertSACurveToSysCurve(lWC, CurveTypes.AirConduction);
                l.SetConventionalACCurve(lWCSyn);
            }
            if(lWCInSitu != null)
            {
                var lWCInSituSyn = ConvertSACurveToSysCurve(lWCInSitu, CurveTypes.InSituAirConduction);
                l.SetInSituACCurve(lWCInSituSyn);
            }
            if (lBC != null)
            {
                l.BoneConduction = ConvertSACurveToSysCurve(lBC, CurveTypes.BoneConduction);
            }
            if (lLDL != null)
            {
                var lLDLSyn = ConvertSACurveToSysCurve(lLDL, CurveTypes.LDL);
                l.SetConventionalLDLCurve(lLDLSyn);
            }
            if (lLDLInSitu != null)
            {
                var lLDLInSituSyn = ConvertSACurveToSysCurve(lLDLInSitu, CurveTypes.InSituUCL);
                l.SetInSituLDLCurve(lLDLInSituSyn);
            }
            if (lMCL != null)
            {
                l.MostComfortable = ConvertSACurveToSysCurve(lMCL, CurveTypes.MCL);
            }

            if (rWC != null)
            {
                var rWCSyn = ConvertSACurveToSysCurve(rWC, CurveTypes.AirConduction);
                r.SetConventionalACCurve(rWCSyn);
            }
            if (rWCInSitu != null)
            {
                var rWCInSituSyn = ConvertSACurveToSysCurve(rWCInSitu, CurveTypes.InSituAirConduction);
                r.SetInSituACCurve(rWCInSituSyn);
            }
            if (rBC != null)
            {
                r.BoneConduction = ConvertSACurveToSysCurve(rBC, CurveTypes.BoneConduction);
            }
            if (rLDL != null)
            {
                var rLDLSyn = ConvertSACurveToSysCurve(rLDL, CurveTypes.LDL);
                r.SetConventionalLDLCurve(rLDLSyn);
            }
            if (rLDLInSitu != null)
            {
                var rLDLInSituSyn = ConvertSACurveToSysCurve(rLDLInSitu, CurveTypes.InSituUCL);
                r.SetInSituLDLCurve(rLDLInSituSyn);
            }
            if (rMCL != null)
            {
                r.MostComfortable = ConvertSACurveToSysCurve(rMCL, CurveTypes.MCL);
            }

            // A side counts as using the host audiogram only when conventional data was loaded for
            // it.
            l.UsingHostAudiogram = l.HasConventionalData();
            r.UsingHostAudiogram = r.HasConventionalData();
            
            retAudiograms.Add(l);
            retAudiograms.Add(r);

            return ((retAudiograms.Count > 0) ? retAudiograms : null);
        }

        /// <summary>
        /// Points are keyed by frequency in a SortedList, so the curve is ordered by frequency and
        /// a duplicate frequency makes Add throw ArgumentException. The MaskLevel sentinel maps
        /// back to NaN.
        /// </summary>
        private SysCurve ConvertSACurveToSysCurve(SAAudiogramCurve saCurve, CurveTypes type)
        {
            var sysPairs = new SortedList<double, SysCurvePoint>();
            foreach (var pair in saCurve.CurvePoints)
            {
                var freq = (double)pair.Frequency;
                var level = (double)pair.HearingLevel;
                var point = new SysCurvePoint(freq, level);
                point.IsMasked = pair.MaskedPoint;
                point.IsNoResponse = pair.NoResponse;
                point.MaskingIntensity = pair.MaskLevel == LocalConstants.NaN ? double.NaN : (int)pair.MaskLevel;
                sysPairs.Add(freq, point);
            }
            return new SysCurve(sysPairs, type);
        }

        /// <summary>
        /// The snapshot is cleared first, so when nothing was read the next save treats every
        /// present ear as changed; otherwise the loaded list becomes the snapshot after the domain
        /// is refreshed.
        /// </summary>
        private void RefreshDomainAudiograms(List<Audiogram> audlist)
        {
            ResetPreviousAudiograms();

            if (audlist == null)
                return;

            HostsCommon.RefreshDomainAudiograms(audlist);

            _PreviousAudiograms = audlist;
        }


        /// <summary>
        /// Copies patient details into the session only when the session holds a different patient
        /// ID, so reloading the same patient keeps session edits. _Patient is cast to Patient for
        /// the extra fields.
        /// </summary>
        private void ReadPatient()
        {
            if (_Session.Patient == null)
                _Session.Patient = new Fuse.Domain.Patient();

            if (_Patient != null &&  _Session.Patient.PatientID != ((Patient)_Patient).PatientID)
            {
                _Session.Patient.InitializePatientData(((Patient)_Patient).CreatedBy,
                    ((Patient)_Patient).ClientNumber,
                    _Patient.FirstName,
                    _Patient.MiddleName,
                    _Patient.LastName,
                    _Patient.Address1,
                    _Patient.Address2,
                    _Patient.City,
                    _Patient.Province,
                    _Patient.PostalCode,
                    _Patient.BirthDate,
                    _Patient.Gender);

                // PatientNumber overrides the client number passed to InitializePatientData, with
                // null becoming empty.
                _Session.Patient.ClientNumber = _Patient.PatientNumber ?? string.Empty;
                
                //  hearing history
                if (!this.HasValidFittingSession())
                {
                    if (((Patient)_Patient).ExperienceLevel != null)
                    {
                        _Session.Patient.ExperienceLevel = new PreferenceValue();
                        // Matched by ID in the allowed values; no match gives null.
                        _Session.Patient.ExperienceLevel = Patient.ExperienceValues.FirstOrDefault(p => p.ID == ((Patient)_Patient).ExperienceLevel.ID);
                    }
                    if (((Patient)_Patient).HIExperience != null)
                    {
                        _Session.Patient.HIExperience = Patient.HIExperienceValues.FirstOrDefault(p => p.ID == ((Patient)_Patient).HIExperience.ID);
                    }
                }

                //  Next Appointment
                _Session.Patient.NextAppointmentDate = _Patient.NextVisitDate;

                // Session notes and subject are replaced with the stored ones only when they
                // differ.
                if (_Patient.CurrentSession != null)
                {
                    if (_Session.NotesSubject != _Patient.CurrentSession.NotesSubject)
                    {
                        _Session.NotesSubject = _Patient.CurrentSession.NotesSubject;
                    }

                    if (_Session.NotesContent != _Patient.CurrentSession.Notes)
                    {
                        _Session.NotesContent = _Patient.CurrentSession.Notes;
                    }
                }
            }
        }
        
        /// <summary>
        /// Decompresses the stored bytes, converts the result to a string and parses host objects
        /// from it. A null item or an empty result gives null.
        /// </summary>
        private List<IPersistableHostObject> SAItemToHostObjects(SAStorageItem item)
        {
            if (item == null)
                return null;
            
            var retList = new List<IPersistableHostObject>();

            retList = HostsCommon.StringToIPersist(HostsCommon.GZipByteArrayToObject(item.FittingStorageValue.ToArray()).ToString());

            if (retList.Count > 0)
                return retList;
            return null;
        }

        /// <summary>
        /// Comparison-style ordering: null sorts before non-null, then items sort by CreateDate. A
        /// null CreateDate makes both lifted comparisons false, so such items compare equal.
        /// </summary>
        private int StorageItemCompare(SAStorageItem primary, SAStorageItem secondary)
        {
            //if both null they are equal
            if (primary == null && secondary == null)
                return 0;

            if (primary != null && secondary == null)
                return 1;

            if (primary == null && secondary != null)
                return -1;

            if (primary.CreateDate < secondary.CreateDate)
                return -1;

            if (primary.CreateDate > secondary.CreateDate)
                return 1;

            return 0;
        }
       

    }
}
