/*
 * Answers yes/no questions about the current state of one EstimatingModel: whether it has rows,
 * whether a row or resource is selected, and whether the selected resource sits at either end of
 * its analysis. The model is handed in once through the constructor. Every property reads it live
 * on each access, so results follow the model as it is at that moment and nothing is cached.
 * Several properties are plain negations of others, so each pair stays consistent.
 */
using System.Linq;

namespace PEModel
{
    /// <summary>
    /// Клас, който съдържа уловията за изпълнение на команди, свързани с модела EstimatingModel. 
    /// </summary>
    public class ConditionsExtension
    {
        /// <summary>
        /// The shared model that every property reads; it is set only by the constructor.
        /// </summary>
        private EstimatingModel _estimatingModel;

        /// <summary>
        /// Когато има поне 1 потребителски ред в модела, връща True.
        /// В противен случай връща False.
        /// </summary>
        public bool ModelHaveRows
        {
            get
            {
                // A model whose Rows collection is null counts as having no rows instead of
                // failing.
                if (_estimatingModel.Rows == null)
                {
                    return false;
                }

                return _estimatingModel.Rows.Any();
            }
        }

        /// <summary>
        /// Когато модела няма потребителски редове, връща True.
        /// В протвен случай връща False.
        /// </summary>
        public bool ModelIsEmpty
        {
            get
            {
                // Because this is the negation of ModelHaveRows, a null Rows collection also makes
                // the model empty.
                return !this.ModelHaveRows;
            }
        }

        /// <summary>
        /// Когато има селектиран ред в модела, връща True.
        /// В противен случай връща False.
        /// </summary>
        public bool SelectedRowIsNotEmpty
        {
            get
            {
                return this._estimatingModel.SelectedRow != null;
            }
        }

        /// <summary>
        /// Когато селектирания ред е ListRowModel и има съотвнтстваш анализ, връща True.
        /// В протвен случай бърза False.
        /// </summary>
        public bool SelectedRowHaveAnalyse
        {
            get
            {
                // Each link of the chain is tested for null before the next one is read, so a
                // missing selection, analysis or resource list yields false. An existing but empty
                // resource list is also false, because Any() is checked last.
                return this._estimatingModel.SelectedRow != null && this._estimatingModel.SelectedRow.RowAnalisys != null && this._estimatingModel.SelectedRow.RowAnalisys.Resources != null && this._estimatingModel.SelectedRow.RowAnalisys.Resources.Any();
            }
        }

        /// <summary>
        /// Вълрща противоположна стойност на свойството SelectedRowHaveAnalyse.
        /// </summary>
        public bool SelectedRowDontHaveAnalyse
        {
            get
            {
                return !this.SelectedRowHaveAnalyse;
            }
        }

        /// <summary>
        /// Когато селектирания ред е потребистелски ред, връща True.
        /// В протвен случай връща False.
        /// </summary>
        public bool SelectedRowIsRowModel
        {
            get
            {
                // The is test is also true for any type derived from RowModel, so this is not an
                // exact type check.
                return _estimatingModel.SelectedRow is RowModel;
            }
        }

        /// <summary>
        /// Когато селектирания ред е от тип CloneModel, връща True.
        /// В противен случай връща False.
        /// </summary>
        public bool SelectedRowIsCloneModel
        {
            get
            {
                return _estimatingModel.SelectedRow is CloneModel;
            }
        }

        /// <summary>
        /// Когато селектирания анализ е непразен в модела, връща True.
        /// В противен случай връща False.
        /// </summary>
        public bool SelectedAnalysisIsNotEmptu
        {
            get
            {
                // This is the same resource test as SelectedRowHaveAnalyse, written with Count > 0
                // instead of Any().
                return _estimatingModel.SelectedRow != null && _estimatingModel.SelectedRow.RowAnalisys != null && _estimatingModel.SelectedRow.RowAnalisys.Resources != null && _estimatingModel.SelectedRow.RowAnalisys.Resources.Count > 0;
            }
        }

        /// <summary>
        /// Когато селектирания ресурс е непразен в модела, връща True.
        /// В противен случай връща False.
        /// </summary>
        public bool SelectedResourceIsNotEmpty
        {
            get
            {
                return _estimatingModel.SelectedResource != null;
            }
        }

        /// <summary>
        /// Когато селектирания ресурс е първи в колекцията, връща True.
        /// В противен случай връща False.
        /// </summary>
        public bool SelectedResourceIsFirst
        {
            get
            {
                // These guards return false when there is no selected row or no analysis, before
                // IndexOf is reached.
                if (_estimatingModel.SelectedRow == null) { return false; }
                if (_estimatingModel.SelectedRow.RowAnalisys == null) { return false; }

                // IndexOf yields -1 for a null selection or for a resource that is not in the
                // list, so only a selected resource at index 0 gives true.
                return _estimatingModel.SelectedRow.RowAnalisys.Resources.IndexOf(_estimatingModel.SelectedResource) == 0;
            }
        }

        /// <summary>
        /// Когато селектирания ресурс е последен в колекцията, връща True.
        /// В противен случай връща False.
        /// </summary>
        public bool SelectedResourceIsLast
        {
            get
            {
                if (_estimatingModel.SelectedRow == null) { return false; }
                if (_estimatingModel.SelectedRow.RowAnalisys == null) { return false; }

                var reasourcesCollection = _estimatingModel.SelectedRow.RowAnalisys.Resources;

                // The last index is Count() - 1. Example: for a list of three resources, a
                // selection at index 2 gives true and a selection at index 0 or 1 gives false.
                return reasourcesCollection.IndexOf(_estimatingModel.SelectedResource) == reasourcesCollection.Count() - 1;
            }
        }

        /// <summary>
        /// Създава нов екземпляр от класа, със зададан модел.
        /// </summary>
        /// <param name="estimatingModel">Инстанция от клас EstimatingModel.</param>
        public ConditionsExtension(EstimatingModel estimatingModel)
        {
            // Only the reference is stored, so later changes to the same model are seen by every
            // property.
            _estimatingModel = estimatingModel;
        }
    }
}
