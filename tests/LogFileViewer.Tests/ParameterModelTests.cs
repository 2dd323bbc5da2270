/*
 * Checks the DRADANIX.ParameterModels models and an enum view model: parsing text into typed
 * values, turning them back into text, clamping to a range, and which change notifications fire.
 * Speed has one member with a Description and one without, so label lookup is tested both ways.
 * TryParse runs for each model type through IParameterModel while ValueChanged is counted, showing
 * that a failed parse leaves the default value and raises nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DRADANIX.ParameterModels.Models;
using DRADANIX.ParameterModels.ViewModels;
using Xunit;

namespace LogFileViewer.Tests
{
    public class ParameterModelTests
    {
        public enum Speed
        {
            [Description("Fast mode")]
            Fast,
            Slow
        }

        [Theory]
        [InlineData("1.5;-2;3", true, "1.5;-2;3")]
        [InlineData("7", true, "7;0;0")]
        [InlineData("1;x;3", false, "1;0;3")]
        [InlineData("1;2;3;4", true, "1;2;3")]
        public void ArrayParameterModel_ParsesEachFieldIntoItsElement(string input, bool parsed, string text)
        {
            int made = 0;
            // The constructor calls the callback once per element, three times here. Fields are
            // split on semicolons: a short input leaves the remaining elements at 0, extra fields
            // are ignored, and one bad field makes TryParse return false while the other fields
            // are still set.
            var array = new ArrayParameterModel<FloatParameterModel>(3, p => made++);

            Assert.Equal(3, made);
            Assert.Equal(parsed, array.TryParse(input));
            Assert.Equal(text, array.ToString());
        }

        [Theory]
        [InlineData("Fast", Speed.Fast)]
        [InlineData("Fast mode", Speed.Fast)]
        [InlineData("nothing", Speed.Slow)]
        public void EnumParameterViewModel_SelectsByMemberNameOrLabel(string text, Speed expected)
        {
            var model = new EnumParameterModel<Speed>(Speed.Slow);
            var viewModel = new EnumParameterViewModel<Speed>("Speed", "", model);
            var notices = new List<string>();
            viewModel.PropertyChanged += (s, e) => notices.Add(e.PropertyName);

            // SelectedValue accepts the member name or its Description, and unknown text leaves
            // the model at Slow. Reading it back gives the hint text, and PropertyChanged fires
            // only when the value actually changes.
            viewModel.SelectedValue = text;

            Assert.Equal(expected, model.Value);
            Assert.Equal(EnumHelper.GetHint(expected), viewModel.SelectedValue);
            Assert.Equal(new[] { "Fast mode", "Slow" }, viewModel.AvailableValues);
            Assert.Equal(expected != Speed.Slow, viewModel.Changed);
            Assert.Equal(expected != Speed.Slow ? new[] { "SelectedValue" } : new string[0], notices);
        }

        [Theory]
        [InlineData("int", "42", true, "42")]
        [InlineData("int", "4x", false, "0")]
        [InlineData("float", "1.5", true, "1.5")]
        [InlineData("float", "1,5", false, "0")]
        [InlineData("bool", "TRUE", true, "True")]
        [InlineData("bool", "yes", false, "False")]
        [InlineData("date", "2020-03-04 05:06:07", true, "03/04/2020 05:06:07")]
        [InlineData("date", "2020-13-40", false, "01/01/0001 00:00:00")]
        [InlineData("enum", "friday", true, "Friday")]
        [InlineData("enum", "Someday", false, "Sunday")]
        [InlineData("string", "any text", true, "any text")]
        [InlineData("object", "x", false, "")]
        public void TryParse_SetsTheValueOnlyWhenTheTextParses(string type, string input, bool parsed, string text)
        {
            IParameterModel model;
            switch (type)
            {
                case "int": model = new IntParameterModel(); break;
                case "float": model = new FloatParameterModel(); break;
                case "bool": model = new BooleanParameterModel(); break;
                case "date": model = new DateTimeParameterModel(); break;
                case "enum": model = new EnumParameterModel<DayOfWeek>(); break;
                case "string": model = new StringParameterModel(); break;
                default: model = new ObjectParameterModel(null); break;
            }
            int changes = 0;
            model.ValueChanged += (s, e) => changes++;

            // 4x, 1,5, yes, an impossible date and an unknown day all fail, while TRUE and friday
            // parse regardless of case; the object model rejects x.
            Assert.Equal(parsed, model.TryParse(input));
            Assert.Equal(text, model.ToString());
            Assert.Equal(parsed ? 1 : 0, changes);
        }

        [Theory]
        [InlineData(-5, 0, true)]
        [InlineData(150, 100, false)]
        [InlineData(42, 42, true)]
        public void IntParameterModel_ClampsToMinMaxAndSignalsOnlyChanges(int set, int expected, bool changed)
        {
            // Min and Max are set after the starting value of 100. Out-of-range values clamp to
            // the nearest bound, and events fire only when the clamped value differs, ValueChanged
            // before PropertyChanged: -5 becomes 0, while 150 clamps to the current 100 and raises
            // nothing.
            var model = new IntParameterModel(100) { Min = 0, Max = 100 };
            var events = new List<string>();
            model.ValueChanged += (s, e) => events.Add("ValueChanged");
            model.PropertyChanged += (s, e) => events.Add(e.PropertyName);

            model.Value = set;

            Assert.Equal(expected, model.Value);
            Assert.Equal(changed ? new[] { "ValueChanged", "Value" } : new string[0], events);
        }
    }
}
