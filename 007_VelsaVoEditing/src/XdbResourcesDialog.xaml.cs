/*
 * Lists resources of one kind that the analyses use but the catalogue lacks, and inserts the
 * ticked ones into the catalogue. Load takes the pending changes from
 * XdbCatalogSyncService.Preview and keeps only inserts of this dialog's kind. It pairs each insert
 * with usage data from XdbResourceService.GetResources, matched by full name. Each
 * XdbMissingResourceRow wraps its change, so ticking a row in the grid writes straight into that
 * change. AddButton_Click hands the changes to XdbCatalogSyncService.Apply, rebuilds the list when
 * something was added, and adds the count to AddedCount for the caller.
 */
using VelsaVo;
using VelsaVo.Editing;
using PETheme.Controls;
using PECommon.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text;
using System.Windows;

namespace VelsaVoEditing
{
    /// <summary>
    /// Ред за прегледа <see cref="XdbResourcesDialog.xaml"/>
    /// </summary>
    public class XdbMissingResourceRow
    {
        /// <summary>
        /// The same change object is later passed to Apply, so the tick set through IsSelected
        /// reaches Apply without any copying back.
        /// </summary>
        private readonly XdbCatalogChange _change;

        /// <summary>
        /// Създава реда
        /// </summary>
        public XdbMissingResourceRow(XdbCatalogChange change, XdbResourceUsage usage)
        {
            _change = change;
            // With no matching usage, the row shows a count of 0 and empty price text.
            UsageCount = usage != null ? usage.UsageCount : 0;
            StringBuilder usedPrices = new StringBuilder();
            if (usage != null)
            {
                // Prices are joined with "; " in the current culture's N2 format, so 12.5 and 3
                // show as "12.50; 3.00" under an English culture and "12,50; 3,00" under a
                // Bulgarian one.
                foreach (double price in usage.UsedPrices)
                {
                    if (usedPrices.Length > 0)
                    {
                        usedPrices.Append("; ");
                    }
                    usedPrices.Append(price.ToString("N2", CultureInfo.CurrentCulture));
                }
            }
            UsedPricesText = usedPrices.ToString();
        }

        /// <summary>
        /// Промяната, която ще се въведе при Apply (отметката е тази на <see cref="XdbCatalogChange.IsSelected"/>)
        /// </summary>
        public XdbCatalogChange Change
        {
            get { return _change; }
        }

        /// <summary>
        /// Дали ресурсът ще се въведе в каталога
        /// </summary>
        public bool IsSelected
        {
            get { return _change.IsSelected; }
            set { _change.IsSelected = value; }
        }

        /// <summary>
        /// Кодът на ресурса
        /// </summary>
        public string Code
        {
            get { return _change.Code; }
        }

        /// <summary>
        /// Описанието на ресурса
        /// </summary>
        public string FullName
        {
            get { return _change.FullName; }
        }

        /// <summary>
        /// Мерната единица
        /// </summary>
        public string Unit
        {
            get { return _change.Unit; }
        }

        /// <summary>
        /// Цената, с която ще се въведе в каталога (цената от анализите - при няколко цени първата)
        /// </summary>
        public double NewPrice
        {
            get { return _change.NewPrice; }
        }

        /// <summary>
        /// В колко реда (цени) от БДКСС се ползва
        /// </summary>
        public int UsageCount { get; private set; }

        /// <summary>
        /// Цените, с които е ползван ресурсът (изброени накратко)
        /// </summary>
        public string UsedPricesText { get; private set; }
    }

    /// <summary>
    /// Изпълнява <see cref="XdbResourcesDialog.xaml"/>, със списъка ресурси от анализите (от даден вид),
    /// които липсват в каталога - може да се прегледат и отметнатите се въвеждат в каталога.
    /// Коефициентите и нормите в анализите не се пипат (<see cref="XdbCatalogSyncService"/>)
    /// </summary>
    public partial class XdbResourcesDialog : DialogWindow
    {
        private readonly XdbEditorDocument _document;
        private readonly XdbResourceKind _kind;
        /// <summary>
        /// The grid is bound to this one collection once, and Load clears and refills it in place,
        /// so the grid updates without rebinding.
        /// </summary>
        private readonly ObservableCollection<XdbMissingResourceRow> _rows = new ObservableCollection<XdbMissingResourceRow>();

