/*
 * Converts a version 4 estimate into the current model by copying field by field. The top-level
 * method walks the row tree and sends each item to the row or clone converter, and clones recurse
 * into their own items, so the nesting is kept. Each converter starts from a fresh factory or
 * default object and returns it unfilled when its source is null, so a missing section yields an
 * empty one instead of a failure. Custom resources, formulas and add-ons are not carried over;
 * their factories create them new.
 */
using System.Collections.ObjectModel;
using PEModel;

namespace PEImports
{
    public static class PE4Import
    {
        /// <summary>
        /// A null source yields a freshly created model, so callers always get a usable result.
        /// </summary>
        public static EstimatingModel GetPE5(this PEModel4.EstimatingModel pe4)
        {
            if (pe4 == null)
            {
                return EstimatingFactory.CreateEstimatingModel();
            }

            var pe5 = EstimatingFactory.CreateEstimatingModel();
            foreach (var pe4Row in pe4.Rows)
            {
                // Items that are not RowModel are cast with as to CloneModel. Anything of neither
                // type becomes null, and the null-checking clone converter turns it into an empty
                // clone rather than throwing.
                pe5.Rows.Add(pe4Row is PEModel4.RowModel ? (RowBase)(pe4Row as PEModel4.RowModel).Convert() : (pe4Row as PEModel4.CloneModel).Convert());
            }

            pe5.AdditionalValues = pe4.AdditionalValues.Convert();
            pe5.InfoModel = pe4.InfoModel.Convert();
            pe5.ToDoList = pe4.ToDoList.Convert();
            pe5.NumerationModel = pe4.NumerationModel.Convert();
            // These three sections are not read from the version 4 model, so they always start
            // from their factory defaults.
            pe5.CustomResourcesModel = CustomResourceFactory.Create();
            pe5.Formulas = FormulasDefinitionFactory.Create();
            pe5.AddOns = AddonFactory.Create();

            return pe5;
        }

        private static CloneModel Convert(this PEModel4.CloneModel pe4Clone)
        {
            var clone = RowFactory.CreateClone();

            if (pe4Clone == null)
            {
                return clone;
            }

            foreach (var row in pe4Clone.Items)
            {
                // Recursion keeps the nesting: a child clone is converted together with its own
                // children before it is added.
                clone.Items.Add(row is PEModel4.RowModel ? (RowBase)(row as PEModel4.RowModel).Convert() : (row as PEModel4.CloneModel).Convert());
            }

            clone.IsExpanded = pe4Clone.IsExpanded;
            clone.RowName = pe4Clone.RowName;
            clone.Flag = pe4Clone.Flag;
            clone.FlagMessage = pe4Clone.FlagMessage;

            return clone;
        }

        private static RowModel Convert(this PEModel4.RowModel pe4Row)
        {
            var row = RowFactory.CreateRow();

            if (pe4Row == null)
            {
                return row;
            }

            row.RowName = pe4Row.RowName;
            row.RowDimension = pe4Row.RowDimension;
            row.Quantity = pe4Row.Quantity;
            row.Flag = pe4Row.Flag;
            row.FlagMessage = pe4Row.FlagMessage;
            // The version 4 row keeps its code on the row; here the code moves onto the analysis,
            // which is why it is passed in.
            row.RowAnalisys = pe4Row.RowAnalisys.Convert(pe4Row.Code);

            return row;
        }

        private static AnalysisModel Convert(this PEModel4.AnalysisModel pe4AnalysisModel, string code)
        {
            var analisys = new PEModel.AnalysisModel();
            if (pe4AnalysisModel == null)
            {
                return analisys;
            }

            // Imported analyses are always marked as having no custom additional values.
            analisys.HaveCustomAdditionalVales = false;
            analisys.Code = code;

            // Resources are converted one by one in order, and a null resource entry becomes an
            // empty resource.
            foreach (var pe4Resource in pe4AnalysisModel.Resources)
            {
                analisys.Resources.Add(pe4Resource.Convert());
            }

            return analisys;
        }

