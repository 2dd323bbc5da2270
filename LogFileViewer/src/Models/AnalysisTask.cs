/*
 * Defines the mapped entities for an analysis task, its instances and their alarms. A task owns a
 * collection of instances, each found within it by its timestamp, and an instance owns its
 * per-parameter results and its alarms. The GetOrCreate methods search the in-memory collection
 * first and add a new child only when none matches, so repeated calls with the same key reuse one
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LogFileViewer.Models
{
	[Table("InstanceAlarms")]
	public class InstanceAlarm
	{
		[Key]
		public long AlarmID { get; set; }

		public long InstanceID { get; set; }

		public virtual AnalysisInstance Instance { get; set; }

		public string Description { get; set; }
	}

	[Table("AnalysisInstance")]
	public class AnalysisInstance
	{
		/// <summary>
		/// Starts both collections empty so results and alarms can be added to a new instance
		/// without null checks.
		/// </summary>
		public AnalysisInstance()
		{
			this.Alarms = new List<InstanceAlarm>();
			this.Results = new List<AnalysisResult>();
		}

		public long ID { get; set; }

		public long TaskID { get; set; }

		public virtual AnalysisTask Task { get; set; }

		public string Recipe { get; set; }
		public string Step { get; set; }
		public string Batch { get; set; }
		public string LotID { get; set; }
		public string Source { get; set; }
		public DateTime Time { get; set; }
		public bool Manual { get; set; }
		public string Comment { get; set; }

		public string MD5 { get; set; }
		public double StepLength { get; set; }

		public string StepConditions { get; set; }

		public virtual ICollection<AnalysisResult> Results { get; set; }
		public virtual ICollection<InstanceAlarm> Alarms { get; set; }

		public AnalysisResult GetOrCreateResult(AnalysisParameter parameter, double min, double max, double average, double standardDeviation)
		{
			// Matches by object reference, not by ID, so a different object for the same parameter
			// row adds a second result.
			AnalysisResult result = this.Results.Where(x => x.Parameter == parameter).FirstOrDefault();
			if (result == null)
			{
				result = new AnalysisResult() { Parameter = parameter, Min = min, Max = max, Average = average, StandardDeviation = standardDeviation };
				this.Results.Add(result);
			}
			else
			{
				// An existing result is overwritten with the new statistics, not combined with
				// them.
				result.Min = min;
				result.Max = max;
				result.Average = average;
				result.StandardDeviation = standardDeviation;
			}
			return result;
		}

		public InstanceAlarm CreateAlarm(string text)
		{
			// Only the description is set here; the alarm is attached to this instance through the
			// Alarms collection.
			InstanceAlarm alarm = new InstanceAlarm() { Description = text };
			this.Alarms.Add(alarm);
			return alarm;
		}
	}

	[Table("AnalysisTasks")]
	public class AnalysisTask
	{
		public AnalysisTask()
		{
			this.Instances = new List<AnalysisInstance>();
		}

		public long ID { get; set; }

		public string Config { get; set; }
		public int Chamber { get; set; }
		public string Recipe { get; set; }
		public bool MatchRecipe { get; set; }
		public string Step { get; set; }
		public Nullable<bool> MatchStepName { get; set; }
		public bool RequireStepMatch { get; set; }
		public bool MatchMD5 { get; set; }
		public bool MergeSameStepsInRecipe { get; set; }
		public float SkipFirst { get; set; }

		/// <summary>
		/// True if the parameter comes after the specified time, otherwise, it's before.
		/// </summary>
		public bool AfterParameter { get; set; }

		/// <summary>
		/// 0 if value of type Above sec into step, 1 if time of type After (or Before) sec into Step, 2 if same as 0 except sec is into Recipe
		/// </summary>
		public int ParameterConditionType { get; set; }

		public string Parameter { get; set; }
		public float GoesAbove { get; set; }
		public string MD5 { get; set; }


		public virtual ICollection<AnalysisInstance> Instances { get; set; }

		public AnalysisInstance GetInstance(DateTime date)
		{
			// Compares the full DateTime down to the tick and returns null when no instance
			// matches.
			return this.Instances.Where(x => x.Time == date).FirstOrDefault();
		}

		public AnalysisInstance GetOrCreateInstance(DateTime date, string recipe, string step, string batchID, string lotID, string source, double stepLength, bool isManual, string md5, string stepConditions)
		{
			// When an instance already exists at this date it is returned as is, and every other
			// argument is ignored.
			AnalysisInstance instance = GetInstance(date);
			if (instance == null)
			{
				// A step length of zero or less is stored as 0.1; for example -3 and 0 both become
				// 0.1, while 2.5 stays 2.5.
				instance = new AnalysisInstance() { Time = date, Recipe = recipe, Step = step, Batch = batchID, LotID = lotID, Source = source, Manual = isManual, StepLength = (stepLength > 0 ? stepLength : 0.1), MD5 = md5, StepConditions = stepConditions };
				this.Instances.Add(instance);
			}
			return instance;
		}

	}
}
