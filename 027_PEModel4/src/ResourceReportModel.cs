/*
 * Extends ResourceModel with a use count for the resource report; the copying constructor takes
 * over a resource's identity fields and per-unit quantity, and ReportModel then overwrites
 * Quantity with the row total.
 */
using PECore;

namespace PEModel4
{
    public class ResourceReportModel : ResourceModel
    {
        /// <summary>
        /// Кол-во использований в смете
        /// </summary>
        private int numberOfUses;


        public int NumberOfUses
        {
            get
            {
                return this.numberOfUses;
            }
            set
            {
                this.SetProperty(ref this.numberOfUses, value);
            }
        }
        public ResourceReportModel()
        {
            this.numberOfUses = 0;
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="resource">Ресурс из сметы</param>
        public ResourceReportModel(ResourceModel resource)
        {
            // Starts at 0; ReportModel sets it to 1 when it adds a new entry.
            this.numberOfUses = 0;
            this.Code = resource.Code;
            this.ResourceName = resource.ResourceName;
            this.ResourceDimension = resource.ResourceDimension;
            this.Quantity = resource.Quantity;
            this.K = resource.K;
            this.UnitPrice = resource.UnitPrice;
            this.ResourceType = resource.ResourceType;
        }
    }
}
