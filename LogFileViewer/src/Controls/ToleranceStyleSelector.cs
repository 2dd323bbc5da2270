/*
 * Picks a style for each grid cell of a process row by comparing the row's value in the cell's
 * column with the previous setpoint at the same index. It returns the over- or under-tolerance
 * style when the difference leaves the parameter's band. Otherwise it returns the selected style
 * for a selected parameter, or null. The four styles are assigned from outside, and any exception
 * is published and gives null.
 */
using LogFileViewer.Models;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

using Telerik.Windows.Controls.GridView;

using DRADANIX.DebugLogging;

using DRADANIX.ParameterModels;
using DRADANIX.ParameterModels.Models;

namespace LogFileViewer.Controls
{
    public class ToleranceStyleSelector : StyleSelector
    {
        #region Public Properties

        public Style NormalStyle { get; set; }

        public Style SelectedStyle { get; set; }

        public Style UnderToleranceStyle { get; set; }

        public Style OverToleranceStyle { get; set; }

        #endregion

        #region Public Methods

        public override Style SelectStyle(object item, DependencyObject container)
        {
            try
            {
                GridViewCellBase cellBase = container as GridViewCellBase;
                ProcessRow processRow = item as ProcessRow;
                if (cellBase != null && processRow != null)
                {
                    ExtGridViewDataColumn dataColumn = cellBase.Column as ExtGridViewDataColumn;
                    if (dataColumn != null)
                    {
                        ProcessView processView = dataColumn.Tag as ProcessView;
                        ProcessParameter parameter = processView.GetParameter(dataColumn);
                        if (parameter != null)
                        {
                            //Determine Tolerance
                            if (processRow.PreviousSetpoints != null)
                            {
                                if (parameter.Tolerance.Display.Value)
                                {
                                    double previousSetpointValue = 0;
                                    double currentSetpointValue = 0;
                                    // Both value lists must reach the column's index, and both
                                    // entries must parse as invariant-culture numbers. If not, the
                                    // tolerance test is skipped and only the selection check runs.
                                    if (processRow.PreviousSetpoints.Values.Count > dataColumn.DataIndex &&
                                          processRow.Values.Count > dataColumn.DataIndex &&
                                          double.TryParse(processRow.PreviousSetpoints.Values[dataColumn.DataIndex].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out previousSetpointValue) &&
                                          double.TryParse(processRow.Values[dataColumn.DataIndex].ToString(), NumberStyles.Any, CultureInfo.InvariantCulture, out currentSetpointValue))
                                    {
                                        // Offset is previous minus current, so a current value
                                        // above the previous one gives a negative offset. For
                                        // example, previous 10, current 13 and upper band 2 give
                                        // an offset of -3, which is below -2, so the cell is over
                                        // tolerance.
                                        double offset = previousSetpointValue - currentSetpointValue;

                                        if (offset < -parameter.Tolerance.UpperBand.Value)
                                        {
                                            return this.OverToleranceStyle;
                                        }
                                        else if (offset > parameter.Tolerance.LowerBand.Value)
                                        {
                                            // Reached when the value fell further than the lower
                                            // band. For example, previous 10, current 7 and lower
                                            // band 2 give an offset of 3, which is above 2.
                                            return this.UnderToleranceStyle;
                                        }
                                    }
                                }
                            }

                            // The selection check runs only after the tolerance test, so a
                            // tolerance style takes precedence over the selected style.
                            if (parameter.Selected.Value > 0)
                            {
                                return this.SelectedStyle;
                            }
                            return null;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                ExceptionManager.Publish(err);
            }
            // Reached when the container is not a grid cell, the item is not a ProcessRow or the
            // column is not an ExtGridViewDataColumn, or after an exception. Returning null
            // chooses no style.
            return null;
        }

        #endregion
    }
}
