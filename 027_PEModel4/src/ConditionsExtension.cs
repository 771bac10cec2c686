/*
 * Conditions for the commands of a version 4 estimate. The model handed in through the
 * constructor is kept for them; the .pe4 model is only read for conversion.
 */
namespace PEModel4
{
    /// <summary>
    /// Клас, който съдържа уловията за изпълнение на команди, свързани с модела EstimatingModel. 
    /// </summary>
    public class ConditionsExtension
    {
        private EstimatingModel _estimatingModel;

        public ConditionsExtension(EstimatingModel estimatingModel)
        {
            _estimatingModel = estimatingModel;
        }
    }
}
