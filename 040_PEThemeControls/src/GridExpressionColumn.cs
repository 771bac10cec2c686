/*
 * A read-only column that shows the result of a formula over the row: Expression is a lambda of
 * one parameter (the row) compiled once when it is set; rows of another type, or a formula that
 * fails on a row, show an empty cell.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows.Data;

namespace PETheme.Controls
{
    public class GridExpressionColumn : GridColumn
    {
        private Expression _expression;
        private Delegate _compiled;
        private Type _rowType;

        public GridExpressionColumn()
        {
            IsReadOnly = true;
        }

        /// <summary>Формулата над реда (LambdaExpression с един параметър - реда).</summary>
        public Expression Expression
        {
            get { return _expression; }
            set
            {
                _expression = value;
                LambdaExpression lambda = value as LambdaExpression;
                _compiled = lambda != null && lambda.Parameters.Count == 1 ? lambda.Compile() : null;
                _rowType = _compiled != null ? lambda.Parameters[0].Type : null;
                // The binding has no path, so each cell receives its whole row; a new binding
                // makes the open cells evaluate the new formula.
                DataMemberBinding = new Binding { Mode = BindingMode.OneWay, Converter = new RowEvaluator(this) };
            }
        }

        private object Evaluate(object row)
        {
            if (_compiled == null || row == null || !_rowType.IsInstanceOfType(row))
                return null;
            try
            {
                return _compiled.DynamicInvoke(row);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private class RowEvaluator : IValueConverter
        {
            private readonly GridExpressionColumn _column;

            public RowEvaluator(GridExpressionColumn column)
            {
                _column = column;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // A text target (the cell's TextBlock) needs a string: a converter's result gets no
                // default conversion.
                object result = _column.Evaluate(value);
                return targetType == typeof(string) && result != null ? System.Convert.ToString(result, culture) : result;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
    }
}
