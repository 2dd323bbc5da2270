/*
 * Holds a tolerance band as upper and lower limits, both starting at 0, and a display flag, each
 * kept in a parameter model. Any change to those three sets Changed to true, and Apply clears it,
 * so callers can tell whether the band changed since it was last applied.
 */
using System;
using System.Windows.Media;
using DRADANIX.ParameterModels.Models;

namespace LogFileViewer.Models
{
    public class ToleranceBand
    {
        #region Constructors

        public ToleranceBand()
        {
            UpperBand = new FloatParameterModel(0f, false);
            UpperBand.ValueChanged += ValueChanged;

            LowerBand = new FloatParameterModel(0f, false);
            LowerBand.ValueChanged += ValueChanged;

            Display = new BooleanParameterModel(false, false);
            Display.ValueChanged += ValueChanged;

            // Changed is not hooked to ValueChanged, so setting or clearing it does not trigger
            // that handler again.
            Changed = new BooleanParameterModel();
        }

        #endregion

        #region Getters / Setters

        public BooleanParameterModel Display { get; private set; }

        public FloatParameterModel UpperBand { get; private set; }
        public FloatParameterModel LowerBand { get; private set; }

        public Color Colour { get; private set; }

        public BooleanParameterModel Changed { get; private set; }

        #endregion

        private void ValueChanged(object sender, EventArgs e)
        {
            Changed.Value = true;
        }

        public void Apply()
        {
            Changed.Value = false;
        }
    }
}
