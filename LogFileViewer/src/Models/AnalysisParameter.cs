/*
 * Maps the AnalysisParameter table, where each row is a numeric key and a name.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace LogFileViewer.Models
{
	[Table("AnalysisParameter")]
	public class AnalysisParameter
	{
		[Key]
		public long ID { get; set; }

		public string Name { get; set; }
	}
}
