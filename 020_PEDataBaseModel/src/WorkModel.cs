/*
 * Describes one labour entry of a database catalogue: code, name, a value held in Lavel and a
 * numeric rate. LavelDescription turns the Lavel value into a text label, which ToString uses for
 * its one-line listing. Clone copies the four values.
 */
using System;

namespace PEDataBaseModel
{
    public class WorkModel : PECore.ModelBase
    {
        private string code; 
        public string Code
        {
            get { return code; }
            set { SetProperty(ref code, value); }
        }
        private string name;
        public string Name
        {
            get { return name; }
            set { SetProperty(ref name, value); }
        }
        private PECore.WorkLavel lavel;
        public PECore.WorkLavel Lavel
        {
            get { return lavel; }
            set { SetProperty(ref lavel, value); }
        }
        private double rate;
        public double Rate
        {
            get { return rate; }
            set { SetProperty(ref rate, value); }
        }
        /// <summary>
        /// Maps the three known Lavel values to labels. Any other value throws
        /// NotImplementedException, and so does ToString, which reads this property.
        /// </summary>
        public string LavelDescription
        {
            get
            {
                switch (Lavel)
                {
                    case PECore.WorkLavel.I:
                        return "Степен 01";
                    case PECore.WorkLavel.II:
                        return "Степен 02";
                    case PECore.WorkLavel.III:
                        return "Степен 03";
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        public WorkModel()
        {}

        public override string ToString()
        {
            return $"Труд: {code}, {name}, {LavelDescription}, {rate}\n";
        }

        /// <summary>
        /// The copy is set through the public setters, so each assignment goes through SetProperty
        /// the same way an edit would.
        /// </summary>
        public override object Clone()
        {
            return new WorkModel()
            {
                Code = this.Code,
                Name = this.Name,
                Lavel = this.Lavel,
                Rate = this.Rate
            };
        }        
    }
}