        private static ResourceModel Convert(this PEModel4.ResourceModel pe4Resource)
        {
            var resource = new PEModel.ResourceModel();

            if (pe4Resource == null)
            {
                return resource;
            }

            resource.Code = pe4Resource.Code;
            resource.ResourceName = pe4Resource.ResourceName;
            resource.ResourceDimension = pe4Resource.ResourceDimension;
            resource.Quantity = pe4Resource.Quantity;
            resource.K = pe4Resource.K;
            resource.UnitPrice = pe4Resource.UnitPrice;
            resource.ResourceType = pe4Resource.ResourceType;

            return resource;
        }

        private static AdditionalValuesModel Convert(this PEModel4.AdditionalValuesModel pe4AdditionalValues)
        {
            var additionalValues = AdditionalValuesFactory.CreateAdditionalValuesModel();

            if (pe4AdditionalValues == null)
            {
                return additionalValues;
            }

            additionalValues.WorkRate = pe4AdditionalValues.WorkRate;
            additionalValues.MaterialRate = pe4AdditionalValues.MaterialRate;
            additionalValues.MechanizationRate = pe4AdditionalValues.MechanizationRate;
            additionalValues.OtherRate = pe4AdditionalValues.OtherRate;
            // The flat profit rate becomes the Profit of a new ProfitModel; the rest of
            // ProfitModel keeps its defaults.
            additionalValues.Profit = new ProfitModel() { Profit = pe4AdditionalValues.ProfitRate };

            return additionalValues;
        }

        private static InfoModel Convert(this PEModel4.InfoModel pe4Info)
        {
            var info = InfoFactory.CreateInfoModel();
            if (pe4Info == null)
            {
                return info;
            }

            info.Title = pe4Info.Title;
            info.Type = pe4Info.Type;
            info.Description = pe4Info.Description;
            info.Investor = pe4Info.Investor;
            info.Author = pe4Info.Author;
            // Any custom properties from the factory are replaced by a single marker recording
            // that the estimate was imported from version 4.
            info.CustomPropertys = new ObservableCollection<CustomPropertyModel>();
            info.CustomPropertys.Add(new CustomPropertyModel() { Name = "Импортиран от", Value = "Версия 4 (pe4)" });

            return info;
        }

        private static ToDoModel Convert(this PEModel4.ToDoModel pe4ToDo)
        {
            var toDo = ToDoFactory.CreateToDoModel();

            if (pe4ToDo == null)
            {
                return toDo;
            }

            foreach (var pe4Task in pe4ToDo.ToDo)
            {
                toDo.ToDo.Add(pe4Task.Convert());
            }

            return toDo;
        }

        private static TaskModel Convert(this PEModel4.TaskModel pe4Task)
        {
            var task = new PEModel.TaskModel();

            if (pe4Task == null)
            {
                return task;
            }

            task.TaskTitle = pe4Task.TaskTitle;
            task.TaskDescription = pe4Task.TaskDescription;
            task.TaskWorkflow = pe4Task.TaskWorkflow;
            task.TaskType = pe4Task.TaskType;

            return task;
        }

        private static NumerationModel Convert(this PEModel4.NumerationModel pe4NumerationModel)
        {
            var numeration = NumerationFactory.CreateEmptyNumerationModel();

            if (pe4NumerationModel == null)
            {
                return numeration;
            }

            numeration.Prefix = pe4NumerationModel.Prefix;
            numeration.Sufix = pe4NumerationModel.Sufix;

            // Prefix and suffix are copied, then each numeration code is converted in order; a
            // null code entry becomes an empty CodeModel.
            foreach (var pe4Code in pe4NumerationModel.Codes)
            {
                numeration.Codes.Add(pe4Code.Convert());
            }

            return numeration;
        }

        private static CodeModel Convert(this PEModel4.CodeModel pe4CodeModel)
        {
            var code = new CodeModel();

            if (pe4CodeModel == null)
            {
                return code;
            }

            code.Type = pe4CodeModel.Type;
            code.Sufix = pe4CodeModel.Sufix;
            code.Lenght = pe4CodeModel.Lenght;

            return code;
        }
    }
}
