// Stands in for Infragistics' WPF controls: filter conditions, in their newer home (Infragistics,
// used by the combo editors' ItemFilters) and their older one (Infragistics.Windows.Controls, used by
// the data presenter's RecordFilters).
using System.Collections.ObjectModel;

namespace Infragistics
{
    /// <summary>
    /// Holds filter conditions as data, and only the conditions of the older namespace are
    /// evaluated. They compare value and operand as strings, with null read as empty, and Contains
    /// ignores case. A group matches when it is empty, on its first match with Or, or only when all
    /// its conditions match with And.
    /// </summary>
    public enum ComparisonOperator { Equals, NotEquals, Contains, IsNotNull }

    public enum LogicalOperator { And, Or }

    public interface IFilterCondition { }

    /// <summary>A condition of a combo editor's item filter.</summary>
    public class ComparisonCondition : IFilterCondition
    {
        public ComparisonOperator Operator { get; set; }
    }
}

namespace Infragistics.Windows.Controls
{
    public enum ComparisonOperator { Equals, NotEquals, Contains }

    public enum LogicalOperator { And, Or }

    public interface ICondition
    {
    }

    public class ComparisonCondition : ICondition
    {
        public ComparisonCondition(ComparisonOperator comparisonOperator, object value)
        {
            Operator = comparisonOperator;
            Value = value;
        }

        public ComparisonOperator Operator { get; set; }
        public object Value { get; set; }

        internal bool IsMatch(object value)
        {
            string a = value == null ? "" : value.ToString();
            string b = Value == null ? "" : Value.ToString();
            switch (Operator)
            {
                case ComparisonOperator.NotEquals: return a != b;
                case ComparisonOperator.Contains: return a.IndexOf(b, System.StringComparison.OrdinalIgnoreCase) >= 0;
                default: return a == b;
            }
        }
    }

    /// <summary>Conditions joined by And / Or.</summary>
    public class ConditionGroup : ObservableCollection<ICondition>, ICondition
    {
        public LogicalOperator LogicalOperator { get; set; }

        internal bool IsMatch(object value)
        {
            if (Count == 0) return true;
            foreach (ICondition c in this)
            {
                bool m = c is ComparisonCondition cc ? cc.IsMatch(value) : c is ConditionGroup g ? g.IsMatch(value) : true;
                if (LogicalOperator == LogicalOperator.Or && m) return true;
                if (LogicalOperator == LogicalOperator.And && !m) return false;
            }
            return LogicalOperator == LogicalOperator.And;
        }
    }
}
