/*
 * Turns one packed request into per-graph plot settings: the constructor stores a parameter name,
 * a bit code and three comma-separated lists, and Selections decodes them lazily when enumerated.
 * Each of four graphs owns two bits of the code and one item in each list, at the same index.
 */
using System.Collections.Generic;

namespace LogFileViewer.Models
{
    public class PlotRequest
    {
        public string Parameter { get; private set; }
        private readonly int Code;
        private readonly string _mode;
        private readonly string _tol;
        private readonly string _derivativeWindow;

        /// <summary>
        /// Splits the list and parses the item at position graph as T, ignoring case; an unknown
        /// name or a missing item throws.
        /// </summary>
        private T GetEnumValue<T>(string values, int graph)
        {
            string[] v = values.Split(',');
            return (T) System.Enum.Parse(typeof (T), v[graph], true);
        }

        /// <summary>
        /// A non-numeric item gives 0 rather than failing.
        /// </summary>
        private int GetValue(string values, int graph)
        {
            string[] v = values.Split(',');
            int res;
            if (int.TryParse(v[graph], out res))
                return res;
            else
                return 0;
            
        }
        /// <summary>
        /// Graph i reads bits 2i and 2i+1: 0 skips it, 1 yields Axis false, 3 yields Axis true, and
        /// only these two yield. For example, Code 0x0D (1101) gives graph 1 without axis and graph
        /// 2 with axis.
        /// </summary>
        public IEnumerable<GraphSelection> Selections()
        {
            for (int i = 0; i < 4; i++)
            {
                switch ((0x3 & Code >> i*2))
                {
                    case 0x0: continue;
                    // Graph numbers are 1-based, while list items are read at the 0-based index i.
                    case 0x1:  yield return new GraphSelection(i + 1, false, GetEnumValue<GraphModeEnum>(_mode, i), GetEnumValue<GraphToleranceEnum>(_tol, i), GetValue(_derivativeWindow, i)); 
                        break;
                    case 0x3:  yield return new GraphSelection(i + 1, true, GetEnumValue<GraphModeEnum>(_mode, i), GetEnumValue<GraphToleranceEnum>(_tol, i), GetValue(_derivativeWindow, i)); 
                        break;
                }
            }
        }

        public PlotRequest(string parameter, int code, string mode, string tol, string derivativeWindow)
        {
            Parameter = parameter;
            Code = code;
            _mode = mode;
            _tol = tol;
            _derivativeWindow = derivativeWindow;
        }

        public class GraphSelection
        {

            public int Graph { get; private set; }
            public bool Axis { get; private set; }
            public GraphModeEnum Mode { get; private set; }
            public GraphToleranceEnum TolMode { get; private set; }
            public int DerivativeWindow { get; private set; }
            public GraphSelection(int graph, bool axis, GraphModeEnum mode, GraphToleranceEnum tolMode, int derivativeWindow)
            {
                Graph = graph;
                Axis = axis;
                Mode = mode;
                TolMode = tolMode;
                DerivativeWindow = derivativeWindow;
            }
        }
    }
}
