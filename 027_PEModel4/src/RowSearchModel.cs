/*
 * Holds five boolean flags, named Code, Name, Dimension, Numbers and Resources, each raising
 * change notification through SetProperty when set. Instances start with fixed defaults, and Clone
 * copies the current state.
 */
using PECore;

#pragma warning disable 1591

namespace PEModel4
{
    public class RowSearchModel : ModelBase
    {
        #region members
        private bool _code;
        private bool _name;
        private bool _dimension;
        private bool _numbers;
        private bool _resources;
        #endregion


        #region properties

        public bool Code
        {
            get { return _code; }
            set
            {
                SetProperty(ref _code, value);
            }
        }

        public bool Name
        {
            get { return _name; }
            set
            {
                SetProperty(ref _name, value);
            }
        }

        public bool Dimension
        {
            get { return _dimension; }
            set
            {
                SetProperty(ref _dimension, value);
            }
        }

        public bool Numbers
        {
            get { return _numbers; }
            set
            {
                SetProperty(ref _numbers, value);
            }
        }

        public bool Resources
        {
            get { return _resources; }
            set
            {
                SetProperty(ref _resources, value);
            }
        }
        #endregion
        //--------------------------------------------------------


        #region methods

        public RowSearchModel()
        {
            // A new instance has every flag on except Numbers; these assignments go through the
            // setters like any later change.
            Code = true;
            Name = true;
            Dimension = true;
            Numbers = false;
            Resources = true;
        }

        public override object Clone()
        {
            // The new instance first gets the constructor defaults, and the initializer then
            // overwrites all five, so the copy matches the source exactly.
            return new RowSearchModel()
            {
                Code = this.Code,
                Name = this.Name,
                Dimension = this.Dimension,
                Numbers = this.Numbers,
                Resources = this.Resources
            };
        }
        #endregion

    }
}
