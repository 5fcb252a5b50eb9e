/*
 * Preference whose value is one entry from a list of PreferenceValue choices; both the setter and
 * the indexer resolve a choice by ID against that list.
 */
namespace CyveZo.Fuse.DomainSupport
{
	using CyveZo.Fuse.Support;
	using System;
	using System.Collections.Generic;

	public class PreferenceEnum : Preference
	{

		public static class PropertyNameKeys
		{
			public const String Value = "Value";
		}
		private List<PreferenceValue> m_Values = new List<PreferenceValue>();

		public List<PreferenceValue> Values
		{
			get { return this.m_Values; }
			set { this.m_Values = value; }
		}

		public PreferenceValue Value
		{
			get { return this._Value as PreferenceValue; }
			set
			{
				if (value == null)
				{
					throw new DFuseException("Preference value '" + this.Value.Name + "' set to null", ExceptionSeverity.Intermediate, -1);
				}

				if (this.Value == null || this.Value.ID != value.ID || this.Value != value)
				{
					// Stores the list's own entry with the same ID, not the passed instance; if no
					// entry has that ID, Find yields null and null is stored.
					this.SetValue(this.Values.Find(p => p.ID == value.ID));
				}
			}
		}

		public new PreferenceValue DefaultValue
		{
			get { return (PreferenceValue)base.DefaultValue; }
			set { base.DefaultValue = value; }
		}

		/// <summary>
		/// Returns the first choice whose ID equals the key, or null.
		/// </summary>
		public PreferenceValue this[string key]
		{
			get
			{
				return m_Values.Find(p => p.ID == key);
			}
		}

		public override bool IsDefaultSameAsValue()
		{
			return this.DefaultValue == this._Value;
		}
	}
}
