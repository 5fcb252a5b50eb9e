/*
 * Tracks two boolean features of a program slot's environment, "TSG.Enabled" and "TSG.MicEnabled",
 * and compares header sides built from them. The constructor subscribes a FeatureListener to each
 * feature the slot provides and reads that feature's current value into IsTsgEnabled or
 * IsMicEnabled. Each later change updates the matching property and invokes BuilderUpdateCallback.
 * RefreshListeners rebuilds the subscriptions. Dispose releases the listeners and drops the slot.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.DomainSupport.ObjectCommunication;
using CyveZo.Fuse.Domain.Interfaces;
using System;
using System.Collections.Generic;

namespace CyveZo.Fuse.UI.CustomControls
{
	public class HeaderSide : IDisposable
	{
		private IProgramSlot _Slot;

		private bool _IsDisposed;

		private List<BaseListener> _Listeners = new List<BaseListener>();

		/// <summary>
		/// Called after either flag changes. It is still unset during the constructor's initial
		/// reads, so those reads do not trigger it. Null means no notification.
		/// </summary>
		private Action _BuilderUpdateCallback;

		public bool IsTsgEnabled
		{
			get;
			private set;
		}

		public bool IsMicEnabled
		{
			get;
			private set;
		}

		public List<BaseListener> Listeners
		{
			get {
				return _Listeners;
			}
		}

		public Action BuilderUpdateCallback
		{
			get {
				return _BuilderUpdateCallback;
			}
			set {
				_BuilderUpdateCallback = value;
			}
		}

		public bool IsActive
		{
			get {
				return _Slot != null && _Slot.IsActive;
			}
		}

		public bool IsSlotNull
		{
			get {
				return _Slot == null;
			}
		}

		public bool IsTsgOnly
		{
			get {
				return IsTsgEnabled && !IsMicEnabled;
			}
		}

		public HeaderSide(IProgramSlot slot)
		{
			_Slot = slot;
			Subscribe();
		}

		public ObjectName GetEnvironmentName()
		{
			if (_Slot == null || _Slot.CurrentEnvironment == null) {
				return null;
			}
			return _Slot.CurrentEnvironment.Name;
		}

		public string GetEnvironmentSuffix()
		{
			if (_Slot == null || _Slot.CurrentEnvironment == null) {
				return null;
			}
			return _Slot.CurrentEnvironment.Suffix;
		}

		/// <summary>
		/// True only when the slot exists, is active and has a current environment.
		/// </summary>
		public bool ShouldShow()
		{
			if (_Slot != null && _Slot.IsActive) {
				return _Slot.CurrentEnvironment != null;
			}
			return false;
		}

		/// <summary>
		/// Two null slots, or two null environments, count as equivalent. A null on only one side
		/// does not.
		/// </summary>
		public bool IsEquivalentTo(HeaderSide otherSide)
		{
			if (otherSide == null) {
				return false;
			}
			if (_Slot == null && otherSide._Slot == null) {
				return true;
			}
			if (_Slot == null || otherSide._Slot == null) {
				return false;
			}
			if (_Slot.CurrentEnvironment == null && otherSide._Slot.CurrentEnvironment == null) {
				return true;
			}
			if (_Slot.CurrentEnvironment == null || otherSide._Slot.CurrentEnvironment == null) {
				return false;
			}
			bool num = _Slot.CurrentEnvironment.ID == "Basic" && _Slot.CurrentEnvironment.IsEquivalentTo(otherSide._Slot.CurrentEnvironment) && !_Slot.CurrentEnvironment.Name.ToString().Equals(otherSide._Slot.CurrentEnvironment.Name.ToString());
			// Two TSG-only sides match whatever their environments are. Otherwise the environment,
			// active state and TSG flag must all agree.
			bool flag = (IsTsgOnly && otherSide.IsTsgOnly) || (_Slot.CurrentEnvironment.IsEquivalentTo(otherSide._Slot.CurrentEnvironment) && !num && IsActive == otherSide.IsActive && IsTsgEnabled == otherSide.IsTsgEnabled);
			// When TSG is enabled, the mic flags must also match. For two TSG-only sides this
			// holds, since both mic flags are false.
			if (IsTsgEnabled) {
				flag &= IsMicEnabled == otherSide.IsMicEnabled;
			}
			return flag;
		}

		/// <summary>
		/// True only when the environments are not equivalent but their names give the same string
		/// and the TSG flags agree. It is false if either slot or environment is missing.
		/// </summary>
		public bool IsAllAroundEquivalentTo(HeaderSide otherSide)
		{
			if (_Slot == null || _Slot.CurrentEnvironment == null || otherSide._Slot == null || otherSide._Slot.CurrentEnvironment == null || IsTsgEnabled != otherSide.IsTsgEnabled) {
				return false;
			}
			return !_Slot.CurrentEnvironment.IsEquivalentTo(otherSide._Slot.CurrentEnvironment) && _Slot.CurrentEnvironment.Name.ToString().Equals(otherSide._Slot.CurrentEnvironment.Name.ToString());
		}

		/// <summary>
		/// Existing listeners are disposed before new ones are created, so each feature keeps one
		/// listener. Re-reading the values invokes BuilderUpdateCallback once per subscribed
		/// feature.
		/// </summary>
		public void RefreshListeners()
		{
			Unsubscribe();
			Subscribe();
		}

		private void UpdateTsgEnabled(bool value)
		{
			IsTsgEnabled = value;
			if (_BuilderUpdateCallback != null) {
				_BuilderUpdateCallback();
			}
		}

		private void UpdateMicEnabled(bool value)
		{
			IsMicEnabled = value;
			if (_BuilderUpdateCallback != null) {
				BuilderUpdateCallback();
			}
		}

		private void Subscribe()
		{
			SubscribeToListener("TSG.Enabled", UpdateTsgEnabled);
			SubscribeToListener("TSG.MicEnabled", UpdateMicEnabled);
		}

		private void SubscribeToListener(string featureId, Action<bool> callback)
		{
			if (featureId == null || _Listeners == null || callback == null) {
				throw new ArgumentNullException("Bad call to SubscribeToListener");
			}
			// With no slot, nothing is subscribed and the flags keep their previous values.
			if (_Slot != null) {
				// If the slot does not provide the feature, false is returned and the flag is set
				// to false.
				bool arg = CreateListener(_Slot.GetEnvironmentFeatureById(featureId), callback);
				callback(arg);
			}
		}

		/// <summary>
		/// The listener is stored in _Listeners so Unsubscribe can dispose it. The method returns
		/// the feature's present value.
		/// </summary>
		private bool CreateListener(CyveZo.Fuse.DomainFeature.Interfaces.IFeature listenerTarget, Action<bool> callback)
		{
			if (listenerTarget == null) {
				return false;
			}
			CyveZo.Fuse.Domain.DomainSupport.ObjectCommunication.FeatureListener<bool> featureListener = new CyveZo.Fuse.Domain.DomainSupport.ObjectCommunication.FeatureListener<bool>(listenerTarget, callback, CyveZo.Fuse.Domain.DomainSupport.ObjectCommunication.BaseListener.DefaultBoolStrategy);
			_Listeners.Add(featureListener);
			return featureListener.GetFeatureValue();
		}

		private void Unsubscribe()
		{
			if (_Listeners != null) {
				foreach (BaseListener listener in _Listeners) {
					if (listener != null) {
						listener.Dispose();
					}
				}
				_Listeners.Clear();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
		}

		private void Dispose(bool disposing)
		{
			// The _IsDisposed guard means repeated Dispose calls release resources only once.
			if (!_IsDisposed) {
				if (disposing) {
					ReleaseManagedResources();
				}
				_IsDisposed = true;
			}
		}

		private void ReleaseManagedResources()
		{
			Unsubscribe();
			_Slot = null;
			_Listeners = null;
		}
	}
}
