/*
 * Answers yes/no questions about the current EstimatingModel: whether it has rows, what kind of
 * row is selected, whether that row's analysis holds resources, and where the selected resource
 * sits among them. Each property recomputes its answer from the model on every read, so nothing is
 * cached and no value goes stale. EditCommands reads these flags to decide where new groups and
 * rows go.
 */
using System;
using System.Linq;

namespace PEModel5
{
    /// <summary>
    /// Задава логически условия за проверка на моделна структура.
    /// </summary>
    public class ConditionsExtension
    {
        /// <summary>
        /// Every property queries this model. The constructor stores it without a null check, so a
        /// null model only shows up as an exception on the first property read.
        /// </summary>
        private EstimatingModel _estimatingModel;

        /// <summary>
        /// Връща или задава информация дали моделната структура съдържа редове.
        /// </summary>
        public bool ModelHaveRows
        {
            get
            {
                // A null Rows collection is treated like an empty one instead of throwing.
                if (_estimatingModel.Rows == null)
                {
                    return false;
                }
                return _estimatingModel.Rows.Any();
            }
        }

        /// <summary>
        /// Връща или задава информация дали моделната структура е празна.
        /// </summary>
        public bool ModelIsEmpty
        {
            get
            {
                // This is the exact negation of ModelHaveRows, so a null Rows collection also
                // counts as empty.
                return ModelHaveRows == false;
            }
        }

        /// <summary>
        /// Връща или задава информация дали селектирания ред е празен.
        /// </summary>
        public bool SelectedRowIsNotEmpty
        {
            get
            {
                return _estimatingModel.SelectedRow != null;
            }
        }

        /// <summary>
        /// Връща или задава информация дали селектирания ред съдържа анализ.
        /// </summary>
        public bool SelectedRowHaveAnalyse
        {
            get
            {
                // Short-circuits level by level, so a missing row, analysis or resource list gives
                // false; the result is true only when at least one resource exists.
                return _estimatingModel.SelectedRow != null &&
                    _estimatingModel.SelectedRow.RowAnalisys != null &&
                    _estimatingModel.SelectedRow.RowAnalisys.Resources != null &&
                    _estimatingModel.SelectedRow.RowAnalisys.Resources.Any();
            }
        }

        /// <summary>
        /// Връща или задава информация дали селектирания ред не съдържа анализ.
        /// </summary>
        public bool SelectedRowDontHaveAnalyse
        {
            get
            {
                return SelectedRowHaveAnalyse == false;
            }
        }

        /// <summary>
        /// Връща или задава информация дали селектирания ред е от тип стандартен ред.
        /// </summary>
        public bool SelectedRowIsRowModel
        {
            get
            {
                // A type test with is returns false for null, so with nothing selected both this
                // flag and SelectedRowIsCloneModel are false.
                return _estimatingModel.SelectedRow is RowModel;
            }
        }

        /// <summary>
        /// Връща или задава информация дали селектирания ред е от тип група проекции по код.
        /// </summary>
        public bool SelectedRowIsCloneModel
        {
            get
            {
                return _estimatingModel.SelectedRow is CloneModel;
            }
        }

        /// <summary>
        /// Връща или задава информация дали текущия анализ е празен.
        /// </summary>
        public bool SelectedAnalysisIsNotEmptu
        {
            get
            {
                // Short-circuits like SelectedRowHaveAnalyse, so a missing row gives false.
                return _estimatingModel.SelectedRow != null &&
                    _estimatingModel.SelectedRow.RowAnalisys != null &&
                    _estimatingModel.SelectedRow.RowAnalisys.Resources != null &&
                    _estimatingModel.SelectedRow.RowAnalisys.Resources.Count > 0;
            }
        }

        /// <summary>
        /// Връща или задава информация дали селектирания ресурса е празен.
        /// </summary>
        public bool SelectedResourceIsNotEmpty
        {
            get
            {
                return _estimatingModel.SelectedResource != null;
            }
        }

        /// <summary>
        /// Връща или задава информация дали селектирания ресурс е първия в коСектиона ресурсите в анализа.
        /// </summary>
        public bool SelectedResourceIsFirst
        {
            get
            {
                // A missing row or a missing analysis answers false instead of throwing.
                if (_estimatingModel.SelectedRow == null)
                {
                    return false;
                }
                if (_estimatingModel.SelectedRow.RowAnalisys == null)
                {
                    return false;
                }
                // IndexOf returns -1 when the selected resource is null or not in this analysis,
                // so those cases also answer false.
                return _estimatingModel.SelectedRow.RowAnalisys.Resources.IndexOf(_estimatingModel.SelectedResource) == 0;
            }
        }

        /// <summary>
        /// Връща или задава информация дали селектирания ресурс е последния в коСектиона ресурсите в анализа.
        /// </summary>
        public bool SelectedResourceIsLast
        {
            get
            {
                if (_estimatingModel.SelectedRow == null)
                {
                    return false;
                }
                if (_estimatingModel.SelectedRow.RowAnalisys == null)
                {
                    return false;
                }
                // Compares the selected resource's position with the last index. Example: with
                // three resources, only index 2 answers true.
                return _estimatingModel.SelectedRow.RowAnalisys.Resources.IndexOf(_estimatingModel.SelectedResource)
                    == _estimatingModel.SelectedRow.RowAnalisys.Resources.Count() - 1;
            }
        }

        /// <summary>
        /// Инициализира екземпляр на класа <see cref="ConditionsExtension"/> с изчислителен молел.
        /// </summary>
        /// <param name="estimatingModel">Исчислителен модел.</param>
        public ConditionsExtension(EstimatingModel estimatingModel)
        {
            _estimatingModel = estimatingModel;
        }
    }
}
