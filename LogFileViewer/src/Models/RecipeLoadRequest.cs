using System;

namespace LogFileViewer.Models
{
    /// <summary>
    /// Asks for the step of a recipe that started at StartTime on a chamber to be displayed.
    /// </summary>
    public class RecipeLoadRequest : EventArgs
    {
        public DateTime StartTime { get; private set; }
        public int Chamber { get; private set; }
        public string Recipe { get; private set; }
        public string Step { get; private set; }

        public RecipeLoadRequest(DateTime startTime, int chamber, string recipe, string step)
        {
            StartTime = startTime;
            Chamber = chamber;
            Recipe = recipe;
            Step = step;
        }
    }
}
