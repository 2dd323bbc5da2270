using System;
using System.Linq;
using System.ComponentModel;

namespace LogFileViewer.Models
{
	public class SystemLogEntry : INotifyPropertyChanged
	{
		public enum LogEntryType
		{
			[Description("Day log")]
			DayLogFile,
			[Description("Red alert")]
			RedAlert,
			[Description("Yellow alert")]
			YellowAlert,
			[Description("Blue alert")]
			BlueAlert,
			[Description("Click")]
			Click,
			[Description("Double click")]
			DoubleClick,
			[Description("Access")]
			Access,
			[Description("Keyboard")]
			Keyboard,
			[Description("Display")]
			Display,
			[Description("Function")]
			Function,
			[Description("Event")]
			Event,
			[Description("Note")]
			Note
		}
		/// <summary>
		/// Fixed-position record: index 4 is the type code, 5 the chamber, 6–10 the seconds after
		/// startDate, and 11 onward the text with '_' as spaces. For example, "xxxxa300120Door_open"
		/// gives Access, chamber 3, startDate+120 s and "Door open".
		/// </summary>
		public SystemLogEntry(DateTime startDate, string data)
		{
			// A line of 10 characters or fewer keeps the default type (DayLogFile), chamber 0 and
			// a default LogTime, and keeps the whole line as Text.
			if (data.Length > 10)
			{
				string timeString = data.Substring(6, 5);
				int seconds;

				// Unparsable seconds stamp the entry at startDate itself.
				if (!Int32.TryParse(timeString, out seconds))
					seconds = 0;

				// Adjust time stamp & set up start time.
				LogTime = startDate.AddSeconds(seconds);

				// Determine the status -> type of entry.
				bool includeData = true;

				Chamber = data[5] - 48;	// 48 is the ASCII Value "0"
				// Only 0–16 are kept. ':' gives 10, while 'A' gives 17 and so becomes 0.
				if (Chamber < 0 || Chamber > 16) Chamber = 0;

				switch (data[4])
				{
					// Day log entries get fixed text and ignore the payload.
					case 'D':
						EntryType = LogEntryType.DayLogFile;
						Text = "Day Data Log File";
						includeData = false;
						break;
					case 'r':
						EntryType = LogEntryType.RedAlert;
						break;
					case 'y':
						EntryType = LogEntryType.YellowAlert;
						break;
					case 'b':
					case 'w':		// Old WORD from SW V3.x logs; equals BLUE
						EntryType = LogEntryType.BlueAlert;
						break;
					case 'T':
						EntryType = LogEntryType.Note;
						break;
					case 'd':
						EntryType = LogEntryType.Click;
						break;
					case 'a':
						EntryType = LogEntryType.Access;
						break;
					case 'k':
						EntryType = LogEntryType.Keyboard;
						break;
					case 's':
						EntryType = LogEntryType.Display;
						break;
					case 'f':
						EntryType = LogEntryType.Function;
						break;
					case 'e':
						EntryType = LogEntryType.Event;
						break;
					// Unknown codes are treated as Note, the same as 'T'.
					default:
						EntryType = LogEntryType.Note;
						break;
				}

				// Finally generate entry text.
				if (includeData && data.Length > 11)
					Text = data.Substring(11).Replace('_', ' ');
			}
			else
			{
				DRADANIX.DebugLogging.Log.AddEntry("System Log Entry", "Data too short to contain text - {0}", data);
				Text = data;
			}
		}

		public LogEntryType EntryType { get; private set; }
		public DateTime LogTime { get; private set; }
		public int Chamber { get; private set; }
		public string Text { get; private set; }


		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion
	}
}
