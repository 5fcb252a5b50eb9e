/*
 * Loads one patient's record, session, audiogram and fitting storages from the data provider's
 * repositories into properties that other code reads, and writes changes back. Launch or
 * LoadFittingDataByDate must succeed before Save or SetPatientExtendedInfo, since those use
 * Patient and Session without null checks. Launch subscribes to the patient's PropertyChanged, so
 * any edit sets a dirty flag that Save checks before updating the patient; Dispose removes that
 * subscription. Launch and Save both end by keeping the newest group of fitting storages and
 * rebuilding the host audiogram list.
 */
using CyveZo.Fuse2.IStandAloneDataProvider;
using CyveZo.Fuse3.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Unity.Interception.Utilities;

namespace CyveZo.Fuse3.StandAlone
{
	public sealed class PatientsHostService : IDisposable
	{
		#region --- Private Data ---

		/*	--- Data Object References ---	*/
		private readonly ISADataProvider _DataProvider;

		/*	--- Misc. Private Data ---	*/
		private bool _IsDirtyPatient;
		/// <summary>
		/// Cleared by LoadFittingDataByDate and Save; when set, Save reloads the audiogram from the
		/// saved session.
		/// </summary>
		private bool _IsDirtyAudiogram;

		#endregion


		#region --- Public Properties ---

		public Patient Patient { get; private set; }
		public Audiogram Audiogram { get; private set; }
		public Session Session { get; set; }
		public List<FittingStorage> FittingStorages { get; private set; }
		public Action PatientSelectionAction { get; set; }
		public List<Audiogram> HostAudiograms { get; private set; }
		#endregion

		#region --- Constructors	&	Destructors ---

		public PatientsHostService(ISADataProvider dataProvider, IProcessInvoker processInvoker)
		{
			_DataProvider = dataProvider;
		}

		#endregion


		#region --- Public Methods ---

		public async Task<bool> Launch(long patientId, Guid? guid = null, long? sessionId = null, DateTime? fittingStorageCreateDate = null, bool freshLoad = false, bool selectInstrument = true)
		{
			var successfulLoad = false;

			try
			{
				if (patientId > 0)
				{
					/*	Clear old data because the host will be reused (i.e. a new instance will not be created).	*/
					this.Patient = null;
					this.Session = null;
					this.Audiogram = null;
					this.FittingStorages = null;

					this._IsDirtyPatient = false;

					// A null data provider or repository yields a null patient, so Launch returns
					// false instead of throwing.
					this.Patient = await (this._DataProvider?.PatientRepository?.GetPatient(patientId) ?? Task.FromResult<Patient>(null));

					// When a guid is given it must match the stored patient's; otherwise nothing
					// below runs and the result is false.
					if (this.Patient != null && (guid == null || this.Patient.Guid == guid))
					{
						// Removing before adding keeps the handler attached only once if the
						// repository hands back an instance that is already subscribed.
						this.Patient.PropertyChanged -= this.Patient_PropertyChanged;
						this.Patient.PropertyChanged += this.Patient_PropertyChanged;

						if (sessionId is not null and > 0)
							this.Session = await this._DataProvider.SessionRepository.GetSession(sessionId.Value);
						else
						{
							this.Session = await this._DataProvider.SessionRepository.GetLatestValidSession(patientId);

							if (this.Session is null)
								this.Session = await this._DataProvider.SessionRepository.GetLatestSession(patientId);
						}

						if (this.Audiogram is null)
						{
							// freshLoad takes the chosen session's audiogram, otherwise the
							// patient's latest; with no session at all, an empty Session and
							// Audiogram are used.
							if (this.Session is not null)
								this.Audiogram = freshLoad ? await this._DataProvider.AudiogramRepository.GetAudiogram(this.Session.ID) : await this._DataProvider.AudiogramRepository.GetLatestAudiogram(patientId);
							else
							{
								this.Session = new Session();
								this.Audiogram = new Audiogram();
							}
						}

						await LoadHostAudiograms(patientId);

						// freshLoad leaves FittingStorages null; otherwise the given date or the
						// newest CreateDate picks the group, e.g. storages made at 10:00 and 11:00
						// with no date given keep only those at 11:00.
						var targetDate = freshLoad ? default(DateTime?) : (fittingStorageCreateDate is null ? this.Session.FittingStorages.OrderByDescending(s => s.CreateDate).FirstOrDefault()?.CreateDate : fittingStorageCreateDate.Value);
						if (targetDate.HasValue)
							this.FittingStorages = this.Session.FittingStorages.Where(s => s.CreateDate == targetDate).ToList();

                        successfulLoad = true;
					}
				}
			}
			catch (Exception ex)
			{
				// Any repository failure is logged and reported as false, and properties may be
				// left partly filled.
				successfulLoad = false;
				CyveZoLogger.Instance.LogException(ex);
			}

			return (successfulLoad);
		}

		private async Task LoadHostAudiograms(long patientId)
		{
			// The list is replaced rather than cleared, so a list a caller obtained earlier keeps
			// its old contents.
			this.HostAudiograms = new List<Audiogram>();
			var sessions = await this._DataProvider.SessionRepository.GetSessions(patientId);
			var hostAudiograms = await this._DataProvider.AudiogramRepository.GetHostAudiograms(patientId);

			if (hostAudiograms?.Count > 0)
			{
				sessions?.ForEach(s =>
				{
					if (s?.FittingStorages?.Count > 0)
					{
						// Only host audiograms referenced by a session that holds fitting storages
						// are kept; one referenced by two such sessions is added twice.
						this.HostAudiograms.AddRange(hostAudiograms.Where(a => a.ID == s.AudiogramID));
					}
				});
			}
		}

