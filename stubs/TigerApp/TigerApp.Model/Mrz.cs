// Stand-in for the maker's TigerApp.Model library (not available): the data read from a card's MRZ.
using TigerApp.ShellService.MVVM;

namespace TigerApp.Model
{
    /// <summary>
    /// The machine readable zone of a card, as shown: dates are dd/mm/yy text.
    /// </summary>
    public class Mrz : ObservableObj
    {
        private string _name, _nid, _gender, _dateOfBirth, _dateOfExpiry, _nationality;

        public string Name { get { return _name; } set { Set(ref _name, value); } }
        public string Nid { get { return _nid; } set { Set(ref _nid, value); } }
        public string Gender { get { return _gender; } set { Set(ref _gender, value); } }
        public string DateOfBirth { get { return _dateOfBirth; } set { Set(ref _dateOfBirth, value); } }
        public string DateOfExpiry { get { return _dateOfExpiry; } set { Set(ref _dateOfExpiry, value); } }
        public string Nationality { get { return _nationality; } set { Set(ref _nationality, value); } }
    }
}
