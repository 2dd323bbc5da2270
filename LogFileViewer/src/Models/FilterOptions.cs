/*
 * Builds one checkable option for every enum value and raises OptionsChanged whenever an option's
 * checked state changes. SetFilters replaces the whole selection while updates are suppressed,
 * then raises a single notification.
 */
using DRADANIX.ParameterModels.Models;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;

namespace LogFileViewer.Models
{
	public class FilterOptions<TEnumType>
		where TEnumType : struct
	{
		public FilterOptions()
		{
			Options = new List<FilterOption>();
			// Enum.GetValues throws at runtime if TEnumType is a struct that is not an enum; the
			// constraint alone does not prevent that.
			foreach (TEnumType value in Enum.GetValues(typeof(TEnumType)))
			{
				FilterOption option = new FilterOption(value);
				option.Checked.ValueChanged += Checked_ValueChanged;
				Options.Add(option);
			}
		}

		bool _disableUpdates = false;

		public void SetFilters(params TEnumType[] options)
		{
			// Suppression stops each per-option change from raising OptionsChanged; the finally
			// block re-enables updates and raises one event even if setting a value throws.
			_disableUpdates = true;
			try
			{
				foreach (FilterOption option in Options)
				{
					option.Checked.Value = false;
				}
				foreach (TEnumType value in options)
				{
					// Values with no matching option are skipped.
					FilterOption option = Options.Where(x => x.Value.Equals(value)).FirstOrDefault();
					if (option != null)
						option.Checked.Value = true;
				}
			}
			finally
			{
				_disableUpdates = false;
				Checked_ValueChanged(this, EventArgs.Empty);
			}
		}

		public List<FilterOption> Options { get; private set; }

		void Checked_ValueChanged(object sender, EventArgs e)
		{
			if (OptionsChanged != null && !_disableUpdates)
				OptionsChanged(this, EventArgs.Empty);
		}

		public string GetEnabledFilters()
		{
			StringBuilder sb = new StringBuilder("Enabled Filters : ");
			bool isFirst = true;
			foreach (FilterOption option in Options)
				if (option.Checked.Value)
				{
					// With two checked options described A and B the text is "Enabled Filters :
					// A,B"; with none checked it is only the prefix.
					sb.AppendFormat("{0}{1}", isFirst ? String.Empty : ",", option.Description);
					isFirst = false;
				}
			return sb.ToString();
		}

		public event EventHandler OptionsChanged;

		public class FilterOption
		{
			public FilterOption(TEnumType value)
			{
				this.Value = value;
				this.Checked = new BooleanParameterModel(true, false);
				this.Description = EnumHumanifier.GetEnumValueDescription(value);
			}

			public BooleanParameterModel Checked { get; private set; }
			public string Description { get; private set; }
			public TEnumType Value { get; private set; }
		}
	}
}
