using DRADANIX.Common;
using DRADANIX.ParameterModels.Models;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using Telerik.Windows.Controls.Data.DataFilter;
using Telerik.Windows.Data;

namespace LogFileViewer.Models
{
    public class AdvancedSearchModel : IDisposable, INotifyPropertyChanged
    {
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_access != null)
                {
                    _access.Dispose();
                    _access = null;
                }
            }
        }
        
        #region Properties
        #region Searching
        BooleanParameterModel _Searching;
        public BooleanParameterModel Searching { get { return this._Searching; } private set { this._Searching = value; } }
        #endregion
        #region PerformSearch
        RelayCommand _PerformSearch;
        public RelayCommand PerformSearch { get { return this._PerformSearch; } private set { this._PerformSearch = value; } }
        #endregion
        #endregion
        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<AdvancedSearchRecipeLoadRequestEventArgs> OnRecipeLoadRequest;
        #endregion
        #region Private Methods
        private Expression CreateFilter<ParameterType>(ParameterExpression pe, FilterViewModel model)
        {
            Expression testFilter = null;
            if (model.IsComposite)
            {
                if (model.CompositeFilter.Filters.Count > 0)
                {
                    foreach (var nestedFilter in model.CompositeFilter.Filters)
                    {
                        var e = this.CreateFilter<ParameterType>(pe, nestedFilter);
                        if (e == null) continue;
                        if (testFilter == null) testFilter = e;
                        else
                        {
                            switch (model.CompositeFilter.LogicalOperator)
                            {
                                case FilterCompositionLogicalOperator.And:
                                    testFilter = Expression.And(testFilter, e);
                                    break;
                                case FilterCompositionLogicalOperator.Or:
                                    testFilter = Expression.Or(testFilter, e);
                                    break;
                            }
                        }
                    }
                }
            }
            else
            {
                try
                {
                    var property = typeof(ParameterType).GetProperty(model.SimpleFilter.Member);
                    var me = Expression.Property(pe, property);
                    // A date is built by the date rules in the catch below, where equal means the whole day.
                    if (model.SimpleFilter.Value is DateTime) throw new NotSupportedException();
                    var constant = Expression.Constant(model.SimpleFilter.Value is ProcessLogEntry.LogEntryType ? (int)model.SimpleFilter.Value : model.SimpleFilter.Value);
                    switch (model.SimpleFilter.Operator)
                    {
                        case FilterOperator.IsLessThan:
                            testFilter = Expression.LessThan(me, constant);
                            break;
                        case FilterOperator.IsLessThanOrEqualTo:
                            testFilter = Expression.LessThanOrEqual(me, constant);
                            break;
                        case FilterOperator.IsEqualTo:
                            testFilter = Expression.Equal(me, constant);
                            break;
                        case FilterOperator.IsNotEqualTo:
                            testFilter = Expression.NotEqual(me, constant);
                            break;
                        case FilterOperator.IsGreaterThanOrEqualTo:
                            testFilter = Expression.GreaterThanOrEqual(me, constant);
                            break;
                        case FilterOperator.IsGreaterThan:
                            testFilter = Expression.GreaterThan(me, constant);
                            break;
                        case FilterOperator.StartsWith:
                            testFilter = Expression.Call(me, typeof(string).GetMethod("StartsWith", new Type[] { typeof(string) }), constant);
                            break;
                        case FilterOperator.EndsWith:
                            testFilter = Expression.Call(me, typeof(string).GetMethod("EndsWith", new Type[] { typeof(string) }), constant);
                            break;
                        case FilterOperator.Contains:
                            testFilter = Expression.Call(me, typeof(string).GetMethod("Contains", new Type[] { typeof(string) }), constant);
                            break;
                        case FilterOperator.DoesNotContain:
                            testFilter = Expression.Not(Expression.Call(me, typeof(string).GetMethod("Contains", new Type[] { typeof(string) }), constant));
                            break;
                        case FilterOperator.IsContainedIn:
                            testFilter = Expression.Call(constant, typeof(string).GetMethod("Contains", new Type[] { typeof(string) }), me);
                            break;
                        case FilterOperator.IsNotContainedIn:
                            testFilter = Expression.Not(Expression.Call(constant, typeof(string).GetMethod("Contains", new Type[] { typeof(string) }), me));
                            break;
                        case FilterOperator.IsNull:
                        case FilterOperator.IsEmpty:
                            testFilter = Expression.Call(typeof(string).GetMethod("IsNullOrEmpty"), me);
                            break;
                        case FilterOperator.IsNotNull:
                        case FilterOperator.IsNotEmpty:
                            testFilter = Expression.Not(Expression.Call(typeof(string).GetMethod("IsNullOrEmpty"), me));
                            break;
                    }
                }
                catch
                {
                    var property = typeof(ParameterType).GetProperty(model.SimpleFilter.Member);
                    var me = Expression.Property(pe, property);
                    Expression exp1 = null;
                    
                    if (model.SimpleFilter.Value is DateTime)
                    {
                        DateTime dt = (DateTime)model.SimpleFilter.Value;
                        if (dt.Kind != DateTimeKind.Local && dt.Kind != DateTimeKind.Unspecified) dt = dt.ToLocalTime();
                        else if (dt.Kind == DateTimeKind.Unspecified) dt = DateTime.SpecifyKind(dt, DateTimeKind.Local);
                        var constant = Expression.Constant(dt);
                        
                        if (model.SimpleFilter.Operator == FilterOperator.IsEqualTo)
                        {
                            var midnight = Expression.Constant(new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, DateTimeKind.Local));
                            var endOfDay = Expression.Constant(new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59, DateTimeKind.Local));
                            exp1 = Expression.AndAlso(Expression.GreaterThanOrEqual(me, midnight), Expression.LessThanOrEqual(me, endOfDay));
                        }
                        else
                        {
                            switch (model.SimpleFilter.Operator)
                            {
                                case FilterOperator.IsLessThan:
                                    testFilter = Expression.LessThan(me, constant);
                                    break;
                                case FilterOperator.IsLessThanOrEqualTo:
                                    testFilter = Expression.LessThanOrEqual(me, constant);
                                    break;
                                case FilterOperator.IsNotEqualTo:
                                    testFilter = Expression.NotEqual(me, constant);
                                    break;
                                case FilterOperator.IsGreaterThanOrEqualTo:
                                    testFilter = Expression.GreaterThanOrEqual(me, constant);
                                    break;
                                case FilterOperator.IsGreaterThan:
                                    testFilter = Expression.GreaterThan(me, constant);
                                    break;
                            }
                        }
                        
                        if (model.SimpleFilter.SecondValue is DateTime)
                        {
                            dt = (DateTime)model.SimpleFilter.SecondValue;
                            if (dt.Kind != DateTimeKind.Local && dt.Kind != DateTimeKind.Unspecified) dt = dt.ToLocalTime();
                            else if (dt.Kind == DateTimeKind.Unspecified) dt = DateTime.SpecifyKind(dt, DateTimeKind.Local);
                            var constant2 = Expression.Constant(dt);
                            DateTime endday;
                            switch (model.SimpleFilter.Operator)
                            {
                                case FilterOperator.IsLessThan:
                                    if (exp1 != null) testFilter = Expression.Or(testFilter, exp1);
                                    exp1 = Expression.LessThan(me, constant2);
                                    testFilter = Expression.AndAlso(testFilter, exp1);
                                    break;
                                case FilterOperator.IsLessThanOrEqualTo:
                                    endday = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59, DateTimeKind.Local);
                                    var endconst1 = Expression.Constant(endday);
                                    if (exp1 != null) testFilter = Expression.Or(testFilter, exp1);
                                    exp1 = Expression.LessThanOrEqual(me, endconst1);
                                    testFilter = Expression.AndAlso(testFilter, exp1);
                                    break;
                                case FilterOperator.IsEqualTo:
                                    if (exp1 != null) testFilter = testFilter == null ? exp1 : Expression.Or(testFilter, exp1);
                                    testFilter = exp1 == null ? testFilter : Expression.And(testFilter, exp1);
                                    break;
                                case FilterOperator.IsNotEqualTo:
                                    endday = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59, DateTimeKind.Local);
                                    var endconst2 = Expression.Constant(endday);
                                    if (exp1 != null) testFilter = Expression.Or(testFilter, exp1);
                                    exp1 = Expression.GreaterThanOrEqual(me, endconst2);
                                    testFilter = Expression.AndAlso(testFilter, exp1);
                                    break;
                                case FilterOperator.IsGreaterThanOrEqualTo:
                                    endday = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59, DateTimeKind.Local);
                                    var constend = Expression.Constant(endday);
                                    if (exp1 != null) testFilter = Expression.Or(testFilter, exp1);
                                    exp1 = Expression.GreaterThanOrEqual(me, constend);
                                    testFilter = Expression.AndAlso(testFilter, exp1);
                                    break;
                                case FilterOperator.IsGreaterThan:
                                    if (exp1 != null) testFilter = Expression.Or(testFilter, exp1);
                                    exp1 = Expression.GreaterThan(me, constant2);
                                    testFilter = Expression.AndAlso(testFilter, exp1);
                                    break;
                            }
                        }
                        else
                        {
                            if (exp1 != null) testFilter = testFilter == null ? exp1 : Expression.Or(testFilter, exp1);
                        }
                    }
                    // Only a date has rules of its own; any other filter that cannot be built fails the search.
                    else throw;
                }
            }
            return testFilter;
        }

        private void PerformSearchInThread(object o)
        {
            try
            {
                var list = o as object[];
                var recipeModel = list[0] as FilterViewModel;
                var stepModel = list[1] as FilterViewModel;

                if (recipeModel == null || stepModel == null) return;

                ParameterExpression pRecipe, pStep;
            
                pRecipe = Expression.Parameter(typeof(ProcessLogRecipe), "Recipe");
                pStep = Expression.Parameter(typeof(ProcessLogStep), "Step");

                var system = _access.Systems.Where(y => y.Directory == _directory).FirstOrDefault();
                // A folder the indexer has not yet written has nothing to search.
                if (system == null) return;

                var reps = _access.Recipes.Where(x => x.SystemID == system.Key
                    && x.Chamber == _chamber
                    ).AsQueryable();

                var filter = CreateFilter<ProcessLogRecipe>(pRecipe, recipeModel);
                if (filter != null)
                {
                    MethodCallExpression whereRecipes = Expression.Call(typeof(Queryable), "Where", new Type[] { reps.ElementType },
                        reps.Expression, Expression.Lambda<Func<ProcessLogRecipe, bool>>(filter, pRecipe));

                    reps = reps.Provider.CreateQuery<ProcessLogRecipe>(whereRecipes);
                }

                var stepsq = from x in _access.Steps
                             join y in reps on x.Parent equals y.Key
                             select x;

                filter = CreateFilter<ProcessLogStep>(pStep, stepModel);
                if (filter != null)
                {
                    MethodCallExpression whereSteps = Expression.Call(typeof(Queryable), "Where", new Type[] { typeof(ProcessLogStep) },
                        stepsq.Expression, Expression.Lambda<Func<ProcessLogStep, bool>>(filter, pStep));

                    stepsq = stepsq.Provider.CreateQuery<ProcessLogStep>(whereSteps);
                }

                var recipes = stepsq.Select(x => x.Parent).Distinct().ToList();
                if (OnRecipeLoadRequest != null) OnRecipeLoadRequest(this, new AdvancedSearchRecipeLoadRequestEventArgs(recipes));
            }
            catch (Exception ex)
            {
                Microsoft.ApplicationBlocks.ExceptionManagement.ExceptionManager.Publish(ex);
                System.Windows.MessageBox.Show(LogFileViewer.Properties.Resources.LoadOperationFailedMessage,
                                               LogFileViewer.Properties.Resources.LoadOperationFailedTitle);
            }
            finally
            {
                Searching.Value = false;
            }
        }

        private void PerformSearchCmd(object o)
        {
            Searching.Value = true;
            ThreadPool.QueueUserWorkItem(new WaitCallback((n) => PerformSearchInThread(o)));            
        }

        private bool CanPerformSearchCmd(object o)
        {
            return o != null && !Searching.Value;
        }
        #endregion
        #region Public Methods
        public AdvancedSearchModel(string directory, int chamber)
        {
            Searching = new BooleanParameterModel(false, false);

            _directory = directory;
            _chamber = chamber;
            _access = new ProcessLogIndexerDatabaseAccess();

            #if DEBUG
            if (Debugger.IsAttached) _access.Database.Log = s => Debug.WriteLine(s);
            #endif

            PerformSearch = new RelayCommand("Perform Search", PerformSearchCmd, CanPerformSearchCmd);
        }
        #endregion
        #region IDisposable Members
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region Fields
        string _directory;
        int _chamber;
        ProcessLogIndexerDatabaseAccess _access;
        #endregion
    }
}
