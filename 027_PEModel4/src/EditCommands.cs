/*
 * Edit commands of a version 4 estimate. The model only reads .pe4 files for conversion, so the
 * class holds nothing but the model it was built for; the constructor rejects a null model.
 */
using System;

namespace PEModel4
{
    public class EditCommands
    {
        #region Fields

        private EstimatingModel _estimatingModel;

        #endregion

        public EditCommands(EstimatingModel estimatingModel)
        {
            if (estimatingModel == null)
            {
                throw new ArgumentNullException("Онсовният изчислителен модел не може да бъде празен.");
            }

            _estimatingModel = estimatingModel;
        }
    }
}
