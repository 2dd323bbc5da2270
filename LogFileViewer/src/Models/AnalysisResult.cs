/*
 * Maps rows of the AnalysisData table, each holding min, max, average and standard deviation for
 * one parameter in one analysis instance, linked through the ID and navigation property pairs.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LogFileViewer.Models
{
	[Table("AnalysisData")]
	public class AnalysisResult
	{
		[Key]
		public long ID { get; set; }

		public long InstanceID { get; set; }

		public virtual AnalysisInstance Instance { get; set; }

		public long ParameterID { get; set; }

		public virtual AnalysisParameter Parameter { get; set; }


		public double Min { get; set; }
		public double Max { get; set; }
		public double Average { get; set; }
		public double StandardDeviation { get; set; }
	}
}
