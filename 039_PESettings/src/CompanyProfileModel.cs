/*
 * Stores the company's name, identifiers and contact details as six strings, each set through
 * SetProperty so bound views get change notifications. Settings keeps one shared instance, loads
 * it from settings.company.xml and writes it back there. Clone returns a new instance carrying the
 * same six values, set through the setters.
 */
using PECore;
using System;

namespace PESettings
{

    [Serializable]
    public class CompanyProfileModel: ModelBase
    {
        /// <summary>
        /// Backing fields start null, so a new profile has no values until they are set or loaded.
        /// </summary>
        private string _name;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                SetProperty(ref _name, value, nameof(Name));
            }
        }

        private string _eik;

        public string Eik
        {
            get
            {
                return _eik;
            }
            set
            {
                SetProperty(ref _eik, value, nameof(Eik));
            }
        }

        private string _vatNumber;

        public string VatNumber
        {
            get
            {
                return _vatNumber;
            }
            set
            {
                SetProperty(ref _vatNumber, value, nameof(VatNumber));
            }
        }

        private string _address;

        public string Address
        {
            get
            {
                return _address;
            }
            set
            {
                SetProperty(ref _address, value, nameof(Address));
            }
        }

        private string _phone;

        public string Phone
        {
            get
            {
                return _phone;
            }
            set
            {
                SetProperty(ref _phone, value, nameof(Phone));
            }
        }

        private string _email;

        public string Email
        {
            get
            {
                return _email;
            }
            set
            {
                SetProperty(ref _email, value, nameof(Email));
            }
        }


        /// <summary>
        /// Strings are immutable, so copying the references gives a copy that is independent of the
        /// original for every field.
        /// </summary>
        public override object Clone()
        {
            return new CompanyProfileModel()
            {
                Name = this.Name,
                Eik = this.Eik,
                VatNumber = this.VatNumber,
                Address = this.Address,
                Phone = this.Phone,
                Email = this.Email,
            };
        }
    }
}