		private async Task SendNewPatientDataToExistingMainProcess(DateTime? selectedSessionDate)
		{
			// A named 1024-byte shared-memory block carries the selection to another process; the
			// encoded text must fit within that view.
			var mmf = MemoryMappedFile.CreateOrOpen("standAloneMMF", 1024);
			var mmfStream = mmf.CreateViewStream(0, 1024);
			var builder = new StringBuilder();
			builder.Append($"{Patient.ID},");
			builder.Append($"{Patient.Guid},");
			if (selectedSessionDate != null)
			{
				// The message is either id,guid, or id,guid,milliseconds; DateTimeOffset treats an
				// unspecified-kind DateTime as local time.
				builder.Append($"{(new DateTimeOffset(selectedSessionDate.Value).ToUnixTimeMilliseconds())}");
			}

			var encoded = Encoding.UTF8.GetBytes(builder.ToString());
			await mmfStream.WriteAsync(encoded, 0, encoded.Length);
			mmfStream.Seek(0, SeekOrigin.Begin);
			// Invoked only after the write has completed, so whatever it signals finds the data
			// already in place.
			this.PatientSelectionAction?.Invoke();
		}

		public async Task<bool> LoadFittingDataByDate(DateTimeOffset fittingStorageCreateDate)
		{
			var successfulLoad = false;

			try
			{
				if (Patient is not null)
				{
					// The session is looked up by calendar date and the storages by exact
					// timestamp; if none match, state stays unchanged and false is returned.
					var session = await this._DataProvider.SessionRepository.LoadPatientSession(Patient.ID, fittingStorageCreateDate.Date);
					var fittingStorages = session?.FittingStorages.Where(s => s.CreateDate == fittingStorageCreateDate).ToList();

					if (session is not null && fittingStorages.Any())
					{
						this._IsDirtyAudiogram = false;

						this.Session = session;
						// This is the patient's latest audiogram, not one tied to this session.
						this.Audiogram = await this._DataProvider.AudiogramRepository.GetLatestAudiogram(Patient.ID);

						FittingStorages = Session.FittingStorages.Where(s => s.CreateDate == fittingStorageCreateDate).ToList();

						successfulLoad = true;
					}
				}
			}
			catch (Exception ex)
			{
				successfulLoad = false;
				CyveZoLogger.Instance.LogException(ex);
			}

			return (successfulLoad);
		}

		public async Task Save(DateTime modificationDate, bool coerciveUpdate = false)
		{
			// Patient edits are written only if PropertyChanged fired since the last load or save.
			if (this._IsDirtyPatient)
			{
				await this._DataProvider.PatientRepository.UpdatePatient(this.Patient);
				this._IsDirtyPatient = false;
			}

			// A session from an earlier day is not updated in place: today's latest session takes
			// over the current fitting storages if one exists, else ID 0 forces a new session
			// below. CreateDate must be set.
			if (Session.CreateDate.Value.Date != DateTime.Now.Date)
            {
				var existingSession = await _DataProvider.SessionRepository.GetLatestSession(Patient.ID);

				if (existingSession != null && Session.ID != existingSession.ID)
                {
					if (existingSession.CreateDate.Value.Date == DateTime.Now.Date)
                    {
						existingSession.FittingStorages = Session.FittingStorages;
						Session = existingSession;
					}
                    else
                    {
						Session.ID = 0;
					}					
				}
				else
                {
					Session.ID = 0;
				}
			}

			// The audiogram is created first because the new session stores its ID.
			if (this.Audiogram.ID == 0)
				this.Audiogram.ID = await this._DataProvider.AudiogramRepository.CreateAudiogram(this.Audiogram, modificationDate);

			if (this.Session.ID == 0)
			{
				this.Session.PatientID = this.Patient.ID;
				this.Session.AudiogramID = this.Audiogram.ID;

				this.Session.ID = await this._DataProvider.SessionRepository.CreateSession(this.Session, modificationDate);
			}
			else
				await this._DataProvider.SessionRepository.UpdateSession(this.Session, modificationDate);

			if (coerciveUpdate || this._IsDirtyAudiogram)
			{
				this.Audiogram = await this._DataProvider.AudiogramRepository.GetAudiogram(this.Session.ID);
				this._IsDirtyAudiogram = false;
			}

			// Replaces Session with the stored copy, including any IDs assigned on creation.
			Session = await _DataProvider.SessionRepository.GetSession(Session.ID);

			var targetDate = this.Session.FittingStorages.OrderByDescending(s => s.CreateDate)?.FirstOrDefault()?.CreateDate;

			if (targetDate.HasValue)
				FittingStorages = Session.FittingStorages.Where(s => s.CreateDate == targetDate).ToList();
			
			await LoadHostAudiograms(Patient.ID);
		}

		public Task SetPatientExtendedInfo(string data)
		{
			this.Patient.ExtendedInfo = data;
			// The change is persisted at once, and the update task is returned without being
			// awaited.
			return (this._DataProvider.PatientRepository.UpdatePatient(this.Patient));
		}

		#endregion


		#region --- Event Handlers ---

		private void Patient_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			this._IsDirtyPatient = true;
		}

		#endregion


		#region --- IDisposable Mehtods ---

		/// <summary>
		/// Unhooks the handler so the patient object no longer holds a reference to this service.
		/// </summary>
		public void Dispose()
		{
			if (this.Patient is not null)
				this.Patient.PropertyChanged -= this.Patient_PropertyChanged;
		}

		#endregion
	}
}
