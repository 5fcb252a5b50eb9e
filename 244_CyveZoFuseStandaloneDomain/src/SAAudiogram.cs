/*
 * Maps an audiogram row and owns its curves, which it loads lazily from SADataLoader and compares
 * against a snapshot so that saving deletes removed curves and reloading restores them. Several
 * sessions can refer to one audiogram. SessionID tracks the current one, found among SADataContext
 * sessions or falling back to the session that created it. Save inserts the row first so its ID
 * can be written into each curve before the curves are saved. The row is deleted once its last
 * session is gone. Every property change also raises IsDirty so bound views can refresh a save
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.StandaloneDomain.Data;
using System.Data.Linq.Mapping;
using CyveZo.Fuse.Common;
using System.Linq.Expressions;
using System.ComponentModel;

namespace CyveZo.Fuse.StandaloneDomain
{
[Table(Name = "TAudiogram")]
public class SAAudiogram : ISASessionItem, IStandaloneRecord, INotifyPropertyChanged
  {
    #region Standalone Values

    /// <summary>
    /// Session that created this audiogram. SessionID falls back to it when the ID is 0 or not
    /// found among loaded sessions.
    /// </summary>
    private SASession _creator;
    private int _ID;
    /// <summary>
    /// _sessionCreated holds the CreateDate of the linked session, so the SessionID setter can
    /// refuse a session created earlier.
    /// </summary>
    private DateTime? _CreateDate, _LastModifiedDate, _sessionCreated;

    #endregion

    #region Fields

    private SADataLoader saExt = SADataLoader.Instance;
	/// <summary>
	/// -1 means never linked. 0 means linked to a session not yet saved, which makes the SessionID
	/// getter reload sessions once this audiogram has an ID.
	/// </summary>
	private int _SessionID = -1;
	private List<SASession> _sessions;
	private ObservableList<SAAudiogramCurve> _Curves;
	private bool isExpanded;
    private bool isSelected;
    /// <summary>
    /// Snapshot of the curves as last loaded or saved. Save compares against it to delete removed
    /// curves, and Reload uses it to undo edits.
    /// </summary>
    private List<SAAudiogramCurve> _OriginalCurves = new List<SAAudiogramCurve>();

    #endregion

    #region Constructor

    [Obsolete("Use SASession.CreateAudiogram")]
    public SAAudiogram()
	{
		
	}

    internal SAAudiogram(DateTime createDate, SASession creator = null)
    {
        this.CreateDate = createDate;
        _creator = creator;
    }

	#endregion
	
	#region Properties
	
	public bool IsDirty
	{
        get
        {
            // Dirty when the row itself has pending changes or any curve (and through it any
            // point) has. Reading this loads the curves if they are not loaded yet.
            return saExt.HasChanges(this) || Curves.Exists(c => c.IsDirty);
        }
	}
	
	[Column(Name = "ID", AutoSync = AutoSync.OnInsert, DbType = "Int NOT NULL IDENTITY", IsPrimaryKey = true, IsDbGenerated = true, Storage = "_ID")]
	public int ID
	{
		get { return _ID; }
		private set { _ID = value; OnPropertyChanged("ID"); }
	}

	[Column(Name = "CreateDate", DbType = "DateTime", Storage = "_CreateDate")]
	public DateTime? CreateDate
	{
		get { return _CreateDate; }
		set { _CreateDate = value; OnPropertyChanged("CreateDate"); }
	}

	[Column(Name = "LastModifiedDate", DbType = "DateTime", Storage = "_LastModifiedDate")]
	public DateTime? LastModifiedDate
	{
		get { return _LastModifiedDate; }
		set { _LastModifiedDate = value; OnPropertyChanged("LastModifiedDate"); }
	}

	public int SessionID
	{
        get
        {
            // A session ID of 0 on a saved audiogram triggers a reload, which links the newest
            // session that references this ID.
            if (_SessionID == 0 && this.ID != 0)
            {
                ReSetSessions();
            }
            return _SessionID;
        }
        internal set 
		{
			if(_SessionID == value)
				return;
            
            var oldSessionID = _SessionID;
            _SessionID = value;
            SASession session = null;
            // When the ID is 0 or not found, _creator must be set, because the resolved session is
            // dereferenced below.
            if (_SessionID == 0)
            {
                _sessionCreated = null;
                session = _creator;
            }
            else
            {
                var sessions = SADataContext.Instance.Sessions;
                session = sessions.Where(s => s.ID == _SessionID).FirstOrDefault();
                if (session == null)
                {
                    session = _creator;
                }
            }

            // The session is linked here and added to Sessions even when the check below puts the
            // old ID back.
            session.Audiogram = this;
            if (_sessionCreated != null)
            {
                // Example: if the linked session was created at 10:00, a session created at 09:00
                // is refused and _SessionID returns to its old value. A session created at 11:00
                // is accepted and becomes the new baseline.
                if (session.CreateDate == null || session.CreateDate.Value < _sessionCreated.Value)
                {
                    _SessionID = oldSessionID; // creation of child is before parent
                }
                else
                {
                    _sessionCreated = session.CreateDate.Value;
                }
            }
            else
            {
                _sessionCreated = session.CreateDate;
            }
            if (!this.Sessions.Contains(session))
            {
                this.Sessions.Add(session);
            }
            OnPropertyChanged("SessionID");
		}
	}

    /// <summary>
    /// The first session passed in becomes the creator. Later calls only move the link.
    /// </summary>
    internal void SetSessionID(SASession session)
    {
        if (_creator == null)
        {
            _creator = session;
        }
        SessionID = session.ID;
    }

    internal void OnSessionSaved(SASession session)
    {
        // Adopts the database ID once the owning session is first saved. It writes the field
        // directly, so no lookup runs and no change event fires.
        if (_SessionID <= 0 && session.ID > 0)
        {
            _SessionID = session.ID;
            if (session.CreateDate != null)
            {
                _sessionCreated = session.CreateDate.Value;
            }
        }
    }

    /// <summary>
    /// Loaded on first use. ReSetSessions assigns _sessions before it calls the SessionID setter,
    /// which reads this property, so the load does not run twice.
    /// </summary>
    private List<SASession> Sessions 
    { 
        get 
        {
            if (_sessions == null)
            {
                this.ReSetSessions();
            }
            return _sessions; 
        } 
    }

    private void ReSetSessions()
    {
        var context = SADataContext.Instance;
        // Sorted by CreateDate so the last item, the newest session, becomes the current link.
        _sessions = context.Sessions.Where(s => s.AudiogramID == this.ID).OrderBy(s => s.CreateDate).ToList();
        if (_sessions.Count > 0)
        {
            SessionID = _sessions[_sessions.Count - 1].ID;
        }
    }
	
	public ObservableList<SAAudiogramCurve> Curves
	{
        get
        {
            if (_Curves == null)
            {
                _Curves = new ObservableList<SAAudiogramCurve>();
                // Subscribed before AddRange so curves loaded from the store also get their
                // OnDeleted handler.
                _Curves.ItemAdded += new EventHandler<DEventArgs>(OnCurveAdded);
                _Curves.AddRange(saExt.GetAudiogramCurves(this));
                _OriginalCurves.AddRange(_Curves);
            }
            return _Curves;
        }
	}
	
	public bool IsExpanded
	{
        get { return isExpanded; }
        set
        {
            isExpanded = value;
            OnPropertyChanged("IsExpanded");
        }
	}
	
	public bool IsSelected
	{
        get { return isSelected; }
        set
        {
            isSelected = value;
            OnPropertyChanged("IsSelected");
        }
	}
	
	#endregion
	
    #region Event Handlers

    public event PropertyChangedEventHandler PropertyChanged;
    public event EventHandler OnDeleted;

    private void NotifyIsDirty()
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs("IsDirty"));
        }
    }

    private void OnPropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        NotifyIsDirty();
    }

    private void OnCurveAdded(object sender, DEventArgs e)
    {
        SAAudiogramCurve curve = e.Data as SAAudiogramCurve;
        if (curve != null)
        {
            // Unsubscribing first keeps a curve that is added twice from being handled twice.
            curve.OnDeleted -= this.OnCurveDeleted;
            curve.OnDeleted += this.OnCurveDeleted;
        }
    }

    private void OnCurveDeleted(object sender, EventArgs e)
    {
        // Keeps Curves in step with a curve that deleted itself.
        Curves.Remove(sender as SAAudiogramCurve);
    }

    #endregion
	
	#region Methods

    public SAAudiogramCurve GetCurve(CurveTypes type, EarSide side)
    {
        // Among curves of this type and ear, returns the one with the highest ID. Unsaved curves
        // have ID 0 and sort after saved ones. Returns null when none match.
        return Curves.OrderByDescending(p => p.ID).FirstOrDefault(cv => cv.CurveType == ((int)type) && cv.EarSide == (int)side);
    }

	internal SAAudiogram CreateCopy(SASession session = null)
	{
        // Built through the parameterless constructor, so the copy has no creator unless a session
        // is given.
        var audiogram = new SAAudiogram();
        if (session != null)
        {
            audiogram.SetSessionID(session);
        }
        else
        {
            // Without a session, 0 marks the copy as linked to a session not yet saved.
            audiogram._SessionID = 0;
        }
        audiogram.CreateDate = DateTime.Now;
        // Each curve is copied with its points but without IDs, so saving the copy inserts new
        // rows.
        Curves.ForEach(c => audiogram.Curves.Add(c.Copy()));
		return audiogram;
	}

    internal void Save()
    {
        Save(false);
    }

    internal void Save(bool bNew)
    {
        // The non-short-circuit | evaluates IsDirty even when bNew is set. bNew forces a save of
        // an audiogram that has no pending changes.
        if (this.IsDirty | bNew)
        {
            if (this.LastModifiedDate == null)
            {
                // Callers must set LastModifiedDate before saving. The check runs before any
                // write.
                throw new InvalidOperationException("Last Modified Date is Null");
            }
            if (this.ID <= 0)
            {
                // Inserted first so the generated ID exists before it is copied into the curves'
                // AudiogramID.
                saExt.AddData(this, true);
            }
            foreach (var c in this.Curves.Where<SAAudiogramCurve>(c => c.AudiogramID != this.ID))
            {
                c.AudiogramID = this.ID;
            }
            if (saExt.HasChanges(this))
            {
                saExt.UpdateData(this);
            }

            // Curves that are in the snapshot but no longer in Curves have been removed, so they
            // are deleted from the store.
            foreach (var curve in this._OriginalCurves.Where<SAAudiogramCurve>(c => !Curves.Contains(c)))
            {
                curve.Delete();
            }
            _OriginalCurves.Clear();

            foreach (var curve in this.Curves.Where(c => c.IsDirty))
            {
                curve.Save();
            }
            // The snapshot is rebuilt from the saved list, so a later Reload returns to this
            // state.
            this._OriginalCurves.AddRange(this.Curves);

            this.NotifyIsDirty();
        }
    }

    internal void OnSessionDeleted(SASession session)
    {
        if (Sessions.Contains(session))
        {
            Sessions.Remove(session);
        }

        // With no session left, the audiogram is deleted.
        if (Sessions.Count == 0)
        {
            Delete();
            return;
        }        
        if (session.ID == SessionID)
        {
            // Example: if the remaining sessions were created on day 1, on day 3, and with no
            // date, the day 3 session is chosen. If no session has a date, the last one in the
            // list is taken.
            var lastDate = Sessions.Max(s => s.CreateDate);
            if (lastDate != null)
            {
                session = Sessions.Where(s => s.CreateDate != null && s.CreateDate.Value == lastDate.Value).First();
            }
            else
            {
                session = Sessions[Sessions.Count - 1];
            }
            this.SessionID = session.ID;
        }
        
    }

    internal void Delete()
    {
        // Refuses while any session still refers to this audiogram. OnSessionDeleted empties the
        // list before calling this.
        if (Sessions.Count > 0)
            return;
        // Curves are deleted before the row itself.
        Curves.ForEach(c => c.Delete());
        saExt.DeleteData(this);
        if (OnDeleted != null)
        {
            // OnDeleted is raised with null event args.
            OnDeleted(this, null);
        }
    }

    public void Reload()
    {
        // Drops curves added since the snapshot and restores removed ones. Then each curve and the
        // row itself re-read their values through the loader.
        this.Curves.RemoveAll(c => !_OriginalCurves.Contains(c));
        this.Curves.AddRange(_OriginalCurves.FindAll(c => !Curves.Contains(c)));
        Curves.ForEach(c => c.Reload());
        this.saExt.ReloadData(this);
    }
	#endregion
  }
}