        /// <summary>
        /// Колко ресурса са въведени в каталога, докато диалогът е бил отворен
        /// </summary>
        public int AddedCount { get; private set; }

        /// <summary>
        /// Създава диалога
        /// </summary>
        /// <param name="document">Документът, от който са ресурсите и в чийто каталог се въвеждат</param>
        /// <param name="kind">Родът ресурси (<see cref="XdbResourceKind"/>)</param>
        public XdbResourcesDialog(XdbEditorDocument document, XdbResourceKind kind)
        {
            InitializeComponent();
            _document = document;
            _kind = kind;
            Header = string.Format("Липсващи в каталога „{0}“", XdbEditorNames.CatalogName(kind));
            Load();
            MissingTable.ItemsSource = _rows;
        }

        /// <summary>
        /// Препостроява списъка от текущото състояние на документа
        /// (<see cref="XdbCatalogSyncService.Preview"/>)
        /// </summary>
        private void Load()
        {
            _rows.Clear();
            // Only the first usage for each full name is kept; later ones with the same name are
            // skipped, which also prevents Add from throwing on a duplicate key.
            Dictionary<string, XdbResourceUsage> usagesByName = new Dictionary<string, XdbResourceUsage>();
            foreach (XdbResourceUsage usage in XdbResourceService.GetResources(_document, _kind))
            {
                if (!usagesByName.ContainsKey(usage.FullName))
                {
                    usagesByName.Add(usage.FullName, usage);
                }
            }
            foreach (XdbCatalogChange change in XdbCatalogSyncService.Preview(_document, false))
            {
                // Preview returns changes for every kind and change type; only inserts of this
                // dialog's kind count as missing.
                if (change.Kind != _kind || change.ChangeKind != XdbCatalogChangeKind.AddMissing) continue;
                XdbResourceUsage usage;
                // When no usage has the change's full name, usage is left null and the row treats
                // it as unused.
                usagesByName.TryGetValue(change.FullName, out usage);
                _rows.Add(new XdbMissingResourceRow(change, usage));
            }

            SummaryText.Text = _rows.Count == 0
                ? string.Format("Всички ресурси от анализите са въведени в каталога „{0}“.", XdbEditorNames.CatalogName(_kind))
                : string.Format(
                    "Ресурси от анализите, които липсват в каталога „{0}“: {1}. Отметнатите се въвеждат с цената им от анализите (при няколко цени - първата); коефициентите и нормите в анализите не се пипат. Връща се с undo.",
                    XdbEditorNames.CatalogName(_kind),
                    _rows.Count);
            // With nothing missing, the add button is disabled.
            AddButton.IsEnabled = _rows.Count > 0;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            // Every row's change is passed, ticked or not; whether a row is ticked is carried
            // inside each change's IsSelected.
            List<XdbCatalogChange> changes = new List<XdbCatalogChange>();
            foreach (XdbMissingResourceRow row in _rows)
            {
                changes.Add(row.Change);
            }

            int added = XdbCatalogSyncService.Apply(_document, changes);
            // The count adds up across several applies while the dialog stays open: 3 and then 2
            // give 5.
            AddedCount += added;
            // When nothing is added, the list is not rebuilt, so the rows and their ticks stay as
            // they were.
            if (added == 0)
            {
                DialogService.Alert("Няма отметнати ресурси за въвеждане.", Header.ToString(), 400);
                return;
            }

            // The list is rebuilt before the message, so resources that are now in the catalogue
            // drop out, and the summary and add button reflect what is still missing.
            Load();
            DialogService.Alert(
                string.Format("Въведени в каталога „{0}“: {1}.", XdbEditorNames.CatalogName(_kind), added),
                Header.ToString(),
                400);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
