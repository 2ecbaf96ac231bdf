// Stand-in for the maker's TigerApp.Model library (not available): the data a card's barcode carries.
using TigerApp.ShellService.MVVM;

namespace TigerApp.Model
{
    /// <summary>
    /// The data printed in the barcode on the back of a national ID card.
    /// </summary>
    public class Barcode : ObservableObj
    {
        private string _newNid, _pin, _name, _dateOfBirth;

        public string NewNid { get { return _newNid; } set { Set(ref _newNid, value); } }
        public string Pin { get { return _pin; } set { Set(ref _pin, value); } }
        public string Name { get { return _name; } set { Set(ref _name, value); } }

        /// <summary>Date of birth as the barcode carries it.</summary>
        public string DateOfBirth { get { return _dateOfBirth; } set { Set(ref _dateOfBirth, value); } }

        /// <summary>Empties every field.</summary>
        public void Clear()
        {
            NewNid = null;
            Pin = null;
            Name = null;
            DateOfBirth = null;
        }
    }
}
