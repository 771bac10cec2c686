using System;

namespace PECore
{
    /// <summary>
    /// Modal class for SharedViewModelService
    /// Transfering information between SuppliersManager and its internal views
    /// </summary>
    public class SuppliersManagerRequestModel : ICloneable
    {
        /// <summary>
        /// PEESuppliersViewsType
        /// </summary>
        public PEESuppliersViewsType View { get; set; }

        /// <summary>
        /// Values transfer by Id property
        /// </summary>
        public int? Id { get; set; }

        /// <summary>
        /// Clone Method
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new SuppliersManagerRequestModel
            {
                Id = this.Id,
                View = View
            };
        }
    }

    /// <summary>
    /// Modal class for SharedViewModelService
    /// Transfering information between SuppliersManager and its internal views
    /// </summary>
    public class SuppliersManagerGoBackRequestModel : ICloneable
    {
        /// <summary>
        /// Request for view to go back
        /// </summary>
        public SuppliersManagerRequestModel Back { get; set; }

        /// <summary>
        /// Request for view to go
        /// </summary>
        public SuppliersManagerRequestModel Go { get; set; }

        /// <summary>
        /// Title
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Clone Method
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new SuppliersManagerGoBackRequestModel
            {
                Go = (SuppliersManagerRequestModel)this.Go.Clone(),
                Back = (SuppliersManagerRequestModel)this.Back.Clone(),
                Title = this.Title
            };
        }
    }
}
