/*
 * Element tree for a script's result page. Leaf elements carry text, lists, key–value pairs,
 * metrics, tables, charts, SVG images, messages, errors and input widgets. Containers such as the
 * root, sections, tabs and column groups hold their children in add order. Each element carries a
 * Line number, and content is added through Add so that containers can place it.
 */
namespace SysaRio
{
    using System.Collections.Generic;

    public abstract class UiElement { public int Line { get; set; } }

    public abstract class UiContainer : UiElement
    {
        protected UiContainer() { Children = new List<UiElement>(); }
        public List<UiElement> Children { get; private set; }
        /// <summary>
        /// Virtual so that a container can decide where an element goes; UiColumns spreads elements
        /// across its columns.
        /// </summary>
        public virtual void Add(UiElement element) { Children.Add(element); }
    }

    public sealed class UiRoot : UiContainer { }
    public sealed class UiText : UiElement { public UiTextKind Kind { get; set; } public string Text { get; set; } }
    public sealed class UiBulletList : UiElement { public UiBulletList() { Items = new List<string>(); } public List<string> Items { get; private set; } }
    public sealed class UiKeyValues : UiElement { public UiKeyValues() { Keys = new List<string>(); Values = new List<string>(); } public List<string> Keys { get; private set; } public List<string> Values { get; private set; } }
    /// <summary>
    /// The nullable Number stays unset when only ValueText is given.
    /// </summary>
    public sealed class UiMetric : UiElement { public string Label { get; set; } public string ValueText { get; set; } public string Unit { get; set; } public double? Number { get; set; } }

    public sealed class UiTable : UiElement
    {
        public UiTable()
        {
            Columns = new List<string>();
            Rows = new List<object[]>();
            Sources = new List<object>();
        }
        public List<string> Columns { get; private set; }
        public List<object[]> Rows { get; private set; }
        public List<object> Sources { get; private set; }
        public string SourceTable { get; set; }
    }

    public sealed class UiSvg : UiElement { public SvgImage Image { get; set; } }
    public sealed class UiChart : UiElement { public UiChart() { Labels = new List<string>(); Values = new List<double>(); } public ChartKind Kind { get; set; } public string AxisTitle { get; set; } public string ValueTitle { get; set; } public List<string> Labels { get; private set; } public List<double> Values { get; private set; } }
    public sealed class UiMessage : UiElement { public MessageKind Kind { get; set; } public string Text { get; set; } }
    public sealed class UiDivider : UiElement { }

    /// <summary>
    /// Count must be positive, because Add takes an index modulo Count.
    /// </summary>
    public sealed class UiColumns : UiContainer
    {
        public UiColumns(int count)
        {
            Count = count;
            Columns = new List<List<UiElement>>();
            for (int i = 0; i < count; i++) Columns.Add(new List<UiElement>());
        }
        public int Count { get; private set; }
        public List<List<UiElement>> Columns { get; private set; }
        public override void Add(UiElement element)
        {
            // The index is read before Children grows, so elements go round-robin. With 3 columns,
            // the 1st, 4th and 7th elements all land in the first column. Children still lists
            // every element in add order.
            Columns[Children.Count % Count].Add(element);
            Children.Add(element);
        }
    }

    public sealed class UiSection : UiContainer { public string Title { get; set; } public bool IsOpen { get; set; } }
    public sealed class UiTab : UiContainer { public string Title { get; set; } }
    public sealed class UiTabs : UiContainer { }

    public sealed class UiWidget : UiElement
    {
        public UiWidget() { OptionTexts = new List<string>(); OptionValues = new List<object>(); FileTypes = new List<string>(); }
        public WidgetKind Kind { get; set; }
        public string Key { get; set; }
        public string Label { get; set; }
        public object Value { get; set; }
        public List<string> OptionTexts { get; private set; }
        public List<object> OptionValues { get; private set; }
        public int SelectedIndex { get; set; }
        /// <summary>
        /// Nullable so that an unset bound or step is distinct from 0.
        /// </summary>
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public double? Step { get; set; }
        public List<string> FileTypes { get; private set; }
        public bool Multiple { get; set; }
    }

    public sealed class UiError : UiElement { public string Message { get; set; } }

    public enum ChartKind { Bars, Line, Pie }
}
