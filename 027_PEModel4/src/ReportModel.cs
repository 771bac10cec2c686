/*
 * Builds a resource summary for an EstimatingModel by walking its top-level rows and recursing
 * through CloneModel sections. Every RowModel's analysis resources are merged into one list of
 * ResourceReportModel entries, with summed quantities and use counts, and the public grouped
 * properties filter that list by ResourceType. The same recursive walk serves two more jobs:
 * overwriting matching resources in place with another resource's identity fields, and setting or
 * clearing the Flag of rows that contain a chosen resource. The constructor builds the report at
 * once, and UpdateReport rebuilds it from scratch, so the list matches the estimate only as of the
 * last rebuild.
 */
using PECore;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PEModel4
{
    /// <summary>
    /// Holds a reference to the estimate, not a copy: resource replacement and flagging change the
    /// EstimatingModel's own rows, while the resource list belongs to this class.
    /// </summary>
    public class ReportModel : ModelBase
    {
        /// <summary>
        /// Список ресурсов
        /// </summary>
        private ObservableCollection<ResourceReportModel> resources;

        /// <summary>
        /// Смета
        /// </summary>
        private EstimatingModel model { get; set; }

        /// <summary>
        /// Список ресурсов
        /// </summary>
        private ObservableCollection<ResourceReportModel> Resources
        {
            // Private, so outside code reaches the entries only through the four filtered views
            // below.
            get
            {
                return this.resources;
            }
            set
            {
                this.SetProperty(ref this.resources, value);
            }
        }

        /// <summary>
        /// Список ресурсов - трудовые
        /// </summary>
        public IEnumerable<ResourceReportModel> WorkResources
        {
            get
            {
                // Returns null rather than an empty sequence when nothing was collected, so
                // callers must handle null; Where is lazy, so each enumeration re-reads the
                // current list.
                if (this.Resources == null) {return null; }
                if (this.Resources.Count == 0) { return null; }
                return this.Resources.Where(x => x.ResourceType == ResourceType.Work);
            }
        }

        /// <summary>
        /// Список ресурсов - материалы
        /// </summary>
        public IEnumerable<ResourceReportModel> MaterialResources
        {
            get
            {
                // Same null-on-empty rule and lazy filtering as WorkResources.
                if (this.Resources == null) {return null; }
                if (this.Resources.Count == 0) { return null; }
                return this.Resources.Where(x => x.ResourceType == ResourceType.Material);
            }
        }

        /// <summary>
        /// Список ресурсов - механизация
        /// </summary>
        public IEnumerable<ResourceReportModel> MechanizationResources
        {
            get
            {
                // Same null-on-empty rule and lazy filtering as WorkResources.
                if (this.Resources == null) { return null; }
                if (this.Resources.Count == 0) { return null; }
                return this.Resources.Where(x => x.ResourceType == ResourceType.Mechanization);
            }
        }

        /// <summary>
        /// Список ресурсов - остальные
        /// </summary>
        public IEnumerable<ResourceReportModel> OtherResources
        {
            get
            {
                // Same null-on-empty rule and lazy filtering as WorkResources.
                if (this.Resources == null) { return null; }
                if (this.Resources.Count == 0) { return null; }
                return this.Resources.Where(x => x.ResourceType == ResourceType.Other);
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="Model">Смета</param>
        public ReportModel(EstimatingModel Model)
        {
            // The model must be set before UpdateReport runs, because the rebuild dereferences it
            // immediately; a null Model throws here.
            this.model = Model;
            this.resources = new ObservableCollection<ResourceReportModel>();
            this.UpdateReport();
        }

        /// <summary>
        /// Добавление ресурса
        /// </summary>
        /// <param name="resource">Ресурс</param>
        /// <param name="RowQuantity">Количество работ текущей строки</param>
        private void AddResource(ResourceModel resource, double RowQuantity)
        {
            // Merges by identity. Example: a row of quantity 10 using 2.5 per unit adds an entry
            // of 25; a later row of quantity 4 with the same resource raises it to 35 and
            // NumberOfUses to 2.
            ResourceReportModel findedResource = this.IsResourceExist(resource);
            if (findedResource != null)
            {
                findedResource.Quantity += RowQuantity * resource.Quantity;
                findedResource.NumberOfUses++;

            }

            if (findedResource == null)
            {
                // The copying constructor takes the per-unit Quantity, which the initializer then
                // overwrites with the row total; the count starts at 1 for this first occurrence.
                this.Resources.Add(new ResourceReportModel(resource) { Quantity = RowQuantity * resource.Quantity, NumberOfUses = 1 });
            }
        }

        /// <summary>
        /// Возвращает ресурс если он уже есть в списке
        /// </summary>
        /// <param name="resource">Ресурс для проверки</param>
        /// <returns>Ресурс из списка</returns>
        private ResourceReportModel IsResourceExist(ResourceModel resource)
        {
            // Linear scan that returns the first entry matching on all six identity fields;
            // Quantity is not compared, so a resource with a different unit price or K becomes a
            // separate entry.
            if (this.Resources != null)
            {
                if (this.Resources.Count > 0)
                {
                    for (int i = 0; i < this.Resources.Count; i++)
                    {
                        if (resource.Code == this.Resources[i].Code &&
                            resource.ResourceName == this.Resources[i].ResourceName &&
                            resource.ResourceDimension == this.Resources[i].ResourceDimension &&
                            resource.K == this.Resources[i].K &&
                            resource.UnitPrice == this.Resources[i].UnitPrice &&
                            resource.ResourceType == this.Resources[i].ResourceType
                            )
                        {
                            return this.Resources[i];
                        }

                    }
                }
            }
            return null;

        }

        /// <summary>
        /// Построение отчета
        /// </summary>
        public void UpdateReport()
        {
            // Starts from an empty list on every call so that repeated rebuilds do not
            // double-count quantities or uses.
            this.resources = new ObservableCollection<ResourceReportModel>();
            this.model.RaiseAll();
            // Only top-level rows are iterated here; collectResource handles nesting by recursing
            // into sections.
            for (int i = 0; i < this.model.Rows.Count; i++)
            {
                this.collectResource(this.model.Rows[i]);
            }
        }

        /// <summary>
        /// Сбор ресурсов
        /// </summary>
        /// <param name="virtualRow">Элемент из сметы(строка или раздел)</param>
        private void collectResource(RowBase virtualRow)
        {
            // A null child is skipped rather than failing the whole rebuild.
            if (virtualRow == null)
            {
                return;
            }

            // The (double) cast requires the row's Quantity to be set; a null Quantity throws
            // InvalidOperationException.
            if (virtualRow is RowModel)
            {
                RowModel row = (RowModel)virtualRow;
                if (row.RowAnalisys.Resources.Count > 0)
                {
                    for (int i = 0; i < row.RowAnalisys.Resources.Count; i++)
                    {
                        this.AddResource(row.RowAnalisys.Resources[i], (double)row.Quantity);
                    }
                }
            }

            // Sections return null for RowAnalisys, so they only recurse into Items, depth-first
            // in list order; a null or empty Items ends that branch.
            if (virtualRow is CloneModel)
            {
                CloneModel section = (CloneModel)virtualRow;
                if (section.Items == null)
                { return; }
                if (section.Items.Count == 0)
                { return; }
                for (int i = 0; i < section.Items.Count; i++)
                {
                    this.collectResource(section.Items[i]);
                }
            }
        }

        /// <summary>
        /// Замена одного ресурса в смете на другой
        /// </summary>
        /// <param name="NewResource"></param>
        /// <param name="CurrentResource"></param>
        private void ReplaceResource(ResourceReportModel NewResource, ResourceModel CurrentResource)
        {
            // Overwrites the estimate's own resource object in place. Quantity is left as it was,
            // so each row keeps its per-unit norm and only the resource's identity changes.
            if (CurrentResource == null || NewResource == null) { return; }
            CurrentResource.Code = NewResource.Code;
            CurrentResource.ResourceName = NewResource.ResourceName;
            CurrentResource.ResourceDimension = NewResource.ResourceDimension;
            CurrentResource.K = NewResource.K;
            CurrentResource.UnitPrice = NewResource.UnitPrice;
            CurrentResource.ResourceType = NewResource.ResourceType;
        }

        /// <summary>
        /// Поиск и замена ресурса в смете
        /// </summary>
        /// <param name="OldResource">Старый ресурс для поиска</param>
        /// <param name="NewResource">Новый ресурс для замены старого</param>
        public void FindeResource(ResourceReportModel OldResource, ResourceReportModel NewResource)
        {
            // The report list is not rebuilt here, so the grouped views show the old entry until
            // UpdateReport runs again.
            if (OldResource == null || NewResource == null) { return; }
            for (int i = 0; i < this.model.Rows.Count; i++)
            {
                this.FindeResource(this.model.Rows[i], OldResource, NewResource);
            }
        }

        /// <summary>
        /// Поиск и замена ресурса в строке из сметы
        /// </summary>
        /// <param name="virtualRow">Проверяемый элемент из сметы</param>
        /// <param name="OldResource">Старый ресурс для поиска</param>
        /// <param name="NewResource">Новый ресурс для замены старого</param>
        private void FindeResource(RowBase virtualRow, ResourceReportModel OldResource, ResourceReportModel NewResource)
        {
            if (OldResource == null || NewResource == null) { return; }
            if (virtualRow == null)
            {
                return;
            }

            if (virtualRow is RowModel)
            {
                RowModel row = (RowModel)virtualRow;
                if (row.RowAnalisys.Resources.Count > 0)
                {
                    for (int i = 0; i < row.RowAnalisys.Resources.Count; i++)
                    {
                        // AreResourceEqual does not compare ResourceType, so a match on the other
                        // five fields is enough.
                        if (this.AreResourceEqual(row.RowAnalisys.Resources[i], OldResource))
                        {
                            // Fields change but the list does not, so the index loop stays valid
                            // and every matching resource in the row is replaced.
                            this.ReplaceResource(NewResource, row.RowAnalisys.Resources[i]);
                        }
                    }
                }
            }

            if (virtualRow is CloneModel)
            {
                CloneModel section = (CloneModel)virtualRow;
                if (section.Items == null)
                { return; }
                if (section.Items.Count == 0)
                { return; }
                for (int i = 0; i < section.Items.Count; i++)
                {
                    this.FindeResource(section.Items[i], OldResource, NewResource);
                }
            }
        }

        /// <summary>
        /// Сравниваем два ресурса
        /// </summary>
        /// <param name="CurrentResource">Ресурс из сметы</param>
        /// <param name="OldResource">Старый ресурс для поиска</param>
        /// <returns></returns>
        private bool AreResourceEqual(ResourceModel CurrentResource, ResourceReportModel OldResource)
        {
            // Compares with ==, field by field; Quantity and ResourceType are not part of the
            // comparison. All callers check the report-side argument for null first.
            bool compareCode = CurrentResource.Code == OldResource.Code;
            bool compareResourseName = CurrentResource.ResourceName == OldResource.ResourceName;
            bool compareResourceDimension = CurrentResource.ResourceDimension == OldResource.ResourceDimension;
            bool compareK = CurrentResource.K == OldResource.K;
            bool compareUnitPriceRate = CurrentResource.UnitPrice == OldResource.UnitPrice;
            return compareCode && compareResourseName && compareResourceDimension && compareK && compareUnitPriceRate;
        }

        /// <summary>
        /// Установка флагов для работ с данным ресурсом
        /// </summary>
        /// <param name="SelectedResource">Выбранный ресурс</param>
        public void SetFlagForExistingResources(ResourceReportModel SelectedResource)
        {
            if (SelectedResource == null) { return; }
            for (int i = 0; i < this.model.Rows.Count; i++)
            {
                this.SetFlagForExistingResources(SelectedResource, this.model.Rows[i], true);
            }
            this.model.RaiseAll();
        }

        /// <summary>
        /// Удаление флагов для работ с данным ресурсом
        /// </summary>
        /// <param name="SelectedResource">Выбранный ресурс</param>
        public void removeFlagForExistingResources(ResourceReportModel SelectedResource)
        {
            // With setFlag false, the walk sets NoFlag on every row that has resources, whether or
            // not it uses the selected resource.
            if (SelectedResource == null) { return; }
            for (int i = 0; i < this.model.Rows.Count; i++)
            {
                this.SetFlagForExistingResources(SelectedResource, this.model.Rows[i], false);
            }
            this.model.RaiseAll();
        }

        /// <summary>
        /// Установка или удаление флагов для работ с данным ресурсом в элементе сметы
        /// </summary>
        /// <param name="SelectedResource">Выбранный ресурс</param>
        /// <param name="virtualRow">Элемент сметы</param>
        /// <param name="setFlag">Если true - установка, если false - удаление флагов</param>
        private void SetFlagForExistingResources(ResourceReportModel SelectedResource, RowBase virtualRow, bool setFlag)
        {
            if (SelectedResource == null) { return; }
            if (virtualRow == null)
            {
                return;
            }

            if (virtualRow is RowModel)
            {
                RowModel row = (RowModel)virtualRow;
                if (row.RowAnalisys.Resources.Count > 0)
                {
                    // OR-accumulates over all of the row's resources, so one match is enough; the
                    // loop does not stop early.
                    bool isResourceExists = false;
                    for (int j = 0; j < row.RowAnalisys.Resources.Count; j++)
                    {
                        isResourceExists = isResourceExists || this.AreResourceEqual(row.RowAnalisys.Resources[j], SelectedResource);
                    }
                    // Gives Yellow only for a match with setFlag true. Otherwise it gives None,
                    // which also overwrites any earlier flag. Rows without
                    // resources, and sections, keep their current flag.
                    virtualRow.Flag = isResourceExists && setFlag? RowFlag.Yellow : RowFlag.None;
                }
            }

            if (virtualRow is CloneModel)
            {
                CloneModel section = (CloneModel)virtualRow;
                if (section.Items == null)
                { return; }
                if (section.Items.Count == 0)
                { return; }
                for (int i = 0; i < section.Items.Count; i++)
                {
                    this.SetFlagForExistingResources(SelectedResource, section.Items[i], setFlag);
                }
            }
        }

        /// <summary>
        /// Клонирование
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Rebuilds a new list from the same estimate's current state instead of copying this
            // report's entries.
            return new ReportModel(this.model);
        }
    }
}
