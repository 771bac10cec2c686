/*
 * Groups three observable catalogs (works, materials and machinery) into one object and can
 * deep-copy them. It also offers a static factory that builds single entries, or many works at
 * once from a flat list of codes and names. The constructor fills each catalog with an empty
 * collection, and Clone relies on this when it adds copied items to a new instance.
 */
using System.Collections.ObjectModel;
using PECore;


namespace PEDataBaseModel
{
    public class PredefinedResources : ModelBase
    {
        #region Constructor

        /// <summary>
        /// Because every collection starts empty rather than null, callers and Clone can add items
        /// straight away.
        /// </summary>
        public PredefinedResources()
        {
            WorkBase = new ObservableCollection<PredefinedWork>();
            MaterialBase = new ObservableCollection<PredefinedMaterial>();
            MechanizationBase = new ObservableCollection<PredefinedMechanization>();
        }

        #endregion

        #region Public Field

        private ObservableCollection<PredefinedWork> _workBase;
        public ObservableCollection<PredefinedWork> WorkBase
        {
            get => _workBase;
            set => SetProperty(ref _workBase, value);
        }

        private ObservableCollection<PredefinedMaterial> _materialBase;
        public ObservableCollection<PredefinedMaterial> MaterialBase
        {
            get => _materialBase;
            set => SetProperty(ref _materialBase, value);
        }

        private ObservableCollection<PredefinedMechanization> _mechanizationBase;
        public ObservableCollection<PredefinedMechanization> MechanizationBase
        {
            get => _mechanizationBase;
            set => SetProperty(ref _mechanizationBase, value);
        }

        #endregion

        #region Public

        /// <summary>
        /// Builds a deep copy. Each item is cloned and cast back to its own type, so editing an
        /// entry in the copy leaves this instance untouched. A catalog set to null would make the
        /// matching foreach throw.
        /// </summary>
        public override object Clone()
        {
            var result = new PredefinedResources();

            foreach (var item in WorkBase)
            {
                result.WorkBase.Add((PredefinedWork)item.Clone());
            }

            foreach (var item in MaterialBase)
            {
                result.MaterialBase.Add((PredefinedMaterial)item.Clone());
            }

            foreach (var item in MechanizationBase)
            {
                result.MechanizationBase.Add((PredefinedMechanization)item.Clone());
            }


            return result;

        }

        #endregion
    }

    public static class PredefinedResourcesFactory
    {
        /// <summary>
        /// Work entries carry only a code and a name, so nothing else needs setting.
        /// </summary>
        public static PredefinedWork CreatePredefinedWork(string code, string name)
        {
            return new PredefinedWork
            {
                Code = code,
                Name = name
            };
        }

        public static PredefinedMaterial CreatePredefinedMaterial(string code, string name, string dimension, double dsr)
        {
            return new PredefinedMaterial
            {
                Code = code,
                Name = name,
                Dimension = dimension,
                Dsr = dsr
                
            };
        }

        public static PredefinedMechanization CreatePredefinedMechanization(string code, string name, string dimension,
            double asg, double asm, double apg, double apor)
        {
            return new PredefinedMechanization()
            {
                Code = code,
                Name = name,
                Dimension = dimension,
                Asg = asg,
                Asm = asm,
                Apg = apg,
                Apor = apor
            };

        }

        /// <summary>
        /// Reads the arguments as alternating code and name values. A null or odd-length array
        /// returns null instead of throwing, and an empty array yields an empty result.
        /// </summary>
        public static PredefinedWork[] BulkCreatePredefinedWork(params string[] parameters)
        {
            if ((parameters == null) || (parameters.Length % 2 != 0))
            {
                return null;
            }

            var result = new PredefinedWork[parameters.Length / 2];

            // Pair i takes elements 2i and 2i+1, so ("01", "Dig", "02", "Fill") gives two works
            // with codes 01 and 02.
            for (int i = 0; i < (parameters.Length / 2); i++)
            {
                result[i] = CreatePredefinedWork(parameters[i * 2], parameters[i * 2 + 1]);
            }

            return result;
        }
    }
}
